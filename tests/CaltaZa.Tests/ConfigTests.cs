/*
 * Drives the configuration pages through the rendered app and checks both the markup and the
 * server's in-memory state. It covers indicator combos (create, edit, delete, export and import,
 * test), K-line types, fee profiles, HTTP proxies and coordinators. Each test gets a server, a
 * test context and the app from Open, and disposes the first two through its await using line. Row
 * finds a table row by its text and InRow clicks an element inside that row. Checks go through
 * WaitForAssertion because the pages load and save asynchronously.
 */
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using CaltaZa.Components;
using CaltaZa.Components.Pages;
using CaltaZa.DTO;
using Microsoft.AspNetCore.Components.Forms;

namespace CaltaZa.Tests;

public class ConfigTests
{
    /// <summary>
    /// The click runs inside Act. When the row has several matches, index picks one: for example 0
    /// for the first button and 1 for the second.
    /// </summary>
    private static void InRow(IRenderedComponent<App> app, string text, string selector, int index = 0) =>
        app.Act(() => Row(app, text).QuerySelectorAll(selector)[index].Click());

    /// <summary>
    /// Single throws if no row or more than one row contains the text, so callers must pass text
    /// that only one row holds.
    /// </summary>
    private static IElement Row(IRenderedComponent<App> app, string text) => app.FindAll("tbody tr").Single(r => r.TextContent.Contains(text));

    // A row with buttons means the list has come back, so its create dialog may open.
    private static void Loaded(IRenderedComponent<App> app) =>
        app.WaitForAssertion(() => Assert.Contains(app.FindAll("tbody tr"), r => r.QuerySelector("button") != null));

    [Fact]
    public async Task Indicator_CreateWithItems_SavesAndListsIt()
    {
        var (server, context, app) = await Open("/indicatorop");
        await using var s = server; await using var c = context;

        // The create page starts empty. The first Save must fail on the missing name, and the
        // second must fail on having no items, before any item is added.
        app.Click("Save");
        app.WaitForAssertion(() => Assert.Contains("This field is required", app.Markup));
        app.Set("Combo name", "Trend pair");
        app.Click("Save");
        app.WaitForAssertion(() => Assert.Contains("Add at least one indicator", app.Markup));
        // Each pass adds one item through the dialog and saves it, so the table grows to one row
        // and then to two.
        for (var i = 0; i < 2; i++)
        {
            // Add opens its dialog only once the catalogue and the K-line types have come back.
            app.Act(() =>
            {
                // Clicking only while no dialog is open keeps a repeated run of this block from
                // stacking a second dialog. Find fails until the dialog is present.
                if (app.FindAll(".mud-dialog").Count == 0)
                    app.FindAll("button").Last(b => b.TextContent.Trim() == "Add").Click();
                app.Find(".mud-dialog");
            });
            app.Click("Save");
            app.WaitForAssertion(() => Assert.Equal(i + 1, app.FindAll("tbody tr").Count));
        }
        // With the item dialog closed, this Save stores the whole combo with both items.
        app.Click("Save");

        app.WaitForAssertion(() => Row(app, "Trend pair"));
        // The server must hold exactly one combo with the new name, and it must carry the two
        // items added above.
        Assert.Equal(2, server.State.Indicators.Single(x => x.IndicatorName == "Trend pair").IndicatorRequiredList.Count);
    }

