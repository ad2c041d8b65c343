/*
 * Shows a routable Blazor page that lists spot templates in a MudTable and lets the user add,
 * edit, delete, export and import them. The page is built in C# render-tree code instead of Razor
 * markup. LoadList fills Elements and the _loading flag, and BuildRenderTree passes both to the
 * table; delete and import call LoadList again after the server accepts the change. Export and
 * import each open a dialog that does the file work, and this page reacts only to the dialog's
 * result. The import button relies on a component reference that is captured during rendering, so
 * the file picker can be opened only after the toolbar has rendered once.
 */
using CaltaZa.Components.Dialogs;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CaltaZa.Components.Pages.spot
{
    [Route("/spot/templatespot")]
    public class TemplateSpot : ProtectedPageBase
    {
        /// <summary>
        /// Feeds the table's Loading parameter and is set only by LoadList; delete and import use
        /// the shared State.IsLoading instead.
        /// </summary>
        bool _loading;
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IPreferenceService PreferenceService { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;

        [Inject] private ApiService ApiService { get; set; } = default!;
        [Inject] private DataService DataService { get; set; } = default!;
        [Inject] private AuthService AuthService { get; set; } = default!;
        [Inject] private LayoutService LayoutService { get; set; } = default!;
        [Inject] private AppState State { get; set; } = default!;
        [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();
            // The title is set before the first await, so the heading is already correct on the
            // render that happens while the list is still loading.
            LayoutService.UpdateTitle($"{L["Templates"]} - {L["Spot_Template"]}");
            await LoadList();
        }
        /// <summary>
        /// Replaces Elements with the server's current list. Because _loading becomes true before
        /// the await, the render that happens during the request shows the table's progress bar.
        /// </summary>
        async Task LoadList()
        {
            _loading = true;
            var resq = await ApiService.GetAsync<SpotTemplate[]>("/api/SpotTemplateList", "");
            // A failed request and a successful one with null data both leave an empty array, so
            // the table shows No_records rather than an older list.
            if (resq.Success)
            {
                Elements = resq.Data ?? [];
            }
            else
            {
                Elements = [];
            }
            _loading = false;
            // Forces a render after the flag is cleared, so the progress bar goes away as soon as
            // the data is in place.
            StateHasChanged();
        }

        /// <summary>
        /// Given to MudTable as Items; it starts empty and LoadList replaces it whole instead of
        /// changing it item by item.
        /// </summary>
        IEnumerable<SpotTemplate> Elements = new List<SpotTemplate>();


        /// <summary>
        /// Deletes one template by its GID after the user confirms. ActionConfirmDialog returns a
        /// bool?, and only an explicit true goes ahead; false or null, such as a dismissed dialog,
        /// does nothing.
        /// </summary>
        async Task DeleteTemplate(string GID)
        {
            bool? result = await ActionConfirmDialog(L["Confirm"], L["Confirm_Deletion"], L["Confirm_Deletion_FinalConfirm"], false, Color.Warning);
            if (result == true)
            {
                // State.IsLoading brackets the request and any reload. The list is fetched again
                // only when the delete succeeds, so a failure keeps the current rows and shows the
                // server's message.
                State.IsLoading = true;
                var resq = await ApiService.GetAsync<ApiResponse<string>>("/api/SpotTemplateDelete", $"GID={GID}");
                if (resq.Success)
                {
                    Snackbar?.Add(L["Action_Successful"], Severity.Info);
                    await LoadList();
                }
                else
                {
                    Snackbar?.Add(resq.Message ?? L["Unknown_Error"], Severity.Error);
                }
                State.IsLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Gathers every indicator GID the template refers to, drops empty and repeated values and
        /// keeps first-seen order. That order is the four single fields first, then
        /// ReinforceConfig, then ResistanceConfig. For example, IndicatorGID "a", CloseIndicatorGID
        /// "a" and ReinforceConfig entries "b" and "" give ["a","b"]. The list goes to the export
        /// dialog with the template.
        /// </summary>
        async Task ExportTemplate(SpotTemplate template)
        {
            List<string> IndicatorGIDList = [];
            if (!string.IsNullOrEmpty(template.IndicatorGID))
            {
                if (!IndicatorGIDList.Contains(template.IndicatorGID))
                {
                    IndicatorGIDList.Add(template.IndicatorGID);
                }
            }
            if (!string.IsNullOrEmpty(template.ConstraintIndicatorGID))
            {
                if (!IndicatorGIDList.Contains(template.ConstraintIndicatorGID))
                {
                    IndicatorGIDList.Add(template.ConstraintIndicatorGID);
                }
            }
            if (!string.IsNullOrEmpty(template.CloseIndicatorGID))
            {
                if (!IndicatorGIDList.Contains(template.CloseIndicatorGID))
                {
                    IndicatorGIDList.Add(template.CloseIndicatorGID);
                }
            }
            if (!string.IsNullOrEmpty(template.DropIndicatorGID))
            {
                if (!IndicatorGIDList.Contains(template.DropIndicatorGID))
                {
                    IndicatorGIDList.Add(template.DropIndicatorGID);
                }
            }
            // A null or empty config list is skipped, and entries inside it with empty GIDs are
            // left out one by one.
            if (template.ReinforceConfig != null && template.ReinforceConfig.Count > 0)
            {
                for (var i = 0; i < template.ReinforceConfig.Count; i++)
                {
                    var IndicatorGID = template.ReinforceConfig[i].IndicatorGID;
                    if (!string.IsNullOrEmpty(IndicatorGID) && !IndicatorGIDList.Contains(IndicatorGID))
                    {
                        IndicatorGIDList.Add(IndicatorGID);
                    }
                }
            }
            if (template.ResistanceConfig != null && template.ResistanceConfig.Count > 0)
            {
                for (var i = 0; i < template.ResistanceConfig.Count; i++)
                {
                    var IndicatorGID = template.ResistanceConfig[i].IndicatorGID;
                    if (!string.IsNullOrEmpty(IndicatorGID) && !IndicatorGIDList.Contains(IndicatorGID))
                    {
                        IndicatorGIDList.Add(IndicatorGID);
                    }
                }
            }
            // The template is serialized and deserialized, and the blanking below is done on that
            // round-tripped object. The template object shown in the table is never written to.
            var SpotTemplate = JsonHelper.Deserialize<SpotTemplate>(JsonHelper.Serialize(template));
            // Clearing GID and FeeSolutionGID leaves these values out of the exported item.
            SpotTemplate.GID = "";
            SpotTemplate.FeeSolutionGID = "";


            // TemplateType "spot" tags the export, and HandleFileImport checks that tag when the
            // file is read back in.
            var parameters = new DialogParameters
            {
                { "TemplateName", SpotTemplate.TemplateName },
                { "TemplateType", "spot" },
                { "TemplateItem", JsonHelper.Serialize(SpotTemplate) },
                { "IndicatorGIDList", IndicatorGIDList }
            };
            var options = new DialogOptions
            {
                NoHeader = false,
                BackdropClick = false,
                CloseOnEscapeKey = false,
                MaxWidth = MaxWidth.Small,
                FullWidth = true
            };
            var dialog = await DialogService.ShowAsync<ExportParaConfigDialog>("", parameters, options);
            var result = await dialog.Result;
            // The dialog returns the saved file path as its data. A canceled dialog, or one that
            // closes with no data, shows no message.
            if (result is not null && !result.Canceled && result.Data is not null)
            {
                var filePath = (string)result.Data;
                Snackbar.Add(string.Format(L["Data_has_been_successfully_exported_to"], filePath), Severity.Success);
            }
        }


        /// <summary>
        /// Set by the reference capture in BuildToolBar and null until the toolbar has first
        /// rendered.
        /// </summary>
        MudFileUpload<IBrowserFile>? _fileUpload;

        /// <summary>
        /// Called by the custom Import button that replaces the upload component's own UI. It does
        /// nothing if the reference has not been captured yet.
        /// </summary>
        private async Task OpenFilePickerAsync()
        {
            if (_fileUpload != null)
            {
                await _fileUpload.OpenFilePickerAsync();
            }
        }

        /// <summary>
        /// Runs when the upload component reports a chosen file. It checks the extension, reads the
        /// file as text and hands it to the import dialog, which turns it into a TemplateFile. The
        /// result is posted to the server only for the spot types.
        /// </summary>
        private async Task HandleFileImport(IBrowserFile? file)
        {
            try
            {
                if (file == null)
                {
                    return;
                }

                // The check ignores case, so "a.TPF" passes. The picker accepts any file type, so
                // this check is the only filter on the file format.
                if (!file.Name.EndsWith(".tpf", StringComparison.OrdinalIgnoreCase))
                {
                    Snackbar.Add(string.Format(L["Invalid_file_format_Please_upload_a___file"], ".tpf"), Severity.Warning);
                    return;
                }
                // 524288 bytes is 512 KiB. A larger file makes the read throw, and the catch below
                // reports the error.
                using var stream = file.OpenReadStream(524288);
                using var reader = new StreamReader(stream);
                // The content is passed on unchanged as EncryptedTemplateString, and the dialog is
                // the step that reads it.
                string EncryptedJson = await reader.ReadToEndAsync();
                string fileName = file.Name;
                var parameters = new DialogParameters
                {
                    { "TemplateFileName", fileName },{ "EncryptedTemplateString", EncryptedJson }
                };
                var options = new DialogOptions
                {
                    NoHeader = false,
                    BackdropClick = false,
                    CloseOnEscapeKey = false,
                    MaxWidth = MaxWidth.Small,
                    FullWidth = true
                };
                var dialog = await DialogService.ShowAsync<ImportParaConfigDialog>("", parameters, options);
                var result = await dialog.Result;
                if (result is not null && !result.Canceled && result.Data is not null)
                {
                    var templateFile = (TemplateFile)result.Data;
                    // Both "spot" and "cryptospot" files go to the same SpotTemplateImport
                    // endpoint. Any other type is refused here without a request.
                    if (templateFile.TemplateType == "spot" || templateFile.TemplateType == "cryptospot")
                    {
                        State.IsLoading = true;
                        var resq = await ApiService.PostAsync<TemplateFile, ApiResponse<string>>("/api/SpotTemplateImport", "", templateFile);
                        if (resq.Success)
                        {
                            Snackbar?.Add(L["Action_Successful"], Severity.Info);
                            // Reloading only after a successful import makes the new template
                            // appear in the table.
                            await LoadList();
                        }
                        else
                        {
                            Snackbar?.Add(resq.Message ?? L["Unknown_Error"], Severity.Error);
                        }
                        State.IsLoading = false;
                        StateHasChanged();
                    }
                    else
                    {
                        Snackbar.Add(L["The_current_file_is_not_a_valid_spot_template"], Severity.Error);
                    }

                }

            }
            catch (Exception ex)
            {
                Snackbar.Add(string.Format(L["An_error_occurred_while_reading_the_file"], ex.Message), Severity.Error);
            }
        }

        /// <summary>
        /// Icon names shared by the toolbar buttons and the per-row action buttons.
        /// </summary>
        const string AddIcon = Icons.Material.Filled.Login;
        const string ImportIcon = Icons.Material.Filled.UploadFile;
        const string EditIcon = Icons.Material.Outlined.Edit;
        const string ExportIcon = Icons.Material.Outlined.ImportExport;
        const string DeleteIcon = Icons.Material.Outlined.Delete;

        /// <summary>
        /// Renders the whole page as a single MudTable. RowsPerPage is int.MaxValue, so all
        /// templates appear on one page.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTable<SpotTemplate>>(0);
            builder.AddComponentParameter(1, "Items", Elements);
            builder.AddComponentParameter(2, "Hover", true);
            builder.AddComponentParameter(3, "Breakpoint", Breakpoint.Sm);
            builder.AddComponentParameter(4, "Loading", _loading);
            builder.AddComponentParameter(5, "Dense", true);
            builder.AddComponentParameter(6, "LoadingProgressColor", Color.Info);
            builder.AddComponentParameter(7, "Style", "margin:10px;");
            builder.AddComponentParameter(8, "RowsPerPage", int.MaxValue);
            builder.AddComponentParameter(9, "ToolBarContent", (RenderFragment)BuildToolBar);
            builder.AddComponentParameter(10, "HeaderContent", (RenderFragment)BuildHeader);
            // Each row's item is wrapped in a RenderFragment that calls BuildRow with that row's
            // builder.
            builder.AddComponentParameter(11, "RowTemplate", (RenderFragment<SpotTemplate>)(item => row => BuildRow(row, item)));
            // Shown by the table when Elements is empty, which includes after a failed load.
            builder.AddComponentParameter(12, "NoRecordsContent", (RenderFragment)(empty =>
            {
                empty.OpenComponent<MudText>(0);
                empty.AddComponentParameter(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["No_records"].Value)));
                empty.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the right-aligned toolbar, which holds the Add link and the Import button; the
        /// spacer pushes both to the right edge.
        /// </summary>
        void BuildToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudSpacer>(0);
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(1);
            // Add goes to the same page the row Edit button uses, but without a GID query
            // parameter.
            builder.AddComponentParameter(2, "Href", "/spot/templatespotop");
            builder.AddComponentParameter(3, "Variant", Variant.Filled);
            builder.AddComponentParameter(4, "StartIcon", AddIcon);
            builder.AddComponentParameter(5, "Color", Color.Primary);
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Add"].Value)));
            builder.CloseComponent();

            builder.AddMarkupContent(7, "&nbsp;");

            // Replaces the upload component's default content with a button that calls
            // OpenFilePickerAsync.
            RenderFragment<MudFileUpload<IBrowserFile>> customContent = upload => content =>
            {
                content.OpenComponent<MudButton>(0);
                content.AddComponentParameter(1, "Variant", Variant.Filled);
                content.AddComponentParameter(2, "Color", Color.Warning);
                content.AddComponentParameter(3, "StartIcon", ImportIcon);
                content.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFilePickerAsync));
                content.AddComponentParameter(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Import"].Value)));
                content.CloseComponent();
            };
            // An empty fragment, so the chosen file name is never shown beside the button.
            RenderFragment<IBrowserFile> selectedTemplate = selected => content => { };

            builder.OpenComponent<MudFileUpload<IBrowserFile>>(8);
            builder.AddComponentParameter(9, "Accept", "*/*");
            // A file change starts HandleFileImport, which handles a null file by returning at
            // once.
            builder.AddComponentParameter(10, "FilesChanged", EventCallback.Factory.Create<IBrowserFile>(this, HandleFileImport));
            builder.AddComponentParameter(11, "CustomContent", customContent);
            builder.AddComponentParameter(12, "SelectedTemplate", selectedTemplate);
            builder.AddComponentReferenceCapture(13, value => _fileUpload = (MudFileUpload<IBrowserFile>)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the sortable column headers in the same order as BuildRow's cells. The sequence
        /// numbers step by 2 because each AddSortHeader call uses sequence and sequence+1.
        /// </summary>
        void BuildHeader(RenderTreeBuilder builder)
        {
            AddSortHeader(builder, 0, x => x.TemplateName, "Template_Name");
            AddSortHeader(builder, 2, x => x.CoinsName, "Target_Currency");
            AddSortHeader(builder, 4, x => x.OpenType, "Position_Direction");
            // Creation_Time is the only column with an initial direction, so the table first shows
            // the newest templates at the top.
            AddSortHeader(builder, 6, x => x.CreateTime, "Creation_Time", SortDirection.Descending);

            // The Action header has no sort label and lines up right, matching the buttons cell in
            // BuildRow.
            builder.OpenComponent<MudTh>(8);
            builder.AddComponentParameter(9, "Style", "text-align:right");
            builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Action"].Value)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one MudTh holding a MudTableSortLabel that sorts by the given selector. The nested
        /// fragment has its own sequence numbering starting at 0.
        /// </summary>
        void AddSortHeader(RenderTreeBuilder builder, int sequence, Func<SpotTemplate, object> sortBy, string labelKey, SortDirection? initialDirection = null)
        {
            builder.OpenComponent<MudTh>(sequence);
            builder.AddComponentParameter(sequence + 1, "ChildContent", (RenderFragment)(th =>
            {
                th.OpenComponent<MudTableSortLabel<SpotTemplate>>(0);
                // InitialDirection is added only when a value is given, so the other columns start
                // unsorted.
                if (initialDirection.HasValue)
                {
                    th.AddComponentParameter(1, "InitialDirection", initialDirection.Value);
                }
                th.AddComponentParameter(2, "SortBy", sortBy);
                th.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, L[labelKey].Value)));
                th.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses the three sequence numbers sequence, sequence+1 and sequence+2. Callers therefore
        /// step by 3 (0, 3, 6, 9), and the action cell starts at 12.
        /// </summary>
        void AddCell(RenderTreeBuilder builder, int sequence, string dataLabel, RenderFragment content)
        {
            builder.OpenComponent<MudTd>(sequence);
            builder.AddComponentParameter(sequence + 1, "DataLabel", dataLabel);
            builder.AddComponentParameter(sequence + 2, "ChildContent", content);
            builder.CloseComponent();
        }

        void BuildRow(RenderTreeBuilder builder, SpotTemplate item)
        {
            AddCell(builder, 0, L["Template_Name"].Value, cell => cell.AddContent(0, item.TemplateName));
            AddCell(builder, 3, L["Target_Currency"].Value, cell => cell.AddContent(0, item.CoinsName));
            AddCell(builder, 6, L["Position_Direction"].Value, cell =>
            {
                // OpenType 0 shows Long, and any other value shows Short. Each branch uses its own
                // sequence number, so the diff treats the two texts as separate content.
                if (item.OpenType == 0)
                {
                    cell.AddContent(0, L["Long"].Value);
                }
                else
                {
                    cell.AddContent(1, L["Short"].Value);
                }
            });
            AddCell(builder, 9, L["Creation_Time"].Value, cell => cell.AddContent(0, item.CreateTime));

            // The action cell holds Edit, Export and Delete buttons. Their handlers capture this
            // row's item, so each button acts only on its own template.
            builder.OpenComponent<MudTd>(12);
            builder.AddComponentParameter(13, "DataLabel", "--");
            builder.AddComponentParameter(14, "Style", "text-align:right");
            builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudIconButton>(0);
                // Editing reuses the Add page and tells it which template to load through the GID
                // query parameter.
                cell.AddComponentParameter(1, "Href", "/spot/templatespotop?GID=" + item.GID);
                cell.AddComponentParameter(2, "Variant", Variant.Filled);
                cell.AddComponentParameter(3, "Size", Size.Small);
                cell.AddComponentParameter(4, "Icon", EditIcon);
                cell.AddComponentParameter(5, "Color", Color.Primary);
                cell.AddComponentParameter(6, "title", L["Edit"].Value);
                cell.CloseComponent();

                cell.AddMarkupContent(7, "&nbsp;");

                cell.OpenComponent<MudIconButton>(8);
                cell.AddComponentParameter(9, "Variant", Variant.Filled);
                cell.AddComponentParameter(10, "Size", Size.Small);
                cell.AddComponentParameter(11, "Icon", ExportIcon);
                cell.AddComponentParameter(12, "Color", Color.Success);
                cell.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExportTemplate(item)));
                cell.AddComponentParameter(14, "title", L["Export"].Value);
                cell.CloseComponent();

                cell.AddMarkupContent(15, "&nbsp;");

                cell.OpenComponent<MudIconButton>(16);
                cell.AddComponentParameter(17, "Variant", Variant.Filled);
                cell.AddComponentParameter(18, "Size", Size.Small);
                cell.AddComponentParameter(19, "Icon", DeleteIcon);
                cell.AddComponentParameter(20, "Color", Color.Secondary);
                cell.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteTemplate(item.GID)));
                cell.AddComponentParameter(22, "title", L["Delete"].Value);
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
