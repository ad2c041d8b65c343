/*
 * Implements a MudBlazor dialog for editing or creating a FeeSolution. On initialization it builds
 * two localized rate labels and copies DefaultModel into the form model. On submit it validates
 * the form and closes the dialog, passing the edited model back to the caller as the result.
 */
using Blazored.LocalStorage;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Dialogs;

public partial class EditFeeSolutionDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }

    [Parameter] public string ActionName { get; set; } = "";

    [Parameter] public FeeSolution DefaultModel { get; set; }

    [Inject] private ISnackbar snackbar { get; set; }

    [Inject] private IPreferenceService PreferenceService { get; set; }

    [Inject] private IDialogService DialogService { get; set; }

    [Inject] private NavigationManager Nav { get; set; }

    [Inject] private ApiService ApiService { get; set; }

    [Inject] private DataService DataService { get; set; }

    [Inject] private AuthService AuthService { get; set; }

    [Inject] private LayoutService LayoutService { get; set; }

    [Inject] private AppState State { get; set; }

    [Inject] private ILocalStorageService LocalStorage { get; set; }

    [Inject] private IStringLocalizer<AppStrings> L { get; set; }

    /// <summary>
    /// Stays an empty FeeSolution when no DefaultModel is passed, so the dialog then works as a
    /// create form.
    /// </summary>
    private FeeSolution model = new FeeSolution();

    private string Open_Rate_Name = "";

    private string Close_Rate_Name = "";

    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
        // The label is the localized rate name followed directly by the localized example text in
        // parentheses, with no space between them.
        this.Open_Rate_Name = (string)this.L["Open_Rate"] + "(" + (string)this.L["eg_fee_profile"] + ")";
        this.Close_Rate_Name = (string)this.L["Close_Rate"] + "(" + (string)this.L["eg_fee_profile"] + ")";
        if (DefaultModel != null)
        {
            // The form edits a copy, so closing without saving leaves DefaultModel as it was.
            this.model = JsonHelper.Deserialize<FeeSolution>(JsonHelper.Serialize(DefaultModel));
        }
    }

    private void CloseDialog()
    {
        MudDialog.Close();
    }

    private MudForm form;

    private async Task HandleForm()
    {
        // Validation must finish before IsValid is read, and the re-render shows any field errors
        // when the form is rejected.
        await form.ValidateAsync();
        StateHasChanged();
        if (!form.IsValid) return;
        // The caller receives the edited copy, whereas CloseDialog closes without returning any
        // model.
        MudDialog.Close(DialogResult.Ok(model));
    }
}
