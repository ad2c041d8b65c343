/*
 * Lists the trading symbol pairs of one exchange behind the protected page route. On first render
 * it sets the layout title and fetches the exchange list that the user picks from. LoadList then
 * needs a chosen exchange code and sends it, together with the two coin-name filters, to the
 * symbol-pair endpoint. It replaces Elements with the result and toggles _loading around the
 * request.
 */
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Pages;

[Route("/tradingsymbols")]
public partial class TradingSymbols : ProtectedPageBase
{
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IPreferenceService PreferenceService { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ApiService ApiService { get; set; } = null!;
    [Inject] private DataService DataService { get; set; } = null!;
    [Inject] private AuthService AuthService { get; set; } = null!;
    [Inject] private LayoutService LayoutService { get; set; } = null!;
    [Inject] private AppState State { get; set; } = null!;
    [Inject] private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    private string SearchApiCode { get; set; } = "";
    private string SearchEqualCoinName { get; set; } = "";
    private string SearchCoinName { get; set; } = "";
    private IEnumerable<ExchangeApi> ApiTypeList = new List<ExchangeApi>();
    private IEnumerable<SymbolPair> Elements = new List<SymbolPair>();
    private bool _loading;

    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
        LayoutService.UpdateTitle(L["Trading_Symbols"]);
        await GetApiTypeList();
    }

    private async Task GetApiTypeList()
    {
        // Any failed result leaves an empty list, and a successful but null payload also becomes
        // an empty array, so ApiTypeList is never null.
        var result = await ApiService.GetAsync<ExchangeApi[]>("/api/ApiTypeList", "ApiType=-1");
        if (result.Success)
            ApiTypeList = result.Data ?? [];
        else
            ApiTypeList = new List<ExchangeApi>();
        StateHasChanged();
    }

    private async Task LoadList()
    {
        // Without an exchange code no request is made; the user gets an error snackbar instead.
        if (string.IsNullOrEmpty(SearchApiCode))
        {
            Snackbar.Add(L["Please_select_an_exchange"], Severity.Error);
            return;
        }
        _loading = true;
        // Empty coin-name filters are still sent, as empty query parameters.
        var result = await ApiService.GetAsync<SymbolPair[]>("/api/SymbolPairList",
            $"ApiCode={SearchApiCode}&CoinsName={SearchCoinName}&EqualCoinName={SearchEqualCoinName}");
        if (result.Success)
            Elements = result.Data ?? [];
        else
        {
            Elements = new List<SymbolPair>();
            // A message returned by the server is shown in preference to the localized fallback
            // text.
            Snackbar.Add(string.IsNullOrEmpty(result.Message) ? L["Failed_to_load_data_s"] : result.Message, Severity.Error);
        }
        _loading = false;
        // A re-render is requested explicitly so the cleared loading state and the new rows
        // appear.
        StateHasChanged();
    }
}
