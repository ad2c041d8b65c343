/*
 * A MudBlazor dialog that edits the settings of one additional-entry (reinforce) item and hands
 * the edited item back as its result. It builds its UI in code with BuildRenderTree rather than
 * markup: a scrollable paper holds a header and a form, and the form is made of grid rows put
 * together by small static fragment helpers. On init, any DefaultModel is deep-copied into model,
 * and every input's ValueChanged callback writes straight into that copy. Save runs HandleForm,
 * which first validates the MudForm captured by reference and then checks rate, percent and
 * indicator rules before closing with the model.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Dialogs;

public class EditReinforceItemDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the surrounding MudBlazor dialog host, and used both to close with the edited
    /// model and to close without a result.
    /// </summary>
    [CascadingParameter]
    IMudDialogInstance MudDialog { get; set; } = default!;

    [Inject] private ISnackbar snackbar { get; set; } = default!;
    [Inject] private IPreferenceService PreferenceService { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ApiService ApiService { get; set; } = default!;
    [Inject] private DataService DataService { get; set; } = default!;
    [Inject] private AuthService AuthService { get; set; } = default!;
    [Inject] private LayoutService LayoutService { get; set; } = default!;
    [Inject] private AppState State { get; set; } = default!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// Shown as the dialog title, after a lock icon.
    /// </summary>
    [Parameter]
    public string ActionName { get; set; } = "";
    /// <summary>
    /// When non-null, its values seed the form through a JSON copy; it is never written to.
    /// </summary>
    [Parameter]
    public ReinforceItemInfo? DefaultModel { get; set; } = null;

    /// <summary>
    /// Options for the indicator select: each item's GID becomes the value and its IndicatorName
    /// the text shown.
    /// </summary>
    [Parameter]
    public IEnumerable<Indicator> IndicatorList { get; set; } = new List<Indicator>();
    [Parameter]
    public int RowIndex { get; set; } = -1;
    /// <summary>
    /// Every input reads from and writes to this object, and it is the value passed back on save.
    /// </summary>
    private ReinforceItemInfo model = new();
    /// <summary>
    /// Set by the reference capture in RenderForm during rendering, so it stays unassigned until
    /// the form has rendered once.
    /// </summary>
    private MudForm form = default!;

    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
        if (DefaultModel != null)
        {
            // The form edits a copy, so the caller's DefaultModel changes only through the result.
            model = JsonHelper.Deserialize<ReinforceItemInfo>(JsonHelper.Serialize(DefaultModel));
        }
    }
    /// <summary>
    /// Closes without passing the model.
    /// </summary>
    void CloseDialog() => MudDialog.Close();

    /// <summary>
    /// The checks run in a fixed order and stop at the first failure, so the user sees at most one
    /// snackbar per click.
    /// </summary>
    async Task HandleForm()
    {
        // Runs the fields' Required rules; StateHasChanged then redraws the page so their error
        // text appears before the early return.
        await  form.ValidateAsync();

        StateHasChanged();

        if (!form.IsValid)
        {
            return;
        }

        // The multiplier field accepts 0 because its Min is 0, so zero is rejected here: 0 fails,
        // while 0.0001 passes.
        if (model.ReinforceRate <= 0)
        {
            snackbar.Add(L["Please_Enter_Additional_Entry_Multiplier"], Severity.Error);
            return;
        }

        // Only zero is rejected, because the change field has no Min: -1.5 and 2 pass, 0 fails.
        if (model.ReinforcePercent == 0)
        {
            snackbar.Add(L["Please_Enter_Price_Change"], Severity.Error);
            return;
        }

        // Every option other than 0 ties the entry to an indicator, so option 2 with an empty
        // IndicatorGID fails here, even if the required select's own check was skipped.
        if (model.IndicatorOption != 0 && string.IsNullOrEmpty(model.IndicatorGID))
        {
            snackbar.Add(L["Please_Select_Indicator"], Severity.Error);
            return;
        }

        // Returns the edited copy, which the caller reads from the dialog result.
        MudDialog.Close(DialogResult.Ok(model));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Elevation", 3);
        builder.AddComponentParameter(2, "Class", "pa-6");
        builder.AddComponentParameter(3, "Style", "overflow-y: scroll;overflow-x:hidden;");
        // Header goes above the form inside one padded paper whose vertical scroll lets a tall
        // form fit in the dialog.
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(paper =>
        {
            // Method groups are cast to RenderFragment so they run inside the paper's child
            // content.
            paper.AddContent(0, (RenderFragment)RenderHeader);
            paper.AddContent(1, (RenderFragment)RenderForm);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Flex row that places the title on the left and the close button on the right.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex justify-space-between align-center mb-4");

        builder.OpenComponent<MudText>(2);
        builder.AddComponentParameter(3, "Typo", Typo.h6);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudIcon>(0);
            title.AddComponentParameter(1, "Icon", Icons.Material.Filled.Lock);
            title.AddComponentParameter(2, "Class", "mr-2");
            title.CloseComponent();
            title.AddContent(3, " ");
            title.AddContent(4, ActionName);
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(5);
        builder.AddComponentParameter(6, "Icon", Icons.Material.Filled.Close);
        builder.AddComponentParameter(7, "Variant", Variant.Text);
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// The MudForm wraps three full-width grid rows and the Save button; its Model is the working
    /// copy.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudForm>(0);
        builder.AddComponentParameter(1, "Model", model);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(0, Grid(rows =>
            {
                rows.AddContent(0, GridItem(12, Grid(RenderEntryTypeRow)));
                rows.AddContent(1, GridItem(12, Grid(RenderBasisRow)));
                rows.AddContent(2, GridItem(12, Grid(RenderChangeRow)));
            }));

            content.OpenComponent<MudButton>(1);
            content.AddComponentParameter(2, "Variant", Variant.Filled);
            content.AddComponentParameter(3, "Class", "mt-4");
            content.AddComponentParameter(4, "Color", Color.Primary);
            content.AddComponentParameter(5, "Size", Size.Large);
            content.AddComponentParameter(6, "FullWidth", true);
            // Save does not submit the form; it calls HandleForm, which validates through the
            // captured reference.
            content.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleForm));
            content.AddComponentParameter(8, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Save"].Value)));
            content.CloseComponent();
        }));
        // Comes after the component's parameters, as Blazor requires, and updates form each render
        // so HandleForm validates the live instance.
        builder.AddComponentReferenceCapture(3, value => form = (MudForm)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// With option 0 the type select fills the row (xs 12); any other option halves it (xs 6) so
    /// the indicator select can sit beside it.
    /// </summary>
    private void RenderEntryTypeRow(RenderTreeBuilder builder)
    {
        builder.AddContent(0, GridItem(model.IndicatorOption == 0 ? 12 : 6, select =>
        {
            select.OpenComponent<MudSelect<int>>(0);
            select.AddComponentParameter(1, "Variant", Variant.Outlined);
            select.AddComponentParameter(2, "Margin", Margin.Dense);
            select.AddComponentParameter(3, "Label", L["Additional_Entry_Type"].Value);
            select.AddComponentParameter(4, "Value", model.IndicatorOption);
            // Because the callback's receiver is this component, changing the type re-renders it,
            // which makes the indicator select and the width switch appear or disappear at once.
            select.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { model.IndicatorOption = value; }));
            select.AddComponentParameter(6, "ChildContent", (RenderFragment)(items =>
            {
                items.AddContent(0, SelectItem(0, L["Additional_Entry_Change"].Value));
                items.AddContent(1, SelectItem(1, L["Indicators_Only"].Value));
                items.AddContent(2, SelectItem(2, L["Both_Conditions"].Value));
                items.AddContent(3, SelectItem(3, L["Either_Condition"].Value));
            }));
            select.CloseComponent();
        }));

        // The indicator select is marked Required only while it is shown, so option 0 never blocks
        // validation over an unused indicator.
        if (model.IndicatorOption != 0)
        {
            builder.AddContent(1, GridItem(6, select =>
            {
                select.OpenComponent<MudSelect<string>>(0);
                select.AddComponentParameter(1, "Required", true);
                select.AddComponentParameter(2, "RequiredError", L["This_field_is_required"].Value);
                select.AddComponentParameter(3, "Variant", Variant.Outlined);
                select.AddComponentParameter(4, "Margin", Margin.Dense);
                select.AddComponentParameter(5, "Label", L["Technical_Indicators"].Value);
                select.AddComponentParameter(6, "Value", model.IndicatorGID);
                select.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { model.IndicatorGID = value; }));
                select.AddComponentParameter(8, "ChildContent", (RenderFragment)(items =>
                {
                    // Reusing sequence 0 on each pass is the usual pattern for content added
                    // inside a loop.
                    foreach (var item in IndicatorList)
                    {
                        items.AddContent(0, SelectItem(item.GID, item.IndicatorName));
                    }
                }));
                select.CloseComponent();
            }));
        }
    }

    /// <summary>
    /// Fee type 0 is based on the initial entry amount and 1 on the total position value, following
    /// the labels of the select items.
    /// </summary>
    private void RenderBasisRow(RenderTreeBuilder builder)
    {
        builder.AddContent(0, GridItem(6, select =>
        {
            select.OpenComponent<MudSelect<int>>(0);
            select.AddComponentParameter(1, "Variant", Variant.Outlined);
            select.AddComponentParameter(2, "Margin", Margin.Dense);
            select.AddComponentParameter(3, "Label", L["Additional_Entry_Basis"].Value);
            select.AddComponentParameter(4, "Value", model.ReinforceFeeType);
            select.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { model.ReinforceFeeType = value; }));
            select.AddComponentParameter(6, "ChildContent", (RenderFragment)(items =>
            {
                items.AddContent(0, SelectItem(0, L["Based_on_Initial_Entry_Amount"].Value));
                items.AddContent(1, SelectItem(1, L["Based_on_Total_Position_Value"].Value));
            }));
            select.CloseComponent();
        }));

        builder.AddContent(1, GridItem(6, field =>
        {
            field.OpenComponent<MudNumericField<decimal>>(0);
            field.AddComponentParameter(1, "Label", $"{L["Additional_Entry_Multiplier"]}%");
            field.AddComponentParameter(2, "HelperText", $"{L["Unit"]}: %");
            field.AddComponentParameter(3, "Margin", Margin.Dense);
            // Min 0 keeps the input from going negative, and HandleForm also rejects 0, so only
            // positive rates are saved.
            field.AddComponentParameter(4, "Min", 0m);
            // A step of 0.0001 lets percentages carry four decimal places, for example 0.1250.
            field.AddComponentParameter(5, "Step", 0.0001m);
            field.AddComponentParameter(6, "Required", true);
            field.AddComponentParameter(7, "Variant", Variant.Outlined);
            field.AddComponentParameter(8, "Value", model.ReinforceRate);
            field.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => { model.ReinforceRate = value; }));
            field.CloseComponent();
        }));
    }

    /// <summary>
    /// Pairs the price change with the callback percentage; the change field has no Min, so
    /// negative values are allowed there, while the callback field stops at 0.
    /// </summary>
    private void RenderChangeRow(RenderTreeBuilder builder)
    {
        builder.AddContent(0, GridItem(6, field =>
        {
            field.OpenComponent<MudNumericField<decimal>>(0);
            field.AddComponentParameter(1, "Label", $"{L["Additional_Entry_Change"]}(%)");
            field.AddComponentParameter(2, "RequiredError", L["This_field_is_required"].Value);
            field.AddComponentParameter(3, "Margin", Margin.Dense);
            field.AddComponentParameter(4, "Step", 0.0001m);
            field.AddComponentParameter(5, "Required", true);
            field.AddComponentParameter(6, "Variant", Variant.Outlined);
            field.AddComponentParameter(7, "Value", model.ReinforcePercent);
            field.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => { model.ReinforcePercent = value; }));
            field.CloseComponent();
        }));

        builder.AddContent(1, GridItem(6, field =>
        {
            field.OpenComponent<MudNumericField<decimal>>(0);
            field.AddComponentParameter(1, "Label", $"{L["Callback"]}(%)");
            field.AddComponentParameter(2, "RequiredError", L["This_field_is_required"].Value);
            field.AddComponentParameter(3, "Margin", Margin.Dense);
            field.AddComponentParameter(4, "Min", 0m);
            field.AddComponentParameter(5, "Step", 0.0001m);
            field.AddComponentParameter(6, "Required", true);
            field.AddComponentParameter(7, "Variant", Variant.Outlined);
            field.AddComponentParameter(8, "Value", model.ReinforcePercentBack);
            field.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => { model.ReinforcePercentBack = value; }));
            field.CloseComponent();
        }));
    }

    /// <summary>
    /// Sequence numbers in these helpers start again at 0 because each returned fragment renders in
    /// its own builder scope.
    /// </summary>
    private static RenderFragment Grid(RenderFragment content) => builder =>
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "ChildContent", content);
        builder.CloseComponent();
    };

    /// <summary>
    /// MudItem's xs counts columns out of 12, so 12 fills the row and 6 takes half.
    /// </summary>
    private static RenderFragment GridItem(int xs, RenderFragment content) => builder =>
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", xs);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
    };

    /// <summary>
    /// T must match the enclosing MudSelect&lt;T&gt;: int for the fixed option lists and string for
    /// indicator GIDs, or the items will not bind to that select.
    /// </summary>
    private static RenderFragment SelectItem<T>(T value, string text) => builder =>
    {
        builder.OpenComponent<MudSelectItem<T>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
    };
}
