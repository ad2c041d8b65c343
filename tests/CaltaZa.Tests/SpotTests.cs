/*
 * Covers spot trading against a server whose State holds rules, positions and templates. Each UI
 * test opens a page with Open, usually passing a WideScreen script handler (some tests also read
 * its recorded Calls) and sometimes a lambda that adjusts the state before the page loads. The
 * tests drive the page through the App helpers Pick, Set, Click, Menu and Confirm, then wait until
 * server.State or the markup shows the result. Coins and Select read and tick rows in the rule
 * table. One test calls RuleUtils.CopySpotRuleFromTemplate directly, without the UI.
 */
using Bunit;
using CaltaZa.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using MudBlazor;
using CaltaZa.DataProcess;
using CaltaZa.DTO;

namespace CaltaZa.Tests;

/// <summary>
/// Spot trading: the rule list and its actions, the rule editor, positions, templates, and the
/// rules they rest on.
/// </summary>
public class SpotTests
{
    [Fact]
    public void CopySpotRuleFromTemplate_CopiesTradeParameters_KeepsTheRulesOwn()
    {
        // The template's reinforce list is kept in a local so the test can later check which list
        // instance the rule ends up holding.
        var rows = new List<ReinforceItemInfo> { new() };
        var template = new SpotTemplate
        {
            GID = "tpl", CoinsName = "ETH", OpenType = 1, OpenAmt = 5, MaxReinforceAmount = 50,
            OpenDirect = 1, IndicatorGID = "ind", CloseOption = 1, CloseIndicatorGID = "close",
            CancelExpireLen = 0, ReinforceConfig = rows
        };
        // The rule's GID, coin and OpenType differ from the template's, and its entry indicator is
        // set, so the test can tell which fields the copy replaced.
        var rule = new SpotRule { GID = "rule", CoinsName = "BTC", OpenType = 0, IndicatorGID = "old" };

        RuleUtils.CopySpotRuleFromTemplate(rule, template);

        // Identity, coin and OpenType stay the rule's own.
        Assert.Equal(("rule", "BTC", 0), (rule.GID, rule.CoinsName, rule.OpenType));
        // Amounts and the open direction come from the template.
        Assert.Equal((5m, 50m, 1), (rule.OpenAmt, rule.MaxReinforceAmount, rule.OpenDirect));
        // The template's getters decide: no entry indicator below OpenDirect 2, 10 for an unset timeout.
        Assert.Equal(("", "close", 10), (rule.IndicatorGID, rule.CloseIndicatorGID, rule.CancelExpireLen));
        // Same passes only if the rule holds the template's list instance itself, so a change to
        // either list shows in both.
        Assert.Same(rows, rule.ReinforceConfig);
    }

    [Fact]
    public async Task RuleList_FiltersSortsAndTotals()
    {
        var (server, context, app) = await Open("/spot/spotrulelist?ProductType=garrovel_spot", new WideScreen());
        await using var s = server; await using var c = context;

        // Before any filter, the totals line covers all three spot rules.
        app.WaitForAssertion(() => Assert.Contains("USDT Profit: 354.35; Total position: 1960; Exp profit: 0; Records:3", app.Markup));
        app.Pick("Sort by", "Cum pnl asc");
        // Sorting by cumulative profit ascending orders the rows BTC, ETH, BTC.
        app.WaitForAssertion(() => Assert.Equal(["BTC", "ETH", "BTC"], Coins(app)));
        app.Pick("Categ", "Uncategorized");
        app.WaitForAssertion(() => Assert.Equal(["ETH"], Coins(app)));
        // The totals are recomputed for the one row left after the category filter, not kept from
        // the full list.
        app.WaitForAssertion(() => Assert.Contains("USDT Profit: 45.1; Total position: 0; Exp profit: 0; Records:1", app.Markup));
    }

