/*
 * Shows the futures position entries for the rule named by the RuleGID query parameter, as a
 * routed Blazor page whose markup is built by hand in BuildRenderTree. On initialization it sets
 * the layout title, then either goes back when RuleGID is empty or loads the symbol precision and
 * then the position list, storing the rows in Elements, which the MudTable reads. Edit maps each
 * row to a PositionItem of hold price and remaining size, passes them through an edit dialog and a
 * confirm dialog, posts the result and reloads the list. Export writes the same price and size
 * pairs to a text file that the browser downloads.
 */
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using System.Text.Json;

namespace CaltaZa.Components.Pages.contract
{
    [Route("/contract/futurepositionlist")]
    public class FuturePositionList : ProtectedPageBase
    {

        /// <summary>
        /// Filled from the query string. An empty value stops initialization before any API call
        /// and sends the user back. It is also the key used for the list request and for the save
        /// request.
        /// </summary>
        [SupplyParameterFromQuery]
        public string RuleGID { get; set; } = "";

        #region Services

        /// <summary>
        /// Used only by ExportPosition to run the script that triggers the browser download.
        /// </summary>
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IPreferenceService PreferenceService { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private ApiService ApiService { get; set; } = default!;
        [Inject] private DataService DataService { get; set; } = default!;
        [Inject] private AuthService AuthService { get; set; } = default!;
        [Inject] private LayoutService LayoutService { get; set; } = default!;
        [Inject] private AppState State { get; set; } = default!;
        [Inject] private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; } = default!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

        #endregion

        private int PositionType = 0;

        /// <summary>
        /// Bound to the table's Loading attribute. It is true only while LoadList awaits the list
        /// request.
        /// </summary>
        private bool _loading = false;

        /// <summary>
        /// Starts as an empty list, so the table, Edit and Export see no rows rather than null
        /// before the first load finishes.
        /// </summary>
        private IEnumerable<FuturePosition> Elements = new List<FuturePosition>();

        #region Lifecycle

        /// <summary>
        /// The two loads run one after the other. Precision is fetched first, then the list.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();

            LayoutService.UpdateTitle($"{L["Trade"]} - {L["Contract"]} - {L["Position"]}");

            if (string.IsNullOrEmpty(RuleGID))
            {
                Snackbar.Add(L["Parameter_missing"], Severity.Error);
                await GoBackAsync();
            }
            else
            {
                // 获取币种精度信息
                await LoadSymbolPrecision();

                await LoadList(RuleGID);
            }
        }


        /// <summary>
        /// Together with CoinName and EqualCoinName, this forms only the query of the precision
        /// request.
        /// </summary>
        [SupplyParameterFromQuery]
        public string ApiCode { get; set; } = "";


        [SupplyParameterFromQuery]
        public string CoinName { get; set; } = "";


        [SupplyParameterFromQuery]
        public string EqualCoinName { get; set; } = "";

        /// <summary>
        /// These defaults (18 and 8) stay in place when the precision request fails or returns too
        /// few entries. Both values are only passed on to the edit dialog.
        /// </summary>
        private int AmountPrecision = 18;

        private int PricePrecision = 8;

        private async Task LoadSymbolPrecision()
        {
            var response = await ApiService.GetAsync<int[]>(
                "/api/GetSymbolPrecision",
                $"ApiCode={ApiCode}&CoinName={CoinName}&EqualCoinName={EqualCoinName}"
            );

            if (response.Success)
            {
                // For example, data [4, 2] gives amount 4 and price 2, and [6] gives amount 6 with
                // price left at 8. Null data keeps both defaults, because a null length compared
                // with 0 is false.
                AmountPrecision = response.Data?.Length > 0 ? response.Data[0] : 18;
                PricePrecision = response.Data?.Length > 1 ? response.Data[1] : 8;
            }
        }

        #endregion

        #region Data

