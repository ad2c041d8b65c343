/*
 * Blazor page at /indicators that lists technical indicators from the API and lets the user
 * delete, export, import and test them. LoadList fetches the list and replaces Elements; it runs
 * at initialization and again after a successful delete or import, so the page shows the server's
 * list after each change. Export, import and test each open a MudBlazor dialog and act on its
 * result when it closes. Import reads an uploaded .tpf file, passes its text to a dialog and posts
 * the template the dialog returns. Failed API calls show a snackbar message, except in LoadList,
 * which shows an empty list instead.
 */
using Blazored.LocalStorage;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;


namespace CaltaZa.Components.Pages
{
    [Route("/indicators")]
    public partial class Indicators : ProtectedPageBase
    {
        [Inject]
        private ISnackbar Snackbar { get; set; } = default!;        
        [Inject]
        private IPreferenceService PreferenceService { get; set; } = default!;        
        [Inject] 
        private IDialogService DialogService { get; set; } = default!;
        [Inject]    
        private NavigationManager Nav { get; set; } = default!;
        [Inject]
        private ApiService ApiService { get; set; } = default!;
        [Inject]
        private DataService DataService { get; set; } = default!;
        [Inject]
        private AuthService AuthService { get; set; } = default!;
        [Inject]
        private LayoutService LayoutService { get; set; } = default!;
        [Inject]
        private AppState State { get; set; } = default!;
        [Inject]
        private ILocalStorageService LocalStorage { get; set; } = default!;
        [Inject] 
        private IStringLocalizer<Languages.AppStrings> L { get; set; } = default!;
        /// <summary>
        /// Stays null until a component reference is assigned, and OpenFilePickerAsync does nothing
        /// while it is null.
        /// </summary>
        private MudFileUpload<IBrowserFile>? _fileUpload;
        /// <summary>
        /// Starts as an empty list, so a render before the first load has nothing to iterate rather
        /// than null.
        /// </summary>
        private IEnumerable<Indicator> Elements = new List<Indicator>();
        private bool _loading = false;

        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();
            // The title is set before awaiting the load, so it appears while the list is still
            // being fetched.
            LayoutService.UpdateTitle(L["Technical_Indicators"]);
            await LoadList();
        }
        private async Task LoadList()
        {
            _loading = true;
            // The empty second argument means no query string. Data can be null even on success,
            // hence the fallback to an empty array.
            var result = await ApiService.GetAsync<Indicator[]>("/api/IndicatorList", "");
            if (result.Success)
            {
                Elements = result.Data ?? Array.Empty<Indicator>();
            }
            else
            {                
                // No message is shown here, so a failed fetch looks the same as an empty list.
                Elements = new List<Indicator>();                
            }
            _loading = false;
            StateHasChanged();
        }

