using System.Text;
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using CaltaZa.Components;
using CaltaZa.Components.Pages;
using CaltaZa.DTO;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace CaltaZa.Tests;

public class ConfigTests
{
    private static void Click(IRenderedComponent<App> app, string text, bool inDialog = false) =>
        app.Act(() => app.FindAll(inDialog ? ".mud-dialog button" : "button, a").Last(b => b.TextContent.Trim() == text || b.GetAttribute("title") == text).Click());

    // Fields marked Immediate listen to input instead of change.
    private static void Set(IRenderedComponent<App> app, string label, object value) => app.Act(() =>
    {
        var input = app.FindAll(".mud-input-control").Last(c => c.QuerySelector("label")?.TextContent.Trim().TrimEnd('*') == label).QuerySelector("input")!;
        try { input.Change(value); } catch (MissingEventHandlerException) { input.Input(value); }
    });

    private static void InRow(IRenderedComponent<App> app, string text, string selector, int index = 0) =>
        app.Act(() => Row(app, text).QuerySelectorAll(selector)[index].Click());

    private static IElement Row(IRenderedComponent<App> app, string text) => app.FindAll("tbody tr").Single(r => r.TextContent.Contains(text));

    // A row with buttons means the list has come back, so its create dialog may open.
    private static void Loaded(IRenderedComponent<App> app) =>
        app.WaitForAssertion(() => Assert.Contains(app.FindAll("tbody tr"), r => r.QuerySelector("button") != null));

    private static void Confirm(IRenderedComponent<App> app) => Click(app, "Confirm", true);

    private static async Task<(StandIn, BunitContext, IRenderedComponent<App>)> Open(string path)
    {
        var server = await StandIn.StartAsync();
        var storage = new BrowserStorage();
        server.LogIn(storage);
        var context = TestApp.Create(storage);
        return (server, context, context.RenderAt(path));
    }

    [Fact]
    public async Task Indicator_CreateWithItems_SavesAndListsIt()
    {
        var (server, context, app) = await Open("/indicatorop");
        await using var s = server; await using var c = context;

        Click(app, "Save");
        app.WaitForAssertion(() => Assert.Contains("This field is required", app.Markup));
        Set(app, "Combo name", "Trend pair");
        Click(app, "Save");
        app.WaitForAssertion(() => Assert.Contains("Add at least one indicator", app.Markup));
        for (var i = 0; i < 2; i++)
        {
            // Add opens its dialog only once the catalogue and the K-line types have come back.
            app.Act(() =>
            {
                if (app.FindAll(".mud-dialog").Count == 0)
                    app.FindAll("button").Last(b => b.TextContent.Trim() == "Add").Click();
                app.Find(".mud-dialog");
            });
            Click(app, "Save", true);
            app.WaitForAssertion(() => Assert.Equal(i + 1, app.FindAll("tbody tr").Count));
        }
        Click(app, "Save");

        app.WaitForAssertion(() => Row(app, "Trend pair"));
        Assert.Equal(2, server.State.Indicators.Single(x => x.IndicatorName == "Trend pair").IndicatorRequiredList.Count);
    }