    [Fact]
    public async Task RuleList_MenuToAnotherProductType_ShowsItsOwnUnfilteredList()
    {
        var (server, context, app) = await Open("/spot/spotrulelist?ProductType=garrovel_spot", new WideScreen());
        await using var s = server; await using var c = context;
        // Filtering by exchange cuts the list to two records, so the next step can show the filter
        // being dropped.
        app.Pick("Exchange", "BA Exchange");
        app.WaitForAssertion(() => Assert.Contains("Records:2", app.Markup));

        // Navigating to another ProductType while on the same page must reload the list for that
        // type without the earlier exchange filter.
        await app.InvokeAsync(() => context.Services.GetRequiredService<NavigationManager>().NavigateTo("/spot/spotrulelist?ProductType=garrovel_mstock"));

        app.WaitForAssertion(() => Assert.Contains("Trade - IBKR", app.Markup));
        app.WaitForAssertion(() => Assert.Contains("AAPL", app.Find("tbody").TextContent));
    }

    [Theory]
    [InlineData("Start selected", "rule-spot-2")]
    [InlineData("Stop selected", "rule-spot-1")]
    [InlineData("Suspend entry", "rule-spot-2")]
    [InlineData("Resume selected", "rule-spot-2")]
    [InlineData("Clear cumulative profit", "rule-spot-1")]
    [InlineData("Hard close", "rule-spot-1")]
    [InlineData("Delete selected", "rule-spot-2")]
    [InlineData("Set category", "rule-spot-2")]
    [InlineData("Clear coordinator", "rule-spot-1")]
    [InlineData("Assign coordinator", "rule-spot-2")]
    public async Task RuleList_ActionOnSelectedRule_ChangesIt(string action, string gid)
    {
        // The lambda runs before the page loads. It sets Suspended to 1 only for the resume case,
        // so that case has something to resume, and to 0 for every other action.
        var (server, context, app) = await Open("/spot/spotrulelist?ProductType=garrovel_spot", new WideScreen(),
            state => state.SpotRules.Single(r => r.GID == gid).Suspended = action == "Resume selected" ? 1 : 0);
        await using var s = server; await using var c = context;
        var rule = server.State.SpotRules.Single(r => r.GID == gid);

        app.WaitForAssertion(() => Assert.Contains("Records:3", app.Markup));
        // The main-category rule is found by its "(Main)" text and the other rule by "0ETH".
        Select(app, rule.SortName == "Main" ? "(Main)" : "0ETH");
        app.Menu(action);
        // Set category needs a name typed into its dialog, and Assign coordinator needs a
        // coordinator picked, before the confirmation.
        if (action == "Set category") { app.WaitForElement(".mud-dialog input").Change("Swing"); }
        if (action == "Assign coordinator") { app.Click("Select"); }
        app.Confirm();

        // Each action is checked by its effect on the rule in server state. Any other action,
        // which here is only Assign coordinator, expects coordinator "coor-spot-1".
        app.WaitForAssertion(() => Assert.True(action switch
        {
            "Start selected" => rule.Status == 1,
            "Stop selected" => rule.Status == 0,
            "Suspend entry" => rule.Suspended == 2,
            "Resume selected" => rule.Suspended == 0,
            "Clear cumulative profit" => rule.ProfitsAmt == 0,
            "Hard close" => !server.State.SpotPositions.Any(p => p.RuleRecordGID == gid),
            "Delete selected" => !server.State.SpotRules.Contains(rule),
            "Set category" => rule.SortName == "Swing",
            "Clear coordinator" => string.IsNullOrEmpty(rule.CoordinatorGID),
            _ => rule.CoordinatorGID == "coor-spot-1",
        }));
    }

