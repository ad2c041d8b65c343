/*
 * Dialog logic for importing crypto positions: the user picks a parameter template and a .json
 * file, and the file's text is posted to an import endpoint. ActionType set to exactly "future"
 * selects the contract title, template list and save endpoint; any other value selects the spot
 * ones. On init it sets the title and file-name prompt, then fills TemplateList. HandleFileImport
 * stores the file text in PosFileContent, and SaveImport needs that text and SelectedTemplateGID
 * before it posts. On success the dialog closes with the server message as its result.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using CaltaZa.DTO;

namespace CaltaZa.Components.Dialogs
{
    public partial class ImportPosFromOldVer
    {
        /// <summary>
        /// Cascaded dialog instance, used to close with a result or cancel.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

        private string ActionName { get; set; } = "";

        [Parameter]
        public string ActionType { get; set; } = "future";


        /// <summary>
        /// Each entry holds a template GID in Value and its display name in Name.
        /// </summary>
        private IEnumerable<StrKeyValueInfo> TemplateList = new List<StrKeyValueInfo>();

        /// <summary>
        /// Empty means no template chosen, and SaveImport stops on it.
        /// </summary>
        private string SelectedTemplateGID { get; set; }  = "";


        /// <summary>
        /// Holds the localized prompt until a file is read, then the file's name.
        /// </summary>
        private string PosFileName = "";
        /// <summary>
        /// Empty means no file has been read yet.
        /// </summary>
        private string PosFileContent = "";
        private MudFileUpload<IBrowserFile>? _fileUpload;
        /// <summary>
        /// Guards SaveImport against a second submit while a post is in flight.
        /// </summary>
        private bool IsSaving = false;
        protected override async Task OnInitializedAsync()
        {
            if (ActionType == "future")
            {
                ActionName = L["Import_crypto_contract_positions"];
            }
            else
            {
                ActionName = L["Import_crypto_spot_positions"];
            }
            PosFileName = L["Select_File"];
            await LoadList();
        }

        private async Task LoadList()
        {
            if (ActionType == "future")
            {
                // On failure the list is emptied, so a template from an earlier load cannot stay
                // selectable.
                var response = await ApiService.GetAsync<FutureTemplate[]>("/api/FutureTemplateList", "");
                if (response.Success)
                {
                    // A successful response with null Data yields an empty list.
                    var list = response.Data ?? Array.Empty<FutureTemplate>();
                    TemplateList = list
                        .Select(x => new StrKeyValueInfo
                        {
                            Value = x.GID,
                            Name = x.TemplateName,
                        }).ToList();
                }
                else
                {
                    TemplateList = new List<StrKeyValueInfo>();
                }
            }
            else
            {
                var response = await ApiService.GetAsync<SpotTemplate[]>("/api/SpotTemplateList", "");
                if (response.Success)
                {
                    var list = response.Data ?? Array.Empty<SpotTemplate>();
                    TemplateList = list
                        .Select(x => new StrKeyValueInfo
                        {
                            Value = x.GID,
                            Name = x.TemplateName,
                        }).ToList();
                }
                else
                {
                    TemplateList = new List<StrKeyValueInfo>();
                }
            }
            StateHasChanged();
        }
        private async Task OpenFilePickerAsync()
        {
            // Null until the upload component's reference has been assigned.
            if (_fileUpload != null)
            {
                await _fileUpload.OpenFilePickerAsync();
            }
        }

        private async Task HandleFileImport(IBrowserFile? file)
        {
            if (file == null)
            {
                return;
            }

            try
            {
                // Check file extension
                if (!file.Name.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                {
                    snackbar.Add(L["Invalid_file_format_Please_upload_a___file", ".json"], Severity.Warning);
                    return;
                }

                // 524288 is 512 × 1024 bytes; reading a bigger file throws, which lands in the
                // catch, and PosFileContent and PosFileName keep their earlier values.
                using var stream = file.OpenReadStream(524288); // Max 512KB limit
                using var reader = new StreamReader(stream);
                PosFileContent = await reader.ReadToEndAsync();
                // The name is updated only after the content has been read in full.
                PosFileName = file.Name;

            }
            catch (Exception ex)
            {
                snackbar.Add(L["An_error_occurred_while_reading_the_file", ex.Message], Severity.Error);
            }
        }

        private async Task SaveImport()
        {
            if (IsSaving)
            {
                snackbar.Add($"{L["Processing"]}...", Severity.Warning);
                return;
            }

            if (string.IsNullOrEmpty(PosFileContent))
            {
                snackbar.Add(L["Invalid_file_format_Please_upload_a___file", ".json"], Severity.Warning);
                return;
            }

            if (string.IsNullOrEmpty(SelectedTemplateGID))
            {
                snackbar.Add(L["Please_select_a_parameter_template"], Severity.Warning);
                return;
            }

            // Set before the await, so clicks during the post hit the check above.
            IsSaving = true; // Set loading state

            var url = (ActionType == "future") ? "/api/CryptoImportFuturePostionFromOldVerSave" : "/api/CryptoImportSpotPostionFromOldVerSave";
            // The GID goes into the query string and the raw file text is the body.
            var response = await ApiService.PostAsync<string, string>(url, 
                $"?TemplateGID={SelectedTemplateGID}", PosFileContent);

            if (response.Success)
            {
                IsSaving = false;
                snackbar.Add(response.Message ?? L["Action_Successful"], Severity.Success);
                // The server message becomes the dialog's result data.
                MudDialog.Close(DialogResult.Ok(response.Message));
            }
            else
            {
                IsSaving = false;
                snackbar.Add(response.Message ?? L["Unknown_Error"], Severity.Error);
            }
        }

        private void Cancel() => MudDialog.Cancel();
    }
}