    [Fact]
    public async Task Indicator_Edit_LoadsItemsAndSavesChanges()
    {
        var (server, context, app) = await Open("/indicators");
        await using var s = server; await using var c = context;
        var gid = server.State.Indicators.First(x => x.IndicatorRequiredList.Count > 1).GID;

        context.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().NavigateTo("/indicatorop?GID=" + gid);
        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll("tbody tr").Count));
        app.Act(() => app.FindAll("tbody tr")[1].QuerySelector("button:last-child")!.Click());
        Set(app, "Combo name", "Renamed");
        Click(app, "Save");

        app.WaitForAssertion(() => Row(app, "Renamed"));
        var saved = server.State.Indicators.Single(x => x.GID == gid);
        Assert.Equal(("Renamed", 1), (saved.IndicatorName, saved.IndicatorRequiredList.Count));
    }

    [Fact]
    public async Task Indicator_EditItemThenClose_KeepsTheRowAsItWas()
    {
        var (server, context, app) = await Open("/indicatorop?GID=ind-rsi-low");
        await using var s = server; await using var c = context;

        // Edit opens its dialog only once the catalogue and the K-line types have come back.
        app.Act(() =>
        {
            if (app.FindAll(".mud-dialog").Count == 0)
                Row(app, "Less than 30").QuerySelector("button")!.Click();
            app.Find(".mud-dialog");
        });
        Set(app, "Indicator value", "77");
        Click(app, "Close", true);
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".mud-dialog")));
        Assert.Contains("Less than 30", Row(app, "RSI").TextContent);
        Click(app, "Save");

        app.WaitForAssertion(() => Row(app, "RSI oversold"));
        Assert.Equal(30m, server.State.Indicators.Single(x => x.GID == "ind-rsi-low").IndicatorRequiredList[0].IndicatorValue);
    }

    [Fact]
    public async Task Indicator_Delete_RemovesRow()
    {
        var (server, context, app) = await Open("/indicators");
        await using var s = server; await using var c = context;
        var name = server.State.Indicators[0].IndicatorName;

        InRow(app, name, "[title=Delete]");
        Confirm(app);

        app.WaitForAssertion(() => Assert.DoesNotContain(app.FindAll("tbody tr"), r => r.TextContent.Contains(name)));
        Assert.DoesNotContain(server.State.Indicators, x => x.IndicatorName == name);
    }

    private sealed class Downloads(BrowserStorage storage) : IJSRuntime
    {
        public string? File;
        public ValueTask<T> InvokeAsync<T>(string id, object?[]? args) => InvokeAsync<T>(id, default, args);
        public ValueTask<T> InvokeAsync<T>(string id, CancellationToken token, object?[]? args)
        {
            if (id == "downloadFileFromBase64")
                File = Encoding.UTF8.GetString(Convert.FromBase64String((string)args![2]!));
            return storage.InvokeAsync<T>(id, token, args);
        }
    }

    [Fact]
    public async Task Indicator_ExportThenImport_AddsCopy()
    {
        await using var server = await StandIn.StartAsync();
        var storage = new BrowserStorage();
        server.LogIn(storage);
        await using var context = TestApp.Create(storage);
        var downloads = new Downloads(storage);
        context.Services.AddSingleton<IJSRuntime>(downloads);
        var app = context.RenderAt("/indicators");
        var source = server.State.Indicators[0];

        InRow(app, source.IndicatorName, "[title=Export]");
        Set(app, "Encryption key", "k3y");
        Click(app, "Export", true);
        app.WaitForAssertion(() => Assert.Contains($"exported to {source.IndicatorName}.tpf", app.Markup));
        var upload = app.FindComponent<InputFile>();
        upload.UploadFiles(InputFileContent.CreateFromText("{}", "wrong.txt"));
        app.WaitForAssertion(() => Assert.Contains("Please upload a .tpf file", app.Markup));
        // The upload returns only once the import dialog closes.
        var import = Task.Run(() => upload.UploadFiles(InputFileContent.CreateFromText(downloads.File!, "copy.tpf")));
        Set(app, "Decryption key", "k3y");
        Click(app, "Decrypt", true);
        Click(app, "Import", true);
        await import;

        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll("tbody tr").Count(r => r.TextContent.Contains(source.IndicatorName))));
        var copy = server.State.Indicators.Last(x => x.IndicatorName == source.IndicatorName);
        Assert.NotEqual(source.GID, copy.GID);
        Assert.Equal(source.IndicatorRequiredList.Count, copy.IndicatorRequiredList.Count);
    }

    [Fact]
    public async Task Indicator_Test_ShowsResultPerItem()
    {
        var (server, context, app) = await Open("/indicators");
        await using var s = server; await using var c = context;
        var indicator = server.State.Indicators.First(x => x.IndicatorRequiredList.Count > 1);

        InRow(app, indicator.IndicatorName, "[title=Test]");
        Click(app, "Start test", true);
        app.WaitForAssertion(() => Assert.Contains("Please specify the market data source", app.Markup));
        app.Act(() => app.Find("input[placeholder*=ba_BTC_USDT]").Change("ba_BTC_USDT"));
        Click(app, "Start test", true);

        app.WaitForAssertion(() => Assert.Contains("Close price", app.Markup));
        app.WaitForAssertion(() => Assert.Matches("Meet|Not met", app.Find(".mud-dialog").TextContent));
        Assert.Equal(indicator.IndicatorRequiredList.Count, app.FindAll(".mud-dialog .mud-card").Count);
        Assert.DoesNotContain("error", app.Find(".mud-dialog").TextContent);
    }

    [Theory]
    [InlineData("type", 0, "Buy")]
    [InlineData("type", 1, "Sell")]
    [InlineData("type", -3, "Sell")]
    [InlineData("compare", 0, "Greater than")]
    [InlineData("compare", 1, "Equal to")]
    [InlineData("compare", 2, "Less than")]
    [InlineData("compare", -1, "Ignore")]
    [InlineData("compare", 1.5, "Unknown")]
    [InlineData("suggest", 0, "Wait")]
    [InlineData("suggest", 3, "Buy")]
    [InlineData("suggest", 6, "Sell")]
    [InlineData("suggest", 7, "Ignore")]
    [InlineData("suggest", 8, "Unknown")]
    public async Task IndicatorNames_MapCodesToText(string kind, double code, string expected)
    {
        var (server, context, app) = await Open("/indicators");
        await using var s = server; await using var c = context;
        Indicators page = null!;
        app.WaitForAssertion(() => page = app.FindComponent<Indicators>().Instance);

        var text = kind switch
        {
            "type" => page.GetIndicatorTypeName((int)code),
            "compare" => page.GetIndicatorValueCompareName((decimal)code),
            _ => page.GetIndicatorSugguestName((int)code),
        };

        Assert.Equal(expected, text);
    }

    [Fact]
    public async Task KlineTypes_AddEditDelete_SystemTypeHasNoDelete()
    {
        var (server, context, app) = await Open("/klinetypelist");
        await using var s = server; await using var c = context;
        Loaded(app);

        Assert.All(app.FindAll("tbody tr").Where(r => r.TextContent.Contains("Reserved")), r => Assert.Single(r.QuerySelectorAll("button")));
        Click(app, "Create");
        Set(app, "Kline type name", "7 minutes");
        Set(app, "Timeframe", "7");
        Set(app, "Base timeframe", "1");
        Click(app, "Save", true);
        InRow(app, "7 minutes", "button");
        Set(app, "Kline type name", "Seven");
        Click(app, "Save", true);
        app.WaitForAssertion(() => Assert.Equal("Seven", server.State.KlineTypes.Single(k => k.TimeLen == 7).KlineName));
        InRow(app, "Seven", "button", 1);
        Confirm(app);

        app.WaitForAssertion(() => Assert.DoesNotContain(server.State.KlineTypes, k => k.TimeLen == 7));
        app.WaitForAssertion(() => Assert.DoesNotContain("Seven", app.Markup));
    }

    [Fact]
    public async Task FeeSolutions_AddEditDelete()
    {
        var (server, context, app) = await Open("/feesolutionlist");
        await using var s = server; await using var c = context;
        Loaded(app);

        Click(app, "Create profile");
        Set(app, "Profile name", "Low");
        Set(app, "Open rate(Eg fee profile)", "0.0002");
        Click(app, "Save", true);
        InRow(app, "Low", "button");
        Set(app, "Profile name", "Lower");
        Set(app, "Close rate(Eg fee profile)", "0.0003");
        Click(app, "Save", true);
        app.WaitForAssertion(() => Assert.Contains("0.0003 (0.03%)", Row(app, "Lower").TextContent));
        Assert.Equal(0.0002m, server.State.FeeSolutions.Single(f => f.SolutionName == "Lower").OpenRate);
        InRow(app, "Lower", "button", 1);
        Confirm(app);

        app.WaitForAssertion(() => Assert.DoesNotContain(server.State.FeeSolutions, f => f.SolutionName == "Lower"));
    }

    [Fact]
    public async Task HttpProxies_AddEditDelete()
    {
        var (server, context, app) = await Open("/httpproxylist");
        await using var s = server; await using var c = context;
        Loaded(app);

        Click(app, "Create");
        Set(app, "Proxy name", "Lab");
        Set(app, "Server IP", "10.1.1.1");
        Set(app, "Server port", "3128");
        Click(app, "Save", true);
        InRow(app, "Lab", "button");
        Set(app, "Server port", "8080");
        Click(app, "Save", true);
        app.WaitForAssertion(() => Assert.Contains("8080", Row(app, "Lab").TextContent));
        InRow(app, "Lab", "button", 1);
        Confirm(app);

        app.WaitForAssertion(() => Assert.DoesNotContain(server.State.HttpProxies, p => p.ProxyName == "Lab"));
    }

    [Theory]
    [InlineData("spot")]
    [InlineData("future")]
    public async Task Coordinators_CreateEditStartStopDelete(string type)
    {
        var (server, context, app) = await Open("/coordinatorlist?CoorType=" + type);
        await using var s = server; await using var c = context;
        CoordinatorInfo Saved() => server.State.Coordinators.Single(x => x.CoordinatorName == "Hedge");

        app.WaitForAssertion(() => Assert.Equal(server.State.Coordinators.Count(x => x.CoordinatorType == type), app.FindAll("tbody tr").Count));
        Click(app, "Create");
        Set(app, "Coordinator name", "Hedge");
        app.Act(() => app.Find(".mud-dialog input[type=checkbox]").Change(true));
        Click(app, "Save", true);
        app.WaitForAssertion(() => Assert.Equal((type, 1), (Saved().CoordinatorType, Saved().EnableByIndicator)));
        InRow(app, "Hedge", "[title=Edit]");
        app.Act(() => app.FindAll(".mud-dialog input[type=checkbox]")[2].Change(true));
        Click(app, "Save", true);
        app.WaitForAssertion(() => Assert.Equal(1, Saved().EnableIndexSwitch));
        InRow(app, "Hedge", "[title=Launch]");
        Confirm(app);
        app.WaitForAssertion(() => Assert.Contains("Working", Row(app, "Hedge").TextContent));
        InRow(app, "Hedge", "[title=Stop]");
        Confirm(app);
        app.WaitForAssertion(() => Assert.Contains("Not started", Row(app, "Hedge").TextContent));
        InRow(app, "Hedge", "[title=Delete]");
        Confirm(app);

        app.WaitForAssertion(() => Assert.DoesNotContain(server.State.Coordinators, x => x.CoordinatorName == "Hedge"));
    }

    [Theory]
    [InlineData("/klinetypelist", "Create", "Required")]
    [InlineData("/feesolutionlist", "Create profile", "Required")]
    [InlineData("/httpproxylist", "Create", "Required")]
    [InlineData("/coordinatorlist?CoorType=spot", "Create", "Coordinator name cannot be empty")]
    public async Task EditDialogs_WithEmptyRequiredField_StayOpen(string path, string create, string error)
    {
        var (server, context, app) = await Open(path);
        await using var s = server; await using var c = context;
        Loaded(app);

        Click(app, create);
        Click(app, "Save", true);

        app.WaitForAssertion(() => Assert.Contains(error, app.Find(".mud-dialog").TextContent));
    }
}
