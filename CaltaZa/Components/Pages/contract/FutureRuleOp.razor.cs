/*
 * Code-behind for a Blazor page that creates or edits a future trading rule held in `model`. On
 * load it sends users without a ProductType back to the home page, sets the page title and the
 * instrument select mode, and fetches the indicator, fee solution and exchange lists. When a GID
 * is in the query string it then loads that rule for editing. Picking an exchange clears the
 * dependent choices and reloads the accounts, cycles and instruments, while picking an instrument
 * reloads only the cycles. Reinforce and resistance rows are changed through dialogs, and SaveRule
 * checks the form, posts the model and returns to the rule list.
 */
using CaltaZa.Components.Dialogs;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using CaltaZa.DataProcess;

using Microsoft.Extensions.Localization;
using CaltaZa.Components;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Blazored.LocalStorage;

namespace CaltaZa.Components.Pages.contract
{
    [Route("/contract/futureruleop")]
    public partial class FutureRuleOp : ProtectedPageBase
    {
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
        private ILocalStorageService LocalStorage { get; set; }
        [Inject]
        private IStringLocalizer<AppStrings> L { get; set; }

        /// <summary>
        /// A non-empty value switches the page to edit mode and names the rule that GetRuleItem
        /// loads.
        /// </summary>
        [SupplyParameterFromQuery]
        public string GID { get; set; }

        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();
            // Without a product type nothing is loaded; the return stops the title, list loads and
            // rule fetch after the redirect.
            if (string.IsNullOrEmpty(ProductType))
            {
                Nav.NavigateTo("/", false);
                return;
            }
            if(ProductType == "garrovel_contract")
            {
                LayoutService.UpdateTitle($"{L["Trade"]} - {L["Crypto_Contract"]}");
            }
            else if(ProductType == "garrovel_ctp")
            {
                LayoutService.UpdateTitle($"{L["Trade"]} - {L["China_Commodities"]}");
            }
            else if (ProductType == "garrovel_mt5")
            {
                LayoutService.UpdateTitle($"{L["Trade"]} - {L["MT5_Platform"]}");
            }
            else
            {
                LayoutService.UpdateTitle($"{L["Trade"]} - {L["Contract"]}");
            }
            // For garrovel_ctp a rule takes one instrument, and every other product type lets the user
            // pick several.
            if (ProductType == "garrovel_ctp")
            {
                IsInstIDMultiSelect = false;
            }
            else
            {
                IsInstIDMultiSelect = true;
            }
            // The three list loads run one after another, each awaited before the next, and all
            // finish before an existing rule is fetched.
            await loadIndicatorList();
            await loadFeeSolutionList();
            await GetApiTypeList();

            if (!string.IsNullOrEmpty(GID))
            {
                IsCreate = false;
                ActionName = L["Edit"];
                await GetRuleItem(GID);
                // An edited rule that already has reinforce rows opens in per-row mode, so
                // SaveRule checks ReinforceConfig instead of ReinforceRate and ReinforcePercent.
                if (model != null && model.ReinforceConfig != null && model.ReinforceConfig.Count > 0)
                {
                    IsSuperReInforce = 1;
                }
            }
            else
            {
                IsCreate = true;
                this.ActionName = L["Create"];
            }
        }
        private MudForm form;
        /// <summary>
        /// Reinforce mode flag: 0 means SaveRule requires ReinforceRate and ReinforcePercent above
        /// zero, and any other value means it requires at least one ReinforceConfig row. It is set
        /// from the rule's rows on load and after a template is applied.
        /// </summary>
        private int IsSuperReInforce = 0;
        /// <summary>
        /// Fetches one rule by GID into `model`. A successful call with no data and a failed call
        /// are both treated as errors: a message is shown and the user goes back to the list for
        /// the same ProductType.
        /// </summary>
        private async Task GetRuleItem(string GID)
        {
            var result = await ApiService.GetAsync<FutureRule>("/api/FutureRuleItem", $"GID={GID}");
            if (result.Success)
            {
                if (result.Data != null)
                {
                    this.model = result.Data;
                }
                else
                {
                    Snackbar?.Add($"{result.Message ?? L["Unknown_Error"]}", Severity.Error);
                    Nav.NavigateTo($"/contract/futurerulelist?ProductType={ProductType}", false, false);
                }

            }
            else
            {
                Snackbar?.Add(L["Failed_to_load_data_s"], Severity.Error);
                Nav.NavigateTo($"/contract/futurerulelist?ProductType={ProductType}", false, false);
            }
            // Runs on every path, including after a redirect has been requested.
            StateHasChanged();
        }
        /// <summary>
        /// Records whether the last indicator request succeeded; IndicatorList is never left null
        /// after loadIndicatorList runs.
        /// </summary>
        bool loadIndicatorSuccess = false;
        private async Task loadIndicatorList()
        {

            var result = await ApiService.GetAsync<Indicator[]>("/api/IndicatorList", "");
            if (result.Success)
            {
                loadIndicatorSuccess = true;
                // A successful call with no data still yields an empty array.
                IndicatorList = result.Data ?? Array.Empty<Indicator>();
            }
            else
            {
                loadIndicatorSuccess = false;
                IndicatorList = new List<Indicator>();
            }
        }
        /// <summary>
        /// Records whether the last fee solution request succeeded, in the same way as
        /// loadIndicatorSuccess does.
        /// </summary>
        bool loadFeeSolutionSuccess = false;
        private async Task loadFeeSolutionList()
        {

            var result = await ApiService.GetAsync<FeeSolution[]>("/api/FeeSolutionList", "");
            if (result.Success)
            {
                loadFeeSolutionSuccess = true;
                FeeSolutionList = result.Data ?? Array.Empty<FeeSolution>();
            }
            else
            {
                loadFeeSolutionSuccess = false;
                FeeSolutionList = new List<FeeSolution>();
            }
        }

