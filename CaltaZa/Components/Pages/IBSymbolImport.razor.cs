/*
 * Searches instruments by name through the API and lets the user add one after confirming.
 * LoadList fills Elements with matching SymbolPair entries, setting _loading during the request.
 * SelectSymbol shows a confirmation dialog and posts the pair to the save endpoint only when the
 * user confirms, then reports the outcome in a snackbar.
 */
using CaltaZa.Components.Dialogs;
using CaltaZa.DTO;
using CaltaZa.Extensions;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace CaltaZa.Components.Pages;

/// <summary>
/// IB合约搜索导入页
/// </summary>
[Route("/ibsymbolimport")]
public partial class IBSymbolImport : ProtectedPageBase
{
    /// <summary>
    /// True while a search request is running.
    /// </summary>
    bool _loading;
    
    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
        LayoutService.UpdateTitle(L["Add_IBKR_Instrument"]);
    }

    private async Task LoadList()
    {
        // An empty search name stops here, before any request is sent.
        if (string.IsNullOrEmpty(SearchCoinName))
        {
            Snackbar.Add(L["Please_select_a_instrument"], Severity.Error);
            return;
        }

        _loading = true;
        var response = await ApiService.GetAsync<SymbolPair[]>("/api/IBSymbolQuery", "CoinsName=" + SearchCoinName);
        
        if (response.Success)
        {
            // Null data on success becomes an empty array, so Elements is never null.
            Elements = response.Data ?? Array.Empty<SymbolPair>();
        }
        else
        {
            Elements = new List<SymbolPair>();
            // The server's message is shown when present; otherwise a localized fallback is used.
            Snackbar.Add(string.IsNullOrEmpty(response.Message) ? L["Failed_to_load_data_s"] : response.Message, Severity.Error);
        }
        _loading = false;
        // Explicit re-render so the new list and the cleared loading flag appear.
        StateHasChanged();
    }

    private async Task SelectSymbol(SymbolPair symbol)
    {
        if (symbol == null) return;
        
        // 弹窗确认
        var parameters = new DialogParameters
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };

        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.Large,
            FullWidth = true,
            Position = DialogPosition.Center,
            CloseOnEscapeKey = true
        };

        // The inner await opens the dialog; the outer await waits on its Result, which completes
        // when the dialog closes.
        var result = await (await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), parameters, options)).Result;
        // A null or canceled result skips saving.
        if (result != null && !result.Canceled)
        {
            var response = await ApiService.PostAsync<SymbolPair, ApiResponse<string>>("/api/IBSymbolAddSave","", symbol);
            if (response.Success)
            {
                Snackbar.Add(L["Action_Successful"], Severity.Success);
            }
            else
            {
                // The server message, or the localized unknown-error text, fills the format
                // argument.
                Snackbar.Add(L["Save_failed", response.Message ?? L["Unknown_Error"]], Severity.Error);
            }
        }
    }
}
