/*
 * Code-behind for the spot rule list page: it loads exchange API types, categories and the
 * filtered rule list from the server, then lets the user select rules and run batch actions on
 * them. OnInitializedAsync runs the three loads in order before starting the polling loop.
 * LoadRuleList sorts rules on the client, adds up profit figures per equal-coin name, and rebuilds
 * the selection by GID so checked rows stay checked when a reload brings new objects. Every
 * selection helper locks ToggleSelectionLockHelper, and each batch action reads the selected GIDs
 * again after its dialog closes before it posts them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using CaltaZa.Components.Dialogs;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Pages.spot;


/// <summary>
/// 现货规则列表页面，负责加载并展示、处理所有现货交易规则
/// 包括规则的查看、修正K线、设置分类、强制平仓、开始、清除、导向持仓列表等操作
/// </summary>
[Route("/spot/spotrulelist")]
public partial class SpotRuleList : ProtectedPageBase, IDisposable
{
    /// <summary>
    /// Client-side sort mode used by LoadRuleList: 1–3 sort ascending and 4–6 descending by
    /// InvestAmt, PreProfitsAmt and ProfitsAmt. Any other value keeps the server's order.
    /// </summary>
    private int SortBy { get; set; }
    private bool _isSearchOpen = false;
    /// <summary>是否正在加载列表数据</summary>
    private bool isLoadingList = false;

    /// <summary>
    /// 组件初始化，加载页面标题、接口类型列表和初始数据列表
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Without a product type the page has nothing to query, so it goes to the root and none of
        // the loads or the polling loop start.
        base.OnInitialized();
        if (String.IsNullOrEmpty(ProductType))
        {
            Nav.NavigateTo("/", false);
            return;
        }
        if (ProductType == "garrovel_spot") LayoutService.UpdateTitle($"{L["Trade"]} - {L["Crypto_Spot"]}");
        else if (ProductType == "garrovel_mstock") LayoutService.UpdateTitle($"{L["Trade"]} - {L["IBKR"]}");
        else if (ProductType == "garrovel_astock") LayoutService.UpdateTitle($"{L["Trade"]} - {L["A_Shares"]}");

        else LayoutService.UpdateTitle($"{L["Trade"]} - {L["Spot"]}");

        // These awaits run one after another, so the API types and categories are in place before
        // the rule list renders. GetApiTypeList has no try/catch, so an exception from it stops
        // initialisation here.
        await this.GetApiTypeList();
        await this.GetSpotSortList();
        await this.LoadRuleList();
        StartPollingLoop();
    }

    /// <summary>
    /// 导航到现货持仓列表页面，并携带规则 GID、接口编码等参数
    /// </summary>
    /// <param name="item">要查看持仓的规则项</param>
    private async Task GoToPositionList(SpotRule item)
    {
        // The rule's GID, API code and both coin names travel as query parameters so the position
        // page can filter without fetching the rule again.
        Nav.NavigateTo($"/spot/spotpositionlist?RuleGID={item.GID}&ApiCode={item.ApiCode}&CoinName={item.CoinsName}&EqualCoinName={item.EqualCoinName}", false);
    }

    /// <summary>
    /// 切换指定规则项的选中状态
    /// </summary>
    /// <param name="item">规则项</param>
    /// <param name="isSelected">是否选中</param>
    private void ToggleSelection(SpotRule item, bool isSelected)
    {
        // The set is guarded by a lock because LoadRuleList replaces _selectedItems as a whole,
        // and every reader and writer takes this same lock.
        lock (ToggleSelectionLockHelper)
        {
            if (isSelected) _selectedItems.Add(item);
            else _selectedItems.Remove(item);
        }
    }

    /// <summary>
    /// 判断指定规则项是否已被选中
    /// </summary>
    /// <param name="item">规则项</param>
    private bool IsContainsSelectedItem(SpotRule item)
    {
        lock (ToggleSelectionLockHelper)
        {
            // Contains goes by the set's equality for SpotRule. After a reload, LoadRuleList
            // stores the new instances, so rows stay matched.
            return _selectedItems.Contains(item);
        }
    }

    /// <summary>
    /// 全选或取消全选当前列表中的所有规则项
    /// </summary>
    /// <param name="isSelected">true=全选，false=取消全选</param>
    private void ToggleAllSelection(bool isSelected)
    {
        lock (ToggleSelectionLockHelper)
        {
            // UnionWith only adds rows, and the HashSet drops duplicates, so selecting all twice
            // leaves one entry per rule.
            if (isSelected) _selectedItems.UnionWith(RuleList);
            else _selectedItems.Clear();
        }
    }

    /// <summary>判断当前列表中所有规则项是否都已被选中</summary>
    private bool IsAllSelected()
    {
        lock (ToggleSelectionLockHelper)
        {
            // Only the counts are compared, and an empty list never counts as all selected.
            // Example: 3 rules and 3 selected gives true; 0 rules gives false even with an empty
            // selection.
            return RuleList.Any() && _selectedItems.Count == RuleList.Count;
        }
    }

    /// <summary>获取当前已选中规则项的 GID 列表</summary>
    private List<string> GetSelectedItemsGID()
    {
        lock (ToggleSelectionLockHelper)
        {
            List<string> list = new List<string>();
            foreach (var item in _selectedItems)
            {
                // Rows with a null or empty GID are skipped, so the list can be shorter than the
                // selection. This is why the batch actions check the count again.
                if (item != null && !String.IsNullOrEmpty(item.GID))
                {
                    list.Add(item.GID);
                }
            }
            return list;
        }
    }

    /// <summary>根据 GID 判断对应规则是否在已选集合中</summary>
    private bool IsInSelectedItems(string GID)
    {
        lock (ToggleSelectionLockHelper)
        {
            // Matching by GID string, not by reference, lets LoadRuleList carry the selection over
            // to freshly deserialised objects.
            if (_selectedItems.Any(old => old.GID == GID)) return true;
            return false;
        }
    }

    /// <summary>判断已选中规则项集合是否为空</summary>
    private bool IsSelectedItemEmpty()
    {
        lock (ToggleSelectionLockHelper)
        {
            // A null set counts as empty, so the batch actions stop with a warning before they
            // open any dialog.
            if (_selectedItems == null || _selectedItems.Count <= 0) return true;
            return false;
        }
    }

    /// <summary>从服务器加载现货规则列表，并同步聚合盈亏报表数据</summary>
    private async Task LoadRuleList()
    {
        // Returns at once if a load is already running, so overlapping calls never interleave. The
        // flag is reset in finally, even after an exception.
        if (isLoadingList) return;
        isLoadingList = true;
        try
        {
            // EqualCoinName is always sent empty. The other filters come from the page's search
            // fields and the current product type.
            var response = await ApiService.GetAsync<SpotRule[]>("/api/SpotRuleList", $"EqualCoinName=&ApiCode={SearchApiCode}&AccountGID={SearchAccountGID}&OpenType={SearchOpenType}&Status={SearchStatus}&SortName={SearchSort}&CoinsName={SearchCoinName}&ProductType={ProductType}");
            if (response.Success)
            {
                // A missing payload becomes an empty array, so the sorting and aggregation below
                // see no rows instead of null.
                IEnumerable<SpotRule> tempList = response.Data ?? Array.Empty<SpotRule>();
                ConcurrentDictionary<string, SummaryProfitItem> tempReport = new ConcurrentDictionary<string, SummaryProfitItem>();
                if (tempList != null && tempList.Count() > 0)
                {
                    // OrderBy is deferred and runs each time tempList is enumerated below. If
                    // SortBy is not 1–6, the server order is kept.
                    if (this.SortBy == 1) tempList = tempList.OrderBy(x => x.InvestAmt);
                    else if (this.SortBy == 2) tempList = tempList.OrderBy(x => x.PreProfitsAmt);
                    else if (this.SortBy == 3) tempList = tempList.OrderBy(x => x.ProfitsAmt);
                    else if (this.SortBy == 4) tempList = tempList.OrderByDescending(x => x.InvestAmt);
                    else if (this.SortBy == 5) tempList = tempList.OrderByDescending(x => x.PreProfitsAmt);
                    else if (this.SortBy == 6) tempList = tempList.OrderByDescending(x => x.ProfitsAmt);
                }
                if (tempList != null)
                {
                    HashSet<SpotRule> selectedList = new HashSet<SpotRule>();
                    foreach (var item in tempList)
                    {
                        // The new selection holds only rules present in this response whose GID
                        // was selected before. Rules that disappeared drop out of the selection.
                        if (IsInSelectedItems(item.GID)) selectedList.Add(item);

                        // Rules without an equal-coin name are listed but left out of the summary
                        // report.
                        if (!String.IsNullOrEmpty(item.EqualCoinName))
                        {
                            // One summary per equal-coin name. Example: two USDT rules with
                            // InvestAmt 100 and 50 and ProfitsAmt 5 and -2 give InvestAmt 150,
                            // ProfitAmt 3 and ItemCount 2.
                            if (tempReport.ContainsKey(item.EqualCoinName))
                            {
                                SummaryProfitItem m = tempReport[item.EqualCoinName];
                                m.ProfitAmt += item.ProfitsAmt;
                                m.InvestAmt += item.InvestAmt;
                                // PreProfitsAmt is added up into the summary's PreLoss field.
                                m.PreLoss += item.PreProfitsAmt;
                                m.ItemCount++;
                                tempReport[item.EqualCoinName] = m;
                            }
                            else
                            {
                                var m = new SummaryProfitItem();
                                m.ProfitAmt = item.ProfitsAmt;
                                m.InvestAmt = item.InvestAmt;
                                m.PreLoss = item.PreProfitsAmt;
                                m.ItemCount = 1;
                                tempReport.TryAdd(item.EqualCoinName, m);
                            }
                        }
                    }
                    // The report and the selection are swapped in before RuleList, and the
                    // selection swap happens under the lock shared with the selection helpers.
                    ProfitReportData = tempReport;
                    lock (ToggleSelectionLockHelper)
                    {
                        _selectedItems = selectedList;
                    }
                    RuleList = tempList.ToList();
                }
                else
                {
                    // An empty rule list is shown, but the previous report and selection stay as
                    // they were.
                    RuleList = new List<SpotRule>();
                }
            }
            else
            {
                // When the request fails, only the rule list is cleared; the report and selection
                // keep their last values.
                RuleList = new List<SpotRule>();
            }
        }
        catch
        {
        }
        finally
        {
            // Clearing the flag and calling StateHasChanged in finally keeps later loads possible
            // and re-renders after success, failure or a swallowed exception.
            isLoadingList = false;
            StateHasChanged();
        }
    }

    /// <summary>根据规则状态值返回对应的颜色枚举值</summary>
    private MudBlazor.Color GetStatusColor(int status)
    {
        // Statuses 2 and 4 share the Warning colour. Any status other than 1–4 gets the default
        // colour.
        switch (status)
        {
            case 1: return MudBlazor.Color.Success;
            case 2: return MudBlazor.Color.Warning;
            case 3: return MudBlazor.Color.Info;
            case 4: return MudBlazor.Color.Warning;
            default: return MudBlazor.Color.Default;
        }
    }

    /// <summary>从服务器获取交易所 API 接口类型列表</summary>
    private async Task GetApiTypeList()
    {
        // ApiType is fixed at 0 and the product type narrows the list. A failed call leaves an
        // empty list, so the filter still renders.
        var response = await ApiService.GetAsync<ExchangeApi[]>($"/api/ApiTypeList", $"ApiType=0&ProductCode={ProductType}");
        if (response.Success)
        {
            ApiTypeList = response.Data ?? Array.Empty<ExchangeApi>();
        }
        else
        {
            ApiTypeList = new List<ExchangeApi>();
        }
        StateHasChanged();
    }



    /// <summary>修正所选规则的 K 线数据（弹窗二次确认后提交）</summary>
    private async Task FixKline()
    {
        // The first check avoids opening the confirmation dialog when nothing is selected.
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"]!, MudBlazor.Severity.Warning);
            return;
        }
        DialogParameters parameters = new()
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };
        DialogOptions options = new() { MaxWidth = MaxWidth.Large, FullWidth = true, Position = DialogPosition.Center, CloseOnEscapeKey = true };
        IDialogReference dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), parameters, options);
        var result = await dialog.Result;

        // A null result or a cancelled dialog ends the action without any request.
        if (result != null && !result.Canceled)
        {

            // The GIDs are read again after the dialog because the selection can change while the
            // dialog is awaited. Rows without a GID are dropped here.
            List<string> list = GetSelectedItemsGID();
            if (list.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"]!, MudBlazor.Severity.Warning);
                return;
            }
            // The selected GIDs are posted as a string array in the body, with no query string.
            var response = await ApiService.PostAsync<String[], ApiResponse<string>>($"/api/FixKlineSpotRule", "", list.ToArray());
            if (response.Success)
            {
                // The server's message is shown if there is one, otherwise a localised fallback.
                // Only a success clears the selection; after a failure it stays for a retry.
                Snackbar.Add(response.Message ?? L["Action_Successful"]!, MudBlazor.Severity.Info);
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(response.Message ?? L["Unknown_Error"]!, MudBlazor.Severity.Error);
            }
            this.StateHasChanged();
        }
    }

    /// <summary>对所选规则批量设置分类名称（来自 SpotSortList 接口，可自定义输入）</summary>
    private async Task SortNameConfig()
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"]!, MudBlazor.Severity.Warning);
            return;
        }
        string currentSortName = "";
        lock (ToggleSelectionLockHelper)
        {
            // The dialog is pre-filled with the category of the first item the HashSet yields.
            // With a mixed selection, which rule supplies it is not fixed.
            if (_selectedItems != null && _selectedItems.First() != null) currentSortName = _selectedItems.First().SortName;
        }
        // A null result is treated as cancel. An empty string still goes on and is sent as the
        // category.
        var SortName = await EditCellDialog(L["Confirm"]!, L["Set_Category"]!, L["Category"]!, currentSortName, true, Color.Primary);
        if (SortName != null)
        {

            List<string> list = GetSelectedItemsGID();
            if (list.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"]!, MudBlazor.Severity.Warning);
                return;
            }
            // The category name is sent in the query string, and the GIDs in the body.
            var response = await ApiService.PostAsync<String[], ApiResponse<string>>($"/api/SetSortSpotRule", $"SortName={SortName}", list.ToArray());
            if (response.Success)
            {
                Snackbar.Add(response.Message ?? L["Action_Successful"]!, MudBlazor.Severity.Info);
                // The category list is reloaded after success, so a newly typed category shows up
                // in the filter.
                await this.GetSpotSortList();
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(response.Message ?? L["Unknown_Error"]!, MudBlazor.Severity.Error);
            }
            this.StateHasChanged();
        }
    }

    /// <summary>强制平仓所选规则对应的所有持仓（弹窗二次确认后提交）</summary>
    private async Task ForceClosePosition()
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"]!, MudBlazor.Severity.Warning);
            return;
        }
        DialogParameters parameters = new()
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };
        DialogOptions options = new() { MaxWidth = MaxWidth.Large, FullWidth = true, Position = DialogPosition.Center, CloseOnEscapeKey = true };
        IDialogReference dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), parameters, options);
        var result = await dialog.Result;

        // Same confirm-then-post flow as FixKline; only the endpoint differs.
        if (result != null && !result.Canceled)
        {

            List<string> list = GetSelectedItemsGID();
            if (list.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"]!, MudBlazor.Severity.Warning);
                return;
            }
            // Force close posts the selected rule GIDs to the force-close endpoint. The selection
            // is cleared only when the server reports success.
            var response = await ApiService.PostAsync<String[], ApiResponse<string>>($"/api/ForceCloseSpotRule", "", list.ToArray());
            if (response.Success)
            {
                Snackbar.Add(response.Message ?? L["Action_Successful"]!, MudBlazor.Severity.Info);
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(response.Message ?? L["Unknown_Error"]!, MudBlazor.Severity.Error);
            }
            this.StateHasChanged();
        }
    }

    /// <summary>开始所选规则（弹窗二次确认后提交）</summary>
    private async Task InitRule()
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"]!, MudBlazor.Severity.Warning);
            return;
        }
        DialogParameters parameters = new()
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };
        DialogOptions options = new() { MaxWidth = MaxWidth.Large, FullWidth = true, Position = DialogPosition.Center, CloseOnEscapeKey = true };
        IDialogReference dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), parameters, options);
        var result = await dialog.Result;

        // Starting rules follows the same confirm, re-read and post flow. A cancelled dialog sends
        // nothing.
        if (result != null && !result.Canceled)
        {

            List<string> list = GetSelectedItemsGID();
            if (list.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"]!, MudBlazor.Severity.Warning);
                return;
            }
            // The selected rule GIDs are posted to the init endpoint in the body.
            var response = await ApiService.PostAsync<String[], ApiResponse<string>>($"/api/InitSpotRule", "", list.ToArray());
            if (response.Success)
            {
                Snackbar.Add(response.Message ?? L["Action_Successful"]!, MudBlazor.Severity.Info);
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(response.Message ?? L["Unknown_Error"]!, MudBlazor.Severity.Error);
            }
            this.StateHasChanged();
        }
    }

    /// <summary>清除所选规则（弹窗二次确认后提交）</summary>
    private async Task DeleteRule()
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"]!, MudBlazor.Severity.Warning);
            return;
        }
        DialogParameters parameters = new()
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };
        DialogOptions options = new() { MaxWidth = MaxWidth.Large, FullWidth = true, Position = DialogPosition.Center, CloseOnEscapeKey = true };
        IDialogReference dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), parameters, options);
        var result = await dialog.Result;

        // Clearing rules goes through the same confirmation step. A null or cancelled result
        // leaves the rules and the selection unchanged.
        if (result != null && !result.Canceled)
        {
            List<string> list = GetSelectedItemsGID();
            if (list.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"]!, MudBlazor.Severity.Warning);
                return;
            }
            // The GIDs are posted to the delete endpoint. After a failure the selection stays so
            // the user can try again.
            var response = await ApiService.PostAsync<String[], ApiResponse<string>>($"/api/DeleteSpotRule", "", list.ToArray());
            if (response.Success)
            {
                Snackbar.Add(response.Message ?? L["Action_Successful"]!, MudBlazor.Severity.Info);
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(response.Message ?? L["Unknown_Error"]!, MudBlazor.Severity.Error);
            }
            this.StateHasChanged();
        }
    }

    /// <summary>还原所选规则（弹窗二次确认后提交）</summary>
    private async Task RestoreRule()
    {
        if (IsSelectedItemEmpty())
        {
            Snackbar.Add(L["Select_at_least_one_rule"]!, MudBlazor.Severity.Warning);
            return;
        }
        DialogParameters parameters = new()
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };
        DialogOptions options = new() { MaxWidth = MaxWidth.Large, FullWidth = true, Position = DialogPosition.Center, CloseOnEscapeKey = true };
        IDialogReference dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), parameters, options);
        var result = await dialog.Result;


        // Restoring rules uses the same confirm-then-post pattern as the other batch actions.
        if (result != null && !result.Canceled)
        {

            List<string> list = GetSelectedItemsGID();
            if (list.Count() <= 0)
            {
                Snackbar.Add(L["Select_at_least_one_rule"]!, MudBlazor.Severity.Warning);
                return;
            }
            // The selected GIDs are posted to the restore endpoint. Success clears the selection
            // and StateHasChanged then re-renders the checkboxes.
            var response = await ApiService.PostAsync<String[], ApiResponse<string>>($"/api/RestoreSpotRule", "", list.ToArray());
            if (response.Success)
            {
                Snackbar.Add(response.Message ?? L["Action_Successful"]!, MudBlazor.Severity.Info);
                ToggleAllSelection(false);
            }
            else
            {
                Snackbar.Add(response.Message ?? L["Unknown_Error"]!, MudBlazor.Severity.Error);
            }
            this.StateHasChanged();
        }
    }
}