        /// <summary>
        /// Deletes a reinforce row only after the user confirms. List.Remove drops the first entry
        /// equal to `ri` and leaves the list as it is when nothing matches.
        /// </summary>
        private async Task DeleteReinforceItem(ReinforceItemInfo ri)
        {
            var result = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Confirm_Deletion_FinalConfirm"], false, Color.Error);
            if (result)
            {
                this.model.ReinforceConfig.Remove(ri);
            }

        }
        /// <summary>
        /// After confirmation, inserts one copy of the row directly below it. For example, copying
        /// the row at index 2 places the copy at index 3, and the old rows from index 3 on move
        /// down by one.
        /// </summary>
        private async Task CopyReinforceItem(ReinforceItemInfo ri)
        {
            var result = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Copy_parameters_to_subsequent_rows"], false, Color.Warning);
            if (result)
            {
                var rowIndex = model.ReinforceConfig.IndexOf(ri);
                // The JSON round trip creates a separate object, so later edits to the copy do not
                // change the source row.
                var copyModel = JsonHelper.Deserialize<ReinforceItemInfo>(JsonHelper.Serialize(ri));
                model.ReinforceConfig.Insert(rowIndex + 1, copyModel);
            }
        }
        /// <summary>
        /// Shows the reinforce calculation dialog for the current rows, or a warning when there are
        /// none. The dialog gets the live ReinforceConfig list, and its result is awaited but not
        /// used here.
        /// </summary>
        private async Task ReinforceCalc()
        {
            if (this.model.ReinforceConfig == null || this.model.ReinforceConfig.Count == 0)
            {
                Snackbar?.Add(L["No_reinforce_items_to_calculate"], Severity.Warning);
                return;
            }
            var Parameters = new DialogParameters
        {
            { "ActionName", L["Reinforce_calculate"].ToString() },
            { "items", this.model.ReinforceConfig },

        };
            var options = new DialogOptions { NoHeader = true, BackdropClick = false, CloseOnEscapeKey = false, MaxWidth = MaxWidth.Medium, FullWidth = true };
            var dialogRes = await DialogService.ShowAsync<ReinforceCalcDialog>("", Parameters, options);
            var result = await dialogRes.Result;
        }
        /// <summary>
        /// A rowIndex of -1 means a new row and any other value is the position of the row being
        /// edited. When `ri` is null, the dialog starts from a blank ReinforceItemInfo.
        /// </summary>
        private async Task EditReinforceItemDialog(int rowIndex, ReinforceItemInfo ri = null)
        {
            string actionName = L["Create"];
            if (rowIndex > -1)
            {
                actionName = L["Edit"];
            }
            if(ri == null)
            {
                ri = new ReinforceItemInfo();
            }
            var Parameters = new DialogParameters
        {
            { "ActionName", actionName },
            { "DefaultModel", ri },
            { "IndicatorList", this.IndicatorList },
            { "RowIndex", rowIndex }

        };
            var options = new DialogOptions { NoHeader = true, BackdropClick = false, CloseOnEscapeKey = false, MaxWidth = MaxWidth.Medium, FullWidth = true };
            var dialogRes = await DialogService.ShowAsync<EditReinforceItemDialog>("", Parameters, options);
            var result = await dialogRes.Result;
            // A cancelled dialog, or one closed without data, leaves ReinforceConfig unchanged.
            if (result != null && !result.Canceled && result.Data != null)
            {
                var riData = (ReinforceItemInfo)result.Data;
                // In edit mode the returned object replaces the entry at rowIndex (index 3
                // replaces the fourth row); in create mode it is added at the end.
                if (rowIndex > -1)
                {
                    model.ReinforceConfig[rowIndex] = riData;
                }
                else
                {
                    model.ReinforceConfig.Add(riData);
                }
            }
        }
        /// <summary>
        /// Works like CopyReinforceItem but on ResistanceConfig: after confirmation, a JSON-cloned
        /// copy goes directly below the chosen row.
        /// </summary>
        private async Task CopyResistanceItem(ResistanceItemInfo ri)
        {
            var result = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Copy_parameters_to_subsequent_rows"], false, Color.Warning);
            if (result)
            {
                var rowIndex = model.ResistanceConfig.IndexOf(ri);
                var copyModel = JsonHelper.Deserialize<ResistanceItemInfo>(JsonHelper.Serialize(ri));
                model.ResistanceConfig.Insert(rowIndex + 1, copyModel);
            }
        }
        /// <summary>
        /// Removes the first matching resistance row once the user confirms.
        /// </summary>
        private async Task DeleteResistanceItem(ResistanceItemInfo ri)
        {
            var result = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Confirm_Deletion_FinalConfirm"], false, Color.Error);
            if (result)
            {
                this.model.ResistanceConfig.Remove(ri);
            }
        }

