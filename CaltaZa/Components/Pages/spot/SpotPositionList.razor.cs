/*
 * Shows the spot positions that belong to one rule, picked by the RuleGID query value, and lets
 * the user rewrite or export them. On start the page sets its title. If RuleGID is empty it warns
 * and goes back. Otherwise it awaits the amount and price precision, then the position list.
 * Elements and _loading are the state shared between loading and rendering: LoadList replaces
 * them, and the hand-built MudBlazor table reads them on each render. Edit sends the open amounts
 * through an edit dialog and a confirm dialog, saves them and reloads. Export writes the same
 * pairs to a downloaded text file.
 */
using Blazored.LocalStorage;
using CaltaZa.Components.Dialogs;
using CaltaZa.DTO;
using CaltaZa.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace CaltaZa.Components.Pages.spot
{
    [Route("/spot/spotpositionlist")]
    public partial class SpotPositionList : ProtectedPageBase
    {
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private Services.IPreferenceService PreferenceService { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private NavigationManager Nav { get; set; }
        [Inject] private Services.ApiService ApiService { get; set; }
        [Inject] private Services.DataService DataService { get; set; }
        [Inject] private Services.AuthService AuthService { get; set; }
        [Inject] private Services.LayoutService LayoutService { get; set; }
        [Inject] private Services.AppState State { get; set; }
        [Inject] private ILocalStorageService LocalStorage { get; set; }
        [Inject] private IStringLocalizer<AppStrings> L { get; set; }

        [SupplyParameterFromQuery]
        public string RuleGID { get; set; } = "";

        [SupplyParameterFromQuery]
        public string ApiCode { get; set; } = "";
        [SupplyParameterFromQuery]
        public string CoinName { get; set; } = "";
        [SupplyParameterFromQuery]
        public string EqualCoinName { get; set; } = "";

        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();
            // The title joins three localized strings with " - " between them.
            LayoutService.UpdateTitle($"{L["Trade"]} - {L["Spot"]} - {L["Position"]}");

            // Without a rule id nothing is loaded, so Elements stays the initial empty list and
            // the table shows its no-records content until the page leaves.
            if (string.IsNullOrEmpty(RuleGID))
            {
                Snackbar.Add(L["Parameter_missing"], Severity.Error);
                await GoBackAsync();
                return;
            }

            // The two loads run one after the other. Precision only feeds the edit dialog, and its
            // defaults stay in place if this call fails.
            await LoadSymbolPrecision();

            await LoadList(RuleGID);
        }

        private async Task LoadSymbolPrecision()
        {
            // The three query values are placed into the query string exactly as they arrived on
            // the page URL.
            var resp = await ApiService.GetAsync<int[]>("/api/GetSymbolPrecision", $"ApiCode={ApiCode}&CoinName={CoinName}&EqualCoinName={EqualCoinName}");
            if (resp.Success)
            {
                // The first array element is the amount precision and the second is the price
                // precision. A shorter or null array falls back per slot, so [4] gives amount 4
                // and price 8. A failed response leaves both fields at their initial 18 and 8.
                AmountPrecision = resp.Data?.Length>0 ? resp.Data[0] : 18;
                PricePrecision = resp.Data?.Length>1 ? resp.Data[1] : 8;
            }
        }

        /// <summary>
        /// Elements is the table's item source. It is replaced as a whole by each load and never
        /// changed in place.
        /// </summary>
        private IEnumerable<SpotPosition> Elements = new List<SpotPosition>();
        private int AmountPrecision = 18, PricePrecision = 8;

        /// <summary>
        /// _loading is bound to the table's Loading parameter, which shows the progress bar while a
        /// request is in flight.
        /// </summary>
        private bool _loading = false;

        private int PositionType = 0;

        /// <summary>
        /// Loads the positions for one rule id. A failed call, null data or an empty id all leave
        /// an empty sequence, so the table falls back to its no-records content instead of keeping
        /// stale rows.
        /// </summary>
        private async Task LoadList(string gid)
        {
            _loading = true;
            if (!string.IsNullOrEmpty(gid))
            {
                var resp = await ApiService.GetAsync<SpotPosition[]>("/api/SpotPositionList", $"RuleGID={gid}");
                if (resp.Success)
                {
                    Elements = resp.Data ?? Array.Empty<SpotPosition>();
                }
                else
                {
                    Elements = new List<SpotPosition>();
                }
            }
            else
            {
                Elements = Array.Empty<SpotPosition>();
            }
            _loading = false;
            // Asks for a render, so the table picks up the new Elements and the cleared loading
            // flag.
            StateHasChanged();
        }

        /// <summary>
        /// Turns each listed position into an editable pair: its hold price and its still-open
        /// size. With HoldCoinsAmt 10 and CloseCoinsAmt 4 the size is 6. Clicks on the backdrop and
        /// the Escape key cannot close this dialog, so the user has to submit or cancel explicitly.
        /// </summary>
        private async Task EditPosition()
        {
            var editItems = Elements.Select(x => new PositionItem 
            { 
                PositionPrice = x.HoldPrice, 
                PositionSize = x.HoldCoinsAmt - x.CloseCoinsAmt }).ToList();

            DialogParameters parameters = new DialogParameters();
            parameters.Add("Items", editItems);
            parameters.Add("PricePrecision", PricePrecision);
            parameters.Add("AmountPrecision", AmountPrecision);

            DialogOptions options = new DialogOptions
            {
                NoHeader = false,
                BackdropClick = false,
                CloseOnEscapeKey = false,
                MaxWidth = MaxWidth.Small,
                FullWidth = true
            };
            var dialog = await DialogService.ShowAsync<EditPositionDialog>("", parameters, options);
            DialogResult result = await dialog.Result;

            // A null result, a cancel or missing data all end the method without saving.
            if (result != null && !result.Canceled && result.Data != null)
            {

                // The dialog must return a List<PositionItem> as its data, because this cast
                // throws for any other type.
                var positionItems = ((List<PositionItem>)result.Data).ToArray();
                // An empty list is rejected before any save, so the rule cannot be cleared to zero
                // entries from here.
                if (positionItems.Length == 0)
                {
                    Snackbar.Add(L["Entry_data_cannot_be_empty"], Severity.Warning);
                    return;
                }

                DialogParameters confirmParameters = new DialogParameters();
                confirmParameters.Add("ContentText", L["Confirm_the_action"].ToString());
                confirmParameters.Add("ButtonText", L["Confirm"].ToString());
                confirmParameters.Add("Color", Color.Primary);
                DialogOptions confirmOptions = new DialogOptions()
                {
                    MaxWidth = MaxWidth.Small,
                    FullWidth = true,
                    Position = DialogPosition.Center,
                    CloseOnEscapeKey = true
                };
                // A second, explicit confirmation comes before the write. Here Escape is allowed
                // and counts as a cancel.
                var confirmDialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), confirmParameters, confirmOptions);
                DialogResult confirmResult = await confirmDialog.Result;

                if (confirmResult is not null && !confirmResult.Canceled)
                {
                    // The whole array is posted at once, with the rule id in the query. On success
                    // the list is reloaded from the server rather than patched locally.
                    var resp = await ApiService.PostAsync<PositionItem[], ApiResponse<string>>($"/api/SpotPositionSave", $"RuleGID={RuleGID}", positionItems);
                    if (resp.Success)
                    {
                        Snackbar.Add(L["Entry_data_saved"], Severity.Success);
                        await LoadList(RuleGID);
                    }
                    else
                    {
                        // The localized failure text is formatted with the server message, or with
                        // the unknown-error text when the message is null.
                        Snackbar.Add(L["Save_failed", resp.Message ?? L["Unknown_Error"]], Severity.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a "price,size" text from the current Elements and hands it to the browser as a
        /// download. Any exception during building or the JS call is caught and shown as an error
        /// snackbar instead of breaking the page.
        /// </summary>
        private async Task ExportPosition()
        {
            // Exporting nothing is refused with a warning, so no empty file is ever produced.
            if (Elements == null || !Elements.Any())
            {
                Snackbar.Add(L["No_entry_data_to_export"], Severity.Warning);
                return;
            }

            try
            {
                // 构建 CSV 格式的数据
                StringBuilder sb = new StringBuilder();

                foreach (var entry in Elements)
                {
                    // One "price,size" line per entry, where size is the still-open amount: with
                    // HoldCoinsAmt 5 and CloseCoinsAmt 2 the line holds 3. Values are written with
                    // the invariant number format, so the decimal separator is always a point
                    // whatever the current culture.
                    sb.AppendLine(FormattableString.Invariant($"{entry.HoldPrice},{entry.HoldCoinsAmt - entry.CloseCoinsAmt}"));
                }

                // 转换为 Base64（Data URI）
                var base64Data = Convert.ToBase64String(Encoding.UTF8.GetBytes(sb.ToString()));
                // The stamp uses the local clock down to the second, so two exports within the
                // same second get the same file name.
                var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                var fileName = $"position_strategy_{timestamp}.pos";
                // The URI and the file name are spliced between single quotes in the script below.
                // Base64 characters and the digit-and-underscore name contain no quotes, so the
                // script text stays intact.
                var dataUri = $"data:text/plain;charset=utf-8;base64,{base64Data}";

                // 使用 JS 触发下载
                await JS.InvokeVoidAsync("eval", $@"
            var a = document.createElement('a');
            a.href = '{dataUri}';
            a.download = '{fileName}';
            document.body.appendChild(a);
            a.click();
            document.body.removeChild(a);
        ");

                // This success message is shown once the browser script has returned without
                // throwing.
                Snackbar.Add(L["Data_has_been_successfully_exported_to", fileName], Severity.Success);
            }
            catch (Exception ex)
            {
                Snackbar.Add(L["Export_failed", ex.Message], Severity.Error);
            }
        }

        /// <summary>
        /// The render tree is written out by hand. Inside each builder the sequence numbers are
        /// fixed, increasing constants, so Blazor's diffing can match frames between renders. Each
        /// nested RenderFragment starts its own numbering.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<style type=\"text/css\">\r\n    .searchText {\r\n        max-width: 120px;\r\n        margin-right: 8px !important;\r\n    }\r\n</style>\r\n\r\n");

            builder.OpenComponent<MudPaper>(1);
            builder.AddComponentParameter(2, "Class", "ma-2");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudToolBar>(4);
                paper.AddAttribute(5, "ChildContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudButton>(6);
                    toolbar.AddComponentParameter(7, "StartIcon", Icons.Material.Filled.ArrowBackIos);
                    toolbar.AddComponentParameter(8, "Color", Color.Inherit);
                    // The back button reuses the same GoBackAsync that initialization calls when
                    // the rule id is missing.
                    toolbar.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBackAsync));
                    toolbar.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, L["Back"].Value)));
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudSpacer>(12);
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudButton>(13);
                    toolbar.AddComponentParameter(14, "Size", Size.Small);
                    toolbar.AddComponentParameter(15, "StartIcon", Icons.Material.Filled.Edit);
                    toolbar.AddComponentParameter(16, "Variant", Variant.Filled);
                    toolbar.AddComponentParameter(17, "Color", Color.Warning);
                    toolbar.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, EditPosition));
                    toolbar.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddContent(20, L["Edit"].Value)));
                    toolbar.CloseComponent();

                    toolbar.AddMarkupContent(21, "\r\n        &nbsp;\r\n        ");

                    toolbar.OpenComponent<MudButton>(22);
                    toolbar.AddComponentParameter(23, "Size", Size.Small);
                    toolbar.AddComponentParameter(24, "StartIcon", Icons.Material.Filled.ImportExport);
                    toolbar.AddComponentParameter(25, "Variant", Variant.Filled);
                    toolbar.AddComponentParameter(26, "Color", Color.Info);
                    toolbar.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportPosition));
                    toolbar.AddAttribute(28, "ChildContent", (RenderFragment)(text => text.AddContent(29, L["Export"].Value)));
                    toolbar.CloseComponent();
                }));
                paper.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTable<SpotPosition>>(30);
            // Elements is passed on each render, so a reassignment in LoadList reaches the table
            // the next time the page renders.
            builder.AddComponentParameter(31, "Items", Elements);
            builder.AddComponentParameter(32, "Hover", true);
            builder.AddComponentParameter(33, "Breakpoint", Breakpoint.Sm);
            builder.AddComponentParameter(34, "Loading", _loading);
            builder.AddComponentParameter(35, "Dense", true);
            builder.AddComponentParameter(36, "LoadingProgressColor", Color.Info);
            builder.AddComponentParameter(37, "Style", "margin:10px;");
            // A page size of int.MaxValue shows every position on a single page.
            builder.AddComponentParameter(38, "RowsPerPage", int.MaxValue);
            builder.AddAttribute(39, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTh>(0);
                header.AddAttribute(1, "ChildContent", (RenderFragment)(th =>
                {
                    th.OpenComponent<MudTableSortLabel<SpotPosition>>(0);
                    // Only the entry-number column is sortable, and it sorts by PositionOrder.
                    th.AddComponentParameter(1, "SortBy", new Func<SpotPosition, object>(x => x.PositionOrder));
                    th.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Entry_No"].Value)));
                    th.CloseComponent();
                }));
                header.CloseComponent();

                // Each call here opens its own region at sequence 10 to 17, which stay above the 0
                // to 2 used just before.
                AddHeaderCell(header, 10, L["Entry_Target_Price"]);
                AddHeaderCell(header, 11, L["Target_Qty"]);
                AddHeaderCell(header, 12, L["Avg_Entry"]);
                AddHeaderCell(header, 13, L["Entry_Qty"]);
                AddHeaderCell(header, 14, L["Avg_Exit"]);
                AddHeaderCell(header, 15, L["Closed_Qty"]);
                AddHeaderCell(header, 16, L["Entry_Fee"]);
                AddHeaderCell(header, 17, L["Exit_Fee"]);
            }));
            // Each SpotPosition gets one row. The DataLabel passed for each cell is the caption
            // MudTable shows next to the value when it switches to its stacked layout below the Sm
            // breakpoint.
            builder.AddAttribute(40, "RowTemplate", (RenderFragment<SpotPosition>)(context => row =>
            {
                AddRowCell(row, 0, L["Entry_No"], cell =>
                {
                    // The prefix and the number are separate frames, so order 3 renders as "No.3".
                    cell.AddContent(0, "No.");
                    cell.AddContent(1, context.PositionOrder);
                });
                // Cell values are shown as-is. The precision fields are not applied here; they
                // only go to the edit dialog.
                AddRowCell(row, 1, L["Entry_Target_Price"], cell => cell.AddContent(0, context.TargetPrice));
                AddRowCell(row, 2, L["Target_Qty"], cell => cell.AddContent(0, context.TargetCoinsAmt));
                AddRowCell(row, 3, L["Avg_Entry"], cell => cell.AddContent(0, context.HoldPrice));
                AddRowCell(row, 4, L["Entry_Qty"], cell => cell.AddContent(0, context.HoldCoinsAmt));
                AddRowCell(row, 5, L["Avg_Exit"], cell => cell.AddContent(0, context.ClosePrice));
                AddRowCell(row, 6, L["Closed_Qty"], cell => cell.AddContent(0, context.CloseCoinsAmt));
                AddRowCell(row, 7, L["Entry_Fee"], cell => cell.AddContent(0, context.OpenTradeFee));
                AddRowCell(row, 8, L["Exit_Fee"], cell => cell.AddContent(0, context.CloseTradeFee));
            }));
            // This content is shown whenever Items is empty, which includes every failed or
            // skipped load.
            builder.AddAttribute(41, "NoRecordsContent", (RenderFragment)(empty =>
            {
                empty.OpenComponent<MudText>(0);
                empty.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["No_records"].Value)));
                empty.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps one header cell in a region opened at the caller's sequence. This lets the inner
        /// frames restart at 0 without clashing with sibling cells.
        /// </summary>
        private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(th => th.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Row cells get the same region wrapping as header cells. The caller supplies the cell
        /// content, and the label becomes the MudTd DataLabel.
        /// </summary>
        private static void AddRowCell(RenderTreeBuilder builder, int sequence, string label, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTd>(0);
            builder.AddComponentParameter(1, "DataLabel", label);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
