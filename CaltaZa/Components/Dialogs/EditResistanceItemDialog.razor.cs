/*
 * Shows a MudBlazor dialog that edits one ResistanceItemInfo exit entry, with its layout built in
 * C# render-tree code instead of markup. On initialization the caller's DefaultModel is copied
 * into model, and each field's ValueChanged callback writes straight into that copy. HandleForm
 * runs the form's validation and then a chain of cross-field rules, and closes the dialog with the
 * copy as its result only once every rule passes. The helpers Grid, Item, Section, SelectInt and
 * NumericField each return a RenderFragment, so the form reads as nested calls that are evaluated
 * against the current model on every render.
 */
using CaltaZa.Components.CustomComponents;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using static CaltaZa.Services.ApiService;

namespace CaltaZa.Components.Dialogs;

public class EditResistanceItemDialog : ComponentBase
{
    /// <summary>
    /// The object every field reads and writes, and the one handed back on save; starting with a
    /// fresh instance lets the form bind even when no DefaultModel is passed.
    /// </summary>
    private ResistanceItemInfo model = new();
    /// <summary>
    /// Filled by the reference capture in BuildRenderTree, so it stays null until the first render;
    /// HandleForm can rely on it because the save button only exists after that render.
    /// </summary>
    private MudForm? form;

