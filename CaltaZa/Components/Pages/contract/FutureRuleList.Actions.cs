/*
 * Runs the bulk actions of the future-rule list page, plus its filters, polling, chart and import
 * dialogs. Each bulk action checks the current selection, opens one or two MudBlazor dialogs,
 * reads the selected rule GIDs through GetSelectedItemsGID, posts them to an /api endpoint through
 * ApiService and shows the reply in a snackbar. On success it clears every checkbox with
 * ToggleAllSelection(false), and it re-renders in either case. The filter handlers fill SortList
 * and ApiAccountList. StartPollingLoop reloads the list until _cts is cancelled, and Dispose
 * cancels and releases _cts.
 */
using CaltaZa.Components.Dialogs;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Globalization;

namespace CaltaZa.Components.Pages.contract;

public partial class FutureRuleList : ProtectedPageBase, IDisposable
{
    /// <summary>
    /// Stops the selected rules after the user confirms. The selection is checked before the dialog
    /// so the dialog never opens with nothing selected. The GIDs are read again after the dialog,
    /// so the request carries the selection as it stands when the user confirms.
    /// </summary>
    private async Task StopRule()
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
            return;
        }

        var parameters = new DialogParameters
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };

        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.Small,
            FullWidth = true,
            Position = DialogPosition.Center,
            CloseOnEscapeKey = true
        };

        var dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(),
            parameters, options);
        var result = await dialog.Result;

        // Nothing happens when the dialog is dismissed or cancelled. The braces that follow are a
        // plain scope, not the body of this if, so they run only after a confirmation.
        if (result == null || result.Canceled) return;
        {
            var list = GetSelectedItemsGID();

            if (list.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }

            // The second argument of PostAsync carries the query string, which is empty here. The
            // rule GIDs go in the body as a string array.
            var resp = await ApiService.PostAsync<string[], ApiResponse<string>>(
                "/api/StopFutureRule", "", list.ToArray());
            if (resp.Success)
            {
                // The server's message is shown when it is not null. The localized text is used
                // only when Message is null, so an empty message shows an empty snackbar.
                Snackbar.Add(resp.Message ?? L["Action_Successful"],
                    Severity.Info);
                //清空所有选择框
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(resp.Message ?? L["Unknown_Error"],
                    Severity.Error);
            }

            // Runs after both success and failure, because the snackbar and any cleared selection
            // have to be rendered either way.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Starts the selected rules. It follows the same selection, confirm, post and clear sequence
    /// as StopRule, but posts to /api/StartFutureRule.
    /// </summary>
    private async Task StartRule()
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
            return;
        }

        var parameters = new DialogParameters
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };

        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.Small,
            FullWidth = true,
            Position = DialogPosition.Center,
            CloseOnEscapeKey = true
        };

        var dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(),
            parameters, options);
        var result = await dialog.Result;

        if (result == null || result.Canceled) return;

        {
            var list = GetSelectedItemsGID();

            if (list.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }

            var resp = await ApiService.PostAsync<string[], ApiResponse<string>>(
                "/api/StartFutureRule", "", list.ToArray());
            if (resp.Success)
            {
                Snackbar.Add(resp.Message ?? L["Action_Successful"],
                    Severity.Info);
                //清空所有选择框
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(resp.Message ?? L["Unknown_Error"],
                    Severity.Error);
            }

            StateHasChanged();
        }
    }

    /// <summary>
    /// Clears the coordinator of the selected rules. Unlike Stop and Start, it also needs the
    /// confirm dialog to return non-null Data, so a confirmation without data ends silently.
    /// </summary>
    private async Task ClearCoor()
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
            return;
        }

        var parameters = new DialogParameters
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };

        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.Small,
            FullWidth = true,
            Position = DialogPosition.Center,
            CloseOnEscapeKey = true
        };

        var dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(),
            parameters, options);
        var result = await dialog.Result;

        if (result == null || result.Canceled || result.Data == null) return;
        {
            var list = GetSelectedItemsGID();

            if (list.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }

            // The GIDs are posted as the List itself rather than copied into an array.
            var resp = await ApiService.PostAsync<List<string>, ApiResponse<string>>(
                "/api/FutureClearCoordinator", "", list);
            if (resp.Success)
            {
                Snackbar.Add(resp.Message ?? L["Action_Successful"],
                    Severity.Info);
                //清空所有选择框
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(resp.Message ?? L["Unknown_Error"],
                    Severity.Error);
            }

            StateHasChanged();
        }
    }

    /// <summary>
    /// Assigns a coordinator in two dialogs in a row. The first picks a coordinator of type
    /// "future", the second confirms. The coordinator is fixed before the confirm dialog opens, so
    /// cancelling the confirmation discards the choice.
    /// </summary>
    private async Task SelectCoor()
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
            return;
        }

        string actionName = L["Assign_Coordinator"];

        var selectParameters = new DialogParameters
        {
            { "ActionName", actionName },
            { "CoorType", "future" }
        };

        // With no header, backdrop clicks ignored and Escape disabled, the picker can only be
        // closed by its own buttons. Those buttons decide Canceled and Data.
        var selectOptions = new DialogOptions
        {
            NoHeader = true,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            MaxWidth = MaxWidth.Small,
            FullWidth = true
        };

        var selectDialog = await DialogService.ShowAsync<SelectCoordinatorDialog>("", selectParameters, selectOptions);
        var selectResult = await selectDialog.Result;
        if (selectResult == null || selectResult.Canceled || selectResult.Data == null) return;

        // This direct cast throws InvalidCastException if the picker returns Data of any other
        // type. A coordinator with an empty GID is turned away with a warning before anything is
        // posted.
        var coordinator = (CoordinatorInfo)selectResult.Data;
        if (coordinator == null || string.IsNullOrEmpty(coordinator.GID))
        {
            Snackbar.Add(L["Coordinator_not_found"], Severity.Warning);
            return;
        }

        var parameters = new DialogParameters
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };

        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.Small,
            FullWidth = true,
            Position = DialogPosition.Center,
            CloseOnEscapeKey = true
        };

        var dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(),
            parameters, options);
        var result = await dialog.Result;

        if (result == null || result.Canceled || result.Data == null) return;
        {
            var list = GetSelectedItemsGID();

            if (list.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }

            // The coordinator type and GID travel in the query string, and the selected rule GIDs
            // travel in the body.
            var resp = await ApiService.PostAsync<List<string>, ApiResponse<string>>(
                "/api/FutureAssignCoordinator",
                "CoorType=future&GID=" + coordinator.GID, list);
            if (resp.Success)
            {
                Snackbar.Add(resp.Message ?? L["Action_Successful"],
                    Severity.Info);
                //清空所有选择框
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(resp.Message ?? L["Unknown_Error"],
                    Severity.Error);
            }

            StateHasChanged();
        }
    }

    /// <summary>
    /// Moves the selected rules to another contract template. A template is picked first, then
    /// SwitchTplConfirmDialog asks whether the quantity is carried over, and the two answers are
    /// sent together.
    /// </summary>
    private async Task SwitchTemplate()
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
            return;
        }

        string actionName = L["Select_Contract_Template"];

        var selectParameters = new DialogParameters
        {
            { "ActionName", actionName }
        };

        var selectOptions = new DialogOptions
        {
            NoHeader = true,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            MaxWidth = MaxWidth.Small,
            FullWidth = true
        };

        var selectDialog = await DialogService.ShowAsync<SelectFutureTplDialog>("", selectParameters, selectOptions);
        var selectResult = await selectDialog.Result;
        if (selectResult == null || selectResult.Canceled || selectResult.Data == null) return;

        var tpl = (FutureTemplate)selectResult.Data;
        if (tpl == null || string.IsNullOrEmpty(tpl.GID))
        {
            Snackbar.Add(L["Template_not_found"], Severity.Warning);
            return;
        }

        // This dialog has two confirm buttons, one that includes quantity and one that excludes
        // it. Its Data becomes noneKeepAmt below.
        var parameters = new DialogParameters
        {
            { "ContentText", L["Confirm_Switching_Note_Opening_direction_will_not_be_applied"].ToString() },
            { "ButtonKeepAmtText", L["OK_incl_Qty"].ToString() },
            { "ButtonNoneKeepText", L["OK_excl_Qty"].ToString() },
            { "ColorKeepAmt", Color.Primary },
            { "ColorNoneKeep", Color.Secondary }
        };

        // FullWidth is false here, unlike the other confirm dialogs, so this dialog sizes to its
        // two-button content.
        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.Small,
            FullWidth = false,
            Position = DialogPosition.Center,
            CloseOnEscapeKey = true
        };

        var dialog =
            await DialogService.ShowAsync<SwitchTplConfirmDialog>(L["Confirm"].ToString(), parameters,
                options);
        var result = await dialog.Result;

        if (result == null || result.Canceled || result.Data == null) return;

        {
            // The confirm dialog returns an int that tells the server whether to carry the
            // quantity over to the new template. It is passed through as noneKeepAmt
            // unchanged.
            int noneKeepAmt = (int)result.Data;

            var list = GetSelectedItemsGID();

            if (list.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }

            // The request bundles the selected rule GIDs, the chosen template GID and the quantity
            // flag. Together these are everything the server receives for the switch.
            SwitchTplRequest reqData = new SwitchTplRequest(list.ToArray(), tpl.GID, noneKeepAmt);

            var resp = await ApiService.PostAsync<SwitchTplRequest, ApiResponse<string>>(
                "/api/SwitchFutureTpl", "", reqData);
            if (resp.Success)
            {
                Snackbar.Add(resp.Message ?? L["Action_Successful"],
                    Severity.Info);
                //清空所有选择框
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(resp.Message ?? L["Unknown_Error"],
                    Severity.Error);
            }

            StateHasChanged();
        }
    }

    /// <summary>
    /// Loads the sort options for the list. A failed request leaves an empty list instead of the
    /// old options, so stale entries are never shown.
    /// </summary>
    private async Task GetFutureSortList()
    {
        var resp = await ApiService.GetAsync<string[]>(
            "/api/FutureSortList", "");
        if (resp.Success)
        {
            SortList = resp.Data ?? [];
        }
        else
        {
            SortList = new List<string>();
        }

        StateHasChanged();
    }

    /// <summary>
    /// Handles a change of API type in the search filter. The account filter is always reset first,
    /// because an account from the previous type would not match the new account list. An empty
    /// code clears the type and the list without calling the server.
    /// </summary>
    private async Task OnApiTypeChanged(string apicode)
    {
        SearchAccountGID = "";

        if (!string.IsNullOrEmpty(apicode))
        {
            SearchApiCode = apicode;

            // The code is appended unchanged to the query, and the accounts returned become the
            // choices for the account filter.
            var resp = await ApiService.GetAsync<ApiAccount[]>("/api/ApiList",
                "ApiCode=" + apicode);
            if (resp.Success)
            {
                ApiAccountList = resp.Data ?? [];
            }
            else
            {
                ApiAccountList = new List<ApiAccount>();
            }
        }
        else
        {
            SearchApiCode = "";
            ApiAccountList = [];
        }

        StateHasChanged();
    }

    /// <summary>
    /// Reloads the rule list every 2 seconds until _cts is cancelled. PeriodicTimer never queues
    /// overlapping ticks, so a slow LoadList delays the next reload instead of running beside
    /// it. Cancelling throws out of WaitForNextTickAsync, and the catch ends the loop quietly.
    /// </summary>
    private async Task StartPollingLoop()
    {
        // The using disposes the timer when the loop ends, whether through cancellation or an
        // exception.
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(2));
        try
        {
            // A LoadList that throws also ends polling, because the catch takes every
            // exception, not only cancellation.
            while (await timer.WaitForNextTickAsync(_cts.Token))
            {
                await LoadList();
            }
        }
        catch
        {
            /* _cts cancelled */
        }
    }

    /// <summary>
    /// Opens the K-line chart for one rule. The price precision passed to the chart is the larger
    /// count of decimal places of the current and checkpoint prices. When both prices are zero it
    /// stays at 16.
    /// </summary>
    private async Task OpenKlineChart(FutureRule fr)
    {
        int pricePrecision = 16;
        if (fr.CurrentPrice != 0 || fr.CheckPointPrice != 0)
        {
            int currentPricePrecision = 0;
            int checkPointPricePrecision = 0;
            if (fr.CurrentPrice != 0)
            {
                // The optional # digits drop trailing zeros, and InvariantCulture makes '.' the
                // separator whatever the user's culture. For example, 0.0123 gives "0.0123": the
                // dot is at index 1 and the length is 6, so 6 - 1 - 1 = 4 places.
                string s = fr.CurrentPrice.ToString("0.############################", CultureInfo.InvariantCulture);
                int dotIndex = s.IndexOf('.');
                if (dotIndex != -1)
                {
                    currentPricePrecision = s.Length - dotIndex - 1;
                }
                else
                {
                    // A whole price such as 100 formats as "100" with no dot, so it counts as zero
                    // decimal places.
                    currentPricePrecision = 0;
                }
            }

            if (fr.CheckPointPrice != 0)
            {
                string s = fr.CheckPointPrice.ToString("0.############################", CultureInfo.InvariantCulture);
                int dotIndex = s.IndexOf('.');
                if (dotIndex != -1)
                {
                    checkPointPricePrecision = s.Length - dotIndex - 1;
                }
                else
                {
                    checkPointPricePrecision = 0;
                }
            }

            // If only one price is non-zero, the other keeps 0, so the non-zero price sets the
            // precision. For example, a current price of 0.0123 (4 places) and a checkpoint price
            // of 65000.5 (1 place) give 4.
            if (currentPricePrecision > checkPointPricePrecision)
            {
                pricePrecision = currentPricePrecision;
            }
            else
            {
                pricePrecision = checkPointPricePrecision;
            }
        }

        var parameters = new DialogParameters
        {
            { "ApiCode", fr.ApiCode },
            { "CoinName", fr.CoinsName },
            { "EqualCoinName", fr.EqualCoinName },
            { "SettleCoinName", fr.SettleCoin },
            { "MarketType", 1 },
            { "ApiName", fr.ApiName },
            { "ChartContainerId", "talletor-kline-chart" },
            { "PricePrecision", pricePrecision }
        };

        var options = new DialogOptions
        {
            NoHeader = true,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            MaxWidth = MaxWidth.ExtraExtraLarge,
            FullWidth = true
        };

        // Awaiting Result keeps this method pending until the chart dialog closes. The page does
        // nothing with the value it returns.
        var dialog = await DialogService.ShowAsync<KLineChartDialog>("", parameters, options);
        var result = await dialog.Result;
    }

    /// <summary>
    /// Opens the dialog that imports positions for futures, passing ActionType "future". The page
    /// takes no further action after it closes, whatever the result.
    /// </summary>
    private async Task OpenImportOldVerPosDialog()
    {
        var dialogParameters = new DialogParameters
        {
            { "ActionType", "future" }
        };

        var dialogOptions = new DialogOptions
        {
            NoHeader = false,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            MaxWidth = MaxWidth.Small,
            FullWidth = true
        };

        var dialog =
            await DialogService.ShowAsync<ImportPosFromOldVer>("", dialogParameters, dialogOptions);
        var result = await dialog.Result;

        if (result == null || result.Canceled) return;
    }

    /// <summary>
    /// Cancelling _cts makes WaitForNextTickAsync in StartPollingLoop throw, which ends the
    /// polling. Any exception from Cancel, such as one raised by a registered callback, is
    /// swallowed so the finally block still disposes the source.
    /// </summary>
    public void Dispose()
    {
        if (_cts != null)
        {
            try
            {
                _cts.Cancel();
            }
            catch
            {
                // ignored
            }
            finally
            {
                _cts.Dispose();
            }
        }
    }

    #region 注入类

    /// <summary>
    /// Blazor fills these properties after construction and before the lifecycle methods run, so
    /// they are not available in a constructor.
    /// </summary>
    [Inject] private ISnackbar Snackbar { get; set; }
    [Inject] private IPreferenceService PreferenceService { get; set; }
    [Inject] private IDialogService DialogService { get; set; }
    [Inject] private NavigationManager Nav { get; set; }
    [Inject] private ApiService ApiService { get; set; }
    [Inject] private DataService DataService { get; set; }
    [Inject] private AuthService AuthService { get; set; }
    [Inject] private LayoutService LayoutService { get; set; }
    [Inject] private AppState State { get; set; }
    [Inject] private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; }
    /// <summary>
    /// The localizer indexer returns LocalizedString values. These convert implicitly to string
    /// where a string variable is needed, and ToString is called where a dialog parameter takes the
    /// text.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; }

    #endregion
}
