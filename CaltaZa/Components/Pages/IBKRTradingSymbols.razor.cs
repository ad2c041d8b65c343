/*
 * Page that fetches a list of symbol pairs from the API when it opens and keeps them in Elements
 * for display. The two search strings become query values on each request, and a loading flag
 * brackets every fetch.
 */
using CaltaZa.Components.Pages;
using CaltaZa.DTO;
using CaltaZa.Languages;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace CaltaZa.Components.Pages;

[Route("/ibkrtradingsymbols")]
public partial class IBKRTradingSymbols : ProtectedPageBase
{
    /// <summary>
    /// Both search strings are concatenated into the query as entered, so an empty value is still
    /// sent as an empty parameter.
    /// </summary>
    private string SearchEqualCoinName { get; set; } = "";
    private string SearchCoinName { get; set; } = "";
    private IEnumerable<ExchangeApi> ApiTypeList = new List<ExchangeApi>();
    private IEnumerable<SymbolPair> Elements = new List<SymbolPair>();
    private bool _loading;

    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
        LayoutService.UpdateTitle(L["IBKR_Trading_Symbols"]);
        await LoadList();
    }

    private async Task GoIBSymbolImport()
    {
        Nav.NavigateTo("/ibsymbolimport");
    }

    private async Task LoadList()
    {
        _loading = true;

        var response = await ApiService.GetAsync<SymbolPair[]>(
            "/api/SymbolPairList",
            "ApiCode=ms&CoinsName=" + SearchCoinName + "&EqualCoinName=" + SearchEqualCoinName);

        if (response.Success)
        {
            // A null payload becomes an empty array, so Elements is never null after a successful
            // load.
            Elements = response.Data ?? [];
        }
        else
        {
            Elements = new List<SymbolPair>();
            // Falls back to the localized message when the server returns no message text.
            Snackbar.Add(string.IsNullOrEmpty(response.Message) ? L["Failed_to_load_data_s"] : response.Message, Severity.Error);
        }

        _loading = false;
        // Forces a re-render so the cleared loading flag and new rows appear.
        StateHasChanged();
    }
}
