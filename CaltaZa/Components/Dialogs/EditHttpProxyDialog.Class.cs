/*
 * Edits an HTTP proxy in a dialog: the form works on a private HttpProxy, starting as a serialized
 * copy of DefaultModel when one is given, and a valid submit closes the dialog with that model as
 * its Ok result, while CloseDialog closes it without passing the model.
 */
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Dialogs;

public partial class EditHttpProxyDialog : ComponentBase
{


    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    /// <summary>
    /// When null, model stays a new empty HttpProxy, so the dialog starts from blank fields.
    /// </summary>
    [Parameter] public HttpProxy? DefaultModel { get; set; } = null;
    private HttpProxy model = new HttpProxy();
    [Parameter] public string ActionName { get; set; } = "";
    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
        if (DefaultModel != null)
        {
            // A copy is edited, so a cancelled dialog leaves the caller's object as it was.
            model = JsonHelper.Deserialize<HttpProxy>(JsonHelper.Serialize(DefaultModel));
        }
    }

    /// <summary>
    /// Assigned through the component reference in the markup, so it holds a form only after the
    /// dialog has rendered.
    /// </summary>
    private MudForm form = default!;
    private void CloseDialog() => MudDialog.Close();
    private async Task HandleForm()
    {
        // Validation sets IsValid, and the re-render shows field errors even when the method
        // returns early.
        await form.ValidateAsync();
        StateHasChanged();
        if (!form.IsValid)
        {
            return;
        }
        // The caller receives the edited copy and must apply it itself, because DefaultModel is
        // never changed.
        MudDialog.Close(DialogResult.Ok(model));
    }


    [Inject] private ISnackbar snackbar { get; set; } = default!;
    [Inject] private IPreferenceService PreferenceService { get; set; } = default!;
    [Inject] IDialogService DialogService { get; set; } = default!;
    [Inject] NavigationManager Nav { get; set; } = default!;
    [Inject] private ApiService ApiService { get; set; } = default!;
    [Inject] private DataService DataService { get; set; } = default!;
    [Inject] private AuthService AuthService { get; set; } = default!;
    [Inject] private LayoutService LayoutService { get; set; } = default!;
    [Inject] private AppState State { get; set; } = default!;
    [Inject] private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject] IStringLocalizer<AppStrings> L { get; set; } = default!;
}
