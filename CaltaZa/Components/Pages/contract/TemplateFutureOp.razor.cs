/*
 * Blazor page for creating or editing a futures contract template, chosen by whether the GID query
 * value is present. On start it loads the indicator and fee-solution lists, then, in edit mode,
 * the template itself, and sets IsSuperReInforce to 1 when that template has reinforce rows. The
 * reinforce and resistance row lists on the model are changed in place through edit dialogs and
 * confirm prompts, and SelectTemplate can swap in a whole other template while keeping the current
 * GID. SaveTpl runs the form rules and its own field checks in order, posts the model, and returns
 * to the template list on success.
 */
using CaltaZa.Components.Dialogs;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Pages.contract
{
    [Route("/contract/templatefutureop")]
    public partial class TemplateFutureOp : ProtectedPageBase
    {
        private MudForm form;

        [SupplyParameterFromQuery]
        public string GID { get; set; }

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
        /// The single working copy bound to the form; GetTemplateItem and SelectTemplate replace it
        /// outright, and the row methods mutate its ReinforceConfig and ResistanceConfig lists
        /// directly.
        /// </summary>
        private FutureTemplate model = new FutureTemplate();
        private IEnumerable<Indicator> IndicatorList = new List<Indicator>();
        private IEnumerable<FeeSolution> FeeSolutionList = new List<FeeSolution>();
        private string ActionName = "";
        /// <summary>
        /// 0 or 1 flag read by SaveTpl to choose between the flat reinforce checks and the tiered
        /// row check; it starts at 0, so create mode starts as flat.
        /// </summary>
        private int IsSuperReInforce;
        private bool loadIndicatorSuccess;
        private bool loadFeeSolutionSuccess;

        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();
            LayoutService.UpdateTitle($"{L["Templates"]} - {L["Contract"]}");
            // The two list loads run one after the other and before the template load; each keeps
            // its list non-null on failure, so the page can still open and pass IndicatorList to
            // the row dialogs.
            await loadIndicatorList();
            await loadFeeSolutionList();
            if (!string.IsNullOrEmpty(GID))
            {
                ActionName = L["Edit"];
                await GetTemplateItem(GID);
                // Only edit mode sets the flag here, and only to 1 when the loaded template
                // already has rows; a template with no rows leaves it at 0.
                if (model != null && model.ReinforceConfig != null && model.ReinforceConfig.Count > 0)
                {
                    IsSuperReInforce = 1;
                }
            }
            else
            {
                // 仅创建 GID 参数为空
                ActionName = L["Create"];
            }
        }

        /// <summary>
        /// Fills model from the server by GID. A successful call with null data shows the server
        /// message (or a generic error) and returns to the list page, as does a failed call;
        /// StateHasChanged runs in every case so the form shows the new model.
        /// </summary>
        private async Task GetTemplateItem(string GID)
        {
            var resp = await ApiService.GetAsync<FutureTemplate>("/api/FutureTemplateItem", $"GID={GID}");
            if (resp.Success)
            {
                if (resp.Data != null)
                {
                    model = resp.Data;
                }
                else
                {
                    Snackbar?.Add(resp.Message ?? L["Unknown_Error"], Severity.Error);
                    Nav.NavigateTo("/contract/templatefuture", false);
                }
            }
            else
            {
                Snackbar?.Add(L["Failed_to_load_data_s"], Severity.Error);
                Nav.NavigateTo("/contract/templatefuture", false);
            }

            StateHasChanged();
        }

        /// <summary>
        /// On success the list is the returned array, or an empty array when the data is null; on
        /// failure it is an empty list, so IndicatorList is never null after this call.
        /// </summary>
        private async Task loadIndicatorList()
        {
            // 如果涉及敏感信息传递：使用 body 和 POST 请求
            // 如果不涉及敏感信息传递，则使用参数方式 GET 请求
            var resp = await ApiService.GetAsync<Indicator[]>("/api/IndicatorList", "");
            if (resp.Success)
            {
                loadIndicatorSuccess = true;
                IndicatorList = resp.Data ?? [];
            }
            else
            {
                loadIndicatorSuccess = false;
                IndicatorList = new List<Indicator>();
            }
        }
        /// <summary>
        /// Same pattern as loadIndicatorList: FeeSolutionList is the returned array, an empty array
        /// for null data, or an empty list on failure.
        /// </summary>
        private async Task loadFeeSolutionList()
        {
            // 如果涉及敏感信息传递：使用 body 和 POST 请求
            // 如果不涉及敏感信息传递，则使用参数方式 GET 请求
            var resp = await ApiService.GetAsync<FeeSolution[]>("/api/FeeSolutionList", "");
            if (resp.Success)
            {
                loadFeeSolutionSuccess = true;
                this.FeeSolutionList = resp.Data ?? [];
            }
            else
            {
                loadFeeSolutionSuccess = false;
                this.FeeSolutionList = new List<FeeSolution>();
            }
        }

        private async Task DeleteReinforceItem(ReinforceItemInfo ri)
        {
            bool? result = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Confirm_Deletion_FinalConfirm"], false, Color.Error);
            // The prompt returns a nullable bool, so a dismissed dialog (null) and a "no" (false)
            // both leave the row in place.
            if (result is true)
            {
                // List.Remove takes out the first matching entry and does nothing if none matches.
                model.ReinforceConfig.Remove(ri);
            }
        }
        private async Task CopyReinforceItem(ReinforceItemInfo ri)
        {
            bool? result = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Copy_parameters_to_subsequent_rows"], false, Color.Warning);
            if (result == true)
            {
                // The copy goes directly below the source row: with ri at index 2 the copy lands
                // at 3 and later rows shift down by one. If ri is not in the list, IndexOf gives
                // -1 and the copy is inserted at index 0.
                var index = model.ReinforceConfig.IndexOf(ri);

                // Inserting ri itself would put the same object in the list twice; the JSON round
                // trip builds a new object carrying the same values.
                var newItem = JsonHelper.Deserialize<ReinforceItemInfo>(JsonHelper.Serialize(ri));

                // 插入行索引是以0行开始的
                model.ReinforceConfig.Insert(index + 1, newItem);

                StateHasChanged();
            }
        }

        private async Task ReinforceCalc()
        {
            if (model.ReinforceConfig == null || model.ReinforceConfig.Count == 0)
            {
                Snackbar?.Add(L["No_reinforce_items_to_calculate"], Severity.Warning);
                return;
            }
            // The dialog is handed model.ReinforceConfig itself, the same list reference, not a
            // copy.
            var parameters = new DialogParameters
            {
                { "ActionName", L["Reinforce_calculate"].ToString() },
                { "items", model.ReinforceConfig}
            };

            // Start the dialog and display it on screen. The dialog will be async
            var dialog = await DialogService.ShowAsync<ReinforceCalcDialog>("", parameters, new DialogOptions
            {
                NoHeader = true,
                BackdropClick = false,
                CloseOnEscapeKey = false,
                MaxWidth = MaxWidth.Large,
                FullWidth = true
            });
            // The page waits here until the dialog closes.
            var result = await dialog.Result;
        }
        /// <summary>
        /// rowIndex is -1 to create a row, which is appended, or the index of an existing row,
        /// which is replaced. A null ri gives the dialog a fresh empty item as its starting model.
        /// </summary>
        private async Task EditReinforceItemDialog(int rowIndex, ReinforceItemInfo? ri = null)
        {
            // The dialog title is kept in its own local, apart from the page's ActionName, so it
            // does not change the page title.
            string dialogTitle = L["Create"];
            if (rowIndex > -1)
            {
                dialogTitle = L["Edit"];
            }
            if (ri == null)
            {
                ri = new();
            }
            var parameters = new DialogParameters
            {
                { "ActionName", dialogTitle },
                { "DefaultModel", ri },
                { "IndicatorList", this.IndicatorList },
                { "RowIndex", rowIndex },
            };

            // Start the dialog and display it on screen. The dialog will be async
            var dialog = await DialogService.ShowAsync<EditReinforceItemDialog>("", parameters, new DialogOptions
            {
                NoHeader = true,
                BackdropClick = false,
                CloseOnEscapeKey = false,
                MaxWidth = MaxWidth.Large,
                FullWidth = true
            });
            var result = await dialog.Result;
            // A cancelled dialog, a missing result or null data leaves the list untouched;
            // otherwise the data is cast to ReinforceItemInfo.
            if (result != null && !result.Canceled && result.Data != null)
            {
                var res = (ReinforceItemInfo)result.Data;
                if (rowIndex > -1)
                {
                    // Replaces the entry at rowIndex with the object returned by the dialog, so
                    // the row's position is kept.
                    model.ReinforceConfig[rowIndex] = res;
                }
                else
                {
                    model.ReinforceConfig.Add(res);
                }
            }
        }
        private async Task CopyResistanceItem(ResistanceItemInfo ri)
        {
            // Same copy-below rule as CopyReinforceItem, applied to the resistance rows.
            bool? result = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Copy_parameters_to_subsequent_rows"], false, Color.Warning);
            if (result == true)
            {
                var index = model.ResistanceConfig.IndexOf(ri);

                var newItem = JsonHelper.Deserialize<ResistanceItemInfo>(JsonHelper.Serialize(ri));

                // 插入行索引是以0行开始的
                model.ResistanceConfig.Insert(index + 1, newItem);
            }
        }
        private async Task DeleteResistanceItem(ResistanceItemInfo ri)
        {
            bool? result = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Confirm_Deletion_FinalConfirm"], false, Color.Error);
            if (result is true)
            {
                model.ResistanceConfig.Remove(ri);
            }
        }
        /// <summary>
        /// Mirror of EditReinforceItemDialog for resistance rows: -1 appends the returned item, any
        /// other index replaces the row at that index.
        /// </summary>
        private async Task EditResistanceItemDialog(int rowIndex, ResistanceItemInfo? ri = null)
        {
            string dialogTitle = L["Create"];
            if (rowIndex > -1)
            {
                dialogTitle = L["Edit"];
            }
            if (ri == null)
            {
                ri = new();
            }
            var parameters = new DialogParameters
            {
                { "ActionName", dialogTitle },
                { "DefaultModel", ri },
                { "IndicatorList", this.IndicatorList },
                { "RowIndex", rowIndex },
            };

            // Start the dialog and display it on screen. The dialog will be async
            var dialog = await DialogService.ShowAsync<EditResistanceItemDialog>("", parameters, new DialogOptions
            {
                NoHeader = true,
                BackdropClick = false,
                CloseOnEscapeKey = false,
                MaxWidth = MaxWidth.Large,
                FullWidth = true
            });
            var result = await dialog.Result;
            if (result != null && !result.Canceled && result.Data != null)
            {
                var res = (ResistanceItemInfo)result.Data;
                if (rowIndex > -1)
                {
                    model.ResistanceConfig[rowIndex] = res;
                }
                else
                {
                    model.ResistanceConfig.Add(res);
                }
            }
        }
        /// <summary>
        /// Lets the user pick an existing template and load all of its settings into the form.
        /// </summary>
        private async Task SelectTemplate()
        {
            string dialogTitle = L["Select_Contract_Template"];

            var parameters = new DialogParameters
            {
                { "ActionName", dialogTitle },
            };

            // Start the dialog and display it on screen. The dialog will be async
            var dialog = await DialogService.ShowAsync<SelectFutureTplDialog>("", parameters, new DialogOptions
            {
                NoHeader = true,
                BackdropClick = false,
                CloseOnEscapeKey = false,
                MaxWidth = MaxWidth.Large,
                FullWidth = true
            });
            var result = await dialog.Result;
            if (result != null && !result.Canceled && result.Data != null)
            {
                var res = (FutureTemplate)result.Data;
                // The chosen template replaces model, but the GID from before is put back, so a
                // save still targets the template being edited, or creates a new one when GID was
                // empty.
                var currentGid = model.GID;
                model = res;
                model.GID = currentGid;
                // Unlike OnInitializedAsync, the flag is set both ways here, so loading a template
                // without rows switches back to flat mode.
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

        private async Task SaveTpl()
        {
            // Form rules run first; if any fail, the method stops before the field checks and the
            // server call.
            await form.ValidateAsync(); // 触发所有规则
            StateHasChanged(); // 刷新UI
            if (!form.IsValid)
            {
                return;
            }
            // Each check below shows its own message and returns at the first failure, so the user
            // sees one error at a time, in this order.
            if (string.IsNullOrEmpty(model.TemplateName))
            {
                Snackbar.Add(L["Please_enter_template_name"], Severity.Error);
                return;
            }
            if (string.IsNullOrEmpty(model.CoinsName))
            {
                Snackbar.Add(L["Please_fill_in_the_applicable_currency"], Severity.Error);
                return;
            }
            if (model.LeverageType <= 0)
            {
                Snackbar.Add(L["Please_choose_your_leverage"], Severity.Error);
                return;
            }
            // An empty entry indicator is rejected only when OpenDirect is 2; for example,
            // OpenDirect 2 with IndicatorGID empty stops the save here.
            if (model.OpenDirect == 2 && string.IsNullOrEmpty(model.IndicatorGID))
            {
                Snackbar.Add(L["Please_Select_Entry_Indicators"], Severity.Error);
                return;
            }
            // Any CloseOption above 0 requires a close indicator.
            if (model.CloseOption > 0 && string.IsNullOrEmpty(model.CloseIndicatorGID))
            {
                Snackbar.Add(L["Please_Select_Close_Indicators"], Severity.Error);
                return;
            }
            // These numeric checks reject zero as well as negative values.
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
            // In flat mode (flag 0), both the multiplier and the price change must be positive; in
            // tiered mode, those two fields are not checked and at least one reinforce row is
            // required instead.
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
            else
            {
                // 分级加仓要设置分级加仓项
                if (model.ReinforceConfig == null || model.ReinforceConfig.Count == 0)
                {
                    Snackbar.Add(L["Please_add_at_least_one_additional_entry_setting"], Severity.Error);
                    return;
                }
            }

            StateHasChanged();
            // The shared loading flag is set around the POST and cleared after either outcome,
            // since no path between here and the end returns early.
            State.IsLoading = true;

            var resp = await ApiService.PostAsync<FutureTemplate, ApiResponse<string>>(
                "/api/FutureTemplateSave",
                "",
                model
            );
            if (resp.Success)
            {
                Snackbar?.Add(L["Action_Successful"], Severity.Success);
                // On success the page leaves for the template list, so the loaded model is not
                // kept.
                Nav.NavigateTo("/contract/templatefuture", false);
            }
            else
            {
                // On failure the user stays on the form with their input intact, shown the server
                // message or a generic error.
                Snackbar?.Add(resp.Message ?? L["Unknown_Error"], Severity.Error);
            }

            State.IsLoading = false;
        }
    }
}