    [Theory]
    [InlineData("OK incl qty", 100)]
    [InlineData("OK excl qty", 80)]
    public async Task RuleList_SwitchTemplate_CopiesItWithOrWithoutQuantities(string choice, decimal openAmt)
    {
        var (server, context, app) = await Open("/spot/spotrulelist?ProductType=garrovel_spot", new WideScreen());
        await using var s = server; await using var c = context;
        // The rule is taken from server state, so the check after the switch reads the saved
        // values.
        var rule = server.State.SpotRules.Single(r => r.GID == "rule-spot-2");

        Select(app, "0ETH");
        // The first icon button in the main toolbar opens the template picker dialog.
        app.Find(".mud-main-content .mud-toolbar button.mud-icon-button").Click();
        app.WaitForAssertion(() => app.FindAll(".mud-dialog tr").First(r => r.TextContent.Contains("Spot steady")).QuerySelector("button")!.Click());
        app.Click(choice);

        // Both choices copy the template's open percent limit of 1.5. Only "OK incl qty" also
        // copies its open amount of 100, while "OK excl qty" keeps 80.
        app.WaitForAssertion(() => Assert.Equal((1.5m, openAmt), (rule.OpenPercentLimit, rule.OpenAmt)));
    }

    [Fact]
    public async Task RuleList_KlineChart_StartsTheScriptThatReadsCandles()
    {
        var js = new WideScreen();
        var (server, context, app) = await Open("/spot/spotrulelist?ProductType=garrovel_spot", js);
        await using var s = server; await using var c = context;

        // The button in the third cell of the "(Main)" row opens the candle chart.
        app.WaitForAssertion(() => app.FindAll("tbody tr").First(r => r.TextContent.Contains("(Main)")).QuerySelectorAll("td")[2].QuerySelector("button")!.Click());

        app.WaitForAssertion(() => Assert.Contains(js.Calls, c => c.Identifier == "klineHelper.initChart"));
        var args = js.Calls.Last(c => c.Identifier == "klineHelper.initChart").Args;
        // The first five arguments are the chart element id, the exchange code, the coin, the
        // quote currency, and USDT again.
        Assert.Equal(["talletor-kline-chart", "ba", "BTC", "USDT", "USDT"], args.Take(5));
        // The seventh argument is a list of four entries.
        Assert.Equal(4, ((List<object>)args[6]).Count);
        // What the script asks through the registered ApiService (wwwroot/js/kline.js).
        var reply = await context.Services.GetRequiredService<ApiService>().JsGetAsync("/api/KlineList", "ApiCode=ba&CoinName=BTC&EqualCoinName=USDT&TimeLen=5");
        // Any reply with a timestamp field counts as a candle list here.
        Assert.Contains("\"timestamp\"", reply);
    }

    [Fact]
    public async Task RuleOp_Create_MakesOneRulePerCoin()
    {
        var (server, context, app) = await Open("/spot/spotruleop?ProductType=garrovel_spot", new WideScreen());
        await using var s = server; await using var c = context;

        // Fill opens the template picker, and picking a template sets the rule's trade parameters.
        app.Click("Fill");
        app.WaitForAssertion(() => app.FindAll(".mud-dialog tr").First(r => r.TextContent.Contains("Spot steady")).QuerySelector("button")!.Click());
        // An instrument picked on another exchange does not stay picked after the exchange changes.
        foreach (var (exchange, account, coins) in new[] { ("OK Exchange", "OK main", new[] { "BTC" }), ("BA Exchange", "BA main", ["ETH", "SOL"]) })
        {
            app.Pick("Exchange", exchange);
            app.Pick("Account", account);
            app.Pick("Quote currency", "USDT");
            // The pointer-styled area of the Instrument menu opens the virtual list of instruments
            // to tick.
            app.WaitForAssertion(() => app.FindAll(".mud-main-content .mud-menu").First(m => m.TextContent.Contains("Instrument")).QuerySelector("div[style*=pointer]")!.Click());
            foreach (var coin in coins)
                app.WaitForAssertion(() => app.FindAll(".custom-virtual-item").First(e => e.TextContent.Trim() == coin).Click());
        }
        // The account type is set after the loop, for all the picked instruments at once.
        app.Pick("Account type", "Spot");
        app.Click("Save");

        // The first four rules already exist in state, so only rules added by this save are
        // checked: one each for ETH and SOL, and none for the BTC picked on the other exchange.
        app.WaitForAssertion(() => Assert.Equal(["ETH", "SOL"], server.State.SpotRules.Skip(4).Select(r => r.CoinsName)));
        // Each new rule takes the last exchange and account chosen, along with the template's open
        // amount of 100.
        Assert.All(server.State.SpotRules.Skip(4), r => Assert.Equal(("ba", "acc-ba-1", 100m), (r.ApiCode, r.AccountGID, r.OpenAmt)));
    }

