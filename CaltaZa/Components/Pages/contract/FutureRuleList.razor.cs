/*
 * Backs a page that lists contract trading rules and lets the user run bulk actions on a selection
 * of them. On initialization it requires a product type and sets the page title from it. It then
 * awaits the API list, the category list and the rule list in that order, and starts polling. The
 * selection is one shared collection, and every selection helper guards it with the same lock.
 * Each bulk action checks the selection, asks for confirmation, re-reads the selected GIDs, posts
 * them as an array to its own endpoint, shows the response message and clears the selection on
 * success.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Components.Dialogs;

using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Pages.contract
{
    [Route("/contract/futurerulelist")]
    public partial class FutureRuleList : ProtectedPageBase, IDisposable
    {
        private bool _isSearchOpen;

        private bool isLoadingList = false;

        #region 用户
        private int SortBy { get; set; } = 1;

        #endregion

        #region 方法

        /// <summary>
        /// Each load is awaited before the next one starts, and polling begins only after the first
        /// rule list load has finished, so the page never polls before it has data.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();
            // 如果产品类型为空，则跳转到首页
            if (string.IsNullOrEmpty(ProductType))
            {
                // Returning right after the redirect keeps the title update, the three loads and
                // the polling loop from running with an empty product type.
                Nav.NavigateTo("/");
                return;
            }
            // 设置标题
            if (ProductType == "garrovel_contract")
                LayoutService.UpdateTitle($"{L["Trade"]} - {L["Crypto_Contract"]}");
            else if (ProductType == "garrovel_ctp")
                LayoutService.UpdateTitle($"{L["Trade"]} - {L["China_Commodities"]}");
            else if (ProductType == "garrovel_mt5")
                LayoutService.UpdateTitle($"{L["Trade"]} - {L["MT5_Platform"]}");
            else
                LayoutService.UpdateTitle($"{L["Trade"]} - {L["Contract"]}");

            // 获取接口列表
            await GetApiTypeList();
            // 获取分类列表
            await GetFutureSortList();

            // 加载规则列表
            await LoadList();

            //开始轮询循环
            StartPollingLoop();
        }

        /// <summary>
        /// 跳转到持仓列表
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private async Task GoToPositionList(FutureRule item)
        {
            // The rule GID, API code and both coin names go to the position list as query
            // parameters. The two false arguments to NavigateTo mean no forced reload and no
            // history replacement, so Back returns to this list.
            Nav.NavigateTo($"/contract/futurepositionlist?RuleGID={item.GID}&ApiCode={item.ApiCode}&CoinName={item.CoinsName}&EqualCoinName={item.EqualCoinName}", false, false);
        }
        #region 通用方法
        /// <summary>
        /// Adds or removes one row's rule depending on the checkbox state. The Contains check in
        /// IsContainsSelectedItem uses the collection's own equality for FutureRule, while
        /// IsInSelectedItems matches by GID instead.
        /// </summary>
        void ToggleSelection(FutureRule item, bool isSelected)
        {
            // Every read and write of the selection takes ToggleSelectionLockHelper, so these
            // helpers never interleave their access to it.
            lock (ToggleSelectionLockHelper)
            {
                if (isSelected)
                {
                    _selectedItems.Add(item);
                }
                else
                {
                    _selectedItems.Remove(item);
                }
            }
        }

        /// <summary>
        /// 检查该项是否已经被选中
        /// </summary>
        /// <returns></returns>
        bool IsContainsSelectedItem(FutureRule item)
        {
            lock (ToggleSelectionLockHelper)
            {
                return _selectedItems.Contains(item);
            }
        }

        /// <summary>
        /// 全选或取消全选
        /// </summary>
        /// <param name="isSelected"></param>
        void ToggleAllSelection(bool isSelected)
        {
            lock (ToggleSelectionLockHelper)
            {
                if (isSelected)
                {
                    // UnionWith adds every rule in RuleList and keeps any items that were already
                    // selected.
                    _selectedItems.UnionWith(RuleList);
                }
                else
                {
                    _selectedItems.Clear();
                }
            }
        }

        /// <summary>
        /// 是否已全选
        /// </summary>
        /// <returns></returns>
        bool IsAllSelected()
        {
            lock (ToggleSelectionLockHelper)
            {
                // The result is true only for a non-empty list whose count equals the selection
                // count. With 3 rules and 3 selected it is true; with 0 rules it is false even
                // though 0 are selected. Only counts are compared, not which items are held.
                return RuleList.Any() && _selectedItems.Count == RuleList.Count;
            }
        }

        /// <summary>
        /// 获取已选中的项
        /// </summary>
        /// <returns></returns>
        List<string> GetSelectedItemsGID()
        {
            lock (ToggleSelectionLockHelper)
            {
                // Null items and items with an empty GID are skipped, so the list can be shorter
                // than the selection. Two selected rules, one with an empty GID, yield one GID.
                // This is why each action checks the count again after confirmation.
                var GIDList = new List<string>();
                foreach (var item in _selectedItems)
                {
                    if (item != null && !string.IsNullOrEmpty(item.GID)) GIDList.Add(item.GID);
                }
                return GIDList;
            }
        }

        /// <summary>
        /// 是否在已选项中
        /// </summary>
        /// <param name="GID"></param>
        /// <returns></returns>
        private bool IsInSelectedItems(string GID)
        {
            lock (ToggleSelectionLockHelper)
            {
                // Matches by plain string equality on GID, so a null GID argument matches a
                // selected item whose GID is also null.
                if (_selectedItems.Any((old) =>
                {
                    return old.GID == GID;
                })) return true;
                return false;
            }
        }

        private bool IsSelectedItemEmpty()
        {
            lock (ToggleSelectionLockHelper)
            {
                // A null selection is treated the same as an empty one, so callers can show the
                // warning instead of failing.
                if (_selectedItems == null || _selectedItems.Count <= 0) return true;
                return false;
            }
        }
        #endregion

        #region 颜色
        /// <summary>
        /// Statuses 2 and 4 share the Warning color. Any value outside 1 to 4, including 0 or a
        /// negative number, falls back to Default.
        /// </summary>
        private Color GetStatusColor(int status) =>
        status switch
        {
            1 => Color.Success,
            2 => Color.Warning,
            3 => Color.Info,
            4 => Color.Warning,
            _ => Color.Default
        };

        #endregion


        #region 获取接口下拉框方法
        /// <summary>
        /// Requests the API list for the current product code with ApiType=1, then sets ApiTypeList
        /// on both success and failure.
        /// </summary>
        private async Task GetApiTypeList()
        {

            // 调用接口列表
            var response = await ApiService.GetAsync<ExchangeApi[]>($"/api/ApiTypeList", $"ApiType=1&ProductCode={ProductType}");

            if (response.Success)
            {
                // Null data on a successful response becomes an empty array, so ApiTypeList is not
                // left null after this call.
                ApiTypeList = response.Data ?? Array.Empty<ExchangeApi>();
            }
            else
            {
                // On failure the list is emptied rather than kept, so the dropdown shows nothing
                // instead of stale choices.
                ApiTypeList = new List<ExchangeApi>();
            }
            // Asks the component to re-render so the dropdown picks up the new list.
            StateHasChanged();
        }
        #endregion

        #region 补数据K线
        /// <summary>
        /// Runs the K-line data fill for the selected rules. The other confirm-then-post actions
        /// below follow the same sequence.
        /// </summary>
        private async Task FixKline()
        {
            // Checking before the dialog opens avoids asking for confirmation when nothing is
            // selected.
            if (IsSelectedItemEmpty())
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }
            // The keys must match the parameter names ConfirmDialog declares, since MudBlazor
            // binds DialogParameters to component parameters by name.
            var dialogParameters = new DialogParameters
                {
                    { "ContentText", L["Confirm_the_action"].ToString() },
                    { "ButtonText", L["Confirm"].ToString() },
                    { "Color", Color.Primary }
                };
            var dialogOptions = new DialogOptions
            {
                MaxWidth = MaxWidth.Large,
                FullWidth = true,
                Position = DialogPosition.Center,
                CloseOnEscapeKey = true
            };
            var dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), dialogParameters, dialogOptions);
            // Awaiting Result waits until the dialog closes. A null result or a cancel, which
            // includes closing with Escape because CloseOnEscapeKey is set, ends the method with
            // no request.
            var dialogResult = await dialog.Result;
            if (dialogResult != null && !dialogResult.Canceled)
            {
                // GIDs are read again after the dialog because the selection may change while it
                // is open, and items without a GID are dropped here.
                var selectedItemsGID = GetSelectedItemsGID();
                if (selectedItemsGID.Count() <= 0)
                {
                    Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                    return;
                }

                // The GID array is the request body and the query string is empty; the result is
                // read as ApiResponse<string>.
                var response = await ApiService.PostAsync<string[], ApiResponse<string>>($"/api/FixKlineFutureRule", "", selectedItemsGID.ToArray());
                if (response.Success)
                {
                    // The server's message is shown when present, otherwise the localized
                    // fallback.
                    Snackbar.Add(response.Message ?? L["Action_Successful"], Severity.Info);
                    // The selection is cleared only on success. On failure it is kept so the user
                    // can retry the same rules. This method does not reload the rule list itself.
                    ToggleAllSelection(false);
                }
                else
                {
                    Snackbar.Add(response.Message ?? L["Unknown_Error"], Severity.Error);
                }
                StateHasChanged();
            }
        }
        #endregion

        #region 设置分类
        /// <summary>
        /// Assigns one category name to every selected rule through an edit dialog instead of a
        /// plain confirmation.
        /// </summary>
        private async Task SortNameConfig()
        {
            if (IsSelectedItemEmpty())
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }
            var sortName = "";
            lock (ToggleSelectionLockHelper)
            {
                // Selection is known to be non-empty from the check above. The dialog is
                // pre-filled with the SortName of the first item the collection enumerates, and
                // the read happens under the lock.
                if (_selectedItems != null && _selectedItems.First() != null)
                {
                    sortName = _selectedItems.First().SortName;
                }
            }
            // A null result is treated as cancel and skips the request. An empty string is not
            // null, so it is still sent.
            var result = await EditCellDialog(L["Confirm"], L["Set_Category"], L["Category"], sortName, true, Color.Primary);
            if (result != null)
            {
                var selectedItemsGID = GetSelectedItemsGID();
                if (selectedItemsGID.Count() <= 0)
                {
                    Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                    return;
                }
                // The chosen category travels as the SortName query parameter while the GIDs form
                // the body.
                var response = await ApiService.PostAsync<string[], ApiResponse<string>>($"/api/SetSortFutureRule", $"SortName={result}", selectedItemsGID.ToArray());
                if (response.Success)
                {
                    Snackbar.Add(response.Message ?? L["Action_Successful"], Severity.Info);
                    // The category list is reloaded before the selection is cleared, so the new
                    // category is available in the filter.
                    await GetFutureSortList();
                    ToggleAllSelection(false);
                }
                else
                {
                    Snackbar.Add(response.Message ?? L["Unknown_Error"], Severity.Error);
                }
                StateHasChanged();
            }
        }
        #endregion

        #region 强制平仓
        /// <summary>
        /// Posts the selected GIDs to ForceCloseFutureRule after confirmation, with an empty query
        /// string.
        /// </summary>
        private async Task ForceClosePosition()
        {
            if (IsSelectedItemEmpty())
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }
            var dialogParameters = new DialogParameters
                {
                    { "ContentText", L["Confirm_the_action"].ToString() },
                    { "ButtonText", L["Confirm"].ToString() },
                    { "Color", Color.Primary }
                };
            var dialogOptions = new DialogOptions
            {
                MaxWidth = MaxWidth.Large,
                FullWidth = true,
                Position = DialogPosition.Center,
                CloseOnEscapeKey = true
            };
            var dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), dialogParameters, dialogOptions);
            var dialogResult = await dialog.Result;
            if (dialogResult != null && !dialogResult.Canceled)
            {
                var selectedItemsGID = GetSelectedItemsGID();
                if (selectedItemsGID.Count() <= 0)
                {
                    Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                    return;
                }

                var response = await ApiService.PostAsync<string[], ApiResponse<string>>($"/api/ForceCloseFutureRule", "", selectedItemsGID.ToArray());
                if (response.Success)
                {
                    Snackbar.Add(response.Message ?? L["Action_Successful"], Severity.Info);
                    // As in the other actions, the selection is cleared only when the server
                    // reports success.
                    ToggleAllSelection(false);
                }
                else
                {
                    Snackbar.Add(response.Message ?? L["Unknown_Error"], Severity.Error);
                }
                StateHasChanged();
            }
        }
        #endregion

        #region 初始化规则
        /// <summary>
        /// Posts the selected GIDs to InitFutureRule after confirmation. The flow and failure
        /// handling match FixKline.
        /// </summary>
        private async Task InitRule()
        {
            if (IsSelectedItemEmpty())
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }
            var dialogParameters = new DialogParameters
                {
                    { "ContentText", L["Confirm_the_action"].ToString() },
                    { "ButtonText", L["Confirm"].ToString() },
                    { "Color", Color.Primary }
                };
            var dialogOptions = new DialogOptions
            {
                MaxWidth = MaxWidth.Large,
                FullWidth = true,
                Position = DialogPosition.Center,
                CloseOnEscapeKey = true
            };
            var dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), dialogParameters, dialogOptions);
            var dialogResult = await dialog.Result;
            if (dialogResult != null && !dialogResult.Canceled)
            {
                var selectedItemsGID = GetSelectedItemsGID();
                if (selectedItemsGID.Count() <= 0)
                {
                    Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                    return;
                }

                // No query parameters are sent; the server receives only the GID array.
                var response = await ApiService.PostAsync<string[], ApiResponse<string>>($"/api/InitFutureRule", "", selectedItemsGID.ToArray());
                if (response.Success)
                {
                    Snackbar.Add(response.Message ?? L["Action_Successful"], Severity.Info);
                    ToggleAllSelection(false);
                }
                else
                {
                    Snackbar.Add(response.Message ?? L["Unknown_Error"], Severity.Error);
                }
                StateHasChanged();
            }
        }
        #endregion

        #region 删除规则
        /// <summary>
        /// Posts the selected GIDs to DeleteFutureRule after confirmation. The removed rules stay
        /// in RuleList until the list is loaded again, because this method does not reload it.
        /// </summary>
        private async Task DeleteRule()
        {
            if (IsSelectedItemEmpty())
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }
            var dialogParameters = new DialogParameters
                {
                    { "ContentText", L["Confirm_the_action"].ToString() },
                    { "ButtonText", L["Confirm"].ToString() },
                    { "Color", Color.Primary }
                };
            var dialogOptions = new DialogOptions
            {
                MaxWidth = MaxWidth.Large,
                FullWidth = true,
                Position = DialogPosition.Center,
                CloseOnEscapeKey = true
            };
            var dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), dialogParameters, dialogOptions);
            var dialogResult = await dialog.Result;
            if (dialogResult != null && !dialogResult.Canceled)
            {
                var selectedItemsGID = GetSelectedItemsGID();
                if (selectedItemsGID.Count() <= 0)
                {
                    Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                    return;
                }

                var response = await ApiService.PostAsync<string[], ApiResponse<string>>($"/api/DeleteFutureRule", "", selectedItemsGID.ToArray());
                if (response.Success)
                {
                    Snackbar.Add(response.Message ?? L["Action_Successful"], Severity.Info);
                    // Clearing the selection keeps deleted rules from staying selected for a later
                    // action.
                    ToggleAllSelection(false);
                }
                else
                {
                    Snackbar.Add(response.Message ?? L["Unknown_Error"], Severity.Error);
                }
                StateHasChanged();
            }
        }
        #endregion

        #region  还原默认规则
        /// <summary>
        /// Posts the selected GIDs to RestoreFutureRule after confirmation, with the same checks
        /// and messages as the other actions.
        /// </summary>
        private async Task RestoreRule()
        {
            if (IsSelectedItemEmpty())
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }
            var dialogParameters = new DialogParameters
                {
                    { "ContentText", L["Confirm_the_action"].ToString() },
                    { "ButtonText", L["Confirm"].ToString() },
                    { "Color", Color.Primary }
                };
            var dialogOptions = new DialogOptions
            {
                MaxWidth = MaxWidth.Large,
                FullWidth = true,
                Position = DialogPosition.Center,
                CloseOnEscapeKey = true
            };
            var dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), dialogParameters, dialogOptions);
            var dialogResult = await dialog.Result;
            if (dialogResult != null && !dialogResult.Canceled)
            {
                var selectedItemsGID = GetSelectedItemsGID();
                if (selectedItemsGID.Count() <= 0)
                {
                    Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                    return;
                }

                var response = await ApiService.PostAsync<string[], ApiResponse<string>>($"/api/RestoreFutureRule", "", selectedItemsGID.ToArray());
                if (response.Success)
                {
                    Snackbar.Add(response.Message ?? L["Action_Successful"], Severity.Info);
                    ToggleAllSelection(false);
                }
                else
                {
                    Snackbar.Add(response.Message ?? L["Unknown_Error"], Severity.Error);
                }
                StateHasChanged();
            }
        }
        #endregion

        #region 清空累计盈亏
        /// <summary>
        /// Posts the selected GIDs to FutureClearCumulativeProfit after confirmation. The
        /// confirmation text is the same generic one used by every action.
        /// </summary>
        private async Task ClearCumulativeProfit()
        {
            if (IsSelectedItemEmpty())
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }
            var dialogParameters = new DialogParameters
                {
                    { "ContentText", L["Confirm_the_action"].ToString() },
                    { "ButtonText", L["Confirm"].ToString() },
                    { "Color", Color.Primary }
                };
            var dialogOptions = new DialogOptions
            {
                MaxWidth = MaxWidth.Large,
                FullWidth = true,
                Position = DialogPosition.Center,
                CloseOnEscapeKey = true
            };
            var dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), dialogParameters, dialogOptions);
            var dialogResult = await dialog.Result;
            if (dialogResult != null && !dialogResult.Canceled)
            {
                var selectedItemsGID = GetSelectedItemsGID();
                if (selectedItemsGID.Count() <= 0)
                {
                    Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                    return;
                }

                // The body is the same GID array used everywhere else, and the query string is
                // empty.
                var response = await ApiService.PostAsync<string[], ApiResponse<string>>($"/api/FutureClearCumulativeProfit", "", selectedItemsGID.ToArray());
                if (response.Success)
                {
                    Snackbar.Add(response.Message ?? L["Action_Successful"], Severity.Info);
                    ToggleAllSelection(false);
                }
                else
                {
                    Snackbar.Add(response.Message ?? L["Unknown_Error"], Severity.Error);
                }
                StateHasChanged();
            }
        }
        #endregion

        #region 暂停持仓
        /// <summary>
        /// SuspendOption is forwarded unchanged as a query parameter and is not validated here. For
        /// example, PauseRule(2) posts the selected GIDs with SuspendOption=2.
        /// </summary>
        private async Task PauseRule(int SuspendOption)
        {
            if (IsSelectedItemEmpty())
            {
                Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                return;
            }
            var dialogParameters = new DialogParameters
                {
                    { "ContentText", L["Confirm_the_action"].ToString() },
                    { "ButtonText", L["Confirm"].ToString() },
                    { "Color", Color.Primary }
                };
            var dialogOptions = new DialogOptions
            {
                MaxWidth = MaxWidth.Large,
                FullWidth = true,
                Position = DialogPosition.Center,
                CloseOnEscapeKey = true
            };
            var dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), dialogParameters, dialogOptions);
            var dialogResult = await dialog.Result;
            if (dialogResult != null && !dialogResult.Canceled)
            {
                var selectedItemsGID = GetSelectedItemsGID();
                if (selectedItemsGID.Count() <= 0)
                {
                    Snackbar.Add(L["Select_at_least_one_rule"], Severity.Warning);
                    return;
                }

                // This is the only confirm-dialog action that sends a value in the query string
                // alongside the GID body.
                var response = await ApiService.PostAsync<string[], ApiResponse<string>>($"/api/PauseFutureRule", $"SuspendOption={SuspendOption}", selectedItemsGID.ToArray());
                if (response.Success)
                {
                    Snackbar.Add(response.Message ?? L["Action_Successful"], Severity.Info);
                    ToggleAllSelection(false);
                }
                else
                {
                    Snackbar.Add(response.Message ?? L["Unknown_Error"], Severity.Error);
                }
                // Re-renders in both the success and failure branches so the snackbar result and
                // the cleared checkboxes appear.
                StateHasChanged();
            }
        }
        #endregion

        #endregion
    }
}
