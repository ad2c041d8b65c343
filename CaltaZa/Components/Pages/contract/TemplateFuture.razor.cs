/*
 * Lists futures contract templates fetched from the API and lets the user delete, export and
 * import them through MudBlazor dialogs. The list loads on initialization and again after each
 * successful delete or import, and each load replaces the Elements collection that the page
 * renders. Export gathers the distinct indicator GIDs the template references, clears the copy's
 * identifiers, and hands both to an export dialog. Import reads a chosen .tpf file as text, passes
 * it to an import dialog, and posts the returned TemplateFile only when its type is contract or
 * cryptofuture. Delete and import set the shared State.IsLoading flag around their API calls.
 */
using Blazored.LocalStorage;
using CaltaZa.Components.Dialogs;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
namespace CaltaZa.Components.Pages.contract
{
    [Route("/contract/templatefuture")]
    public partial class TemplateFuture : ProtectedPageBase
    {
        [Inject]
        private IDialogService DialogService { get; set; } = null!;
        [Inject]
        ISnackbar Snackbar { get; set; } = null!;
        [Inject]
        IPreferenceService PreferenceService { get; set; } = null!;
        [Inject] private NavigationManager Nav { get; set; } = null!;
        [Inject] private ApiService ApiService { get; set; } = null!;
        [Inject] private DataService DataService { get; set; } = null!;
        [Inject] private AuthService AuthService { get; set; } = null!;
        [Inject] private LayoutService LayoutService { get; set; } = null!;
        [Inject] private AppState State { get; set; } = null!;
        [Inject] private ILocalStorageService LocalStorage { get; set; } = null!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

        /// <summary>
        /// Set true only while LoadList runs, apart from the shared State.IsLoading used by delete
        /// and import.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Starts empty, and LoadList falls back to an empty collection on failure or null data, so
        /// rendering can enumerate it without a null check.
        /// </summary>
        private IEnumerable<FutureTemplate> Elements = new List<FutureTemplate>();
        /// <summary>
        /// Filled by the markup reference to the upload control, so it is null until the component
        /// has rendered.
        /// </summary>
        private MudFileUpload<IBrowserFile>? _fileUpload;
        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();
            LayoutService.UpdateTitle($"{L["Templates"]} - {L["Contract_Template"]}");
            await LoadList();
        }
        private async Task LoadList()
        {
            _loading = true;
            // On failure the earlier list is dropped rather than kept, so a failed reload shows an
            // empty table.
            var result = await ApiService.GetAsync<FutureTemplate[]>("/api/FutureTemplateList", "");
            if (result.Success)
            {
                Elements = result.Data ?? Array.Empty<FutureTemplate>();
            }
            else
            {
                Elements = new List<FutureTemplate>();
            }
            _loading = false;
            // Requests a re-render so the new list and the cleared loading flag show.
            StateHasChanged();
        }

        private async Task DeleteTemplate(string GID)
        {
            // Only a confirmed result goes on, and cancelling leaves the loading flag and the list
            // untouched.
            var result = await ActionConfirmDialog(L["Confirm"], L["Confirm_Deletion"], L["Confirm_Deletion_FinalConfirm"], false, Color.Warning);
            if (result) {
                State.IsLoading = true;
                // Deletion is sent as a GET request, with the GID as the query string.
                var r = await ApiService.GetAsync<ApiResponse<string>>("/api/FutureTemplateDelete", $"GID={GID}");
                if (r.Success)
                {
                    Snackbar?.Add(L["Action_Successful"], Severity.Info);
                    // The list reloads only on success, and a failure shows the server message or
                    // a localized fallback.
                    await LoadList();
                }
                else
                {
                    Snackbar?.Add(r.Message ?? L["Unknown_Error"], Severity.Error);
                }
                State.IsLoading = false;
                StateHasChanged();
            }
        }
        private async Task ExportTemplate(FutureTemplate template)
        {
            //模板外置指标增加
            List<string> IndicatorGIDList = new();
            // Adds the four single indicator fields first, then each reinforce entry, then each
            // resistance entry, skipping empty and repeated GIDs so only the first occurrence is
            // kept. For example, if IndicatorGID and CloseIndicatorGID are both "A" and one
            // reinforce entry holds "B", the list ends as ["A","B"].
            if (!string.IsNullOrEmpty(template.IndicatorGID) && !IndicatorGIDList.Contains(template.IndicatorGID))
            {
                IndicatorGIDList.Add(template.IndicatorGID);
            }
            if (!string.IsNullOrEmpty(template.ConstraintIndicatorGID) && !IndicatorGIDList.Contains(template.ConstraintIndicatorGID))
            {
                IndicatorGIDList.Add(template.ConstraintIndicatorGID);
            }
            if (!string.IsNullOrEmpty(template.CloseIndicatorGID) && !IndicatorGIDList.Contains(template.CloseIndicatorGID))
            {
                IndicatorGIDList.Add(template.CloseIndicatorGID);
            }
            if (!string.IsNullOrEmpty(template.DropIndicatorGID) && !IndicatorGIDList.Contains(template.DropIndicatorGID))
            {
                IndicatorGIDList.Add(template.DropIndicatorGID);
            }
            // A null or empty config list adds nothing.
            if (template.ReinforceConfig != null && template.ReinforceConfig.Count>0)
            {
                for (int i = 0; i < template.ReinforceConfig.Count; i++)
                {
                    string IndicatorGID = template.ReinforceConfig[i].IndicatorGID;
                    if (!string.IsNullOrEmpty(IndicatorGID) && !IndicatorGIDList.Contains(IndicatorGID))
                    {
                        IndicatorGIDList.Add(IndicatorGID);
                    }
                }
            }
            if (template.ResistanceConfig != null && template.ResistanceConfig.Count > 0)
            {
                for (int i = 0; i < template.ResistanceConfig.Count; i++)
                {
                    string IndicatorGID = template.ResistanceConfig[i].IndicatorGID;
                    if (!string.IsNullOrEmpty(IndicatorGID) && !IndicatorGIDList.Contains(IndicatorGID))
                    {
                        IndicatorGIDList.Add(IndicatorGID);
                    }
                }
            }
            //模板外置指标增加

            FutureTemplate deTemplate = JsonHelper.Deserialize<FutureTemplate>(JsonHelper.Serialize(template));
            // These are cleared on the serialize/deserialize copy rather than on template, so the
            // listed item keeps its values while the export carries neither identifier.
            deTemplate.GID = "";
            deTemplate.FeeSolutionGID = "";
            // The dialog receives the name, the fixed type "contract", the serialized copy and the
            // collected GID list.
            DialogParameters dlgParam = new()
            {
                { "TemplateName", deTemplate.TemplateName },
                { "TemplateType", "contract" },
                { "TemplateItem", JsonHelper.Serialize(deTemplate) },
                { "IndicatorGIDList", IndicatorGIDList },
            };
            // Backdrop clicks and Escape are disabled, so the dialog closes only through its own
            // actions.
            DialogOptions options = new DialogOptions() { NoHeader = false, BackdropClick= false, CloseOnEscapeKey = false, MaxWidth = MaxWidth.Large, FullWidth = true };
            var dialog = await DialogService.ShowAsync<ExportParaConfigDialog>("", dlgParam, options);
            var ret = await dialog.Result;
            // A non-cancelled result with data is read as the exported file name and shown in the
            // success message.
            if (ret != null && !ret.Canceled && ret.Data != null)
            {
                string fileName = (string)ret.Data;
                Snackbar.Add(L["Data_has_been_successfully_exported_to", fileName], Severity.Success);
            }
        }


