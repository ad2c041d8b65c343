/*
 * A dialog that edits one indicator requirement: the caller passes a starting IndicatorRequired,
 * the list of available indicators and the list of K-line types. On start, and again whenever the
 * user picks another indicator, OnIndicatorNameChanged finds the matching IndicatorItem and
 * resizes the model's parameter arrays to match that item's input and output parameter counts.
 * BuildRenderTree and BuildFormContent build the dialog by hand, and each field writes straight
 * back into the working model through its ValueChanged callback. Save validates the MudForm and
 * closes with the model as the result; Close dismisses the dialog without one.
 */
using CaltaZa.Components.CustomComponents;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Extensions;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using static CaltaZa.Services.DataService;

namespace CaltaZa.Components.Dialogs;

/// <summary>
/// The component is written as plain C# with a hand-built render tree, so the markup and its
/// sequence numbers live in BuildRenderTree and BuildFormContent below.
/// </summary>
public class EditIndicatorItemDialog : ComponentBase
{
    /// <summary>
    /// This is filled by the reference capture in BuildRenderTree, so it is null until the first
    /// render. HandleForm can only run from the rendered Save button, so it always sees a filled
    /// reference.
    /// </summary>
    private MudForm form;

    [Inject] private ISnackbar snackbar { get; set; }
    [Inject] private IPreferenceService PreferenceService { get; set; }
    [Inject] private IDialogService DialogService {get; set;}
    [Inject] private NavigationManager Nav { get; set; }
    [Inject] private ApiService ApiService { get; set; }
    [Inject] private DataService DataService { get; set; }
    [Inject] private AuthService AuthService { get; set; }
    [Inject] private LayoutService LayoutService { get; set; }
    [Inject] private AppState State { get; set; }
    [Inject] private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; }
    [Inject] private IStringLocalizer<AppStrings> L { get; set; }

   

    /// <summary>
    /// This is the working copy that every field reads and writes. It starts empty when no
    /// DefaultModel is given.
    /// </summary>
    private IndicatorRequired model = new();
    [Parameter]
    public IndicatorRequired DefaultModel { get; set; }
    /// <summary>
    /// This is supplied by the enclosing MudBlazor dialog and is used to close it, with or without
    /// a result.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }
    [Parameter]
    public string ActionName { get; set; } = "";

    [Parameter]
    public int RowIndex { get; set; } = -1;

    /// <summary>
    /// This list is searched by IndicatorName to find CurrentIndicatorItem, and it also fills the
    /// indicator dropdown. Nothing here checks it for null, so it must be set.
    /// </summary>
    [Parameter]
    public IEnumerable<IndicatorItem> IndicatorItemList { get; set; }
    /// <summary>
    /// Each entry becomes a dropdown option: KlineName is the visible text and TimeLen is the value
    /// stored in model.KLineType.
    /// </summary>
    [Parameter]
    public IEnumerable<KlineType> KlineTypeList { get; set; }

    /// <summary>
    /// This is the catalogue entry for the indicator chosen now. Its InputParams and OutputParams
    /// set how many parameter fields are drawn and how long the model's arrays must be.
    /// </summary>
    private IndicatorItem CurrentIndicatorItem { get; set; }


    /// <summary>
    /// The copy made below must happen before the resize step, so the arrays being resized belong
    /// to the copy and not to the caller's object.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();

        if (DefaultModel != null)
        {
            // The form edits a copy, so DefaultModel changes only through the returned result.
            model = JsonHelper.Deserialize<IndicatorRequired>(JsonHelper.Serialize(DefaultModel));

        }

        // Running the lookup here sizes the arrays before the first render, so the indexed fields
        // in BuildFormContent stay within range.
        await OnIndicatorNameChanged();
    }

    /// <summary>
    /// The first matching name wins. The loop only assigns when it finds a match, so when no name
    /// matches, CurrentIndicatorItem keeps its earlier value (null on the first call) and the
    /// arrays are left as they are.
    /// </summary>
    async Task OnIndicatorNameChanged()
    {
        foreach (var item in IndicatorItemList)
        {
            if (item.IndicatorName == model.IndicatorName)
            {
                CurrentIndicatorItem = item;
                break;
            }
        }

        if(CurrentIndicatorItem != null)
        {
            // The model's InputParams must end with exactly one slot per input field of the item,
            // because BuildFormContent indexes model.InputParams by the item's positions.
            if (CurrentIndicatorItem.InputParams != null && CurrentIndicatorItem.InputParams.Length > 0)
            {
                // A missing array is made fresh, so every value starts at zero.
                if (model.InputParams == null)
                {
                    model.InputParams = new decimal[CurrentIndicatorItem.InputParams.Length];
                }
                else if (model.InputParams.Length != CurrentIndicatorItem.InputParams.Length)
                {
                    // Leading values are kept and the rest are cut or padded with zero. For
                    // example, old values [5, 10, 20] for an item with two inputs become [5, 10],
                    // and [5] for an item with three inputs becomes [5, 0, 0].
                    var temp = new decimal[CurrentIndicatorItem.InputParams.Length];
                    for (int i = 0; i < model.InputParams.Length; i++)
                    {
                        // This guard stops the copy when the new array is shorter than the old
                        // one.
                        if (i >= temp.Length)
                        {
                            break;
                        }
                        temp[i] = model.InputParams[i];
                    }

                    model.InputParams = temp;
                }
            }
            else
            {
                // An indicator with no inputs gets an empty array, so the model never keeps values
                // from the previous indicator.
                model.InputParams = [];
            }
            

            // The start and end arrays are resized as a pair, one slot for each output parameter.
            // The loop in BuildFormContent indexes both of them by the same position.
            if (CurrentIndicatorItem.OutputParams != null && CurrentIndicatorItem.OutputParams.Length > 0)
            {
                // Only the start array is checked for null. When it is null, both arrays are made
                // fresh, so any values in the end array are dropped.
                if (model.IndicatorViceStart == null)
                {
                    model.IndicatorViceStart = new decimal[CurrentIndicatorItem.OutputParams.Length];
                    model.IndicatorViceEnd = new decimal[CurrentIndicatorItem.OutputParams.Length];
                }
                else if (model.IndicatorViceStart.Length != CurrentIndicatorItem.OutputParams.Length
                    || model.IndicatorViceStart.Length != model.IndicatorViceEnd.Length)
                {
                    // This branch runs when the start length differs from the output count, or
                    // when the start and end arrays differ from each other. Each array then keeps
                    // its own leading values, the same way InputParams does.
                    var temp = new decimal[CurrentIndicatorItem.OutputParams.Length];
                    for (int i = 0; i < model.IndicatorViceStart.Length; i++)
                    {
                        if (i >= temp.Length)
                        {
                            break;
                        }
                        temp[i] = model.IndicatorViceStart[i];
                    }
                    model.IndicatorViceStart = temp;

                    // The end array is copied separately, because its old length can differ from
                    // the start array's length.
                    temp = new decimal[CurrentIndicatorItem.OutputParams.Length];
                    for (int i = 0; i < model.IndicatorViceEnd.Length; i++)
                    {
                        if (i >= temp.Length)
                        {
                            break;
                        }
                        temp[i] = model.IndicatorViceEnd[i];
                    }
                    model.IndicatorViceEnd = temp;
                }
            }
            else
            {
                // With no output parameters both arrays are emptied, and no start or end fields
                // are drawn.
                model.IndicatorViceStart = [];
                model.IndicatorViceEnd = [];
            }
        }
    }

    /// <summary>
    /// Closing without a result gives the caller a cancelled dialog, so DefaultModel and the
    /// caller's data stay as they were.
    /// </summary>
    private void CloseDialog()
    {
        MudDialog.Close();
    }

    /// <summary>
    /// The dialog closes only when the form is valid; otherwise it stays open with the validation
    /// messages shown.
    /// </summary>
    private async Task HandleForm()
    {
        // ValidateAsync runs the rules set on each field, such as Required and Min, and updates
        // form.IsValid.
        await form.ValidateAsync();
        // This re-render makes the new error messages show right away.
        StateHasChanged();

        if (!form.IsValid)
        {
            return;
        }

        
        // Returns the edited copy.
        MudDialog.Close(DialogResult.Ok(model));
    }

    /// <summary>
    /// The nesting is MudDialog, then its title content and dialog content, then a MudPaper, then a
    /// MudForm whose child content comes from BuildFormContent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        // The title bar holds a Close button, the ActionName text between two spacers, and a Save
        // button that runs HandleForm.
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenElement(2, "div");
            title.AddAttribute(3, "class", "d-flex justify-space-between align-center mb-1");

            title.OpenComponent<MudButton>(4);
            title.AddComponentParameter(5, "StartIcon", Icons.Material.Filled.Close);
            title.AddComponentParameter(6, "Color", Color.Inherit);
            title.AddComponentParameter(7, "Size", Size.Small);
            title.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
            title.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(10, L["Close"].Value)));
            title.CloseComponent();

            title.OpenComponent<MudSpacer>(11);
            title.CloseComponent();

            title.OpenComponent<MudText>(12);
            title.AddAttribute(13, "ChildContent", (RenderFragment)(content => content.AddContent(14, ActionName)));
            title.CloseComponent();

            title.OpenComponent<MudSpacer>(15);
            title.CloseComponent();

            title.OpenComponent<MudButton>(16);
            title.AddComponentParameter(17, "StartIcon", Icons.Material.Filled.Save);
            title.AddComponentParameter(18, "Variant", Variant.Outlined);
            title.AddComponentParameter(19, "Color", Color.Inherit);
            title.AddComponentParameter(20, "Size", Size.Small);
            title.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleForm));
            title.AddAttribute(22, "ChildContent", (RenderFragment)(content => content.AddContent(23, L["Save"].Value)));
            title.CloseComponent();

            title.CloseElement();
        }));
        // The paper scrolls vertically and hides horizontal overflow, so a long parameter list
        // stays inside the dialog.
        builder.AddAttribute(24, "DialogContent", (RenderFragment)(dialogContent =>
        {
            dialogContent.OpenComponent<MudPaper>(25);
            dialogContent.AddComponentParameter(26, "Elevation", 3);
            dialogContent.AddComponentParameter(27, "Class", "pa-6");
            dialogContent.AddComponentParameter(28, "Style", "overflow-x: hidden; overflow-y: auto;");
            dialogContent.AddAttribute(29, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudForm>(30);
                // Giving the form the model ties its validation to the same object the fields
                // edit.
                paper.AddComponentParameter(31, "Model", model);
                paper.AddAttribute(32, "ChildContent", (RenderFragment)BuildFormContent);
                // This capture keeps the MudForm instance so HandleForm can validate it.
                paper.AddComponentReferenceCapture(33, value => form = (MudForm)value);
                paper.CloseComponent();
            }));
            dialogContent.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers only need to be unique within one builder. Each nested RenderFragment
    /// starts again at 0, and loops reuse one number for each repeated item, as Blazor expects.
    /// </summary>
    private void BuildFormContent(RenderTreeBuilder builder)
    {
        // Picking a new indicator changes the name first and then resizes the arrays, so the next
        // render draws fields that match the new item.
        builder.OpenComponent<MudSelect<string>>(0);
        builder.AddComponentParameter(1, "Required", true);
        builder.AddComponentParameter(2, "RequiredError", L["This_field_is_required"].Value);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Label", L["Indicator_Name"].Value);
        builder.AddComponentParameter(5, "Class", "mb-1");
        builder.AddComponentParameter(6, "Value", model.IndicatorName);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
        {
            model.IndicatorName = value;
            await OnIndicatorNameChanged();
        }));
        // Each option shows the indicator name and also uses it as the value, and that value is
        // what the lookup in OnIndicatorNameChanged matches on.
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var indicatorItem in IndicatorItemList)
            {
                AddSelectItem(items, 0, indicatorItem.IndicatorName, indicatorItem.IndicatorName);
            }
        }));
        builder.CloseComponent();

        // The K-line type is stored as an int taken from the chosen entry's TimeLen.
        builder.OpenComponent<MudSelect<int>>(9);
        builder.AddComponentParameter(10, "Required", true);
        builder.AddComponentParameter(11, "RequiredError", L["This_field_is_required"].Value);
        builder.AddComponentParameter(12, "Variant", Variant.Outlined);
        builder.AddComponentParameter(13, "Label", L["KlineType"].Value);
        builder.AddComponentParameter(14, "Class", "mb-1");
        builder.AddComponentParameter(15, "Value", model.KLineType);
        builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<int>(this, value => model.KLineType = value));
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var klineType in KlineTypeList)
            {
                AddSelectItem(items, 0, klineType.TimeLen, klineType.KlineName);
            }
        }));
        builder.CloseComponent();

        // This field has no Required rule, so it can be left empty, as its helper text says.
        builder.OpenComponent<MudTextField<string>>(18);
        builder.AddComponentParameter(19, "Label", L["K_line_Data_Source_Code"].Value);
        builder.AddComponentParameter(20, "HelperText", L["Leave_blank_to_use_the_reference_source"].Value);
        builder.AddComponentParameter(21, "Variant", Variant.Outlined);
        builder.AddComponentParameter(22, "Class", "mb-1");
        builder.AddComponentParameter(23, "Value", model.KlineDataSource);
        builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.KlineDataSource = value));
        builder.CloseComponent();

        // Min and Step keep this at zero or more whole bars, and Immediate updates the model on
        // each keystroke instead of on blur.
        builder.OpenComponent<MudNumericField<int>>(25);
        builder.AddComponentParameter(26, "Label", L["Number_of_recent_K_bars_to_discard"].Value);
        builder.AddComponentParameter(27, "Variant", Variant.Outlined);
        builder.AddComponentParameter(28, "Required", true);
        builder.AddComponentParameter(29, "Min", 0);
        builder.AddComponentParameter(30, "Step", 1);
        builder.AddComponentParameter(31, "Immediate", true);
        builder.AddComponentParameter(32, "Class", "mb-1");
        builder.AddComponentParameter(33, "Value", model.DeleteRecentKline);
        builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<int>(this, value => model.DeleteRecentKline = value));
        builder.CloseComponent();

        // The null-conditional chain gives null when there is no current item. The comparison with
        // 0 is then false, so the section is skipped.
        if (CurrentIndicatorItem?.InputParams?.Length > 0)
        {
            // AddFormSection takes three sequence numbers (35 to 37), so the next sequence here is
            // 38.
            AddFormSection(builder, 35, L["Input_Parameters"].Value);

            // The item's InputParams entries are used as the field labels, while model.InputParams
            // holds the values at the same positions.
            for (int i = 0; i < CurrentIndicatorItem.InputParams.Length; i++)
            {
                // A C# for loop has one shared i, and these callbacks run after the loop ends.
                // Without this copy, every field would write to index Length and throw.
                int localIndex = i;
                builder.OpenComponent<MudNumericField<decimal>>(38);
                builder.AddComponentParameter(39, "Label", CurrentIndicatorItem.InputParams[localIndex]);
                builder.AddComponentParameter(40, "Variant", Variant.Outlined);
                builder.AddComponentParameter(41, "Required", true);
                builder.AddComponentParameter(42, "Min", 0m);
                builder.AddComponentParameter(43, "Step", 0.01m);
                builder.AddComponentParameter(44, "Immediate", true);
                builder.AddComponentParameter(45, "Class", "mb-1");
                // This works because OnIndicatorNameChanged already resized model.InputParams to
                // the item's input count.
                builder.AddComponentParameter(46, "Value", model.InputParams[localIndex]);
                builder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => model.InputParams[localIndex] = value));
                builder.CloseComponent();
            }
        }

        // This section is always drawn, even when there is no current item.
        AddFormSection(builder, 48, L["Output_Main_Parameter"].Value);

        // The suggestion is stored as an int code, with 0 to 6 for Wait through Sell and 7 for
        // Ignore, in the order of the options below.
        builder.OpenComponent<MudSelect<int>>(51);
        builder.AddComponentParameter(52, "Required", true);
        builder.AddComponentParameter(53, "RequiredError", L["This_field_is_required"].Value);
        builder.AddComponentParameter(54, "Variant", Variant.Outlined);
        builder.AddComponentParameter(55, "Label", L["Require_indicator_suggestion"].Value);
        builder.AddComponentParameter(56, "Class", "mb-1");
        builder.AddComponentParameter(57, "Value", model.SugguestCode);
        builder.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<int>(this, value => model.SugguestCode = value));
        builder.AddAttribute(59, "ChildContent", (RenderFragment)(items =>
        {
            // Each AddSelectItem call takes three sequence numbers, which is why the options use
            // sequences 0, 3, 6 and so on.
            AddSelectItem(items, 0, 0, L["Wait"].Value);
            AddSelectItem(items, 3, 1, L["Bearish_Bias"].Value);
            AddSelectItem(items, 6, 2, L["Bearish_Weakness"].Value);
            AddSelectItem(items, 9, 3, L["Buy"].Value);
            AddSelectItem(items, 12, 4, L["Bullish_Bias"].Value);
            AddSelectItem(items, 15, 5, L["Bullish_Weakness"].Value);
            AddSelectItem(items, 18, 6, L["Sell"].Value);
            AddSelectItem(items, 21, 7, L["Ignore"].Value);
        }));
        builder.CloseComponent();

        // The grid puts the comparison choice and the threshold value side by side, each taking xs
        // 6 of the 12 columns.
        builder.OpenComponent<MudGrid>(60);
        builder.AddAttribute(61, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(0);
            grid.AddComponentParameter(1, "xs", 6);
            grid.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudSelect<decimal>>(0);
                item.AddComponentParameter(1, "Variant", Variant.Outlined);
                item.AddComponentParameter(2, "Label", L["Comparison_Method"].Value);
                item.AddComponentParameter(3, "Class", "mb-1");
                // The comparison is stored as a decimal code: 0 for greater than, 1 for equal to,
                // 2 for less than, and -1 for ignore.
                item.AddComponentParameter(4, "Value", model.IndicatorValueCompare);
                item.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => model.IndicatorValueCompare = value));
                item.AddAttribute(6, "ChildContent", (RenderFragment)(items =>
                {
                    AddSelectItem(items, 0, 0m, L["Greater_than"].Value);
                    AddSelectItem(items, 3, 1m, L["Equal_to"].Value);
                    AddSelectItem(items, 6, 2m, L["Less_than"].Value);
                    AddSelectItem(items, 9, -1m, L["Ignore"].Value);
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(3);
            grid.AddComponentParameter(4, "xs", 6);
            grid.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudNumericField<decimal>>(0);
                item.AddComponentParameter(1, "Variant", Variant.Outlined);
                item.AddComponentParameter(2, "Label", L["Indicator_Value"].Value);
                item.AddComponentParameter(3, "Required", true);
                item.AddComponentParameter(4, "Step", 0.01m);
                item.AddComponentParameter(5, "Immediate", true);
                item.AddComponentParameter(6, "Class", "mb-1");
                item.AddComponentParameter(7, "Value", model.IndicatorValue);
                item.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => model.IndicatorValue = value));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        // The pullback amount has Min set to 0, unlike Indicator Value, which has no lower bound.
        builder.OpenComponent<MudNumericField<decimal>>(62);
        builder.AddComponentParameter(63, "Label", L["Indicator_Pullback"].Value);
        builder.AddComponentParameter(64, "Variant", Variant.Outlined);
        builder.AddComponentParameter(65, "Required", true);
        builder.AddComponentParameter(66, "Min", 0m);
        builder.AddComponentParameter(67, "Step", 0.01m);
        builder.AddComponentParameter(68, "Immediate", true);
        builder.AddComponentParameter(69, "Class", "mb-1");
        builder.AddComponentParameter(70, "Value", model.IndicatorValueBack);
        builder.AddComponentParameter(71, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => model.IndicatorValueBack = value));
        builder.CloseComponent();

        // There is one row for each output parameter, with a start bound and an end bound, and
        // they are backed by the IndicatorViceStart and IndicatorViceEnd arrays at the same index.
        if (CurrentIndicatorItem?.OutputParams?.Length > 0)
        {
            AddFormSection(builder, 72, L["Output_Secondary_Parameter"].Value);

            // localIndex is copied for the same reason as in the input loop: the nested fragments
            // and callbacks run later.
            for (int i = 0; i < CurrentIndicatorItem.OutputParams.Length; i++)
            {
                int localIndex = i;
                builder.OpenComponent<MudGrid>(75);
                builder.AddAttribute(76, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(0);
                    grid.AddComponentParameter(1, "xs", 6);
                    grid.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudNumericField<decimal>>(0);
                        // The label joins the output parameter's name with the localized word for
                        // Start.
                        item.AddComponentParameter(1, "Label", $"{CurrentIndicatorItem.OutputParams[localIndex]} {L["Start"]}");
                        item.AddComponentParameter(2, "Variant", Variant.Outlined);
                        item.AddComponentParameter(3, "Step", 0.01m);
                        item.AddComponentParameter(4, "Immediate", true);
                        item.AddComponentParameter(5, "Class", "mb-1");
                        item.AddComponentParameter(6, "Value", model.IndicatorViceStart[localIndex]);
                        item.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => model.IndicatorViceStart[localIndex] = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(3);
                    grid.AddComponentParameter(4, "xs", 6);
                    grid.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudNumericField<decimal>>(0);
                        item.AddComponentParameter(1, "Label", $"{CurrentIndicatorItem.OutputParams[localIndex]} {L["End"]}");
                        item.AddComponentParameter(2, "Variant", Variant.Outlined);
                        item.AddComponentParameter(3, "Step", 0.01m);
                        item.AddComponentParameter(4, "Immediate", true);
                        item.AddComponentParameter(5, "Class", "mb-1");
                        item.AddComponentParameter(6, "Value", model.IndicatorViceEnd[localIndex]);
                        item.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => model.IndicatorViceEnd[localIndex] = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        AddFormSection(builder, 77, L["K_line_Data_Source_Code_Description"].Value);

        builder.OpenComponent<MudPaper>(80);
        builder.AddComponentParameter(81, "Class", "pa-2");
        builder.AddComponentParameter(82, "Outlined", true);
        // MarkupString puts the localized text in as raw HTML instead of encoding it as plain
        // text, so its HTML tags render.
        builder.AddAttribute(83, "ChildContent", (RenderFragment)(content =>
            content.AddContent(0, new MarkupString(L["K_line_Data_Source_Code_Description_detail"].Value))));
        builder.CloseComponent();

        // When there is no current item, the null name interpolates as an empty string, so the
        // heading shows only the localized Usage word.
        AddFormSection(builder, 84, $"{CurrentIndicatorItem?.IndicatorName} {L["Usage"]}");

        builder.OpenComponent<MudPaper>(87);
        builder.AddComponentParameter(88, "Class", "pa-2");
        builder.AddComponentParameter(89, "Outlined", true);
        builder.AddAttribute(90, "ChildContent", (RenderFragment)(content =>
        {
            // When there is no item or no description, the paper is still drawn but left empty.
            if (CurrentIndicatorItem != null && CurrentIndicatorItem.IndicatorDesc != null)
            {
                // IndicatorDesc is also put in as raw HTML through MarkupString.
                content.AddContent(0, new MarkupString(CurrentIndicatorItem.IndicatorDesc));
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// This uses sequence, sequence + 1 and sequence + 2, so callers must leave a gap of three
    /// before their next number.
    /// </summary>
    private static void AddFormSection(RenderTreeBuilder builder, int sequence, string title)
    {
        builder.OpenComponent<FormSection>(sequence);
        builder.AddComponentParameter(sequence + 1, "Title", title);
        builder.AddComponentParameter(sequence + 2, "Centered", true);
        builder.CloseComponent();
    }

    /// <summary>
    /// This is generic over the option value type, so the same helper fills the string, int and
    /// decimal dropdowns. It uses three sequence numbers from sequence, and the option text is
    /// rendered as plain text.
    /// </summary>
    private static void AddSelectItem<T>(RenderTreeBuilder builder, int sequence, T value, string text)
    {
        builder.OpenComponent<MudSelectItem<T>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", value);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
    }
}
