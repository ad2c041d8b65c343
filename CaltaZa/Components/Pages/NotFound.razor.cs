/*
 * Renders the not-found page at /not-found inside MainLayout. The class holds only injected
 * services and adds no behaviour of its own. Unlike the trading-symbols page it does not derive
 * from ProtectedPageBase.
 */
using CaltaZa.Components.Layout;
using CaltaZa.Services;
using CaltaZa.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Pages
{
    [Route("/not-found")]
    [Layout(typeof(MainLayout))]
    public partial class NotFound
    {
        #region [Injections]

        [Inject]
        private IPreferenceService PreferenceService { get; set; }

        [Inject]
        private IDialogService DialogService { get; set; }

        [Inject]
        private NavigationManager Nav { get; set; }

        [Inject]
        private ApiService ApiService { get; set; }

        [Inject]
        private DataService DataService { get; set; }

        [Inject]
        private AuthService AuthService { get; set; }

        [Inject]
        private LayoutService LayoutService { get; set; }

        [Inject]
        private AppState State { get; set; }

        [Inject]
        private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; }

        /// <summary>
        /// Resolves AppStrings keys to localized text for the page's markup.
        /// </summary>
        [Inject]
        private IStringLocalizer<AppStrings> L { get; set; }

        #endregion
    }
}