        /// <summary>
        /// Resistance counterpart of EditReinforceItemDialog, with the same rowIndex convention: -1
        /// appends the result, and any other index replaces that row.
        /// </summary>
        private async Task EditResistanceItemDialog(int rowIndex, ResistanceItemInfo ri = null)
        {
            string actionName = L["Create"];
            if (rowIndex > -1)
            {
                actionName = L["Edit"];
            }
            if (ri == null)
            {
                ri = new ResistanceItemInfo();
            }
            var Parameters = new DialogParameters
        {
            { "ActionName", actionName },
            { "DefaultModel", ri },
            { "IndicatorList", this.IndicatorList },
            { "RowIndex", rowIndex }

        };
            var options = new DialogOptions { NoHeader = true, BackdropClick = false, CloseOnEscapeKey = false, MaxWidth = MaxWidth.Medium, FullWidth = true };
            var dialogRes = await DialogService.ShowAsync<EditResistanceItemDialog>("", Parameters, options);
            var result = await dialogRes.Result;
            if (result != null && !result.Canceled && result.Data != null)
            {
                var riData = (ResistanceItemInfo)result.Data;
                if (rowIndex > -1)
                {
                    model.ResistanceConfig[rowIndex] = riData;
                }
                else
                {
                    model.ResistanceConfig.Add(riData);
                }
            }
        }

