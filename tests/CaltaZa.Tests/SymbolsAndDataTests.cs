using Bunit;
using CaltaZa.Components;
using CaltaZa.DTO;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace CaltaZa.Tests;

/// <summary>
/// Symbol lists and imports, assets, orders and reports, through the pages and the server stand-in.
/// </summary>
public class SymbolsAndDataTests
{
    [Theory]
    [InlineData("", "", "", "Please select an exchange")]
    [InlineData("ba", "", "", "BTCUSDTBTC|ETHUSDTETH|SOLUSDTSOL|ETHBTCETH|BTCUSDCBTC")]
    [InlineData("ba", "USDT", "", "BTCUSDTBTC|ETHUSDTETH|SOLUSDTSOL")]
    [InlineData("ok", "", "eth", "ETHUSDTETH")]
    [InlineData("ba", "XYZ", "", "")]
    public async Task TradingSymbols_FilterByExchangeAndCurrency(string apiCode, string currency, string coin, string expected)
    {
        var (server, context, app) = await Open("/tradingsymbols");
        await using var s = server; await using var c = context;
        Loaded(app);

        // An empty code leaves the exchange unpicked, which is the case where the page shows
        // "Please select an exchange" instead of searching.
        if (apiCode != "") app.Pick("Exchange", apiCode);
        // Setting "" clears the field, so an empty currency or coin puts no filter on the list.
        app.Set("Settle cur", currency);
        app.Set("Instrument", coin);
        app.Click("Search");

        AssertShows(app, expected, 1);
    }

