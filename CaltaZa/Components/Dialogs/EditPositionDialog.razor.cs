/*
 * A MudBlazor dialog edits a list of position entries, each a price and a size, and hands the list
 * back to its caller. The render tree is built in code: BuildRenderTree fills the dialog's title,
 * content and action slots with RenderTitle, RenderTable and RenderActions, which use small
 * fragment helpers for cells, chips, buttons and numeric fields. Row edits, added rows and file
 * imports all change the Items list in place. The footer chips recompute TotalSize and
 * AveragePrice from that list on every render. One snapshot field lets a cancelled row edit
 * restore its old values, and a captured upload reference lets the import button open the file
 * picker.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace CaltaZa.Components.Dialogs
{
    public class EditPositionDialog : ComponentBase
    {
        [Inject] private MudBlazor.ISnackbar snackbar { get; set; } = default!;
        [Inject] private IPreferenceService PreferenceService { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private ApiService ApiService { get; set; } = default!;
        [Inject] private DataService DataService { get; set; } = default!;
        [Inject] private AuthService AuthService { get; set; } = default!;
        [Inject] private LayoutService LayoutService { get; set; } = default!;
        [Inject] private AppState State { get; set; } = default!;
        [Inject] private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; } = default!;
        [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<AppStrings> L { get; set; } = default!;
        /// <summary>
        /// Cascaded from the hosting dialog; Submit and Cancel close the dialog through it.
        /// </summary>
        [CascadingParameter] MudBlazor.IMudDialogInstance MudDialog { get; set; } = default!;

        /// <summary>
        /// The list instance the caller supplies; edits, added rows and imports change this same
        /// object rather than a copy.
        /// </summary>
        [Parameter]
        public List<PositionItem> Items { get; set; } = new();

        /// <summary>
        /// Decimal places for sizes, used both for rounding in TotalSize and for the format of the
        /// size edit field.
        /// </summary>
        [Parameter]
        public int AmountPrecision { get; set; } = 18;

        [Parameter]
        public int PricePrecision { get; set; } = 4;

        private const string EditIcon = Icons.Material.Filled.Edit;
        private const string CloseIcon = Icons.Material.Filled.Close;
        private const string SumIcon = Icons.Material.Filled.Functions;
        private const string TrendIcon = Icons.Material.Filled.TrendingUp;
        private const string UploadIcon = Icons.Material.Filled.UploadFile;

        // 动态格式化字符串
        private string AmountFormat => $"F{Math.Max(0, AmountPrecision)}";
        /// <summary>
        /// As with AmountFormat, Math.Max keeps the precision at zero or above, so a PricePrecision
        /// of -2 gives "F0" and the default 4 gives "F4".
        /// </summary>
        private string PriceFormat => $"F{Math.Max(0, PricePrecision)}";

        // 快照备份模型
        private PositionItem _elementBeforeEdit = new();

        /// <summary>
        /// Each size goes through Utils.RoundDecimalDrop at AmountPrecision before summing, so the
        /// total is the sum of the rounded sizes; an empty list sums to 0.
        /// </summary>
        private decimal TotalSize
        {
            get
            {
                return Items.Sum(x => Utils.RoundDecimalDrop(x.PositionSize, AmountPrecision));
            }
        }
        /// <summary>
        /// Size-weighted mean price. The numerator uses the raw sizes, while the divisor is the
        /// rounded TotalSize. Example: entries (100, 2) and (110, 1) give 200 + 110 = 310 over 3,
        /// which is 103.333…, and that value goes to Utils.RoundDecimal with PricePrecision 4.
        /// </summary>
        private decimal AveragePrice
        {
            get
            {
                var totalQty = TotalSize;
                // A total of zero (empty list, all sizes zero, or sizes that cancel out) returns 0
                // instead of dividing by zero.
                if (totalQty == 0) return 0;
                // 使用 PricePrecision 对最终均价进行四舍五入
                return Utils.RoundDecimal(Items.Sum(x => x.PositionPrice * x.PositionSize) / totalQty, PricePrecision);
            }
        }

        // 进入编辑状态时，点击编辑按钮进行抓拍快照
        private void BackupItem(object item)
        {
            // MudTable passes the row as object when editing starts. Only price and size are
            // copied into a new object, so later typing into the row does not change the snapshot.
            // Only one snapshot is held and row switching is not blocked, so starting an edit on
            // another row overwrites it.
            var orig = item as PositionItem;
            _elementBeforeEdit = new PositionItem
            {
                PositionPrice = orig.PositionPrice,
                PositionSize = orig.PositionSize
            };
        }

        // 用户取消编辑时，将数值还原为备份快照
        private void ResetItemToBackup(object item)
        {
            (item as PositionItem).PositionPrice = _elementBeforeEdit.PositionPrice;
            (item as PositionItem).PositionSize = _elementBeforeEdit.PositionSize;
        }

        // 文件上传组件引用与打开逻辑
        private MudFileUpload<IBrowserFile>? _fileUpload;

        /// <summary>
        /// Does nothing until the reference capture in RenderActions has stored the upload
        /// component on a render.
        /// </summary>
        private async Task OpenFilePickerAsync()
        {
            if (_fileUpload != null)
            {
                // 打开文件选择对话框
                await _fileUpload.OpenFilePickerAsync();
            }
        }

        private async Task HandleFileImport(IBrowserFile? file)
        {
            // A null file leaves the list unchanged.
            if (file == null) return;

            // The Accept filter only limits what the picker lists, so the name is checked again
            // here. OrdinalIgnoreCase also accepts ".POS".
            if (!file.Name.EndsWith(".pos", StringComparison.OrdinalIgnoreCase))
            {
                snackbar.Add(L["Invalid_file_type_Only_pos_position_configuration_files_are_supported"], Severity.Error);
                return;
            }

            try
            {
                // Reading is capped at 512 KiB. If a larger file makes the read fail, the catch
                // below reports the error and Items stays unchanged.
                using var stream = file.OpenReadStream(maxAllowedSize: 512 * 1024);
                using var reader = new StreamReader(stream);

                var newItems = new List<PositionItem>();
                int lineNumber = 0;

                string? line;

                while ((line = await reader.ReadLineAsync()) != null)
                {
                    // The counter rises before the blank-line check, so blank lines are counted
                    // and warning numbers match the lines in the file.
                    lineNumber++;
                    if (string.IsNullOrWhiteSpace(line)) continue;

                    var segments = line.Split(',');
                    // Fields after the second are ignored. "100.5,2,note" gives price 100.5 and
                    // size 2, while a line holding only "100.5" is reported and skipped.
                    if (segments.Length < 2)
                    {
                        snackbar.Add(L["Data_at_line__is_incomplete_and_has_been_ignored", lineNumber], Severity.Warning);
                        continue;
                    }

                    // TryParse uses the invariant culture, so the dot is always the decimal
                    // separator whatever the browser culture. Negative values are accepted
                    // here, although the editor sets Min to 0.
                    if (decimal.TryParse(segments[0].Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var parsedPrice) &&
                        decimal.TryParse(segments[1].Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var parsedSize))
                    {
                        newItems.Add(new PositionItem
                        {
                            PositionPrice = parsedPrice,
                            PositionSize = parsedSize
                        });
                    }
                    else
                    {
                        snackbar.Add(L["Failed_to_parse_number_format_at_line__ignored", lineNumber], Severity.Warning);
                    }
                }

                // The existing entries are replaced, not appended to, and only when at least one
                // line parsed. A file with nothing but bad lines keeps the current list.
                if (newItems.Any())
                {
                    // Clear plus AddRange keeps the same list instance, so the table's Items
                    // parameter and the caller's reference both see the imported rows.
                    Items.Clear();
                    Items.AddRange(newItems);
                    StateHasChanged();

                    snackbar.Add(L["Successfully_imported__position_records", newItems.Count], Severity.Success);
                }
                else
                {
                    snackbar.Add(L["No_valid_position_data_found_in_the_file"], Severity.Warning);
                }
            }
            catch (Exception ex)
            {
                snackbar.Add(L["An_error_occurred_while_reading_the_file", ex.Message], Severity.Error);
            }
        }

        /// <summary>
        /// The new zero row goes at the end, so its entry number is the previous count.
        /// </summary>
        private void NewPos()
        {
            Items.Add(new PositionItem
            {
                PositionPrice = 0,
                PositionSize = 0
            });
        }

        /// <summary>
        /// Save returns the same Items instance as the result. Because edits are written into that
        /// list as they happen, the caller's list already holds them even when the dialog is
        /// cancelled.
        /// </summary>
        void Submit() => MudDialog.Close(DialogResult.Ok(Items));
        void Cancel() => MudDialog.Cancel();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The three slots are filled by separate methods, and each starts its own sequence
            // numbering at 0.
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddComponentParameter(1, "TitleContent", (RenderFragment)RenderTitle);
            builder.AddComponentParameter(2, "DialogContent", (RenderFragment)RenderTable);
            builder.AddComponentParameter(3, "DialogActions", (RenderFragment)RenderActions);
            builder.CloseComponent();
        }

        // 标题栏：图标、标题与关闭按钮
        private void RenderTitle(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex align-center w-100");

            builder.OpenComponent<MudText>(2);
            builder.AddComponentParameter(3, "Typo", Typo.h6);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudIcon>(0);
                title.AddComponentParameter(1, "Icon", EditIcon);
                title.AddComponentParameter(2, "Class", "mr-3");
                title.CloseComponent();
                title.AddContent(3, L["Edit_Entry_Data"].Value);
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(5);
            builder.AddComponentParameter(6, "Icon", CloseIcon);
            builder.AddComponentParameter(7, "Color", Color.Default);
            // The title's close button takes the same path as cancelling, so no result data is
            // returned.
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddComponentParameter(9, "Class", "ml-auto");
            builder.AddComponentParameter(10, "Size", Size.Small);
            builder.CloseComponent();

            builder.CloseElement();
        }

        // 持仓表格，编辑按钮位于行尾
        private void RenderTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTable<PositionItem>>(0);
            builder.AddComponentParameter(1, "Items", Items);
            builder.AddComponentParameter(2, "Dense", true);
            builder.AddComponentParameter(3, "Hover", true);
            builder.AddComponentParameter(4, "ReadOnly", false);
            builder.AddComponentParameter(5, "CanCancelEdit", true);
            // RowEditPreview fires when a row enters edit mode and RowEditCancel when the edit is
            // cancelled. With CanCancelEdit on, this pair restores the row from the snapshot.
            builder.AddComponentParameter(6, "RowEditPreview", (Action<object>)BackupItem);
            builder.AddComponentParameter(7, "RowEditCancel", (Action<object>)ResetItemToBackup);
            builder.AddComponentParameter(8, "IsEditRowSwitchingBlocked", false);
            builder.AddComponentParameter(9, "ApplyButtonPosition", TableApplyButtonPosition.End);
            builder.AddComponentParameter(10, "EditButtonPosition", TableEditButtonPosition.End);
            builder.AddComponentParameter(11, "EditTrigger", TableEditTrigger.EditButton);
            // With int.MaxValue rows per page, every entry shows on one page.
            builder.AddComponentParameter(12, "RowsPerPage", int.MaxValue);
            builder.AddComponentParameter(13, "HeaderContent", (RenderFragment)RenderHeader);
            // Rows show plain text until their end-of-row edit button is pressed, then switch to
            // numeric fields.
            builder.AddComponentParameter(14, "RowTemplate", new RenderFragment<PositionItem>(RenderRow));
            builder.AddComponentParameter(15, "RowEditingTemplate", new RenderFragment<PositionItem>(RenderEditingRow));
            builder.CloseComponent();
        }

        /// <summary>
        /// The three headers match the cell order in RenderRow and RenderEditingRow.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddComponentParameter(1, "Style", "width: 80px;");
            builder.AddComponentParameter(2, "ChildContent", Text(L["Entry_No"].Value));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(3);
            builder.AddComponentParameter(4, "ChildContent", Text(L["Avg_Entry"].Value));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(5);
            builder.AddComponentParameter(6, "ChildContent", Text(L["Entry_Qty"].Value));
            builder.CloseComponent();
        }

        private RenderFragment RenderRow(PositionItem item) => builder =>
        {
            // The entry number is the row's zero-based position from Items.IndexOf.
            AddCell(builder, 0, L["Entry_No"].Value, Text(Items.IndexOf(item)));
            AddCell(builder, 3, L["Avg_Entry"].Value, Text(item.PositionPrice));
            AddCell(builder, 6, L["Entry_Qty"].Value, Text(item.PositionSize));
        };

        private RenderFragment RenderEditingRow(PositionItem item) => builder =>
        {
            AddCell(builder, 0, L["Entry_No"].Value, Text(Items.IndexOf(item)));
            // Each field's ValueChanged writes straight into the row object, so the footer totals
            // follow typed values. Cancel undoes them from the snapshot.
            AddCell(builder, 3, L["Avg_Entry"].Value, NumericField(item.PositionPrice, PriceFormat, value => item.PositionPrice = value));
            AddCell(builder, 6, L["Entry_Qty"].Value, NumericField(item.PositionSize, AmountFormat, value => item.PositionSize = value));
        };

        /// <summary>
        /// Uses sequence, sequence + 1 and sequence + 2, so callers step by three: 0, 3, 6.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, int sequence, string label, RenderFragment content)
        {
            builder.OpenComponent<MudTd>(sequence);
            builder.AddComponentParameter(sequence + 1, "DataLabel", label);
            builder.AddComponentParameter(sequence + 2, "ChildContent", content);
            builder.CloseComponent();
        }

        private RenderFragment NumericField(decimal value, string format, Action<decimal> setValue) => builder =>
        {
            builder.OpenComponent<MudNumericField<decimal>>(0);
            builder.AddComponentParameter(1, "HideSpinButtons", true);
            builder.AddComponentParameter(2, "Min", 0m);
            builder.AddComponentParameter(3, "Format", format);
            builder.AddAttribute(4, "Dense", "true");
            builder.AddAttribute(5, "Size", "Size.Small");
            builder.AddComponentParameter(6, "Value", value);
            // The callback is bound to this component as receiver, and setValue is the closure
            // that writes the chosen property of the row.
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.CloseComponent();
        };

        /// <summary>
        /// Wraps any value in a fragment through the object overload of AddContent. The int index,
        /// the decimals and the localized strings all go through it.
        /// </summary>
        private static RenderFragment Text(object value) => builder => builder.AddContent(0, value);

        // 底部：汇总信息与操作按钮
        private void RenderActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column align-stretch gap-4 w-100 flex-grow-1 flex-shrink-0 px-3 pb-2");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex align-center gap-6 me-auto");
            // Each chip uses six sequence numbers, so the chips take 4–9 and 10–15 and the next
            // element starts at 16.
            AddSummaryChip(builder, 4, Color.Info, SumIcon, L["Position_Qty"].Value, TotalSize);
            AddSummaryChip(builder, 10, Color.Success, TrendIcon, L["Avg_Price"].Value, AveragePrice);
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "d-flex justify-end gap-2 w-100");

            builder.OpenComponent<MudFileUpload<IBrowserFile>>(18);
            builder.AddComponentParameter(19, "Accept", ".pos");
            builder.AddComponentParameter(20, "FilesChanged", EventCallback.Factory.Create<IBrowserFile>(this, HandleFileImport));
            // The upload argument is ignored and RenderImportButton is drawn in its place. That
            // button's click calls OpenFilePickerAsync through the captured reference.
            builder.AddComponentParameter(21, "CustomContent", new RenderFragment<MudFileUpload<IBrowserFile>>(upload => RenderImportButton));
            // The empty template shows nothing after a file is picked; the snackbar messages from
            // HandleFileImport are the only feedback.
            builder.AddComponentParameter(22, "SelectedTemplate", new RenderFragment<IBrowserFile>(selected => empty => { }));
            // The reference is stored on each render, which is what OpenFilePickerAsync relies on.
            builder.AddComponentReferenceCapture(23, component => _fileUpload = (MudFileUpload<IBrowserFile>)component);
            builder.CloseComponent();

            // Each button uses five sequence numbers: 24–28 for Add and 29–33 for Save.
            AddActionButton(builder, 24, Color.Secondary, NewPos, L["Add"].Value);
            AddActionButton(builder, 29, Color.Primary, Submit, L["Save"].Value);

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders "label: value" with the value in bold. It takes sequence to sequence + 5, while
        /// the chip's inner content restarts at 0 inside its own fragment.
        /// </summary>
        private static void AddSummaryChip(RenderTreeBuilder builder, int sequence, Color color, string icon, string label, decimal value)
        {
            builder.OpenComponent<MudChip<string>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Color", color);
            builder.AddComponentParameter(sequence + 2, "Variant", Variant.Text);
            builder.AddComponentParameter(sequence + 3, "Icon", icon);
            builder.AddComponentParameter(sequence + 4, "Class", "ma-0");
            builder.AddComponentParameter(sequence + 5, "ChildContent", (RenderFragment)(chip =>
            {
                chip.AddContent(0, label);
                chip.AddContent(1, ": ");
                chip.OpenElement(2, "b");
                chip.AddContent(3, value);
                chip.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The onClick action is bound to this component, so a click runs NewPos or Submit in this
        /// instance.
        /// </summary>
        private void AddActionButton(RenderTreeBuilder builder, int sequence, Color color, Action onClick, string text)
        {
            builder.OpenComponent<MudButton>(sequence);
            builder.AddComponentParameter(sequence + 1, "Color", color);
            builder.AddComponentParameter(sequence + 2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddComponentParameter(sequence + 3, "Variant", Variant.Filled);
            builder.AddComponentParameter(sequence + 4, "ChildContent", Text(text));
            builder.CloseComponent();
        }

        /// <summary>
        /// Its numbering starts at 0 because it renders inside the upload component's CustomContent
        /// fragment, not the footer sequence.
        /// </summary>
        private void RenderImportButton(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Filled);
            builder.AddComponentParameter(2, "Color", Color.Warning);
            builder.AddComponentParameter(3, "StartIcon", UploadIcon);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFilePickerAsync));
            builder.AddComponentParameter(5, "ChildContent", Text(L["Import"].Value));
            builder.CloseComponent();
        }
    }
}
