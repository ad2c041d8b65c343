/*
 * A Blazor page at /orderlist that builds a filter panel and a table of order records in code,
 * with no Razor markup. On start it loads orders using the default filters and then loads the list
 * of exchanges. Choosing an exchange clears the chosen account and reloads the account list for
 * that exchange. The Search button runs the order query again with the current filter fields. The
 * fields hold filter state shared by the render tree and the fetch methods, and static helpers
 * wrap MudBlazor components so the layout reads as a nested tree.
 */
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Blazored.LocalStorage;

namespace CaltaZa.Components.Pages;

/// <summary>
/// The route is declared with an attribute because the whole page is produced by BuildRenderTree
/// below.
/// </summary>
[Route("/orderlist")]
public class OrderList : ProtectedPageBase
{
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IPreferenceService PreferenceService { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ApiService ApiService { get; set; } = null!;
    [Inject] private DataService DataService { get; set; } = null!;
    [Inject] private AuthService AuthService { get; set; } = null!;
    [Inject] private LayoutService LayoutService { get; set; } = null!;
    [Inject] private AppState State { get; set; } = null!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = null!;
    /// <summary>
    /// Localizer indexed by key for every visible label, header and message on the page.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    /// <summary>
    /// True while an order query is awaited; any render during that time disables the Search button
    /// and puts the table into its loading state.
    /// </summary>
    private bool _loading;

    /// <summary>
    /// Filter values sent to the server. An empty string matches the "All" select item, and the
    /// defaults select Today (1), Filled (2) and All positions (-1) in the selects built below.
    /// </summary>
    string ApiCode = "", AccountGID = "", CoinName = "";
    int TimeType = 1, OrderStatus = 2, PositionSide = -1;

    IEnumerable<ExchangeApi> ApiTypeList = new List<ExchangeApi>();
    IEnumerable<ApiAccount> ApiAccountList = new List<ApiAccount>();
    IEnumerable<OrderRecordInfo> Orders = new List<OrderRecordInfo>();

    /// <summary>
    /// 页面初始化方法
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
        // The awaits run in sequence, so the Exchange select shows only "All" until the order
        // query has returned.
        LayoutService.UpdateTitle(L["Order_Record"]);
        //查询订单
        await SearchOrders();
        //交易所类型
        await GetCryptoApiTypeList();
    }

    /// <summary>
    /// 查询订单
    /// </summary>
    private async Task SearchOrders()
    {
        _loading = true;

        // With the defaults, the query string is
        // "ApiCode=&AccountGID=&CoinsName=&TimeType=1&OrderStatus=2&PositionSide=-1".
        var result = await ApiService.GetAsync<OrderRecordInfo[]>("/api/OrderList", $"ApiCode={ApiCode}&AccountGID={AccountGID}&CoinsName={CoinName}&TimeType={TimeType}&OrderStatus={OrderStatus}&PositionSide={PositionSide}");
        if (result.Success)
        {
            // A successful reply with null Data becomes an empty array, so the table shows its
            // No_records content.
            Orders = result.Data ?? Array.Empty<OrderRecordInfo>();
        }
        else
        {
            Orders = new List<OrderRecordInfo>();
            // On failure the table is emptied and the server message is shown, or the localized
            // Unknown_Error text when there is none.
            Snackbar.Add(result.Message ?? L["Unknown_Error"], Severity.Error);
        }

        _loading = false;

        // An explicit re-render is needed so the new rows and the cleared loading flag appear when
        // this runs from initialization as well as from the button.
        StateHasChanged();
    }

    /// <summary>
    /// 获取交易所类型列表
    /// </summary>
    private async Task GetCryptoApiTypeList()
    {
        var result = await ApiService.GetAsync<ExchangeApi[]>("/api/CryptoApiTypeList", $"ApiType=-1");
        if (result.Success)
        {
            ApiTypeList = result.Data ?? Array.Empty<ExchangeApi>();
        }
        else
        {
            // Unlike the order query, a failure here is silent: the Exchange select is left with
            // only its "All" item.
            ApiTypeList = new List<ExchangeApi>();
        }
        StateHasChanged();
    }

