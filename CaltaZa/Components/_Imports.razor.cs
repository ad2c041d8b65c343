/*
 * Declares a class whose properties ask Blazor's dependency injection for the app's services:
 * preferences, dialogs, navigation, API, data, auth, layout, shared state, browser local storage
 * and localized strings; Execute has an empty body.
 */
using Blazored.LocalStorage;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components
{
    public class _Imports
    {
        protected void Execute()
        {
            
        }

        /// <summary>
        /// Blazor sets [Inject] properties from the service container when it activates the
        /// instance; the default! initializer only suppresses nullable warnings until then.
        /// </summary>
        [Inject]
        IPreferenceService PreferenceService { get; set; } = default!;

        [Inject]
        IDialogService DialogService { get; set; } = default!;

        [Inject]
        NavigationManager Nav { get; set; } = default!;

        [Inject]
        ApiService ApiService { get; set; } = default!;

        [Inject]
        DataService DataService { get; set; } = default!;

        [Inject]
        AuthService AuthService { get; set; } = default!;

        [Inject]
        LayoutService LayoutService { get; set; } = default!;

        [Inject]
        AppState State { get; set; } = default!;

        [Inject]
        ILocalStorageService LocalStorage { get; set; } = default!;

        /// <summary>
        /// Looks up localized text using AppStrings as the resource type.
        /// </summary>
        [Inject]
        IStringLocalizer<AppStrings> L { get; set; } = default!;
    }
}
