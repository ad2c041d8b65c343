/*
 * Lets a user edit a KlineType in a dialog. When DefaultModel is given, a JSON round-trip copy is
 * edited in place of a blank object. Submitting validates the form and, only if it is valid,
 * closes the dialog with the model as an Ok result.
 */
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace CaltaZa.Components.Dialogs;

public partial class EditKlineTypeDialog
{
    private MudForm form = null!;
    
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;
    
    [Parameter]
    public string ActionName { get; set; } = "";

    [Parameter]
    public KlineType? DefaultModel { get; set; }
        
    /// <summary>
    /// Starts blank and is replaced by a copy of DefaultModel during initialization, when
    /// DefaultModel is set.
    /// </summary>
    private KlineType model = new();

    private bool IsEdit = false;

    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();

        if (DefaultModel != null) {
            IsEdit = true;
            // A copy is edited, so closing without saving leaves the caller's object as it was.
            model = JsonHelper.Deserialize<KlineType>(JsonHelper.Serialize(DefaultModel));
        }
    }

    private void CloseDialog() => MudDialog.Close();

    private async Task HandleForm()
    {
        await form.ValidateAsync();
        StateHasChanged();

        // An invalid form keeps the dialog open so the user can correct the fields.
        if (!form.IsValid)
            return;
        
        MudDialog.Close(DialogResult.Ok(model));
    }
}
