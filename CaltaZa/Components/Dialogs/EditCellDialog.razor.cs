/*
 * Shows a MudBlazor dialog with one outlined text field and two buttons, letting the user edit a
 * single string and hand it back to whoever opened the dialog. The text field writes each edit
 * into CellValue. Submit closes the cascaded dialog instance with that value as an Ok result, and
 * Cancel dismisses it with no value.
 */
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace CaltaZa.Components.Dialogs;

public class EditCellDialog : ComponentBase
{
    /// <summary>
    /// Cascaded by MudBlazor's dialog provider, so the component must be opened through the dialog
    /// service for Submit and Cancel to have an instance to call.
    /// </summary>
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; }
    /// <summary>
    /// Applied only to the confirm button; the Cancel button keeps its default color.
    /// </summary>
    [Parameter] public Color Color { get; set; }

    [Parameter] public string InputLabel { get; set; } = "";
    [Parameter] public string ButtonText { get; set; } = "OK";
    /// <summary>
    /// Starts as the value passed in by the caller, then tracks every edit, so Submit returns the
    /// latest text.
    /// </summary>
    [Parameter] public string CellValue { get; set; } = "";
    void Submit() {
        // The caller reads the edited string from the result's Data.
        MudDialog.Close(DialogResult.Ok(CellValue));
    }
    void Cancel() {
        MudDialog.Cancel();
    }

    [Inject] private IPreferenceService PreferenceService { get; set; }
    [Inject] private IDialogService DialogService { get; set; }
    [Inject] private NavigationManager Nav { get; set; }
    [Inject] private ApiService ApiService { get; set; }
    [Inject] private DataService DataService { get; set; }
    [Inject] private AuthService AuthService { get; set; }
    [Inject] private LayoutService LayoutService { get; set; }
    [Inject] private AppState State { get; set; }
    [Inject] private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; }
    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Languages.AppStrings> L { get; set; }

    /// <summary>
    /// Sequence numbers are constant literals so render diffing can match frames between renders;
    /// they must stay unique and unchanged.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content => {
            content.OpenElement(2, "div");
            content.AddAttribute(3, "style", "overflow: hidden;");
            content.OpenComponent<MudForm>(4);
            content.AddAttribute(5, "ChildContent", (RenderFragment)(form => {
                form.OpenComponent<MudTextField<string>>(6);
                form.AddComponentParameter(7, "Label", InputLabel);
                form.AddComponentParameter(8, "Variant", Variant.Outlined);
                form.AddComponentParameter(9, "Margin", Margin.Dense);
                form.AddComponentParameter(10, "Value", CellValue);
                // Pairing Value with ValueChanged makes the binding two-way; without this
                // callback, edits would never reach CellValue.
                form.AddComponentParameter(11, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => CellValue = value));
                form.CloseComponent();
            }));
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.AddAttribute(12, "DialogActions", (RenderFragment)(actions => {
            actions.OpenComponent<MudButton>(13);
            actions.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(15, "ChildContent", (RenderFragment)(text => {
                // The label is looked up under the localization key "Cancel".
                text.AddContent(16, (string)L["Cancel"]);
            }));
            actions.CloseComponent();
            actions.AddMarkupContent(17, "\r\n        ");
            actions.OpenComponent<MudButton>(18);
            actions.AddComponentParameter(19, "Color", Color);
            actions.AddComponentParameter(20, "Variant", Variant.Filled);
            actions.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddAttribute(22, "ChildContent", (RenderFragment)(text => {
                // Defaults to "OK" unless the caller supplies other text.
                text.AddContent(23, ButtonText);
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