        /// <summary>
        /// Replaces Elements on every call. A failed request yields an empty list and a null
        /// payload yields an empty array, so Elements is not set to null here. The explicit
        /// StateHasChanged makes the table pick up the new rows and the cleared loading flag.
        /// </summary>
        private async Task LoadList(string gid)
        {
            _loading = true;

            if (!string.IsNullOrEmpty(gid))
            {
                var res = await ApiService.GetAsync<FuturePosition[]>(
                    $"/api/FuturePositionList",
                    $"RuleGID={gid}"
                );

                if (res.Success)
                {
                    Elements = res.Data ?? Array.Empty<FuturePosition>();
                }
                else
                {
                    Elements = new List<FuturePosition>();
                }
            }
            else
            {
                Elements = Array.Empty<FuturePosition>();
            }

            _loading = false;
            StateHasChanged();
        }

        /// <summary>
        /// Each row becomes one editable item whose size is what is still held. For example, hold
        /// 10 and closed 4 gives size 6. Items keep the order of Elements.
        /// </summary>
        private async Task EditPosition()
        {
            // 使用 PositionItem 来保存人工调整持仓
            var editPosition = Elements.Select(x => new PositionItem
            {
                PositionPrice = x.HoldPrice,
                PositionSize = x.HoldCoinsAmt - x.CloseCoinsAmt
            }).ToList();

            // The dialog receives both precisions alongside the items, so it can format and round
            // the inputs it shows.
            var parameters = new DialogParameters
            {
                ["Items"] = editPosition,
                ["PricePrecision"] = this.PricePrecision,
                ["AmountPrecision"] = this.AmountPrecision,
            };

            // Backdrop clicks and Escape are turned off, so only the dialog's own buttons can
            // close it.
            var options = new DialogOptions
            {
                NoHeader = false,
                BackdropClick = false,
                CloseOnEscapeKey = false,
                MaxWidth = MaxWidth.Large,
                FullWidth = true
            };

            var dialog = await DialogService.ShowAsync<CaltaZa.Components.Dialogs.EditPositionDialog>("", parameters, options);
            var result = await dialog.Result;

            // The dialog must return a List<PositionItem>. Any other type of data makes the cast
            // throw.
            if (result != null && !result.Canceled && result.Data != null)
            {
                // 转回 PostionItem 类型的数组
                PositionItem[] positionItems = ((List<PositionItem>)result.Data).ToArray();

                // An empty edit result is rejected with a warning before the confirmation step,
                // and nothing is posted.
                if (positionItems.Length == 0)
                {
                    Snackbar.Add(L["Entry_data_cannot_be_empty"], Severity.Warning);
                    return;
                }

                var param = new DialogParameters
                {
                    ["ContentText"] = L["Confirm_the_action"].ToString(),
                    ["ButtonText"] = L["Confirm"].ToString(),
                    ["Color"] = Color.Primary
                };

                // Unlike the edit dialog, the confirmation can be closed with Escape, which counts
                // as cancel and skips the save.
                var confirmOptions = new DialogOptions
                {
                    MaxWidth = MaxWidth.Large,
                    FullWidth = true,
                    Position = DialogPosition.Center,
                    CloseOnEscapeKey = true
                };

                var confirmDialog = await DialogService.ShowAsync<CaltaZa.Components.Dialogs.ConfirmDialog>(
                    L["Confirm"].ToString(),
                    param,
                    confirmOptions
                );

                var confirmResult = await confirmDialog.Result;

                if (confirmResult != null && !confirmResult.Canceled)
                {
                    // Sends the edited items as the request body, under the same RuleGID that the
                    // list was loaded with.
                    var saveResult = await ApiService.PostAsync<PositionItem[], ApiResponse<string>>(
                        "/api/FuturePositionSave",
                        $"RuleGID={RuleGID}",
                        positionItems
                    );

                    if (saveResult.Success)
                    {
                        Snackbar.Add(L["Entry_data_saved"], Severity.Success);
                        // Reloads from the server so that the table shows the stored state instead
                        // of the dialog's values.
                        await LoadList(RuleGID);
                    }
                    else
                    {
                        // The server message, or a localized fallback when it is null, is inserted
                        // into the localized failure text.
                        Snackbar.Add(L["Save_failed", saveResult.Message ?? L["Unknown_Error"]], Severity.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Exports the same price and remaining-size pairs that Edit builds, one line per row in
        /// Elements order.
        /// </summary>
        private async Task ExportPosition()
        {
            if (Elements == null || !Elements.Any())
            {
                Snackbar.Add(L["No_entry_data_to_export"], Severity.Warning);
                return;
            }

            try
            {
                var sb = new System.Text.StringBuilder();

                // For example, hold price 101.5, hold 3 and closed 1 writes the line "101.5,2".
                foreach (var item in Elements)
                {
                    // Numbers are formatted with the invariant culture, so the decimal separator
                    // never matches the field separator and the line splits back into two fields.
                    sb.AppendLine(FormattableString.Invariant($"{item.HoldPrice},{item.HoldCoinsAmt - item.CloseCoinsAmt}"));
                }

                // Base64 keeps commas, newlines and quotes in the text out of the script literal
                // below. The timestamp uses local time in yyyyMMdd_HHmmss form, so file names sort
                // by export time.
                var base64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sb.ToString()));
                var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                var fileName = $"position_strategy_{timestamp}.pos";

                var dataUrl = $"data:text/plain;charset=utf-8;base64,{base64}";

                // Creates a temporary anchor pointing at the data URL, clicks it to start the
                // download and then removes it from the page.
                await JS.InvokeVoidAsync("eval", $@"
            var a = document.createElement('a');
            a.href = '{dataUrl}';
            a.download = '{fileName}';
            document.body.appendChild(a);
            a.click();
            document.body.removeChild(a);
        ");

                Snackbar.Add(L["Data_has_been_successfully_exported_to", fileName], Severity.Success);
            }
            catch (Exception ex)
            {
                Snackbar.Add(L["Export_failed", ex.Message], Severity.Error);
            }
        }

        #endregion

        #region Layout

        /// <summary>
        /// Render-tree sequence numbers must stay fixed for each position, so the helpers take a
        /// base number and use fixed offsets after it. AddHeaderCell uses three numbers and AddCell
        /// uses four. That is why their calls step by 3 (46 to 67, next free 70) and by 4 (76 to
        /// 104, next free 108).
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            void AddHeaderCell(RenderTreeBuilder header, int sequence, string key)
            {
                header.OpenComponent<MudTh>(sequence);
                header.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(th => th.AddContent(sequence + 2, (string)L[key])));
                header.CloseComponent();
            }

            void AddCell(RenderTreeBuilder row, int sequence, string key, object value)
            {
                row.OpenComponent<MudTd>(sequence);
                row.AddAttribute(sequence + 1, "DataLabel", (string)L[key]);
                row.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(td => td.AddContent(sequence + 3, value)));
                row.CloseComponent();
            }

            builder.AddMarkupContent(0, "<style type=\"text/css\">\r\n    .searchText {\r\n        max-width: 120px;\r\n        margin-right: 8px !important;\r\n    }\r\n</style>\r\n\r\n");

            // The toolbar sits inside a paper. Back is on the left, and the spacer pushes Edit and
            // Export to the right edge.
            builder.OpenComponent<MudPaper>(1);
            builder.AddAttribute(2, "Class", "ma-2");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudToolBar>(4);
                paper.AddAttribute(5, "ChildContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudButton>(6);
                    toolbar.AddAttribute(7, "StartIcon", Icons.Material.Filled.ArrowBackIos);
                    toolbar.AddAttribute(8, "Color", Color.Inherit);
                    // GoBackAsync comes from the base page, the same method used when RuleGID is
                    // missing.
                    toolbar.AddAttribute(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBackAsync));
                    toolbar.AddAttribute(10, "ChildContent", (RenderFragment)(b => b.AddContent(11, (string)L["Back"])));
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudSpacer>(12);
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudButton>(13);
                    toolbar.AddAttribute(14, "Size", Size.Small);
                    toolbar.AddAttribute(15, "StartIcon", Icons.Material.Filled.Edit);
                    toolbar.AddAttribute(16, "Variant", Variant.Outlined);
                    toolbar.AddAttribute(17, "Color", Color.Warning);
                    toolbar.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, EditPosition));
                    toolbar.AddAttribute(19, "ChildContent", (RenderFragment)(b => b.AddContent(20, (string)L["Edit"])));
                    toolbar.CloseComponent();