    [Fact]
    public async Task RuleOp_Edit_ChecksTheMaxAmount_SavesReinforceRows_Calculates()
    {
        var (server, context, app) = await Open("/spot/spotruleop?GID=rule-spot-2&ProductType=garrovel_spot", new WideScreen());
        await using var s = server; await using var c = context;

        app.WaitForAssertion(() => Assert.Contains("Edit", app.Find(".mud-main-content h6").TextContent));
        app.Pick("Additional entry type", "Advanced entry");
        app.Click("Add");
        // One advanced reinforce row with a 50 multiplier and a 2 change.
        app.Set("Additional entry multiplier", "50");
        app.Set("Additional entry change", "2");
        // This first Save is expected to fail: the final assertion finds MaxReinforceAmount at
        // 1000 only after the later Save.
        app.Click("Save");
        app.Click("Reinforce calculate");
        app.Set("Initial entry price", "100");
        app.Set("Initial entry amount", "10");
        app.Set("Max position amount", "100");
        // With price 100, amount 10 and the row at 50 and 2: the entry price is 100 × 0.98 = 98,
        // the added amount is 10 × 50% = 5, and the average cost is 15 / (10/100 + 5/98) = 99.32.
        app.Click("开始计算");
        app.WaitForAssertion(() => Assert.Contains("98.00/99.32", app.Find(".mud-dialog").TextContent));
        app.Click("Close");
        app.Click("Save");
        // With the max position amount at 100 the save is refused with this message, and with 1000
        // it goes through.
        app.WaitForAssertion(() => Assert.Contains("Please enter max holding quantity", app.Markup));
        app.Set("Max position amount", "1000");
        app.Click("Save");

        var saved = () => server.State.SpotRules.Single(r => r.GID == "rule-spot-2");
        // The saved rule carries the new max amount and exactly one reinforce row with rate 50.
        app.WaitForAssertion(() => Assert.Equal((1000m, 1, 50m), (saved().MaxReinforceAmount, saved().ReinforceConfig.Count, saved().ReinforceConfig[0].ReinforceRate)));
    }

    [Fact]
    public async Task RuleOp_ReinforceCalculate_EndsRowsBeforeAZeroPrice_MeasuresShortLossOnAverageCost()
    {
        var (server, context, app) = await Open("/spot/spotruleop?GID=rule-spot-2&ProductType=garrovel_spot", new WideScreen(),
            state => state.SpotRules.Single(r => r.GID == "rule-spot-2").ReinforceConfig = [new() { ReinforceRate = 100, ReinforcePercent = 50 }, new() { ReinforceRate = 100, ReinforcePercent = 50 }]);
        await using var s = server; await using var c = context;

        app.Click("Reinforce calculate");
        app.Set("Initial entry price", "100");
        app.Set("Initial entry amount", "10");
        app.Set("Max position amount", "100");
        app.Pick("Additional entry reference price", "Initial entry price");
        app.Click("开始计算");
        // Long: the first row's price is 100 × (1 − 0.5) = 50 and its amount is 10, so the average
        // is 20 / (0.1 + 0.2) = 66.67. The second row's price would be 100 × (1 − 1.0) = 0, so the
        // table stops at two rows, the initial entry and one reinforce.
        app.WaitForAssertion(() => Assert.Contains("50.0/66.67", app.Find(".mud-dialog").TextContent));
        Assert.Equal(2, app.FindAll(".mud-dialog tbody tr").Count);
        // Recalculating as short sends the prices up instead, to 150 and 200, so neither reaches
        // zero.
        app.Pick("Position direction", "Short");
        app.Click("开始计算");

        // Short: 30 in at an average cost of 138.46, last entry at 200.
        app.WaitForAssertion(() => Assert.Contains("30/-44.44%", app.Find(".mud-dialog").TextContent));
    }

