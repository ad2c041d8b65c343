/*
 * Runs the bulk actions and helper dialogs of the spot rule list page. Each bulk action (clear
 * cumulative profit, pause, stop, start, clear or assign coordinator, switch template) follows one
 * path. It refuses an empty selection, shows one or two MudBlazor dialogs, reads the selected GIDs
 * again and posts them to a server endpoint through ApiService. It then shows the server's message
 * or a localized fallback in the snackbar, clears the selection on success and re-renders. The
 * other methods load the sort list and the API accounts for the search filters, open a K-line
 * chart or the position import dialog, and reload the rule list every two seconds until Dispose
 * cancels _cts.
 */
using Blazored.LocalStorage;
using CaltaZa.Components.Dialogs;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Globalization;

namespace CaltaZa.Components.Pages.spot;

public partial class SpotRuleList: ProtectedPageBase, IDisposable
{

    [Inject]
    private ISnackbar Snackbar { get; set; }
    
    
    [Inject]
    private IPreferenceService PreferenceService { get; set; } = default!;
    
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
    private LayoutService  LayoutService { get; set; }
    
    [Inject]
    private AppState State { get; set; }

    [Inject]
    private ILocalStorageService LocalStorage { get; set; }
    
    /// <summary>
    /// Supplies all user-facing text. The indexer returns a LocalizedString: dialog parameters call
    /// ToString() on it, while Snackbar.Add and the string locals rely on its implicit conversion
    /// to string.
    /// </summary>
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;

    
    /// <summary>
    /// Asks for confirmation, then posts the selected rule GIDs as a string array to the
    /// cumulative-profit endpoint with an empty query string.
    /// </summary>
    private async Task ClearCumulativeProfit()
    {
        // The check runs before any dialog opens, so the user is never asked to confirm an action
        // on no rules.
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
            return;
        }
        