    [Inject]
    private ISnackbar? snackbar { get; set; }
    [Inject]
    private IPreferenceService? PreferenceService { get; set; }
    [Inject]
    private IDialogService? DialogService { get; set; }
    [Inject]
    private NavigationManager? Nav { get; set; }
    [Inject]
    private ApiService? ApiService { get; set; }
    [Inject]
    private DataService? DataService { get; set; }
    [Inject]
    private AuthService? AuthService { get; set; }
    [Inject]
    private LayoutService? LayoutService { get; set; }
    [Inject]
    private AppState? State { get; set; }
    [Inject]
    private Blazored.LocalStorage.ILocalStorageService? LocalStorage { get; set; }
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [CascadingParameter]
    private IMudDialogInstance? MudDialog { get; set; }
    [Parameter]
    public string? ActionName { get; set; } = "";
    [Parameter]
    public ResistanceItemInfo? DefaultModel { get; set; }
    [Parameter]
    public IEnumerable<Indicator> IndicatorList { get; set; } = [];
    [Parameter]
    public int RowIndex { get; set; } = -1;
    /// <summary>
    /// The caller's entry, when given, is copied, so the form fields edit the copy and a closed
    /// dialog leaves the entry as it was.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
        if (DefaultModel is not null)
        {
            model = JsonHelper.Deserialize<ResistanceItemInfo>(JsonHelper.Serialize(DefaultModel));
        }
    }
    /// <summary>
    /// Closes without passing model back, so edits made to the copy are dropped.
    /// </summary>
    void CloseDialog() => MudDialog?.Close();
    private async Task HandleForm()
    {
        // Runs the fields' Required and Min checks; StateHasChanged then redraws so their error
        // texts show before the early return.
        await form!.ValidateAsync();
        StateHasChanged();
        if (!form.IsValid) return;
        // The checks run in order and stop at the first failure, which shows one snackbar message
        // and leaves the dialog open; for example ResistancePercent 1.5, IndicatorOption 0,
        // ResistanceType 0 and RollingSize 3 passes the first two checks and is rejected by the
        // third.
        if (model.ResistancePercent == decimal.Zero) { snackbar!.Add(L["Please_Enter_Exit_Change"], Severity.Error); return; }
        // Option 0 is the change-only exit, so it is the one choice that needs no indicator;
        // options 1 to 4 all need IndicatorGID set.
        if (model.IndicatorOption != 0 && string.IsNullOrEmpty(model.IndicatorGID)) { snackbar!.Add(L["Please_Select_Indicator"], Severity.Error); return; }
        if (model.ResistanceType == 0 && model.RollingSize > 0) { snackbar!.Add(L["Rolling_settings_are_only_compatible_with_Single_Entry_TP"], Severity.Error); return; }
        // RollingSize 2 with BatchClosePercent 0.5 is refused, while RollingSize 0 accepts any
        // exit ratio.
        if (model.RollingSize > 0 && model.BatchClosePercent > decimal.Zero) { snackbar!.Add(L["Rolling_and_Fractional_Exit_features_are_mutually_exclusive"], Severity.Error); return; }
        // Returns the instance the form edited, a copy of DefaultModel when one was passed.
        MudDialog!.Close(DialogResult.Ok(model));
    }

    /// <summary>
    /// Sequence numbers restart at 0 inside each RenderFragment lambda because each fragment is
    /// diffed on its own; they must stay fixed literals for Blazor to match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Elevation", 3);
        builder.AddComponentParameter(2, "Class", "pa-6");
        builder.AddComponentParameter(3, "Style", "overflow-y: scroll;overflow-x:hidden;");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenElement(0, "div");
            paper.AddAttribute(1, "class", "d-flex justify-space-between align-center mb-4");
            paper.OpenComponent<MudText>(2);
            paper.AddComponentParameter(3, "Typo", Typo.h6);
            paper.AddAttribute(4, "ChildContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudIcon>(0);
                title.AddComponentParameter(1, "Icon", Icons.Material.Filled.Lock);
                title.AddComponentParameter(2, "Class", "mr-2");
                title.CloseComponent();
                title.AddContent(3, " ");
                title.AddContent(4, ActionName);
            }));
            paper.CloseComponent();
            paper.OpenComponent<MudIconButton>(5);
            paper.AddComponentParameter(6, "Icon", Icons.Material.Filled.Close);
            paper.AddComponentParameter(7, "Variant", Variant.Text);
            // Binding the callback with this as receiver makes the component re-render after the
            // click.
            paper.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
            paper.CloseComponent();
            paper.CloseElement();
            paper.OpenComponent<MudForm>(9);
            // Passing model lets MudForm validate against the same instance the fields write to.
            paper.AddComponentParameter(10, "Model", model);
            paper.AddAttribute(11, "ChildContent", (RenderFragment)RenderFormContent);
            paper.AddComponentReferenceCapture(12, value => form = (MudForm)value);
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderFormContent(RenderTreeBuilder builder)
    {
        // The exit-method select spans 12 columns when IndicatorOption is 0 and 6 otherwise,
        // leaving the other 6 for the indicator picker; choosing option 2 re-renders the
        // component, so both columns appear at once. The change field gets no minimum (null), so
        // negative values pass field validation and only zero is rejected later in HandleForm.
        builder.AddContent(0, Grid(
            Item(12, Grid(
                Item(model.IndicatorOption == 0 ? 12 : 6, SelectInt(L["Exit_Method"].Value, model.IndicatorOption, v => model.IndicatorOption = v,
                    (0, L["Exit_Only_Change"].Value),
                    (1, L["Exit_Only_by_Indicator"].Value),
                    (2, L["Both_Conditions"].Value),
                    (3, L["Either_Condition"].Value),
                    (4, L["Either_Met_and_In_Profit"].Value))),
                IndicatorPicker())),
            Item(12, SelectInt(L["TP_Method"].Value, model.ResistanceType, v => model.ResistanceType = v,
                (0, L["Total_TP"].Value),
                (1, L["Single_TP"].Value))),
            Item(12, Grid(
                Item(6, NumericField<decimal>($"{L["TP_Change"]}(%)", model.ResistancePercent, v => model.ResistancePercent = v, null, 0.0001m)),
                Item(6, NumericField<decimal>($"{L["Callback"]}(%)", model.ResistancePercentBack, v => model.ResistancePercentBack = v, 0m, 0.0001m)))),
            Item(12, NumericField<decimal>($"{L["Min_TP_Change"]}(%)", model.MinResistancePercent, v => model.MinResistancePercent = v, 0m, 0.0001m))));
        builder.AddContent(1, Section(L["Rolling_Config"].Value));
        // Rolling depth counts whole steps with a floor of 0; any value above 0 turns on the rules
        // HandleForm checks against ResistanceType and BatchClosePercent.
        builder.AddContent(2, Grid(
            Item(12, NumericField<int>(L["Rolling_Depth"].Value, model.RollingSize, v => model.RollingSize = v, 0, 1, L["Rolling_Config_Description"].Value))));
        builder.AddContent(3, Section(L["Fractional_Exit_Settings"].Value));
        builder.AddContent(4, Grid(
            Item(12, SelectInt(L["Calculation_Basis"].Value, model.BatchCloseType, v => model.BatchCloseType = v,
                (0, L["Total_Position"].Value),
                (1, L["Tier_Position"].Value),
                (2, L["Max_Position_Amount"].Value))),
            Item(12, NumericField<decimal>($"{L["Exit_Ratio"]}(%)", model.BatchClosePercent, v => model.BatchClosePercent = v, 0m, 0.0001m, L["Fractional_Exit_Description"].Value))));
        // The save button sits inside the form content, so it is rendered together with the fields
        // whose reference HandleForm uses.
        builder.OpenComponent<MudButton>(5);
        builder.AddComponentParameter(6, "Variant", Variant.Filled);
        builder.AddComponentParameter(7, "Class", "mt-4");
        builder.AddComponentParameter(8, "Color", Color.Primary);
        builder.AddComponentParameter(9, "Size", Size.Large);
        builder.AddComponentParameter(10, "FullWidth", true);
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleForm));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(save => save.AddContent(0, L["Save"].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// For option 0 the fragment writes nothing, so the grid slot stays empty instead of holding an
    /// empty column.
    /// </summary>
    private RenderFragment IndicatorPicker() => builder =>
    {
        if (model.IndicatorOption != 0)
        {
            builder.AddContent(0, Item(6, RenderIndicatorSelect));
        }
    };

    private void RenderIndicatorSelect(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<string>>(0);
        builder.AddComponentParameter(1, "Required", true);
        builder.AddComponentParameter(2, "RequiredError", L["This_field_is_required"].Value);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Margin", Margin.Dense);
        builder.AddComponentParameter(5, "Label", L["Exit_Indicators"].Value);
        builder.AddComponentParameter(6, "Value", model.IndicatorGID);
        // An empty pick leaves IndicatorGID empty, which fails both the Required check here and
        // the explicit check in HandleForm.
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, v => model.IndicatorGID = v));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(items =>
        {
            // With an empty IndicatorList the select has no items, so Required can never be met
            // while an indicator option is chosen.
            foreach (var item in IndicatorList)
            {
                items.OpenComponent<MudSelectItem<string>>(0);
                items.AddComponentParameter(1, "Value", item.GID);
                items.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, item.IndicatorName)));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Children are written in the order given, each wrapped only by the MudGrid, so callers
    /// control layout purely through argument order.
    /// </summary>
    private static RenderFragment Grid(params RenderFragment[] items) => builder =>
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
        {
            foreach (var item in items)
            {
                grid.AddContent(0, item);
            }
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// xs is the column span on MudBlazor's 12-column grid: 12 fills the row, 6 takes half.
    /// </summary>
    private static RenderFragment Item(int xs, RenderFragment content) => builder =>
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", xs);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
    };

    /// <summary>
    /// Renders a centered FormSection heading with no child content; it separates the groups of
    /// fields that follow it.
    /// </summary>
    private static RenderFragment Section(string title) => builder =>
    {
        builder.OpenComponent<FormSection>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "Centered", true);
        builder.CloseComponent();
    };

    /// <summary>
    /// The value is captured when the fragment is built; because the callback targets this, each
    /// change re-renders the component, rebuilds the fragment, and the select shows the newly
    /// stored value.
    /// </summary>
    private RenderFragment SelectInt(string label, int value, Action<int> setValue, params (int Value, string Text)[] options) => builder =>
    {
        builder.OpenComponent<MudSelect<int>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Margin", Margin.Dense);
        builder.AddComponentParameter(3, "Label", label);
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<int>(this, setValue));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var option in options)
            {
                items.OpenComponent<MudSelectItem<int>>(0);
                items.AddComponentParameter(1, "Value", option.Value);
                items.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, option.Text)));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// T is limited to structs so T? is a nullable value; a null min omits the Min parameter
    /// entirely, and a null helperText omits HelperText.
    /// </summary>
    private RenderFragment NumericField<T>(string label, T value, Action<T> setValue, T? min, T step, string? helperText = null) where T : struct => builder =>
    {
        builder.OpenComponent<MudNumericField<T>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "RequiredError", L["This_field_is_required"].Value);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        // The skipped sequence numbers stay reserved, so later parameters keep the same numbers
        // whether or not the optional ones are written.
        if (min.HasValue)
        {
            builder.AddComponentParameter(4, "Min", min.Value);
        }
        builder.AddComponentParameter(5, "Step", step);
        builder.AddComponentParameter(6, "Required", true);
        if (helperText is not null)
        {
            builder.AddComponentParameter(7, "HelperText", helperText);
        }
        builder.AddComponentParameter(8, "Variant", Variant.Outlined);
        builder.AddComponentParameter(9, "Value", value);
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
        builder.CloseComponent();
    };
}