    [Fact]
    public async Task Positions_EditThroughDialog_Export()
    {
        var js = new WideScreen();
        var (server, context, app) = await Open("/spot/spotpositionlist?RuleGID=rule-spot-1&ApiCode=ba&CoinName=BTC&EqualCoinName=USDT", js);
        await using var s = server; await using var c = context;

        // The position list for rule-spot-1 on the chosen exchange and pair is loaded before the
        // actions begin.
        app.WaitForAssertion(() => Assert.Contains("97500", app.Find(".mud-main-content tbody").TextContent));
        app.Click("Export");
        // Export is recorded as an eval call whose script mentions ".pos".
        app.WaitForAssertion(() => Assert.Contains(js.Calls, c => c.Identifier == "eval" && ((string)c.Args[0]!).Contains(".pos")));
        app.Click("Edit");
        app.Click("Add");
        app.Click("Save");
        // The position edits only reach the server after the confirmation.
        app.Confirm();

        // After one added row is saved, the server holds three positions for rule-spot-1.
        app.WaitForAssertion(() => Assert.Equal(3, server.State.SpotPositions.Count(p => p.RuleRecordGID == "rule-spot-1")));
    }

    [Fact]
    public async Task Templates_CreateThenDelete()
    {
        var (server, context, app) = await Open("/spot/templatespotop", new WideScreen());
        await using var s = server; await using var c = context;

        app.Set("Template name", "Mine");
        app.Set("Target currency", "BTC");
        foreach (var (label, value) in new[] { ("Initial entry amount", "10"), ("Max position amount", "100"), ("Additional entry multiplier", "50"), ("Additional entry change", "2") })
            app.Set(label, value);
        app.Click("Save");
        app.WaitForAssertion(() => Assert.Contains("Mine", app.Find(".mud-main-content tbody").TextContent));
        // The two templates already in state plus the new one make three.
        Assert.Equal(3, server.State.SpotTemplates.Count);
        // The last button in the new template's row deletes it.
        app.Act(() => app.FindAll(".mud-main-content tbody tr").First(r => r.TextContent.Contains("Mine")).QuerySelectorAll("button").Last().Click());
        app.Confirm();

        app.WaitForAssertion(() => Assert.DoesNotContain("Mine", app.Find(".mud-main-content tbody").TextContent));
        Assert.Equal(2, server.State.SpotTemplates.Count);
    }

