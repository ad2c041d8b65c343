using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Dialogs;

/// <summary>
/// Creates or edits one coordinator of the list's type; Save returns the model as the result.
/// </summary>
public partial class EditCoordinatorDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Parameter] public string ActionName { get; set; } = "";
    [Parameter] public string CoorType { get; set; } = "";
    [Parameter] public CoordinatorInfo? DefaultModel { get; set; }
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    private CoordinatorInfo model = new CoordinatorInfo();
    private MudForm form = default!;

    protected override void OnInitialized()
    {
        if (DefaultModel != null)
        {
            // A copy is edited, so closing without saving leaves the caller's row as it was.
            model = JsonHelper.Deserialize<CoordinatorInfo>(JsonHelper.Serialize(DefaultModel));
        }
        model.CoordinatorType = CoorType;
    }

    private void CloseDialog() => MudDialog.Close();

    private async Task HandleForm()
    {
        await form.ValidateAsync();
        StateHasChanged();
        if (!form.IsValid)
        {
            return;
        }
        MudDialog.Close(DialogResult.Ok(model));
    }
}