    [Fact]
    public async Task Mt5Import_AddsSymbolThatTheMt5ListShows()
    {
        var (server, context, app) = await Open("/mt5tradingsymbols");
        await using var s = server; await using var c = context;
        Loaded(app);
        // The seeded MT5 list has two rows; the import below should make it three.
        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll("tbody tr").Count));

        app.Click("Add MT5 instrument");
        app.WaitForAssertion(() => Assert.Contains("Symbol name in MT5", app.Markup));
        app.Set("Instrument name", "XAGUSD");
        app.Set("Symbol name in MT5", "XAGUSDm");
        app.Click("Save");
        // The save opens a confirmation dialog, and it must be on screen before Confirm looks for
        // its button.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll(".mud-dialog button")));
        app.Confirm();

        app.WaitForAssertion(() => Assert.Equal(3, app.FindAll("tbody tr").Count));
        // After confirming, the app returns to the MT5 list on its own.
        Assert.EndsWith("/mt5tradingsymbols", context.Services.GetRequiredService<NavigationManager>().Uri);
        // The new symbol is the last of the three rows, index 2.
        Assert.Contains("XAGUSD", app.FindAll("tbody tr")[2].TextContent);
        Assert.Contains(server.State.Symbols, p => p.ApiCode == "mt5" && p.CoinName == "XAGUSD" && p.TokenAddress == "XAGUSDm");
    }

    [Theory]
    [InlineData("", "XAGUSDm", "Please select a instrument")]
    [InlineData("XAGUSD", "", "Symbol name in MT5 is required")]
    [InlineData("   ", "XAGUSDm", "Please select a instrument")]
    public async Task Mt5Import_RefusesAnEmptyField(string name, string mt5Name, string message)
    {
        var (server, context, app) = await Open("/mt5symbolimport");
        await using var s = server; await using var c = context;
        Loaded(app);
        // This count is taken before saving, so the later check proves that a refused save stored
        // nothing.
        var count = server.State.Symbols.Count;

        // The "   " case shows that a name of only spaces is refused like an empty one.
        app.Set("Instrument name", name);
        app.Set("Symbol name in MT5", mt5Name);
        app.Click("Save");

        app.WaitForAssertion(() => Assert.Contains(message, app.Markup));
        Assert.Empty(app.FindAll(".mud-dialog"));
        Assert.Equal(count, server.State.Symbols.Count);
    }

    [Fact]
    public async Task Mt5Import_SaveClickedTwice_AsksOnce()
    {
        var (server, context, app) = await Open("/mt5symbolimport");
        await using var s = server; await using var c = context;
        Loaded(app);

        app.Set("Instrument name", "XAGUSD");
        app.Set("Symbol name in MT5", "XAGUSDm");
        app.Click("Save");
        app.Click("Save");

        // A second click while the first confirmation is open must not stack another dialog.
        app.WaitForAssertion(() => Assert.Single(app.FindAll(".mud-dialog")));
    }

    [Fact]
    public async Task IbQuery_FindsContracts_AndTheAddedOneShowsInTheIbkrList()
    {
        var (server, context, app) = await Open("/ibsymbolimport");
        await using var s = server; await using var c = context;
        Loaded(app);

        app.Set("Instrument", "AM");
        app.Click("Search");
        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll("tbody tr").Count));
        // This empty dispatch waits for any work already queued on the renderer, so the row
        // buttons found next belong to the finished render.
        await app.InvokeAsync(() => { });
        app.FindAll("tbody tr").Single(r => r.TextContent.Contains("AMD")).QuerySelector("button")!.Click();
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll(".mud-dialog button")));
        app.Confirm();
        app.WaitForAssertion(() => Assert.Contains("Action successful", app.Markup));

        context.Services.GetRequiredService<NavigationManager>().NavigateTo("/ibkrtradingsymbols");
        // The added contract appears after the two seeded ones.
        AssertShows(app, "AAPLAAPL|MSFTMSFT|AMDAMD", 1);
    }

    [Theory]
    [InlineData("", "Please select a instrument", 2)]
    [InlineData("ZZZ", "No records", 0)]
    public async Task IbQuery_EmptyIsRefused_AndNoMatchListsNothing(string coin, string message, int rowsLeft)
    {
        var (server, context, app) = await Open("/ibsymbolimport");
        await using var s = server; await using var c = context;
        Loaded(app);
        app.Set("Instrument", "AM");
        app.Click("Search");
        // Buttons are counted instead of rows because the "No records" row has no button.
        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll("tbody tr td button").Count));

        app.Set("Instrument", coin);
        app.Click("Search");

        // An empty query is refused and the two earlier rows stay, while "ZZZ" runs and clears
        // them, leaving no buttons.
        app.WaitForAssertion(() => Assert.Contains(message, app.Markup));
        Assert.Equal(rowsLeft, app.FindAll("tbody tr td button").Count);
    }

    [Theory]
    [InlineData("", "", "Please select an account")]
    [InlineData("acc-ba-1", "", "USDT|BTC|ETH")]
    [InlineData("acc-ba-2", "", "USDT|SOL")]
    [InlineData("acc-ba-1", "bt", "BTC")]
    [InlineData("acc-ba-1", "ZZZ", "")]
    public async Task Assets_ByAccountAndCoin(string account, string coin, string expected)
    {
        var (server, context, app) = await Open("/assets");
        await using var s = server; await using var c = context;
        Loaded(app);

        app.Pick("Exchange", "ba");
        if (account != "") app.Pick("Account", account);
        app.Set("Assets", coin);
        app.Click("Search");

        AssertShows(app, expected, 2);
    }

    [Theory]
    [InlineData("", "", "", 1, 2, -1, "B100001|B100002|B100003|B100004|B100005")]
    [InlineData("", "", "", 1, -1, -1, "B100001|B100002|B100003|B100004|B100005|B100006|B100007")]
    [InlineData("ok", "", "", 1, 3, -1, "B100007")]
    [InlineData("ba", "acc-ba-1", "ETH", 7, 2, -1, "B100002|B100004|B100027")]
    [InlineData("baf", "", "", 7, 2, 2, "B100005|B100014")]
    [InlineData("", "", "ZZZ", 30, -1, -1, "")]
    public async Task Orders_FilterByExchangeAccountCoinTimeStatusAndSide(string apiCode, string account, string coin, int days, int status, int side, string expected)
    {
        var (server, context, app) = await Open("/orderlist");
        await using var s = server; await using var c = context;
        Loaded(app);
        // Before any filter, the order list shows five rows.
        app.WaitForAssertion(() => Assert.Equal(5, app.FindAll("tbody tr").Count));

        if (apiCode != "") app.Pick("Exchange", apiCode);
        if (account != "") app.Pick("Account", account);
        app.Set("Instrument", coin);
        // Numbers go through Pick, which matches a select item by value. With status -1 the list
        // has seven orders, and with status 2 it has five.
        app.Pick("Time range", days);
        app.Pick("Status", status);
        app.Pick("Position direction", side);
        app.Click("Search");

        AssertShows(app, expected, 3);
    }

    [Theory]
    [InlineData("/orderlist", "B100005", 3)]
    [InlineData("/report", "USDT", 0)]
    public async Task OrdersAndReports_ChangingTheExchange_DropsTheAccountOfThePreviousOne(string path, string expected, int column)
    {
        var (server, context, app) = await Open(path);
        await using var s = server; await using var c = context;
        Loaded(app);

        app.Pick("Exchange", "ba");
        app.Pick("Account", "acc-ba-2");
        // Switching from "ba" to "baf" must clear the chosen "acc-ba-2", or the search would ask
        // for an account of another exchange.
        app.Pick("Exchange", "baf");
        app.Pick("Time range", 1);
        app.Click("Search");

        // This reads the Account select's bound value, not its text, to prove it was reset to "".
        Assert.Equal("", app.FindComponents<MudSelect<string>>().Single(s => s.Instance.Label == "Account").Instance.Value);
        // Orders check the order id in column 3; reports check the settle coin in column 0.
        AssertShows(app, expected, column);
    }

    [Theory]
    [InlineData("", "", 7, -1, "")]
    [InlineData("", "", 1, -1, "")]
    [InlineData("baf", "acc-baf-1", 30, 2, "")]
    [InlineData("", "", 30, -1, "ZZZ")]
    public async Task Reports_GroupByDayAndSettleCoin_WithNetProfitAfterFees(string apiCode, string account, int days, int side, string coin)
    {
        var (server, context, app) = await Open("/report");
        await using var s = server; await using var c = context;
        Loaded(app);
        // The expected groups are rebuilt from server state: only statuses 1 and 2 count, and ""
        // or -1 put no limit on exchange, coin or side. The time limit starts days-1 days before
        // today at local midnight, so days 1 means today only and days 7 means today plus the six
        // days before.
        var groups = server.State.Orders.Where(o => o.Status is 1 or 2 && (apiCode == "" || o.ApiCode == apiCode) && (side == -1 || o.PositionSide == side)
                && o.CoinsName.Contains(coin) && DateTimeOffset.FromUnixTimeSeconds(o.CreateTime).LocalDateTime >= DateTime.Today.AddDays(1 - days))
            .GroupBy(o => (Day: DateTimeOffset.FromUnixTimeSeconds(o.CreateTime).LocalDateTime.ToString("yyyy/MM/dd"), o.SettleCoin))
            .OrderByDescending(g => g.Key.Day).ThenBy(g => g.Key.SettleCoin).ToList();

        if (apiCode != "") app.Pick("Exchange", apiCode);
        if (account != "") app.Pick("Account", account);
        app.Pick("Time range", days);
        app.Pick("Position direction", side);
        app.Set("Instrument", coin);
        app.Click("Search");

        // Column 1 holds the day. With no groups, the joined string is "" and the table must show
        // only "No records".
        AssertShows(app, string.Join("|", groups.Select(g => g.Key.Day)), 1);
        // Zip stops at the shorter list, so the lone "No records" row is never compared with a
        // group.
        foreach (var (row, group) in app.FindAll("tbody tr").Zip(groups))
        {
            // Cells that are not numbers become 0, so indexes still line up with the columns.
            var cell = row.QuerySelectorAll("td").Select(c => decimal.TryParse(c.TextContent, out var d) ? d : 0).ToArray();
            Assert.Equal(group.Key.SettleCoin, row.QuerySelector("td")!.TextContent);
            Assert.Equal(group.Sum(o => o.ProfitsAmt), cell[2]);
            Assert.Equal(group.Sum(o => o.TradeFee), cell[3]);
            // The net column is profit minus fee as shown. For example, a profit of 10 and a fee
            // of 0.5 must show 9.5.
            Assert.Equal(cell[2] - cell[3], cell[4]);
            Assert.Equal(group.Count(), cell[5]);
        }
    }

    [Theory]
    [InlineData(0, 2, "买入", "全部完成")]
    [InlineData(3, 3, "平仓", "撤消订单")]
    [InlineData(5, 0, "利息", "待确定")]
    [InlineData(6, 4, "未知", "交易所拒绝")]
    [InlineData(6, 9, "未知", "未知")]
    public void OrderRecord_NamesItsTypeAndStatus(int recordType, int status, string typeName, string statusName)
    {
        // Only the two code fields are set; the name properties are derived from them.
        var order = new OrderRecordInfo { RecordType = recordType, Status = status };

        // Record type 6 and status 9 are outside the known codes and both get the same fallback
        // text.
        Assert.Equal(typeName, order.RecordTypeName);
        Assert.Equal(statusName, order.StatusName);
    }

    [Fact]
    public void OrderRecord_RoundsProfitAndShowsCreateTimeInTheLocalOffsetOfThatTime()
    {
        // A local zone with daylight saving (UTC+1, UTC+2 in summer); tests run one at a time.
        var zone = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
        // The cached local zone is dropped so that TimeZoneInfo reads the new TZ value; the
        // finally block does the same after restoring it.
        TimeZoneInfo.ClearCachedData();
        try
        {
            var order = new OrderRecordInfo { ProfitsAmt = 1.23456789m, ProfitsPercent = -0.123456m, CreateTime = 1719792000 };

            // Profit is kept to 6 decimals and percent to 4: 1.23456789 gives 1.234568, and
            // -0.123456 gives -0.1235.
            Assert.Equal(1.234568m, order.ProfitsAmt);
            Assert.Equal(-0.1235m, order.ProfitsPercent);
            // 1719792000 is 2024-07-01 00:00 UTC. Berlin is on summer time (UTC+2) then, so the
            // local value is 02:00.
            Assert.Equal(new DateTime(2024, 7, 1, 2, 0, 0), order.DisplayCreateTime);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
    }

    // The page's first list has come back, so a search is not overtaken by it.
    private static void Loaded(IRenderedComponent<App> app)
    {
        // A button only shows that the page has rendered; the second wait also requires that no
        // table is still loading.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll(".mud-main-content button")));
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".mud-table-loading-progress")));
    }

    /// <summary>
    /// The table lists the expected values ("a|b", in order) in the given column; "" means no
    /// records, and any other text is a message that the page shows instead.
    /// </summary>
    private static void AssertShows(IRenderedComponent<App> app, string expected, int column)
    {
        // Text with a space and no "|" is taken as a page message. For example, "Please select an
        // exchange" is found anywhere in the markup, while "BTC" must be a single row.
        if (expected != "" && !expected.Contains('|') && expected.Contains(' '))
        {
            app.WaitForAssertion(() => Assert.Contains(expected, app.Markup));
            return;
        }
        // Rows with too few cells, like the one-cell "No records" row, are compared by their whole
        // text instead of the given column.
        app.WaitForAssertion(() => Assert.Equal(expected == "" ? ["No records"] : expected.Split('|'),
            app.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td").Length > column ? r.QuerySelectorAll("td")[column].TextContent.Trim() : r.TextContent.Trim())));
    }
}
