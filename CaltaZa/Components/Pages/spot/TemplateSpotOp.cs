/*
 * Provides the page that creates or edits a spot template. On start it loads the indicator and
 * fee-solution lists, and then, when the GID query value is set, fetches that template into model
 * and enters edit mode; otherwise it edits a blank model. Reinforce and resistance rows are added
 * or edited through dialogs, and copied or deleted after a confirmation prompt. SelectTemplate can
 * overwrite the whole model with another template while keeping the current GID. SaveTpl runs form
 * validation and field checks chosen by IsSuperReInforce, posts the model, and returns to the
 * template list on success.
 */
using CaltaZa.Components.Dialogs;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

using MudBlazor;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CaltaZa.Components.Pages.spot;

[Route("/spot/templatespotop")]
public partial class TemplateSpotOp : ProtectedPageBase
{
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IPreferenceService PreferenceService { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ApiService ApiService { get; set; } = default!;
    [Inject] private DataService DataService { get; set; } = default!;
    [Inject] private AuthService AuthService { get; set; } = default!;
    [Inject] private LayoutService LayoutService { get; set; } = default!;
    [Inject] private AppState State { get; set; } = default!;
    [Inject] private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; }
    [Inject] private IStringLocalizer<Languages.AppStrings> L { get; set; }
    /// <summary>
    /// Filled from the query string; a non-empty value puts the page in edit mode and is used as
    /// the key for loading the template.
    /// </summary>
    [SupplyParameterFromQuery] public string? GID { get; set; }

    /// <summary>
    /// Set by the markup reference; SaveTpl calls into it directly, so it must be bound before a
    /// save runs.
    /// </summary>
    MudForm? form = null;
    /// <summary>
    /// 0 selects simple reinforce (ReinforceRate and ReinforcePercent are checked on save), 1
    /// selects super reinforce (ReinforceConfig rows are checked instead).
    /// </summary>
    int IsSuperReInforce = 0;
    /// <summary>
    /// Set true only when the API reports success, even if the returned data was null and an empty
    /// list was used.
    /// </summary>
    bool loadIndicatorSuccess = false;
    bool loadFeeSolutionSuccess = false;
    /// <summary>
    /// Starts as a blank template so create mode binds to default values; GetTemplateItem and
    /// SelectTemplate replace the whole object rather than editing it.
    /// </summary>
    SpotTemplate model = new SpotTemplate();
    IEnumerable<Indicator> IndicatorList = new List<Indicator>();
    IEnumerable<FeeSolution> FeeSolutionList = new List<FeeSolution>();
    string ActionName = "";

    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
        LayoutService.UpdateTitle($"{L["Templates"]} - {L["Spot"]}");

        // The lists are loaded one after the other and before the template, so IndicatorList is
        // ready for the row edit dialogs.
        await loadIndicatorList();
        await loadFeeSolutionList();