    private async Task OnApiTypeChanged()
    {
        // The account is cleared first, so one chosen under the previous exchange never goes into
        // the next search.
        AccountGID = "";
        // An empty ApiCode means "All" exchanges, so no request is made and the Account select is
        // reduced to its "All" item.
        if (!string.IsNullOrEmpty(ApiCode))
        {
            var result = await ApiService.GetAsync<ApiAccount[]>("/api/CryptoApiList", $"ApiCode={ApiCode}");
            if (result.Success)
            {
                ApiAccountList = result.Data ?? Array.Empty<ApiAccount>();
            }
            else
            {
                ApiAccountList = Array.Empty<ApiAccount>();
            }
        }
        else
        {
            ApiAccountList = Array.Empty<ApiAccount>();
        }
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers inside one fragment rise in code order. The paper's fragment uses 3 for
        // the grid, and BuildOrderTable continues from 10, so the table follows the filters inside
        // the same paper.
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "ma-2");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudGrid>(3);
            paper.AddComponentParameter(4, "ChildContent", (RenderFragment)(grid =>
            {
                //交易所和账户
                AddFilterGroup(grid, group =>
                {
                    // Width 6 of MudGrid's 12 columns places the exchange and account selects side
                    // by side within their group.
                    AddFilterItem(group, 6, cell => AddSelect(cell, L["Exchange"], ApiCode,
                        EventCallback.Factory.Create<string>(this, async value =>
                        {
                            // ApiCode is set before the accounts are fetched, because
                            // OnApiTypeChanged reads it to choose which accounts to request.
                            ApiCode = value;
                            await OnApiTypeChanged();
                        }),
                        items =>
                        {
                            AddSelectItem(items, "", L["All"]);
                            foreach (var item in ApiTypeList)
                            {
                                AddSelectItem(items, item.ApiCode, item.ApiName);
                            }
                        }));
                    // The options come from the last OnApiTypeChanged call. Picking an account
                    // only stores it; nothing is queried until Search is pressed.
                    AddFilterItem(group, 6, cell => AddSelect(cell, L["Account"], AccountGID,
                        EventCallback.Factory.Create<string>(this, value => AccountGID = value),
                        items =>
                        {
                            AddSelectItem(items, "", L["All"]);
                            foreach (var item in ApiAccountList)
                            {
                                AddSelectItem(items, item.GID, item.AccountName);
                            }
                        }));
                });

                //时间、状态和持仓方向
                AddFilterGroup(grid, group =>
                {
                    // Width 4 fits three selects per row in this group. TimeType is 1 for today or
                    // a day count such as 7, and L["Last_N_Days", days] formats that count into
                    // the localized label.
                    AddFilterItem(group, 4, cell => AddSelect(cell, L["Time_Range"], TimeType,
                        EventCallback.Factory.Create<int>(this, value => TimeType = value),
                        items =>
                        {
                            AddSelectItem(items, 1, L["Today"]);
                            foreach (var days in new[] { 2, 3, 7, 14, 30 })
                            {
                                AddSelectItem(items, days, L["Last_N_Days", days]);
                            }
                        }));
                    // Status codes sent as OrderStatus: -1 all, 0 pending, 1 partially filled, 2
                    // filled, 3 cancelled.
                    AddFilterItem(group, 4, cell => AddSelect(cell, L["Status"], OrderStatus,
                        EventCallback.Factory.Create<int>(this, value => OrderStatus = value),
                        items =>
                        {
                            AddSelectItem(items, -1, L["All"]);
                            AddSelectItem(items, 0, L["Pending"]);
                            AddSelectItem(items, 1, L["Partially_Filled"]);
                            AddSelectItem(items, 2, L["Filled"]);
                            AddSelectItem(items, 3, L["Cancelled"]);
                        }));
                    // PositionSide codes: -1 all, 0 unknown, 1 long, 2 short. The row template
                    // uses the same 1 and 2 to label each order.
                    AddFilterItem(group, 4, cell => AddSelect(cell, L["Position_Direction"], PositionSide,
                        EventCallback.Factory.Create<int>(this, value => PositionSide = value),
                        items =>
                        {
                            AddSelectItem(items, -1, L["All"]);
                            AddSelectItem(items, 0, L["Unknown"]);
                            AddSelectItem(items, 1, L["Long"]);
                            AddSelectItem(items, 2, L["Short"]);
                        }));
                });

                //币种和查询按钮
                AddFilterGroup(grid, group =>
                {
                    AddFilterItem(group, 6, cell =>
                    {
                        // The instrument text goes into CoinName and reaches the server only on
                        // the next search.
                        cell.OpenComponent<MudTextField<string>>(0);
                        cell.AddComponentParameter(1, "Label", (string)L["Instrument"]);
                        cell.AddComponentParameter(2, "Placeholder", $"{L["Search"]}...");
                        cell.AddComponentParameter(3, "Variant", Variant.Outlined);
                        cell.AddComponentParameter(4, "Margin", Margin.Dense);
                        cell.AddComponentParameter(5, "Value", CoinName);
                        cell.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CoinName = value));
                        cell.CloseComponent();
                    });
                    AddFilterItem(group, 6, cell =>
                    {
                        cell.OpenComponent<MudButton>(0);
                        cell.AddComponentParameter(1, "Variant", Variant.Outlined);
                        cell.AddComponentParameter(2, "Size", Size.Small);
                        // SearchOrders takes no arguments, so the click's MouseEventArgs are
                        // discarded and the current filter fields are used.
                        cell.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchOrders));
                        cell.AddComponentParameter(4, "Disabled", _loading);
                        cell.AddComponentParameter(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, (string)L["Search"])));
                        cell.CloseComponent();
                    }, "display:flex;align-items:center;");
                });
            }));
            paper.CloseComponent();

            BuildOrderTable(paper);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// 订单表格
    /// </summary>
    private void BuildOrderTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<OrderRecordInfo>>(10);
        // Orders is replaced as a whole after each fetch, so the table receives the new sequence
        // on the next render.
        builder.AddComponentParameter(11, "Items", Orders);
        builder.AddComponentParameter(12, "Hover", true);
        // Below the Sm breakpoint, MudTable stacks each row's cells and shows each cell's
        // DataLabel in place of the header.
        builder.AddComponentParameter(13, "Breakpoint", Breakpoint.Sm);
        builder.AddComponentParameter(14, "Loading", _loading);
        builder.AddComponentParameter(15, "Dense", true);
        builder.AddComponentParameter(16, "LoadingProgressColor", Color.Info);
        // A page size of int.MaxValue keeps every returned order on one page, because no pager is
        // added.
        builder.AddComponentParameter(17, "RowsPerPage", int.MaxValue);
        builder.AddComponentParameter(18, "HeaderContent", (RenderFragment)(header =>
        {
            AddHeader(header, L["Exchange"]);
            AddHeader(header, L["Account"]);
            AddHeader(header, L["Instrument"]);
            AddHeader(header, L["Order_ID"]);
            AddHeader(header, L["Type"]);
            AddHeader(header, JoinLabels("Filled", "Order_Qty"));
            AddHeader(header, JoinLabels("Avg_Fill_Price", "Order_Price"));
            AddHeader(header, JoinLabels("Pre_fee_Profit", "Fee"));
            AddHeader(header, L["ROI"]);
            AddHeader(header, L["Status"]);
            AddHeader(header, L["Time"]);
            AddHeader(header, L["Remark"]);
        }));
        // The template runs once per order, with context bound to that row's OrderRecordInfo.
        builder.AddComponentParameter(19, "RowTemplate", (RenderFragment<OrderRecordInfo>)(context => row =>
        {
            AddCell(row, L["Exchange"], context.ApiName);
            AddCell(row, L["Account"], context.AccountName);
            AddCell(row, L["Instrument"], context.CoinsName + "/" + context.EqualCoinName);
            AddCell(row, L["Order_ID"], context.ApiBillID);
            AddCell(row, L["Type"], content =>
            {
                // PositionSide 1 or 2 picks Long or Short, and any other value shows Unknown. The
                // record type name follows, giving text like "Long - " plus RecordTypeName.
                if (context.PositionSide == 1)
                {
                    content.AddContent(0, (string)L["Long"]);
                }
                else if (context.PositionSide == 2)
                {
                    content.AddContent(1, (string)L["Short"]);
                }
                else
                {
                    content.AddContent(2, (string)L["Unknown"]);
                }
                content.AddMarkupContent(3, " - ");
                content.AddContent(4, context.RecordTypeName);
            });
            // Each pair of values is shown as "first/second" using its default string form, for
            // example FilledAmt 0.5 and TradeAmt 1 give "0.5/1".
            AddCell(row, JoinLabels("Filled", "Order_Qty"), $"{context.FilledAmt}/{context.TradeAmt}");
            AddCell(row, JoinLabels("Avg_Fill_Price", "Order_Price"), $"{context.AvgPrice}/{context.TradePrice}");
            AddCell(row, JoinLabels("Pre_fee_Profit", "Fee"), $"{context.ProfitsAmt}/{context.TradeFee}");
            // The percent sign is appended without scaling, so a ProfitsPercent of 12.5 shows as
            // "12.5%".
            AddCell(row, L["ROI"], $"{context.ProfitsPercent}%");
            AddCell(row, L["Status"], context.StatusName);
            AddCell(row, L["Time"], content => content.AddContent(0, context.DisplayCreateTime));
            AddCell(row, L["Remark"], context.TradeRemark);
        }));
        builder.AddComponentParameter(20, "NoRecordsContent", (RenderFragment)(empty =>
        {
            empty.OpenComponent<MudText>(0);
            empty.AddComponentParameter(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L["No_records"])));
            empty.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the same combined label for a header and its matching cell's DataLabel, for example
    /// "Filled" and "Order_Qty" become their localized texts joined by "/".
    /// </summary>
    private string JoinLabels(string first, string second) => $"{L[first]}/{L[second]}";

    /// <summary>
    /// Wraps one group of filters in an item that spans the full width on xs, half on md, a third
    /// on lg and a quarter on xl. Each group holds its own 12-column MudGrid, so item widths inside
    /// it are measured against the group.
    /// </summary>
    private static void AddFilterGroup(RenderTreeBuilder builder, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "md", 6);
        builder.AddComponentParameter(3, "lg", 4);
        builder.AddComponentParameter(4, "xl", 3);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudGrid>(0);
            item.AddComponentParameter(1, "ChildContent", content);
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Style is optional; when it is null, sequence 2 is skipped, and gaps in sequence numbers are
    /// allowed.
    /// </summary>
    private static void AddFilterItem(RenderTreeBuilder builder, int xs, RenderFragment content, string? style = null)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", xs);
        if (style != null)
        {
            builder.AddComponentParameter(2, "Style", style);
        }
        builder.AddComponentParameter(3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Generic, so the string selects (exchange, account) and the int selects (time, status, side)
    /// share one builder. T is inferred from value and valueChanged.
    /// </summary>
    private static void AddSelect<T>(RenderTreeBuilder builder, string label, T value, EventCallback<T> valueChanged, RenderFragment items)
    {
        builder.OpenComponent<MudSelect<T>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Margin", Margin.Dense);
        builder.AddComponentParameter(3, "Label", label);
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", valueChanged);
        builder.AddComponentParameter(6, "ChildContent", items);
        builder.CloseComponent();
    }

    /// <summary>
    /// T must match the enclosing select's T. That is why string selects pass "" for "All" while
    /// int selects pass -1 or 1.
    /// </summary>
    private static void AddSelectItem<T>(RenderTreeBuilder builder, T value, string text)
    {
        builder.OpenComponent<MudSelectItem<T>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
    }

    private static void AddHeader(RenderTreeBuilder builder, string title)
    {
        builder.OpenComponent<MudTh>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(content => content.AddContent(0, title)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps plain text in a fragment so all cells go through the same MudTd builder.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, string label, string text)
    {
        AddCell(builder, label, content => content.AddContent(0, text));
    }

    /// <summary>
    /// DataLabel is the caption MudBlazor shows beside the value in the stacked small-screen
    /// layout, so it is given the same text as the column header.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, string label, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", label);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
    }
}