        var confirmParams = new DialogParameters
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };

        var confirmOptions = new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true, Position = DialogPosition.Center, CloseOnEscapeKey = true };
        // Awaiting Result suspends the method until the dialog closes. A null result, or a
        // canceled one (Escape or the dialog's own cancel), ends the method with no request.
        var confirmDialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), confirmParams, confirmOptions);
        var confirmResult = await confirmDialog.Result;

        if (confirmResult is not null && !confirmResult.Canceled)
        {
            // The selection is read again after the dialog closes, so the request uses the rules
            // selected at the moment of confirmation, and an empty selection is refused a second
            // time.
            IEnumerable<string> SelectedGIDs = GetSelectedItemsGID();
            if (SelectedGIDs.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }
            
            // The second argument carries the query string, which is empty here, and the GIDs go
            // in the request body.
            var apiResponse = await ApiService.PostAsync<string[], ApiResponse<string>>("/api/SpotClearCumulativeProfit", "", SelectedGIDs.ToArray());
            if (apiResponse.Success)
            {
                // A message from the server takes precedence, and the localized text is used only
                // when Message is null.
                Snackbar.Add( apiResponse.Message ?? L["Action_Successful"], Severity.Info);
                // On success the selection is cleared, so the next action cannot resend the same
                // rules by accident. On failure the selection is kept, so the user can retry.
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(apiResponse.Message ?? L["Unknown_Error"], Severity.Error);
            }
            // Re-renders so the cleared check boxes show after the awaited calls.
            StateHasChanged();
        }
        
    }

    /// <summary>
    /// Uses the same confirm-and-post flow, sending SuspendOption unchanged in the query. For
    /// example, 2 becomes "SuspendOption=2". The caller and the server decide what each value
    /// means.
    /// </summary>
    private async Task PauseRule(int SuspendOption)
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
            return;
        }
        
        var confirmParams = new DialogParameters
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };

        var confirmOptions = new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true, Position = DialogPosition.Center, CloseOnEscapeKey = true };
        var confirmDialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), confirmParams, confirmOptions);
        var confirmResult = await confirmDialog.Result;

        if (confirmResult is not null && !confirmResult.Canceled)
        {
            IEnumerable<string> SelectedGIDs = GetSelectedItemsGID();
            if (SelectedGIDs.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }
            
            var apiResponse = await ApiService.PostAsync<string[], ApiResponse<string>>("/api/PauseSpotRule", "SuspendOption="+SuspendOption, SelectedGIDs.ToArray());
            if (apiResponse.Success)
            {
                Snackbar.Add( apiResponse.Message ?? L["Action_Successful"], Severity.Info);
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(apiResponse.Message ?? L["Unknown_Error"], Severity.Error);
            }
            StateHasChanged();
            
        }
    }

    /// <summary>
    /// Uses the same flow as ClearCumulativeProfit, posting the selected GIDs to the stop endpoint
    /// with no query.
    /// </summary>
    private async Task StopRule()
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
            return;
        }
        
        var confirmParams = new DialogParameters
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };

        var confirmOptions = new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true, Position = DialogPosition.Center, CloseOnEscapeKey = true };
        var confirmDialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), confirmParams, confirmOptions);
        var confirmResult = await confirmDialog.Result;

        if (confirmResult is not null && !confirmResult.Canceled)
        {
            IEnumerable<string> SelectedGIDs = GetSelectedItemsGID();
            if (SelectedGIDs.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }
            
            var apiResponse = await ApiService.PostAsync<string[], ApiResponse<string>>("/api/StopSpotRule", "", SelectedGIDs.ToArray());
            if (apiResponse.Success)
            {
                Snackbar.Add( apiResponse.Message ?? L["Action_Successful"], Severity.Info);
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(apiResponse.Message ?? L["Unknown_Error"], Severity.Error);
            }
            StateHasChanged();
            
        }
    }

    /// <summary>
    /// Uses the same flow as StopRule, posting to the start endpoint.
    /// </summary>
    private async Task StartRule()
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
            return;
        }
        
        var confirmParams = new DialogParameters
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };

        var confirmOptions = new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true, Position = DialogPosition.Center, CloseOnEscapeKey = true };
        var confirmDialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), confirmParams, confirmOptions);
        var confirmResult = await confirmDialog.Result;

        if (confirmResult is not null && !confirmResult.Canceled)
        {
            IEnumerable<string> SelectedGIDs = GetSelectedItemsGID();
            if (SelectedGIDs.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }
            
            var apiResponse = await ApiService.PostAsync<string[], ApiResponse<string>>("/api/StartSpotRule", "", SelectedGIDs.ToArray());
            if (apiResponse.Success)
            {
                Snackbar.Add( apiResponse.Message ?? L["Action_Successful"], Severity.Info);
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(apiResponse.Message ?? L["Unknown_Error"], Severity.Error);
            }
            StateHasChanged();
        }
    }
    
    
    /// <summary>
    /// Uses the same confirm-and-post flow, sending the GIDs as a List&lt;string&gt; to the
    /// clear-coordinator endpoint.
    /// </summary>
    private async Task ClearCoor()
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
            return;
        }
        
        var confirmParams = new DialogParameters
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };

        var confirmOptions = new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true, Position = DialogPosition.Center, CloseOnEscapeKey = true };
        var confirmDialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), confirmParams, confirmOptions);
        var confirmResult = await confirmDialog.Result;

        if (confirmResult is not null && !confirmResult.Canceled && confirmResult.Data is not null)
        {
            List<string> SelectedGIDs = GetSelectedItemsGID();
            if (SelectedGIDs.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }
            
            var apiResponse = await ApiService.PostAsync<List<string>, ApiResponse<string>>("/api/SpotClearCoordinator", "", SelectedGIDs);
            if (apiResponse.Success)
            {
                Snackbar.Add( apiResponse.Message ?? L["Action_Successful"], Severity.Info);
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(apiResponse.Message ?? L["Unknown_Error"], Severity.Error);
            }
            StateHasChanged();
        }
    }
    
    /// <summary>
    /// Runs two dialogs in order. The first picks a coordinator and the second confirms. Only then
    /// are the selected rules posted with that coordinator's GID.
    /// </summary>
    private async Task SelectCoor()
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
            return;
        }
        
        string ActionName = L["Assign_Coordinator"];
        
        var dialogParameters = new DialogParameters
        {
            { "ActionName", ActionName },
            { "CoorType", "spot" }
        };
        
        // With no header, no backdrop close and no Escape close, the picker can only be closed
        // through its own controls.
        var options = new DialogOptions
        {
            NoHeader = true,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            MaxWidth = MaxWidth.Small,
            FullWidth = true
        }; 

        var dialog = await DialogService.ShowAsync<SelectCoordinatorDialog>("", dialogParameters, options);
        var result = await dialog.Result;
        
        if (result is not null && !result.Canceled && result.Data is not null)
        {
            // The cast assumes the picker returns a CoordinatorInfo; any other type of Data throws
            // InvalidCastException. A null or empty GID is rejected before the confirmation dialog
            // opens.
            CoordinatorInfo coordinator = (CoordinatorInfo) result.Data;
            if (coordinator == null || coordinator.GID == null || coordinator.GID=="")
            {
                Snackbar.Add(L["Coordinator_not_found"], Severity.Warning);
                return;
            }
            
            var confirmParams = new DialogParameters
            {
                { "ContentText", L["Confirm_the_action"].ToString() },
                { "ButtonText", L["Confirm"].ToString() },
                { "Color", Color.Primary }
            };
            var confirmOptions = new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true, Position = DialogPosition.Center, CloseOnEscapeKey = true };
            var confirmDialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), confirmParams, confirmOptions);
            var confirmResult = await confirmDialog.Result;
            
            if (confirmResult is not null && !confirmResult.Canceled && confirmResult.Data is not null)
            {
                // The selection is read again after both dialogs, for the same reason as in the
                // other actions.
                List<string> SelectedGIDs = GetSelectedItemsGID();
                if (SelectedGIDs.Count() <= 0)
                {
                    Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                    return;
                }
                
                // coordinator.GID is appended to the query without escaping.
                var apiResponse = await ApiService.PostAsync<List<string>, ApiResponse<string>>("/api/SpotAssignCoordinator", "CoorType=spot&GID="+coordinator.GID, SelectedGIDs);
                if (apiResponse.Success)
                {
                    Snackbar.Add( apiResponse.Message ?? L["Action_Successful"], Severity.Info);
                    ToggleAllSelection(false);
                }
                else
                {
                    Snackbar.Add(apiResponse.Message ?? L["Unknown_Error"], Severity.Error);
                }
                StateHasChanged();
            }    
        }
        
    }
    
    /// <summary>
    /// Picks a spot template, then asks through a two-button confirmation how the switch should be
    /// applied. It then posts one SwitchTplRequest holding the selected GIDs, the template GID and
    /// the chosen option.
    /// </summary>
    private async Task SwitchTemplate()
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
            return;
        }
        
        string ActionName = L["Select_Spot_Template"];
        
        var dialogParameters = new DialogParameters
        {
            { "ActionName", ActionName }
        };
        
        var options = new DialogOptions
        {
            NoHeader = true,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            MaxWidth = MaxWidth.Small,
            FullWidth = true
        }; 

        var dialog = await DialogService.ShowAsync<SelectSpotTplDialog>("", dialogParameters, options);
        var result = await dialog.Result;
        
        if (result is not null && !result.Canceled && result.Data is not null)
        {
            // As with the coordinator picker, Data must be a SpotTemplate. A missing or empty
            // template GID stops the action with a warning.
            SpotTemplate tpl = (SpotTemplate) result.Data;
            if (tpl == null || tpl.GID == null || tpl.GID=="")
            {
                Snackbar.Add(L["Template_not_found"], Severity.Warning);
                return;
            }
            
            // The confirmation dialog has two confirm buttons. The one the user presses comes back
            // as Data, and a plain cancel ends the action.
            var confirmParams = new DialogParameters
            {
                { "ContentText", L["Confirm_Switching_Note_Opening_direction_will_not_be_applied"].ToString() },
                { "ButtonKeepAmtText", L["OK_incl_Qty"].ToString() },
                { "ButtonNoneKeepText", L["OK_excl_Qty"].ToString() },
                { "ColorKeepAmt", Color.Primary },
                { "ColorNoneKeep", Color.Secondary }
            };
            var confirmOptions = new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = false, Position = DialogPosition.Center, CloseOnEscapeKey = true };
            
            IDialogReference confirmDialog = await DialogService.ShowAsync<SwitchTplConfirmDialog>(L["Confirm"].ToString(), confirmParams, confirmOptions);
            var confirmResult = await confirmDialog.Result;
            
            if (confirmResult is not null && !confirmResult.Canceled && confirmResult.Data is not null)
            {
                // Data is unboxed to int, so the dialog must return a boxed int. Any other type
                // throws InvalidCastException here.
                int InheritOption=(int) confirmResult.Data;

                List<string> SelectedGIDs = GetSelectedItemsGID();
                if (SelectedGIDs.Count() <= 0)
                {
                    Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                    return;
                }
                
                // Unlike the other actions, everything goes in the request body and the query
                // string stays empty.
                SwitchTplRequest req=new SwitchTplRequest(SelectedGIDs.ToArray(), tpl.GID, 
                InheritOption);
                
                var apiResponse = await ApiService.PostAsync<SwitchTplRequest, ApiResponse<string>>("/api/SwitchSpotTpl", "", req);
                if (apiResponse.Success)
                {
                    Snackbar.Add( apiResponse.Message ?? L["Action_Successful"], Severity.Info);
                    ToggleAllSelection(false);
                }
                else
                {
                    Snackbar.Add(apiResponse.Message ?? L["Unknown_Error"], Severity.Error);
                }
                StateHasChanged();
            }    
            
            
            
        }
        
    }
    
    
    /// <summary>
    /// Loads the sort options for the list. A failed call leaves an empty list rather than keeping
    /// the previous one.
    /// </summary>
    private async Task GetSpotSortList()
    {
        var apiResponse = await ApiService.GetAsync<string[]>("/api/SpotSortList", "");
        if (apiResponse.Success)
        {
            SortList = apiResponse.Data ?? Array.Empty<string>();
        }
        else
        {
            SortList = new List<string>();
        }
        StateHasChanged();
    }

    /// <summary>
    /// Handles a change of the API type filter by reloading the matching API accounts, or clearing
    /// them when no API code is chosen.
    /// </summary>
    private async Task OnApiTypeChanged(string apicode)
    {
        // The account filter is cleared on every path, because an account picked under the
        // previous API code would not match the new one.
        SearchAccountGID="";

        if (!string.IsNullOrEmpty(apicode))
        {
            SearchApiCode = apicode;
            // The API code is sent as the ApiCode query value. A failed call yields an empty
            // account list.
            var apiResponse = await ApiService.GetAsync<ApiAccount[]>("/api/ApiList", "ApiCode="+apicode);
            if (apiResponse.Success)
            {
                ApiAccountList = apiResponse.Data ?? Array.Empty<ApiAccount>();
            }
            else
            {
                ApiAccountList = new List<ApiAccount>();
            }
        }
        else
        {
            // An empty code resets both the filter and the account list without calling the
            // server.
            SearchApiCode = "";
            ApiAccountList = Array.Empty<ApiAccount>();
        }
        StateHasChanged();
    }
    
    /// <summary>
    /// Reloads the rule list every two seconds. The using declaration disposes the timer when the
    /// method returns.
    /// </summary>
    private async Task StartPollingLoop()
    {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(2));
        // Canceling _cts makes WaitForNextTickAsync throw OperationCanceledException. The empty
        // catch turns that into a quiet return, which ends the loop.
        try
        {
            // Each LoadRuleList call is awaited before the next wait begins, so reloads never
            // overlap. PeriodicTimer buffers at most one missed tick, so a slow reload is followed
            // by at most one immediate reload.
            while (await timer.WaitForNextTickAsync(_cts.Token))
            {
                await LoadRuleList();
            }
        }
        catch
        {
        }
    }
    
    /// <summary>
    /// Opens the K-line chart for a rule. The price precision passed to the chart is the larger
    /// number of significant decimals found in the rule's current price and check-point price.
    /// </summary>
    private async Task OpenKlineChart(SpotRule rule) {
        decimal currentPrice = rule.CurrentPrice;
        decimal checkPointPrice = rule.CheckPointPrice;
        // 16 is kept only when both prices are zero and no decimals can be counted.
        int pricePrecision = 16;
        if (currentPrice != 0 || checkPointPrice != 0)
        {
            int currentPricePrecision = 0;
            if (currentPrice != 0)
            {
                // The "#" digits drop trailing zeros, so only significant decimals are counted.
                // For example, 0.012300 becomes "0.0123", giving 4. The invariant culture keeps
                // "." as the decimal separator whatever the user's culture is.
                string currentPriceStr = currentPrice.ToString("0.############################", CultureInfo.InvariantCulture);
                int index = currentPriceStr.IndexOf(".");
                if (index != -1) {
                    // The count is the number of characters after the point. A price with no
                    // point, such as 25, gives 0.
                    currentPricePrecision = currentPriceStr.Length - index - 1;
                } else {
                    currentPricePrecision = 0;
                }
            }

            int checkPointPricePrecision = 0;
            if (checkPointPrice != 0)
            {
                // Same formatting as the current price, so both counts use the same rules.
                string checkPointPriceStr = checkPointPrice.ToString("0.############################", CultureInfo.InvariantCulture);
                int index = checkPointPriceStr.IndexOf(".");
                if (index != -1) {
                    checkPointPricePrecision = checkPointPriceStr.Length - index - 1;
                } else {
                    checkPointPricePrecision = 0;
                }
            }

            // The larger count wins. For example, a current price of 0.0123 (4 decimals) and a
            // check-point price of 1.5 (1 decimal) give a precision of 4.
            if (currentPricePrecision > checkPointPricePrecision)
            {
                pricePrecision = currentPricePrecision;
            }
            else
            {
                pricePrecision = checkPointPricePrecision;
            }
        }

        var contractId = $"{rule.ApiCode}_{rule.CoinsName}_{rule.EqualCoinName}";

        // SettleCoinName receives the same value as EqualCoinName.
        var dialogParameters = new DialogParameters
        {
            { "ApiCode", rule.ApiCode },
            { "CoinName", rule.CoinsName },
            { "EqualCoinName", rule.EqualCoinName },
            { "SettleCoinName", rule.EqualCoinName },
            { "MarketType", 1 },
            { "ApiName", rule.ApiName },
            { "ChartContainerId", "talletor-kline-chart" },
            { "PricePrecision", pricePrecision }
        };
        
        var options = new DialogOptions
        {
            NoHeader = true,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            MaxWidth = MaxWidth.ExtraLarge,
            FullWidth = true
        };

        // The method waits until the user closes the chart dialog.
        var dialog = await DialogService.ShowAsync<KLineChartDialog>("", dialogParameters, options);
        var result = await dialog.Result;
    }

    /// <summary>
    /// Opens the dialog that imports positions from the older version. The method returns once that
    /// dialog closes.
    /// </summary>
    private async Task OpenImportOldVerPosDialog()
    {
        // The dialog's ActionType picks the template list and the endpoint: this page imports spot
        // positions.
        var dialogParameters = new DialogParameters
        {
            { "ActionType", "spot" }
        };
        
        // Unlike the other pickers, this dialog shows its header.
        var options = new DialogOptions
        {
            NoHeader = false,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            MaxWidth = MaxWidth.Small,
            FullWidth = true
        }; 

        var dialog = await DialogService.ShowAsync<ImportPosFromOldVer>("", dialogParameters, options);
        var result = await dialog.Result;
    }



    /// <summary>
    /// Stops the polling loop and frees the cancellation source when the page is removed.
    /// </summary>
    public void Dispose()
    {
        if (_cts != null)
        {
            // Cancel runs before Dispose so that the polling loop sees the cancellation. _cts is
            // not set to null, so a second Dispose call would call Cancel on a disposed source and
            // get ObjectDisposedException. The catch absorbs that exception, and disposing the
            // source again does no harm.
            try{ _cts.Cancel(); }catch{ }
            finally { _cts.Dispose(); }
        }
    }
    
}