        /// <summary>
        /// Lets the user pick a saved template and copies it onto the current model.
        /// </summary>
        private async Task SelectTemplate()
        {
            string actionName = L["Select_Contract_Template"];
            var Parameters = new DialogParameters
        {
            { "ActionName", actionName }
        };
            var options = new DialogOptions { NoHeader = true, BackdropClick = false, CloseOnEscapeKey = false, MaxWidth = MaxWidth.Medium, FullWidth = true };
            var dialogRes = await DialogService.ShowAsync<SelectFutureTplDialog>("", Parameters, options);
            var result = await dialogRes.Result;
            if (result != null && !result.Canceled && result.Data != null)
            {
                var template = (FutureTemplate)result.Data;
                // After the copy, the reinforce mode is set again from the model's rows, so the
                // page follows whatever ReinforceConfig the template left.
                RuleUtils.CopyFutureRuleFromTemplate(model, template);
                if (model != null && model.ReinforceConfig != null && model.ReinforceConfig.Count > 0)
                {
                    IsSuperReInforce = 1;
                }
                else
                {
                    IsSuperReInforce = 0;
                }
            }
        }
        /// <summary>
        /// Checks run in a fixed order, and the first one that fails shows its message and stops
        /// the save. Nothing is posted until all of them pass.
        /// </summary>
        private async Task SaveRule()
        {
            // Runs the MudForm's own validators first; StateHasChanged then renders their messages
            // before IsValid is read.
            await form.ValidateAsync();
            StateHasChanged();
            if (!form.IsValid) return;
            // Exchange, account, instrument and cycle are checked only for new rules, so an edited
            // rule keeps its stored values even if SelectedCoins is empty.
            if (string.IsNullOrEmpty(model.GID))
            {
                if (string.IsNullOrEmpty(model.ApiCode))
                {
                    Snackbar.Add(L["Please_select_an_exchange"], Severity.Error);
                    return;
                }
                if (string.IsNullOrEmpty(model.AccountGID))
                {
                    Snackbar.Add(L["Please_select_an_account"], Severity.Error);
                    return;
                }
                if (this.SelectedCoins == null || this.SelectedCoins.Count() <= 0)
                {
                    Snackbar.Add(L["Please_select_a_instrument"], Severity.Error);
                    return;
                }
                else
                {
                    // The selected instruments are stored as one comma-separated string; ["A","B"]
                    // becomes "A,B".
                    model.CoinsName = string.Join(",", this.SelectedCoins);
                }
                if (string.IsNullOrEmpty(model.EqualCoinName))
                {
                    Snackbar.Add(L["Please_select_a_cycle"], Severity.Error);
                    return;
                }
            }
            if (model.OpenTimeLimit <= 0)
            {
                Snackbar.Add(L["Please_Input_Monitoring_Duration"], Severity.Error);
                return;
            }
            if (model.LeverageType <= 0)
            {
                Snackbar.Add(L["Please_choose_your_leverage"], Severity.Error);
                return;
            }

            // An OpenDirect of 2 requires an entry indicator, and any CloseOption above zero
            // requires a close indicator.
            if (model.OpenDirect == 2 && string.IsNullOrEmpty(model.IndicatorGID))
            {
                Snackbar.Add(L["Please_Select_Entry_Indicators"], Severity.Error);
                return;
            }
            if (model.CloseOption > 0 && string.IsNullOrEmpty(model.CloseIndicatorGID))
            {
                Snackbar.Add(L["Please_Select_Close_Indicators"], Severity.Error);
                return;
            }
            if (model.OpenAmt <= 0)
            {
                Snackbar.Add(L["Please_enter_the_initial_opening_quantity"], Severity.Error);
                return;
            }
            if (model.MaxReinforceAmount <= 0)
            {
                Snackbar.Add(L["Please_Enter_Max_Holding_Quantity"], Severity.Error);
                return;
            }
            if (model.CancelExpireLen <= 0)
            {
                Snackbar.Add(L["Please_Enter_Order_Timeout"], Severity.Error);
                return;
            }
            // The mode flag decides which reinforce settings are required: the two flat values
            // when it is 0, otherwise a non-empty row list.
            if (IsSuperReInforce == 0)
            {
                if (model.ReinforceRate <= 0)
                {
                    Snackbar.Add(L["Please_Enter_Additional_Entry_Multiplier"], Severity.Error);
                    return;
                }
                if (model.ReinforcePercent <= 0)
                {
                    Snackbar.Add(L["Please_Enter_Price_Change"], Severity.Error);
                    return;
                }
            }
            else if (model.ReinforceConfig == null || model.ReinforceConfig.Count == 0)
            {
                Snackbar.Add(L["Please_add_at_least_one_additional_entry_setting"], Severity.Error);
                return;
            }
            StateHasChanged();
            // The loading flag in the shared AppState is raised for the duration of the save
            // request.
            State.IsLoading = true;
            // ProductType goes in the query string and the whole model goes in the request body.
            var result = await ApiService.PostAsync<FutureRule, ApiResponse<string>>("/api/FutureRuleSave", $"ProductType={ProductType}", model);

            if (result.Success)
            {
                Snackbar?.Add(L["Action_Successful"], Severity.Success);
                // On success the page leaves for the rule list. On failure it stays open with the
                // server message, or a generic error when there is none.
                Nav.NavigateTo($"/contract/futurerulelist?ProductType={ProductType}", false, false);
            }
            else
            {
                Snackbar?.Add($"{result.Message ?? L["Unknown_Error"]}", Severity.Error);
            }
            State.IsLoading = false;
        }
        /// <summary>
        /// Loads the exchange APIs for the current product, passing ApiType=1 and the ProductType
        /// as ProductCode.
        /// </summary>
        private async Task GetApiTypeList()
        {

            var result = await ApiService.GetAsync<ExchangeApi[]>("/api/ApiTypeList", $"ApiType=1&ProductCode={ProductType}");
            if (result.Success)
            {
                // A successful call with no data gives an empty array, and a failed call gives an
                // empty list, so ApiTypeList is always set.
                ApiTypeList = result.Data ?? Array.Empty<ExchangeApi>();
            }
            else
            {
                ApiTypeList = new List<ExchangeApi>();
            }
            StateHasChanged();
        }
        /// <summary>
        /// Reloads the cycle list for the newly chosen instrument. Only the first selected
        /// instrument is sent, so with several selected the cycles come from the first one.
        /// </summary>
        private async Task OnInstIDChanged()
        {
            var apicode = model.ApiCode;
            var coinsName = "";
            if (this.SelectedCoins.Count() > 0)
            {
                coinsName = this.SelectedCoins.First();
            }
            // With no instrument or no exchange chosen, nothing changes and the current cycle and
            // list are kept.
            if (!string.IsNullOrEmpty(coinsName) && !string.IsNullOrEmpty(apicode))
            {
                // The chosen cycle is cleared before the request, so the user has to pick a cycle
                // again from the new list.
                model.EqualCoinName = "";
                var FutureTimeTypeResult = await ApiService.GetAsync<StrKeyValueInfo[]>("/api/FutureTimeTypeList", $"ApiCode={apicode}&CoinsName={coinsName}");
                if (FutureTimeTypeResult.Success)
                {
                    var Data = FutureTimeTypeResult.Data ?? Array.Empty<StrKeyValueInfo>();
                    if (Data != null)
                    {
                        // Cycles are shown in descending order of Value.
                        FutureTimeTypeList = Data.OrderByDescending(x => x.Value);
                    }
                    else
                    {
                        FutureTimeTypeList = Array.Empty<StrKeyValueInfo>();
                    }
                }
                else
                {
                    FutureTimeTypeList = Array.Empty<StrKeyValueInfo>();
                }
            }
        }
        /// <summary>
        /// Resets everything that depends on the exchange, then reloads accounts, cycles and
        /// instruments for the new exchange.
        /// </summary>
        private async Task OnApiTypeChanged()
        {
            var apicode = model.ApiCode;
            // The account, instruments, cycle and SelectedCoins are cleared so that no choice from
            // the previous exchange is kept.
            model.AccountGID = "";
            model.EqualCoinName = "";
            model.CoinsName = "";
            model.EqualCoinName = "";
            SelectedCoins = new List<string>();
            // CoinsName was cleared just above, so the cycle request below always sends an empty
            // CoinsName.
            var coinsName = model.CoinsName;
            if (!string.IsNullOrEmpty(apicode))
            {
                //ApiAccount
                var AccountResult = await ApiService.GetAsync<ApiAccount[]>("/api/ApiList", $"ApiCode={apicode}");
                if (AccountResult.Success)
                {
                    ApiAccountList = AccountResult.Data ?? Array.Empty<ApiAccount>();
                }
                else
                {
                    ApiAccountList = Array.Empty<ApiAccount>();
                }
                var FutureTimeTypeListResult = await ApiService.GetAsync<StrKeyValueInfo[]>("/api/FutureTimeTypeList", $"ApiCode={apicode}&CoinsName={coinsName}");
                if (FutureTimeTypeListResult.Success)
                {
                    var Data = FutureTimeTypeListResult.Data ?? Array.Empty<StrKeyValueInfo>();
                    if (Data != null)
                    {
                        FutureTimeTypeList = Data.OrderByDescending(x => x.Value);
                    }
                    else
                    {
                        FutureTimeTypeList = Array.Empty<StrKeyValueInfo>();
                    }
                }
                else
                {
                    FutureTimeTypeList = Array.Empty<StrKeyValueInfo>();
                }
                //ProductInst
                var CoinListResult = await ApiService.GetAsync<string[]>("/api/FutureCoinList", $"ApiCode={apicode}");
                if (CoinListResult.Success)
                {
                    var Data = CoinListResult.Data ?? Array.Empty<string>();
                    if (Data != null)
                    {
                        // Instruments are sorted in ascending order using the default string
                        // comparer.
                        CoinsList = Data.OrderBy(x => x);
                    }
                }
                else
                {
                    CoinsList = Array.Empty<string>();
                }
            }
            else
            {
                // With no exchange chosen, all three dependent lists are emptied.
                ApiAccountList = Array.Empty<ApiAccount>();
                FutureTimeTypeList = Array.Empty<StrKeyValueInfo>();
                CoinsList = Array.Empty<string>();
            }
            // A single re-render after every request has finished shows the new lists together.
            StateHasChanged();
        }
    }
}