    [Fact]
    public async Task Indicator_Edit_LoadsItemsAndSavesChanges()
    {
        var (server, context, app) = await Open("/indicators");
        await using var s = server; await using var c = context;
        // Takes the first seeded combo with more than one item, so removing one item still leaves
        // one to save.
        var gid = server.State.Indicators.First(x => x.IndicatorRequiredList.Count > 1).GID;

        // Opening the editor by GID loads the stored items, and the wait below expects two of them
        // in the table.
        context.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().NavigateTo("/indicatorop?GID=" + gid);
        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll("tbody tr").Count));
        // The last button of the second item row removes that item. This is why the saved combo
        // ends with one item under its new name.
        app.Act(() => app.FindAll("tbody tr")[1].QuerySelector("button:last-child")!.Click());
        app.Set("Combo name", "Renamed");
        app.Click("Save");

        app.WaitForAssertion(() => Row(app, "Renamed"));
        var saved = server.State.Indicators.Single(x => x.GID == gid);
        Assert.Equal(("Renamed", 1), (saved.IndicatorName, saved.IndicatorRequiredList.Count));
    }

    [Fact]
    public async Task Indicator_EditItemThenClose_KeepsTheRowAsItWas()
    {
        // Opens the seeded combo ind-rsi-low directly. Its first item reads Less than 30.
        var (server, context, app) = await Open("/indicatorop?GID=ind-rsi-low");
        await using var s = server; await using var c = context;

        // Edit opens its dialog only once the catalogue and the K-line types have come back.
        app.Act(() =>
        {
            if (app.FindAll(".mud-dialog").Count == 0)
                Row(app, "Less than 30").QuerySelector("button")!.Click();
            app.Find(".mud-dialog");
        });
        // The value is changed to 77 and then discarded with Close. The row must still read Less
        // than 30, and after the page Save the stored value must still be 30.
        app.Set("Indicator value", "77");
        app.Click("Close");
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".mud-dialog")));
        Assert.Contains("Less than 30", Row(app, "RSI").TextContent);
        app.Click("Save");

        app.WaitForAssertion(() => Row(app, "RSI oversold"));
        Assert.Equal(30m, server.State.Indicators.Single(x => x.GID == "ind-rsi-low").IndicatorRequiredList[0].IndicatorValue);
    }

    [Fact]
    public async Task Indicator_Delete_RemovesRow()
    {
        var (server, context, app) = await Open("/indicators");
        await using var s = server; await using var c = context;
        // The first seeded combo's name is read before deleting, so both the row and the server
        // entry can be checked as gone.
        var name = server.State.Indicators[0].IndicatorName;

        InRow(app, name, "[title=Delete]");
        app.Confirm();

        app.WaitForAssertion(() => Assert.DoesNotContain(app.FindAll("tbody tr"), r => r.TextContent.Contains(name)));
        Assert.DoesNotContain(server.State.Indicators, x => x.IndicatorName == name);
    }

    [Fact]
    public async Task Indicator_ExportThenImport_AddsCopy()
    {
        // Downloads keeps the decoded text of the last downloaded file. That text is uploaded back
        // below as the import.
        var downloads = new Downloads();
        var (server, context, app) = await Open("/indicators", downloads);
        await using var s = server; await using var c = context;
        var source = server.State.Indicators[0];

        InRow(app, source.IndicatorName, "[title=Export]");
        // The export uses the key k3y, and the same key is given to Decrypt later. The message
        // names the file after the combo with the .tpf extension.
        app.Set("Encryption key", "k3y");
        app.Click("Export");
        app.WaitForAssertion(() => Assert.Contains($"exported to {source.IndicatorName}.tpf", app.Markup));
        var upload = app.FindComponent<InputFile>();
        // A file without the .tpf extension is refused with a message.
        upload.UploadFiles(InputFileContent.CreateFromText("{}", "wrong.txt"));
        app.WaitForAssertion(() => Assert.Contains("Please upload a .tpf file", app.Markup));
        // The upload returns only once the import dialog closes.
        var import = Task.Run(() => upload.UploadFiles(InputFileContent.CreateFromText(downloads.File!, "copy.tpf")));
        app.Set("Decryption key", "k3y");
        app.Click("Decrypt");
        app.Click("Import");
        await import;

        // After the import, two rows carry the source's name: the original and its copy.
        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll("tbody tr").Count(r => r.TextContent.Contains(source.IndicatorName))));
        var copy = server.State.Indicators.Last(x => x.IndicatorName == source.IndicatorName);
        // The copy has its own GID but the same number of items as the source.
        Assert.NotEqual(source.GID, copy.GID);
        Assert.Equal(source.IndicatorRequiredList.Count, copy.IndicatorRequiredList.Count);
    }

    [Fact]
    public async Task Indicator_Test_ShowsResultPerItem()
    {
        var (server, context, app) = await Open("/indicators");
        await using var s = server; await using var c = context;
        // A combo with more than one item lets the test check that the dialog shows one result
        // card per item.
        var indicator = server.State.Indicators.First(x => x.IndicatorRequiredList.Count > 1);

        InRow(app, indicator.IndicatorName, "[title=Test]");
        app.Click("Start test");
        // Starting the test without a market data source must be refused.
        app.WaitForAssertion(() => Assert.Contains("Please specify the market data source", app.Markup));
        // The source is given in the same key form the server uses for its candle series,
        // ba_BTC_USDT.
        app.Act(() => app.Find("input[placeholder*=ba_BTC_USDT]").Change("ba_BTC_USDT"));
        app.Click("Start test");

        app.WaitForAssertion(() => Assert.Contains("Close price", app.Markup));
        app.WaitForAssertion(() => Assert.Matches("Meet|Not met", app.Find(".mud-dialog").TextContent));
        Assert.Equal(indicator.IndicatorRequiredList.Count, app.FindAll(".mud-dialog .mud-card").Count);
        // Every card must read Meet or Not met, and the dialog must not contain the word error.
        Assert.DoesNotContain("error", app.Find(".mud-dialog").TextContent);
    }

    /// <summary>
    /// Codes arrive as double because attribute arguments cannot be decimal, and the switch casts
    /// each code to the int or decimal its name method takes. A compare code of 1.5 matches no
    /// known code and must map to Unknown. The same holds for suggest code 8.
    /// </summary>
    [Theory]
    [InlineData("type", 0, "Buy")]
    [InlineData("type", 1, "Sell")]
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
        // The page component exists only once the route has rendered, so the lookup is retried
        // until it succeeds.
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

        // Rows of reserved types must have a single button, with no delete.
        Assert.All(app.FindAll("tbody tr").Where(r => r.TextContent.Contains("Reserved")), r => Assert.Single(r.QuerySelectorAll("button")));
        app.Click("Create");
        app.Set("Kline type name", "7 minutes");
        app.Set("Timeframe", "7");
        app.Set("Base timeframe", "1");
        app.Click("Save");
        // The first button in the row opens it for editing. The second, used further down, deletes
        // it after confirmation.
        InRow(app, "7 minutes", "button");
        app.Set("Kline type name", "Seven");
        app.Click("Save");
        // The Timeframe of 7 entered above is stored as TimeLen, which identifies the new type on
        // the server.
        app.WaitForAssertion(() => Assert.Equal("Seven", server.State.KlineTypes.Single(k => k.TimeLen == 7).KlineName));
        InRow(app, "Seven", "button", 1);
        app.Confirm();

        app.WaitForAssertion(() => Assert.DoesNotContain(server.State.KlineTypes, k => k.TimeLen == 7));
        app.WaitForAssertion(() => Assert.DoesNotContain("Seven", app.Markup));
    }

    [Fact]
    public async Task FeeSolutions_AddEditDelete()
    {
        var (server, context, app) = await Open("/feesolutionlist");
        await using var s = server; await using var c = context;
        Loaded(app);

        app.Click("Create profile");
        app.Set("Profile name", "Low");
        // This open rate, set at creation, must survive the later edit, which changes only the
        // name and the close rate.
        app.Set("Open rate(Eg fee profile)", "0.0002");
        app.Click("Save");
        InRow(app, "Low", "button");
        app.Set("Profile name", "Lower");
        app.Set("Close rate(Eg fee profile)", "0.0003");
        app.Click("Save");
        // A rate is shown as the fraction followed by its percent: 0.0003 times 100 gives 0.03%.
        app.WaitForAssertion(() => Assert.Contains("0.0003 (0.03%)", Row(app, "Lower").TextContent));
        Assert.Equal(0.0002m, server.State.FeeSolutions.Single(f => f.SolutionName == "Lower").OpenRate);
        InRow(app, "Lower", "button", 1);
        app.Confirm();

        app.WaitForAssertion(() => Assert.DoesNotContain(server.State.FeeSolutions, f => f.SolutionName == "Lower"));
    }

    [Fact]
    public async Task HttpProxies_AddEditDelete()
    {
        var (server, context, app) = await Open("/httpproxylist");
        await using var s = server; await using var c = context;
        Loaded(app);

        app.Click("Create");
        app.Set("Proxy name", "Lab");
        app.Set("Server IP", "10.1.1.1");
        app.Set("Server port", "3128");
        app.Click("Save");
        // Reopens the new proxy to change only its port, from 3128 to 8080.
        InRow(app, "Lab", "button");
        app.Set("Server port", "8080");
        app.Click("Save");
        app.WaitForAssertion(() => Assert.Contains("8080", Row(app, "Lab").TextContent));
        InRow(app, "Lab", "button", 1);
        app.Confirm();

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

        // The CoorType query selects spot or future. The table must list exactly the seeded
        // coordinators of that type.
        app.WaitForAssertion(() => Assert.Equal(server.State.Coordinators.Count(x => x.CoordinatorType == type), app.FindAll("tbody tr").Count));
        // The toolbar title joins Spot or Future directly to the word Coordinator.
        Assert.Contains((type == "spot" ? "Spot" : "Future") + "Coordinator", app.Find(".mud-main-content .mud-toolbar").TextContent);
        app.Click("Create");
        app.Set("Coordinator name", "Hedge");
        // Ticking the first checkbox in the create dialog must save EnableByIndicator as 1, with
        // the coordinator typed as the page's type.
        app.Act(() => app.Find(".mud-dialog input[type=checkbox]").Change(true));
        app.Click("Save");
        app.WaitForAssertion(() => Assert.Equal((type, 1), (Saved().CoordinatorType, Saved().EnableByIndicator)));
        InRow(app, "Hedge", "[title=Edit]");
        // In the edit dialog, the third checkbox sets EnableIndexSwitch to 1.
        app.Act(() => app.FindAll(".mud-dialog input[type=checkbox]")[2].Change(true));
        app.Click("Save");
        app.WaitForAssertion(() => Assert.Equal(1, Saved().EnableIndexSwitch));
        // Launch and Stop each need confirmation. They switch the row's status text between
        // Working and Not started.
        InRow(app, "Hedge", "[title=Launch]");
        app.Confirm();
        app.WaitForAssertion(() => Assert.Contains("Working", Row(app, "Hedge").TextContent));
        InRow(app, "Hedge", "[title=Stop]");
        app.Confirm();
        app.WaitForAssertion(() => Assert.Contains("Not started", Row(app, "Hedge").TextContent));
        InRow(app, "Hedge", "[title=Delete]");
        app.Confirm();

        app.WaitForAssertion(() => Assert.DoesNotContain(server.State.Coordinators, x => x.CoordinatorName == "Hedge"));
    }

    /// <summary>
    /// Saving with the required field empty must keep each dialog open and show its message. The
    /// coordinator dialog uses its own text instead of Required.
    /// </summary>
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

        app.Click(create);
        app.Click("Save");

        app.WaitForAssertion(() => Assert.Contains(error, app.Find(".mud-dialog").TextContent));
    }
}