    [Theory]
    [InlineData("spot", "Action successful", 3)]
    [InlineData("future", "The current file is not a valid spot template", 2)]
    public async Task Templates_ExportToTpf_ImportsBackOnlyASpotTemplate(string type, string message, int templates)
    {
        var js = new WideScreen();
        var (server, context, app) = await Open("/spot/templatespot", js);
        await using var s = server; await using var c = context;

        // The first button in the "Spot steady" row opens the export dialog.
        app.WaitForAssertion(() => app.FindAll(".mud-main-content tbody tr").First(r => r.TextContent.Contains("Spot steady")).QuerySelectorAll("button")[0].Click());
        app.Set("Encryption key", "k3y");
        app.Click("Export");
        app.WaitForAssertion(() => Assert.Contains(js.Calls, c => c.Identifier == "downloadFileFromBase64"));
        var download = js.Calls.Single(c => c.Identifier == "downloadFileFromBase64").Args;
        // The download helper gets the file name, built from the template name with ".tpf", and
        // base64 file content as its third argument.
        Assert.Equal("Spot steady.tpf", download[0]);
        var text = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)download[2]!));
        // The exported file is decrypted with the same key, its "spot" type value is replaced with
        // the case's type, and the result is encrypted again. This gives an upload that differs
        // only in type.
        var file = Utils.AesEncrypt(Utils.AesDecrypt(text, "k3y").Replace("\"spot\"", $"\"{type}\""), "k3y");
        var input = app.FindComponents<InputFile>().Last();
        // The upload's handler waits for the import dialog, so it runs beside the clicks.
        var upload = Task.Run(() => input.UploadFiles(InputFileContent.CreateFromText(file, "Spot steady.tpf")));
        app.Set("Decryption key", "k3y");
        app.Click("Decrypt");
        app.Click("Import");
        // Awaiting the upload after the clicks makes sure its handler has finished before the
        // results are checked.
        await upload;

        app.WaitForAssertion(() => Assert.Contains(message, app.Markup));
        // A spot file adds a third template. A file of another type is refused and leaves the
        // count at two.
        Assert.Equal(templates, server.State.SpotTemplates.Count);
    }

    [Fact]
    public async Task RuleList_ImportOldVersionPositions_MakesSpotRules()
    {
        var (server, context, app) = await Open("/spot/spotrulelist?ProductType=garrovel_spot", new WideScreen());
        await using var s = server; await using var c = context;

        app.WaitForAssertion(() => Assert.Contains("Records:3", app.Markup));
        app.Menu("Import crypto spot positions");
        var input = app.WaitForComponent<InputFile>();
        // The upload runs on another task, and the template choice follows in the dialog it opens.
        await Task.Run(() => input.UploadFiles(InputFileContent.CreateFromText("""[{"ApiCode":"ba","AccountGID":"acc-ba-1","CoinsName":"SOL","EqualCoinName":"USDT","Positions":[{"PositionPrice":150,"PositionSize":2}]}]""", "old.json")));
        app.WaitForAssertion(() => app.Find(".mud-dialog .mud-select .mud-input-control").MouseDown());
        app.WaitForAssertion(() => app.FindAll(".mud-popover-open .mud-list-item").First(e => e.TextContent.Contains("Spot steady")).Click());
        app.Click("Save");

        app.WaitForAssertion(() => Assert.Contains("1 rule(s) imported.", app.Markup));
        // The imported SOL position becomes a spot rule and not a future rule.
        Assert.Contains(server.State.SpotRules, r => r.CoinsName == "SOL");
        Assert.DoesNotContain(server.State.FutureRules, r => r.CoinsName == "SOL");
    }

    [Fact]
    public async Task RuleList_ActionWithoutSelection_Warns()
    {
        var (server, context, app) = await Open("/spot/spotrulelist?ProductType=garrovel_spot");
        await using var s = server; await using var c = context;

        app.WaitForAssertion(() => Assert.Contains("Trade - Crypto spot", app.Markup));
        // This page was opened without a WideScreen handler. The action is chosen with no row
        // ticked.
        app.Menu("Stop selected");

        app.WaitForAssertion(() => Assert.Contains("Select at least one rule", app.Markup));
    }

    /// <summary>
    /// Only rows with a checkbox are rule rows. Each one counts as ETH if its text contains ETH,
    /// and as BTC otherwise.
    /// </summary>
    private static List<string> Coins(IRenderedComponent<App> app) =>
        app.FindAll("tbody tr").Where(r => r.QuerySelector("input[type=checkbox]") != null)
            .Select(r => r.TextContent.Contains("ETH") ? "ETH" : "BTC").ToList();

    /// <summary>
    /// Ticking the first row that contains the given text runs inside Act, so the page re-renders
    /// with the selection in place.
    /// </summary>
    private static void Select(IRenderedComponent<App> app, string rowText) =>
        app.Act(() => app.FindAll("tbody tr").First(r => r.TextContent.Contains(rowText)).QuerySelector("input[type=checkbox]")!.Change(true));
}
