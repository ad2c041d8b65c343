using Bunit;
using CaltaZa.Components;
using Microsoft.AspNetCore.Components;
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
        var rows = new List<ReinforceItemInfo> { new() };
        var template = new SpotTemplate
        {
            GID = "tpl", CoinsName = "ETH", OpenType = 1, OpenAmt = 5, MaxReinforceAmount = 50,
            OpenDirect = 1, IndicatorGID = "ind", CloseOption = 1, CloseIndicatorGID = "close",
            CancelExpireLen = 0, ReinforceConfig = rows
        };
        var rule = new SpotRule { GID = "rule", CoinsName = "BTC", OpenType = 0, IndicatorGID = "old" };

        RuleUtils.CopySpotRuleFromTemplate(rule, template);

        Assert.Equal(("rule", "BTC", 0), (rule.GID, rule.CoinsName, rule.OpenType));
        Assert.Equal((5m, 50m, 1), (rule.OpenAmt, rule.MaxReinforceAmount, rule.OpenDirect));
        // The template's getters decide: no entry indicator below OpenDirect 2, 10 for an unset timeout.
        Assert.Equal(("", "close", 10), (rule.IndicatorGID, rule.CloseIndicatorGID, rule.CancelExpireLen));
        Assert.Same(rows, rule.ReinforceConfig);
    }

    [Fact]
    public async Task RuleList_FiltersSortsAndTotals()
    {
        await using var server = await StandIn.StartAsync();
        await using var context = Open(server);
        var app = context.RenderAt("/spot/spotrulelist?ProductType=garrovel_spot");

        app.WaitForAssertion(() => Assert.Contains("USDT Profit: 354.35; Total position: 1960; Exp profit: 0; Records:3", app.Markup));
        Pick(app, "Sort by", "Cum pnl asc");
        app.WaitForAssertion(() => Assert.Equal(["BTC", "ETH", "BTC"], Coins(app)), TimeSpan.FromSeconds(5));
        Pick(app, "Categ", "Uncategorized");
        app.WaitForAssertion(() => Assert.Equal(["ETH"], Coins(app)), TimeSpan.FromSeconds(5));
        app.WaitForAssertion(() => Assert.Contains("USDT Profit: 45.1; Total position: 0; Exp profit: 0; Records:1", app.Markup));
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
        await using var server = await StandIn.StartAsync();
        var rule = server.State.SpotRules.Single(r => r.GID == gid);
        rule.Suspended = action == "Resume selected" ? 1 : 0;
        await using var context = Open(server);
        var app = context.RenderAt("/spot/spotrulelist?ProductType=garrovel_spot");

        app.WaitForAssertion(() => Assert.Contains("Records:3", app.Markup));
        Select(app, rule.SortName == "Main" ? "(Main)" : "0ETH");
        Menu(app, action);
        if (action == "Set category") { app.WaitForElement(".mud-dialog input").Change("Swing"); }
        if (action == "Assign coordinator") { DialogButton(app, "Select"); }
        DialogButton(app, "Confirm");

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

    [Fact]
    public async Task RuleList_ActionWithoutSelection_Warns()
    {
        await using var server = await StandIn.StartAsync();
        var storage = new BrowserStorage();
        server.LogIn(storage);
        await using var context = TestApp.Create(storage);
        var app = context.RenderAt("/spot/spotrulelist?ProductType=garrovel_spot");

        app.WaitForAssertion(() => Assert.Contains("Trade - Crypto spot", app.Markup));
        app.FindAll(".mud-menu-icon-button-activator").Last().Click();
        app.WaitForAssertion(() => app.FindAll(".mud-menu-item").First(e => e.TextContent.Contains("Stop selected")).Click());

        app.WaitForAssertion(() => Assert.Contains("Select at least one rule", app.Markup));
    }

    private static BunitContext Open(StandIn server)
    {
        var storage = new BrowserStorage();
        server.LogIn(storage);
        var context = TestApp.Create(storage);
        context.Services.AddSingleton<IJSRuntime>(new WideScreen(storage, () => context.Renderer.Dispatcher));
        return context;
    }

    /// <summary>
    /// The browser as a desktop window, so the pages show their wide layout, with a viewport that
    /// tells a virtualized list that its first rows are in view.
    /// </summary>
    private sealed class WideScreen(BrowserStorage storage, Func<Microsoft.AspNetCore.Components.Dispatcher> dispatcher) : IJSRuntime
    {
        public ValueTask<T> InvokeAsync<T>(string identifier, object?[]? args) => InvokeAsync<T>(identifier, CancellationToken.None, args);

        public ValueTask<T> InvokeAsync<T>(string identifier, CancellationToken cancellationToken, object?[]? args)
        {
            if (identifier == "mudResizeListener.getBrowserWindowSize")
                return ValueTask.FromResult((T)(object)new BrowserWindowSize { Width = 1400, Height = 900 });
            if (identifier == "Blazor._internal.Virtualize.init" && args?[0] is { } reference)
            {
                var list = reference.GetType().GetProperty("Value")!.GetValue(reference)!;
                var visible = list.GetType().GetMethod("OnSpacerBeforeVisible")!;
                _ = dispatcher().InvokeAsync(() => visible.Invoke(list, [0f, 0f, 900f]));
            }
            return storage.InvokeAsync<T>(identifier, cancellationToken, args);
        }
    }

    private static List<string> Coins(IRenderedComponent<App> app) =>
        app.FindAll("tbody tr").Where(r => r.QuerySelector("input[type=checkbox]") != null)
            .Select(r => r.TextContent.Contains("ETH") ? "ETH" : "BTC").ToList();

    private static void Pick(IRenderedComponent<App> app, string label, string item)
    {
        app.WaitForAssertion(() => app.FindAll(".mud-main-content .mud-select").First(e => e.QuerySelector("label")?.TextContent.Contains(label) == true)
            .QuerySelector(".mud-input-control")!.MouseDown());
        app.WaitForAssertion(() => app.FindAll(".mud-popover-open .mud-list-item").First(e => e.TextContent.Contains(item)).Click());
    }

    private static void Select(IRenderedComponent<App> app, string rowText) =>
        app.WaitForAssertion(() => app.FindAll("tbody tr").First(r => r.TextContent.Contains(rowText)).QuerySelector("input[type=checkbox]")!.Change(true));

    private static void Menu(IRenderedComponent<App> app, string item)
    {
        app.FindAll(".mud-menu-icon-button-activator").Last().Click();
        app.WaitForAssertion(() => app.FindAll(".mud-menu-item").First(e => e.TextContent.Trim() == item).Click());
    }

    private static void DialogButton(IRenderedComponent<App> app, string text) =>
        app.WaitForAssertion(() => app.FindAll(".mud-dialog button").Last(b => b.TextContent.Contains(text)).Click());
}