                    toolbar.AddMarkupContent(21, "\r\n        &nbsp;\r\n        ");

                    toolbar.OpenComponent<MudButton>(22);
                    toolbar.AddAttribute(23, "Size", Size.Small);
                    toolbar.AddAttribute(24, "StartIcon", Icons.Material.Filled.ImportExport);
                    toolbar.AddAttribute(25, "Variant", Variant.Outlined);
                    toolbar.AddAttribute(26, "Color", Color.Info);
                    toolbar.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportPosition));
                    toolbar.AddAttribute(28, "ChildContent", (RenderFragment)(b => b.AddContent(29, (string)L["Export"])));
                    toolbar.CloseComponent();
                }));
                paper.CloseComponent();
            }));
            builder.CloseComponent();

            // The table binds directly to Elements and _loading. Both are read again on each
            // render after LoadList calls StateHasChanged.
            builder.OpenComponent<MudTable<FuturePosition>>(30);
            builder.AddAttribute(31, "Items", Elements);
            builder.AddAttribute(32, "Hover", true);
            builder.AddAttribute(33, "Breakpoint", Breakpoint.Sm);
            builder.AddAttribute(34, "Loading", _loading);
            builder.AddAttribute(35, "Dense", true);
            builder.AddAttribute(36, "LoadingProgressColor", Color.Info);
            builder.AddAttribute(37, "Style", "margin:10px;");
            // A page size of int.MaxValue puts every position on one page.
            builder.AddAttribute(38, "RowsPerPage", int.MaxValue);
            builder.AddAttribute(39, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTh>(40);
                header.AddAttribute(41, "ChildContent", (RenderFragment)(th =>
                {
                    th.OpenComponent<MudTableSortLabel<FuturePosition>>(42);
                    // Only the entry number column is sortable, by PositionOrder. The other
                    // headers are plain text.
                    th.AddAttribute(43, "SortBy", new Func<FuturePosition, object>(x => x.PositionOrder));
                    th.AddAttribute(44, "ChildContent", (RenderFragment)(label => label.AddContent(45, (string)L["Entry_No"])));
                    th.CloseComponent();
                }));
                header.CloseComponent();

                AddHeaderCell(header, 46, "Entry_Target_Price");
                AddHeaderCell(header, 49, "Target_Qty");
                AddHeaderCell(header, 52, "Avg_Entry");
                AddHeaderCell(header, 55, "Entry_Qty");
                AddHeaderCell(header, 58, "Avg_Exit");
                AddHeaderCell(header, 61, "Closed_Qty");
                AddHeaderCell(header, 64, "Entry_Fee");
                AddHeaderCell(header, 67, "Exit_Fee");
            }));
            // The cells follow the header order. Each cell's DataLabel repeats its header key, so
            // the small-breakpoint stacked layout still labels values.
            builder.AddAttribute(70, "RowTemplate", (RenderFragment<FuturePosition>)(context => row =>
            {
                row.OpenComponent<MudTd>(71);
                row.AddAttribute(72, "DataLabel", (string)L["Entry_No"]);
                row.AddAttribute(73, "ChildContent", (RenderFragment)(td =>
                {
                    // Prefixes the order with a literal, so order 3 shows as "No.3".
                    td.AddContent(74, "No.");
                    td.AddContent(75, context.PositionOrder);
                }));
                row.CloseComponent();

                // Values are passed as raw objects, not rounded to PricePrecision or
                // AmountPrecision, which only reach the edit dialog.
                AddCell(row, 76, "Entry_Target_Price", context.TargetPrice);
                AddCell(row, 80, "Target_Qty", context.TargetCoinsAmt);
                AddCell(row, 84, "Avg_Entry", context.HoldPrice);
                AddCell(row, 88, "Entry_Qty", context.HoldCoinsAmt);
                AddCell(row, 92, "Avg_Exit", context.ClosePrice);
                AddCell(row, 96, "Closed_Qty", context.CloseCoinsAmt);
                AddCell(row, 100, "Entry_Fee", context.OpenTradeFee);
                AddCell(row, 104, "Exit_Fee", context.CloseTradeFee);
            }));
            // Shown in place of rows whenever Elements is empty, including after a failed load.
            builder.AddAttribute(108, "NoRecordsContent", (RenderFragment)(empty =>
            {
                empty.OpenComponent<MudText>(109);
                empty.AddAttribute(110, "ChildContent", (RenderFragment)(text => text.AddContent(111, (string)L["No_records"])));
                empty.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion
    }
}