        /// <summary>
        /// 打开隐藏的文件选择控件。
        /// </summary>
        private async Task OpenFilePickerAsync()
        {
            // The reference is null before the first render, when no picker can be opened.
            if (_fileUpload != null)
            {
                await _fileUpload.OpenFilePickerAsync();
            }
        }
        /// <summary>
        /// 处理 MudFileUpload 组件的 FilesChanged 事件。
        /// </summary>
        /// <param name="file">用户选择的文件，如果用户取消选择则为 null。</param>
        private async Task HandleFileImport(IBrowserFile? file)
        {
            try
            {
                // A null file means the user cancelled the selection.
                if (file is null)
                {
                    return;
                }
                // Only the extension is checked, ignoring case, and the content is not inspected
                // here.
                if (!file.Name.EndsWith(".tpf", StringComparison.OrdinalIgnoreCase))
                {
                    Snackbar.Add(L["Invalid_file_format_Please_upload_a___file", ".tpf"], Severity.Warning);
                    return;
                }
                // OpenReadStream caps the read at 524288 bytes, so a larger file throws and the
                // catch block below reports it.
                using (var stream = file.OpenReadStream(524288))
                {
                    using var reader = new StreamReader(stream);
                    // The whole file is read as text and passed on unparsed as
                    // EncryptedTemplateString, leaving its handling to the import dialog.
                    string content = await reader.ReadToEndAsync(); 
                    string TemplateFileName = file.Name;
                    DialogParameters dlgParam = new()
                    {
                        { "TemplateFileName", TemplateFileName },
                        { "EncryptedTemplateString", content }
                    };
                    DialogOptions options = new DialogOptions() { NoHeader = false, BackdropClick = false, CloseOnEscapeKey = false, MaxWidth = MaxWidth.Large, FullWidth = true };
                    var dialog = await DialogService.ShowAsync<ImportParaConfigDialog>("", dlgParam, options);
                    var ret = await dialog.Result;
                    if (ret != null && !ret.Canceled && ret.Data != null)
                    {
                        TemplateFile importFile = (TemplateFile)ret.Data;
                        // Both contract and cryptofuture types are accepted, and any other type is
                        // rejected without being posted.
                        if (importFile.TemplateType == "contract" || importFile.TemplateType == "cryptofuture")
                        {
                            State.IsLoading = true;
                            // The TemplateFile returned by the dialog is posted as the request
                            // body.
                            var result = await ApiService.PostAsync<TemplateFile, ApiResponse<string>>("/api/FutureTemplateImport", "", importFile);
                            if (result.Success)
                            {
                                Snackbar?.Add(L["Action_Successful"], Severity.Info);
                                await LoadList();
                            }
                            else
                            {
                                Snackbar?.Add(result.Message ?? L["Unknown_Error"], Severity.Error);
                            }
                            State.IsLoading = false;
                            StateHasChanged();
                        }
                        else
                        {
                            Snackbar.Add(L["The_current_file_is_not_a_valid_contract_template"], Severity.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers reading, both dialogs and the API call, with the exception message placed
                // into the localized error text.
                Snackbar.Add(L["An_error_occurred_while_reading_the_file", ex.Message], Severity.Error);
            }
        }
    }
}