        // 编辑与创建
        if (!string.IsNullOrEmpty(GID))
        {
            ActionName = L["Edit"];
            await GetTemplateItem(GID);

            // Only a loaded template with at least one reinforce row switches to super mode; a
            // null or empty list leaves the value at 0.
            if (model != null && model.ReinforceConfig != null && model.ReinforceConfig.Count > 0)
            {
                IsSuperReInforce = 1;
            }
        }
        else
        {
            ActionName = L["Create"];
        }
    }

    /// <summary>
    /// 获取模板详情
    /// </summary>
    private async Task GetTemplateItem(string GID)
    {
        // The GID is placed into the query text as given, with no encoding applied here.
        ApiResponse<SpotTemplate> apiResponse = await ApiService.GetAsync<SpotTemplate>("/api/SpotTemplateItem", $"GID={GID}");
        if (apiResponse.Success)
        {
            if (apiResponse.Data != null)
            {
                // Only a successful response with data replaces model; both failure paths below
                // leave the blank model in place and navigate back to the list.
                model = apiResponse.Data;
            }
            else
            {
                // Success with no data is treated as an error, showing the server message or a
                // generic one.
                Snackbar?.Add(apiResponse.Message ?? L["Unknown_Error"], Severity.Error);
                Nav.NavigateTo("/spot/templatespot", false, false);
            }
        }
        else
        {
            Snackbar?.Add(L["Failed_to_load_data_s"], Severity.Error);
            Nav.NavigateTo("/spot/templatespot", false, false);
        }

        // Requests a render because model may have been replaced.
        StateHasChanged();
    }

    /// <summary>
    /// 指标列表
    /// </summary>
    private async Task loadIndicatorList()
    {
        ApiResponse<Indicator[]> apiResponse = await ApiService.GetAsync<Indicator[]>("/api/IndicatorList", $"");
        if (apiResponse.Success)
        {
            loadIndicatorSuccess = true;
            // A null payload becomes an empty array, so IndicatorList is never null after this
            // call.
            IndicatorList = apiResponse.Data ?? Array.Empty<Indicator>();
        }
        else
        {
            loadIndicatorSuccess = false;
            IndicatorList = new List<Indicator>();
        }
    }

    private async Task loadFeeSolutionList()
    {
        ApiResponse<FeeSolution[]> apiResponse = await ApiService.GetAsync<FeeSolution[]>("/api/FeeSolutionList", $"");
        if (apiResponse.Success)
        {
            loadFeeSolutionSuccess = true;
            // Same pattern as the indicator list: null data becomes an empty array and failure
            // gives an empty list.
            FeeSolutionList = apiResponse.Data ?? Array.Empty<FeeSolution>();
        }
        else
        {
            loadFeeSolutionSuccess = false;
            FeeSolutionList = new List<FeeSolution>();
        }
    }

    private async Task DeleteReinforceItem(ReinforceItemInfo ri)
    {
        // 调用确认窗口
        bool isConfirmed = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Confirm_Deletion_FinalConfirm"], false, Color.Error);

        if (isConfirmed)
        {
            // Removes the first element equal to ri, so the list shrinks by at most one row.
            model.ReinforceConfig.Remove(ri);
        }
    }

    private async Task CopyReinforceItem(ReinforceItemInfo ri)
    {
        // 调用确认窗口
        bool isConfirmed = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Copy_parameters_to_subsequent_rows"], false, Color.Warning);

        if (isConfirmed)
        {
            // The copy is placed directly after the source row; for rows [A, B], copying A gives
            // [A, A', B].
            int ind = model.ReinforceConfig.IndexOf(ri);
            // A JSON round trip produces an independent object, so editing the new row does not
            // change the original.
            ReinforceItemInfo newRow = JsonHelper.Deserialize<ReinforceItemInfo>(JsonHelper.Serialize(ri));
            model.ReinforceConfig.Insert(ind + 1, newRow);
        }
    }

    // 补仓试算
    private async Task ReinforceCalc()
    {
        // Without any rows there is nothing to pass to the calculation dialog, so it warns and
        // returns.
        if (model.ReinforceConfig == null || model.ReinforceConfig.Count == 0)
        {
            Snackbar?.Add(L["No_reinforce_items_to_calculate"], Severity.Warning);
            return;
        }

        // The dialog receives the live ReinforceConfig list, not a copy.
        var parameters = new DialogParameters
        {
            ["ActionName"] = L["Reinforce_calculate"].ToString(),
            ["items"] = model.ReinforceConfig,
        };

        DialogOptions? dialogOptions = new DialogOptions()
        {
            NoHeader = true,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            MaxWidth = MudBlazor.MaxWidth.Small,
            FullWidth = true
        };

        // 显示弹出窗口
        var dialog = await DialogService.ShowAsync<ReinforceCalcDialog>("", parameters, dialogOptions);
        var result = await dialog.Result;
    }

    private async Task EditReinforceItemDialog(int rowIndex, ReinforceItemInfo? ri = null)
    {
        string dialogTitle = L["Create"];
        // rowIndex of -1 means a new row; any value above -1 is both the edit flag and the
        // position that is overwritten later.
        if (rowIndex > -1)
        {
            dialogTitle = L["Edit"];
        }

        if (ri == null)
        {
            // A blank item is created for new rows so the dialog always has a model to bind.
            ri = new ReinforceItemInfo();
        }

        var parameters = new DialogParameters
        {
            ["ActionName"] = dialogTitle,
            ["DefaultModel"] = ri,
            ["IndicatorList"] = IndicatorList,
            ["RowIndex"] = rowIndex,
        };

        DialogOptions? dialogOptions = new DialogOptions()
        {
            NoHeader = true,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            MaxWidth = MudBlazor.MaxWidth.Small,
            FullWidth = true
        };

        // 显示弹出窗口
        var dialog = await DialogService.ShowAsync<EditReinforceItemDialog>("", parameters, dialogOptions);
        var result = await dialog.Result;

        // Only a confirmed close that carries data changes the list; cancelling or closing with no
        // data leaves it as it was.
        if (result != null && !result.Canceled && result.Data != null)
        {
            ReinforceItemInfo? _reinforceItem = ((ReinforceItemInfo)result.Data);
            if (rowIndex > -1)
            {
                // The dialog edits a copy and the row is replaced by the returned object, so
                // cancelling the dialog leaves the list untouched.
                model.ReinforceConfig[rowIndex] = _reinforceItem; // 更新方式 
            }
            else
            {
                // New rows are always appended at the end of the list.
                model.ReinforceConfig.Add(_reinforceItem);
            }
        }
    }

    private async Task CopyResistanceItem(ResistanceItemInfo ri)
    {
        // 调用确认窗口
        bool isConfirmed = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Copy_parameters_to_subsequent_rows"], false, Color.Warning);

        if (isConfirmed)
        {
            // Mirrors CopyReinforceItem: a JSON-cloned copy is inserted right after the source
            // row.
            int ind = model.ResistanceConfig.IndexOf(ri);
            ResistanceItemInfo newRow = JsonHelper.Deserialize<ResistanceItemInfo>(JsonHelper.Serialize(ri));
            model.ResistanceConfig.Insert(ind + 1, newRow);
        }
    }

    private async Task DeleteResistanceItem(ResistanceItemInfo ri)
    {
        // 调用确认窗口
        bool isConfirmed = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Confirm_Deletion_FinalConfirm"], false, Color.Error);

        if (isConfirmed)
        {
            // Removes the first matching resistance row, after the user confirms.
            model.ResistanceConfig.Remove(ri);
        }
    }

    private async Task EditResistanceItemDialog(int rowIndex, ResistanceItemInfo? ri = null)
    {
        // Same create/edit convention as the reinforce dialog: -1 creates, any other index edits
        // that position.
        string dialogTitle = L["Create"];
        if (rowIndex > -1)
        {
            dialogTitle = L["Edit"];
        }

        if (ri == null)
        {
            // A blank resistance item is created for new rows so the dialog always has a model to
            // bind.
            ri = new ResistanceItemInfo();
        }

        var parameters = new DialogParameters
        {
            ["ActionName"] = dialogTitle,
            ["DefaultModel"] = ri,
            ["IndicatorList"] = IndicatorList,
            ["RowIndex"] = rowIndex,
        };

        DialogOptions? dialogOptions = new DialogOptions()
        {
            NoHeader = true,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            MaxWidth = MudBlazor.MaxWidth.Small,
            FullWidth = true
        };

        // 显示弹出窗口
        var dialog = await DialogService.ShowAsync<EditResistanceItemDialog>("", parameters, dialogOptions);
        var result = await dialog.Result;

        if (result != null && !result.Canceled && result.Data != null)
        {
            ResistanceItemInfo? _resistanceItem = ((ResistanceItemInfo)result.Data);
            // A returned item replaces the row at rowIndex; with -1 it is appended.
            if (rowIndex > -1)
            {
                // 更新方式
                model.ResistanceConfig[rowIndex] = _resistanceItem;
            }
            else
            {
                model.ResistanceConfig.Add(_resistanceItem);
            }

        }
    }

    private async Task SelectTemplate()
    {
        // 将参数放入DialogParameters中传递给弹出窗口
        string dialogTitle = L["Select_Spot_Template"];
        var parameters = new DialogParameters
        {
            ["ActionName"] = dialogTitle,
        };

        DialogOptions? dialogOptions = new DialogOptions()
        {
            NoHeader = true,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            MaxWidth = MudBlazor.MaxWidth.Small,
            FullWidth = true
        };

        // 显示弹出窗口
        var dialog = await DialogService.ShowAsync<SelectSpotTplDialog>("", parameters, dialogOptions);
        var result = await dialog.Result;

        if (result != null && !result.Canceled && result.Data != null)
        {
            SpotTemplate? _spotTemplate = ((SpotTemplate)result.Data);

            // The chosen template's fields are taken but the current GID is kept, so in edit mode
            // the save still targets the record being edited; editing X and picking Y saves Y's
            // settings under X's GID.
            string currentGid = model.GID;
            model = _spotTemplate;
            model.GID = currentGid;

            // The mode is recomputed from the chosen template: rows present give 1, none give 0.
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

    // 保存模板
    private async Task SaveTpl()
    {
        // Validation must finish before IsValid is read, otherwise the form state may still
        // reflect the previous check.
        await form.ValidateAsync();
        StateHasChanged();

        if (!form.IsValid) return;

        // Checks run in order and stop at the first failure, so only one error message is shown
        // per attempt.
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

        // An entry indicator is required only when OpenDirect equals 2.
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

        // The opening quantity, the maximum holding quantity and the order timeout must each be
        // strictly positive; zero is rejected.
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

        // 简易补仓和超级补仓
        if (IsSuperReInforce == 0)
        {
            // In simple mode both the multiplier and the price change must be positive; in super
            // mode these fields are not checked at all, so a template with one row and a zero
            // multiplier still passes.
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
            // Super mode needs at least one reinforce row; null counts as empty.
            if (model.ReinforceConfig == null || model.ReinforceConfig.Count == 0)
            {
                Snackbar.Add(L["Please_add_at_least_one_additional_entry_setting"], Severity.Error);
                return;
            }
        }

        StateHasChanged();

        // 开始提交保存
        State.IsLoading = true;
        // The response wraps a nested ApiResponse, but only the outer Success decides the outcome
        // here.
        ApiResponse<ApiResponse<string>> apiResponse = await ApiService.PostAsync<SpotTemplate, ApiResponse<string>>("/api/SpotTemplateSave", "", model);
        if (apiResponse.Success)  // API请求成功
        {
            Snackbar?.Add(L["Action_Successful"], Severity.Success);
            // On success the page leaves for the template list, so the updated data is shown
            // there.
            Nav.NavigateTo("/spot/templatespot", false, false);
        }
        else
        {
            Snackbar?.Add(apiResponse.Message ?? L["Unknown_Error"], Severity.Error);
        }
        // The loading flag is cleared after either branch, so a failed save leaves the form usable
        // for another attempt.
        State.IsLoading = false;
    }
}
