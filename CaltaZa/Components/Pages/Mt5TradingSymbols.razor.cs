/*
 * Lists MT5 trading symbol pairs on a protected page. On initialization it sets the localized page
 * title and calls LoadList, which fetches pairs for the fixed api code mt5, filtered by the two
 * search strings, and stores them in Elements. A failed request empties the list and shows an
 * error snackbar. GoMT5SymbolImport moves to the import page.
 */
using CaltaZa.Components.Layout;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Pages
{
    [Route("/mt5tradingsymbols")]
    public partial class Mt5TradingSymbols : ProtectedPageBase
    {
        #region [Injections]

        [Inject]
        private ISnackbar Snackbar { get; set; }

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

        [Inject]
        private IStringLocalizer<AppStrings> L { get; set; }

        #endregion

        /// <summary>
        /// True while LoadList is waiting on the API, and cleared once Elements has been replaced.
        /// </summary>
        private bool _loading;
        string SearchEqualCoinName { get; set; } = "";
        string SearchCoinName { get; set; } = "";

        IEnumerable<ExchangeApi> ApiTypeList = new List<ExchangeApi>();

        protected override async Task OnInitializedAsync()
        {
            // Title and first load run before the first render finishes, so the page opens with
            // the list already requested.
            base.OnInitialized();
            LayoutService.UpdateTitle(L["MT5_Trading_Symbols"]);
            await LoadList();
        }

        private async Task GoMT5SymbolImport()
        {
            // With forceLoad false, the import page opens through client-side routing without a
            // full page reload.
            Nav.NavigateTo("/mt5symbolimport", false);
        }

        IEnumerable<SymbolPair> Elements = new List<SymbolPair>();

        private async Task LoadList()
        {
            _loading = true;

            // Both search values start empty, so the first load sends empty CoinsName and
            // EqualCoinName filters.
            var response = await ApiService.GetAsync<SymbolPair[]>("/api/SymbolPairList", "ApiCode=mt5&CoinsName=" + SearchCoinName + "&EqualCoinName=" + SearchEqualCoinName);
            if (response.Success)
            {
                // A successful response with null Data becomes an empty array, so Elements is
                // never null.
                Elements = response.Data ?? Array.Empty<SymbolPair>();
            }
            else
            {
                Elements = new List<SymbolPair>();
                // The server's message is shown when present; a null or empty message falls back
                // to the localized load-failure text.
                Snackbar.Add(string.IsNullOrEmpty(response.Message) ? L["Failed_to_load_data_s"] : response.Message, Severity.Error);
            }
            _loading = false;
            // Re-renders with the new list and the loading flag cleared.
            StateHasChanged();
        }
    }
}
