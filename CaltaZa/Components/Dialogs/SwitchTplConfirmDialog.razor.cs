/*
 * Confirmation dialog with two accept actions and a cancel action. The caller tells the accept
 * actions apart by the integer in the Ok result, and button texts and colors can be overridden
 * through parameters.
 */
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace CaltaZa.Components.Dialogs
{
    public partial class SwitchTplConfirmDialog
    {
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
        [Parameter] public string ContentText { get; set; } = "";
        [Parameter] public string ButtonKeepAmtText { get; set; } = "OK(incl. Qty)";
        [Parameter] public Color ColorKeepAmt { get; set; } = Color.Primary;
        [Parameter] public Color ColorNoneKeep { get; set; } = Color.Secondary;
        [Parameter] public string ButtonNoneKeepText { get; set; } = "OK(excl. Qty)";
        private void SubmitKeeyAmt()
        {
            // Result 0 is the keep-quantity confirmation.
            MudDialog.Close(DialogResult.Ok(0));
        }

        /// <summary>
        /// Result 1 is the other confirmation, so callers must check the value and not just Ok.
        /// </summary>
        private void SubmitNoneKeek()
        {
            MudDialog.Close(DialogResult.Ok(1));
        }

        private void Cancel()
        {
            // Cancel yields a canceled result, unlike either Ok.
            MudDialog.Cancel();
        }
    }
}