        private async Task DeleteItem(string GID)
        {
            // Nothing is sent to the server unless the confirmation returns true.
            bool confirm = await ActionConfirmDialog(L["Confirm"], L["Confirm_Deletion"], L["Confirm_Deletion_FinalConfirm"]);
            if (confirm)
            {
                _loading = true;
                // The GID travels as a query parameter. On success the list is reloaded, and
                // LoadList clears _loading itself.
                var result = await ApiService.GetAsync<string>("/api/IndicatorDelete", $"GID={GID}");
                if (result.Success)
                {
                    await LoadList();
                }
                else
                {
                    Snackbar.Add(result.Message ?? L["Unknown_Error"], Severity.Error);
                }
                // This reset matters mainly on the failure path, where LoadList did not run.
                _loading = false;
                StateHasChanged();
            }      
        }
        private async Task ExportTemplate(Indicator template)
        {
            List<string> IndicatorGIDList = new List<string>();
            // 深拷贝以免直接改动原实例
            Indicator indicatorExport = JsonHelper.Deserialize<Indicator>(JsonHelper.Serialize(template))!;
            // 清除 GID
            indicatorExport.GID = "";
            // The dialog receives the GID-less copy as JSON, tagged with the type "indicator",
            // which HandleFileImport checks when a template is imported.
            var parameters = new DialogParameters
            {
                ["TemplateName"] = indicatorExport.IndicatorName,
                ["TemplateType"] = "indicator",
                ["TemplateItem"] = JsonHelper.Serialize(indicatorExport),
                ["IndicatorGIDList"] = IndicatorGIDList
            };
            var options = new DialogOptions
            {
                NoHeader = false,
                BackdropClick = false,
                CloseOnEscapeKey = false,
                MaxWidth = MaxWidth.Small,
                FullWidth = true
            };
            var dialog = await DialogService.ShowAsync<Dialogs.ExportParaConfigDialog>("", parameters, options);
            var result = await dialog.Result;
            // The exported file name comes back as a string. A cancel, or data of any other type,
            // produces no message.
            if (result != null && !result.Canceled && result.Data is string FileName)
            {
                Snackbar.Add(L["Data_has_been_successfully_exported_to", FileName], Severity.Success);
            }
        }
        private async Task OpenFilePickerAsync()
        {
            if (_fileUpload is not null)
                await _fileUpload.OpenFilePickerAsync();
        }
        private async Task HandleFileImport(IBrowserFile? file)
        {
            if (file is null) return;

            try
            {
                // Only the extension is checked here. Whether the content is readable is left to
                // the import dialog.
                if (!file.Name.EndsWith(".tpf", StringComparison.OrdinalIgnoreCase))
                {
                    Snackbar.Add(L["Invalid_file_format_Please_upload_a___file", ".tpf"], Severity.Warning);
                    return;
                }
                // 512 * 1024 caps the read at 524,288 bytes. A larger file makes the read throw,
                // and the catch below reports it as a file-reading error.
                using var stream = file.OpenReadStream(512 * 1024);
                using var reader = new StreamReader(stream);
                var encryptedText = await reader.ReadToEndAsync();
                var FileName = file.Name;
                var parameters = new DialogParameters
                {
                    ["TemplateFileName"] = FileName,
                    ["EncryptedTemplateString"] = encryptedText
                };
                var options = new DialogOptions
                {
                    NoHeader = false,
                    BackdropClick = false,
                    CloseOnEscapeKey = false,
                    MaxWidth = MaxWidth.Small,
                    FullWidth = true
                };
                var dialog = await DialogService.ShowAsync<Dialogs.ImportParaConfigDialog>("", parameters, options);
                var result = await dialog.Result;
                // The flow continues only on a non-cancelled result holding a TemplateFile. A
                // template of any type other than "indicator" is rejected with an error message.
                if (result != null && !result.Canceled && result.Data is TemplateFile importTemplate)
                {
                    if (importTemplate.TemplateType == "indicator")
                    {
                        // This uses the shared AppState loading flag, not the page's own _loading.
                        State.IsLoading = true;
                        var importResult = await ApiService.PostAsync<TemplateFile, ApiResponse<string>>("/api/IndicatorImport", "", importTemplate);
                        if (importResult.Success)
                        {
                            Snackbar?.Add(L["Action_Successful"], Severity.Info);
                            await LoadList();
                        }
                        else
                        {
                            Snackbar?.Add(importResult.Message ?? L["Unknown_Error"], Severity.Error);
                        }
                        State.IsLoading = false;
                        StateHasChanged();
                    }
                    else
                    {
                        Snackbar.Add(L["The_current_file_is_not_a_valid_indicator_template"], Severity.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the block, including an oversized file, is reported with its
                // message text.
                Snackbar.Add(L["An_error_occurred_while_reading_the_file", ex.Message], Severity.Error);
            }
        }

        
        /// <summary>
        /// Unlike ExportTemplate, the list item itself goes to the dialog, not a copy. Awaiting the
        /// result keeps the method running until the dialog closes.
        /// </summary>
        private async Task TestIndicator(Indicator idi)
        {
            var parameters = new DialogParameters
            {
                ["model"] = idi
            };
            var options = new DialogOptions
            {
                NoHeader = true,
                BackdropClick = false,
                CloseOnEscapeKey = false,
                MaxWidth = MaxWidth.Large,
                FullWidth = true
            };
            var dialog = await DialogService.ShowAsync<Dialogs.TestIndicatorDialog>("", parameters, options);
            var result = await dialog.Result;
        }
        
    }
}
