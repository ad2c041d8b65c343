/*
 * Exercises the contract trading pages against the server's in-memory futures state. The pages
 * covered are the rule list for the garrovel_contract product type and its bulk actions, the rule
 * editor, positions, and templates with their encrypted .tpf import and export.
 * RuleUtils.CopyFutureRuleFromTemplate is tested directly. The UI tests pick, set and click by
 * visible labels, then wait until server.State shows the change, because saves complete
 * asynchronously. One test adds an extra exchange and symbol through Open's seed callback.
 */
using Bunit;
using CaltaZa.Components;
using CaltaZa.Components.CustomComponents;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;

namespace CaltaZa.Tests;

/// <summary>
/// Contract trading: the rule list and its actions, the rule editor, positions, templates, and
/// the rule they rest on.
/// </summary>
public class ContractTests
{
    /// <summary>
    /// Every list test opens the rule list for this one product type, so counts and totals cover
    /// only its rules.
    /// </summary>
    private const string ListPath = "/contract/futurerulelist?ProductType=garrovel_contract";

    [Fact]
    public async Task RuleList_CountsTheProductTypesRules_AndFiltersBySide()
    {
        var (server, context, app) = await Open(ListPath);
        await using var s = server; await using var c = context;
        // The summary line totals the product type's two rules: 120.8 USDT profit and no open
        // position.
        app.WaitForAssertion(() => Assert.Contains("USDT Profit: 120.8; Total position: 0; Exp profit: 0; Records:2", app.Markup));

        app.Act(() => app.Find(".mud-main-content .mud-toolbar button").Click());
        // Side 1 leaves one record with zero profit, so all 120.8 of the profit belongs to the
        // other rule.
        app.Pick("Side", 1);

        app.WaitForAssertion(() => Assert.Contains("USDT Profit: 0; Total position: 0; Exp profit: 0; Records:1", app.Markup));
    }

    [Theory]
    [InlineData("Stop selected")]
    [InlineData("Delete selected")]
    [InlineData("Set category")]
    public async Task RuleList_ActionWithNothingSelected_Warns(string action)
    {
        var (server, context, app) = await Open(ListPath);
        await using var s = server; await using var c = context;
        // Waiting for Records:2 makes sure the list has loaded before the menu action runs.
        app.WaitForAssertion(() => Assert.Contains("Records:2", app.Markup));

        app.Menu(action);

        app.WaitForAssertion(() => Assert.Contains("Select at least one rule", app.Markup));
    }

    /// <summary>
    /// Stop selected must set Status to 0 on every rule, and Suspend close must set Suspended to 3.
    /// The status flag picks which of the two fields the assertion reads.
    /// </summary>
    [Theory]
    [InlineData("Stop selected", true, 0)]
    [InlineData("Suspend close", false, 3)]
    public async Task RuleList_ActionOnSelectedRules_ReachesTheServer(string action, bool status, int value)
    {
        var (server, context, app) = await Open(ListPath);
        await using var s = server; await using var c = context;
        app.WaitForAssertion(() => Assert.Contains("Records:2", app.Markup));

        app.Act(() => app.Find(".mud-main-content .mud-toolbar button").Click());
        // Select all marks both of the product type's rules before the action and its
        // confirmation.
        app.Click("Select all");
        app.Menu(action);
        app.Confirm();

        // The query is deferred, so each retry of the assertion reads the server's rules afresh.
        var rules = server.State.FutureRules.Where(r => r.ProductType == "garrovel_contract");
        app.WaitForAssertion(() => Assert.All(rules, r => Assert.Equal(value, status ? r.Status : r.Suspended)));
    }

    /// <summary>
    /// The two strings fill the params array, so coins is BTC then ETH.
    /// </summary>
    [Theory]
    [InlineData("BTC", "ETH")]
    public async Task RuleEditor_Create_SavesOneRulePerInstrument(params string[] coins)
    {
        var (server, context, app) = await Open("/contract/futureruleop?ProductType=garrovel_contract");
        await using var s = server; await using var c = context;
        app.WaitForAssertion(() => Assert.Contains(">Create<", app.Markup));
        var before = server.State.FutureRules.Count;

        app.Pick("Exchange", "baf");
        app.Pick("Account", "acc-baf-1");
        // The instrument picker is driven by invoking its SelectedValuesChanged callback directly,
        // inside the renderer's InvokeAsync.
        var instruments = app.FindComponent<MudMultiSelectPlus<string>>().Instance.SelectedValuesChanged;
        await app.InvokeAsync(() => instruments.InvokeAsync(coins));
        app.Pick("Cycle", "swap");
        foreach (var (label, value) in new[] { ("Max position amount", 10m), ("Additional entry multiplier", 1.5m), ("Additional entry change", 2m) })
            app.Set(label, value);
        app.Set("Order timeout", 10);
        // This first Save lacks the initial entry amount and must be refused with its message.
        app.Click("Save");
        app.WaitForAssertion(() => Assert.Contains("Please enter the initial opening quantity", app.Markup));

        app.Set("Initial entry amount", 1m);
        app.Click("Save");

        // One rule is expected per picked coin, here two. Skip(before) takes the rules appended
        // after the existing ones and expects them in the same order as coins.
        app.WaitForAssertion(() => Assert.Equal(before + coins.Length, server.State.FutureRules.Count));
        Assert.Equal(coins, server.State.FutureRules.Skip(before).Select(r => r.CoinsName));
    }

    [Fact]
    public async Task RuleEditor_Create_AnotherExchange_DropsThePickedInstruments_AndTheirCycles()
    {
        // Adds a second futures exchange, okf, that serves the same product type, along with a BTC
        // symbol whose category is perp.
        var (server, context, app) = await Open("/contract/futureruleop?ProductType=garrovel_contract", seed: state =>
        {
            state.Exchanges.Add(new Server.Exchange { ApiCode = "okf", ApiName = "OK Futures", ApiType = 1, ProductCodes = ["garrovel_contract"], Crypto = true });
            state.Symbols.Add(new SymbolPair { ApiCode = "okf", CoinName = "BTC", EqualCoinName = "USDT", SymbolName = "BTC-USDT-PERP", Category = "perp" });
        });
        await using var s = server; await using var c = context;
        app.WaitForAssertion(() => Assert.Contains(">Create<", app.Markup));

        app.Pick("Exchange", "baf");
        app.Pick("Account", "acc-baf-1");
        var instruments = app.FindComponent<MudMultiSelectPlus<string>>().Instance;
        await app.InvokeAsync(() => instruments.SelectedValuesChanged.InvokeAsync(["BTC"]));
        app.Pick("Cycle", "swap");
        app.Click("Save");
        app.WaitForAssertion(() => Assert.Contains("Please enter the initial opening quantity", app.Markup));
        // Switching the exchange to okf must clear the instrument picked for baf.
        app.Pick("Exchange", "okf");

        app.WaitForAssertion(() => Assert.Empty(instruments.SelectedValues));
        // Mouse down on the Cycle field opens its popover. With no instrument picked, okf's perp
        // category must not be among the choices.
        app.Find(".mud-select:has(label:contains('Cycle')) .mud-input-control").MouseDown();
        app.WaitForAssertion(() => app.Find(".mud-popover-open"));
        Assert.DoesNotContain("perp", app.Find(".mud-popover-open").TextContent);
    }

    [Fact]
    public async Task RuleEditor_Edit_FillsFromTemplate_AddsReinforceRow_AndCalculates()
    {
        // Edits the seeded rule rule-fut-2; ETH appears once the rule has loaded.
        var (server, context, app) = await Open("/contract/futureruleop?ProductType=garrovel_contract&GID=rule-fut-2");
        await using var s = server; await using var c = context;
        app.WaitForAssertion(() => Assert.Contains("ETH", app.Markup));

        // Fill then Select copies a template into the rule. Additional entry type 1 is picked, and
        // calculating with no reinforce rows yet must warn.
        app.Click("Fill");
        app.Click("Select");
        app.Pick("Additional entry type", 1);
        app.Click("Reinforce calculate");
        app.WaitForAssertion(() => Assert.Contains("No reinforce items to calculate", app.Markup));
        app.Click("Add");
        app.WaitForAssertion(() => Assert.Contains("Additional entry multiplier%", app.Markup));
        app.Set("Additional entry multiplier%", 1.5m);
        app.Set("Additional entry change", 2m);
        app.Click("Save");
        // The added reinforce row is listed as 1.5/2/0.
        app.WaitForAssertion(() => Assert.Contains("1.5/2/0", app.Markup));
        app.Click("Reinforce calculate");
        app.WaitForAssertion(() => Assert.Contains("Initial entry price", app.Markup));
        app.Click("Close");
        app.Click("Save");

        var rule = server.State.FutureRules.Single(r => r.GID == "rule-fut-2");
        // The saved rule must carry an OpenAmt of 200 and exactly the one reinforce row added
        // here.
        app.WaitForAssertion(() => Assert.Equal((200m, 1), (rule.OpenAmt, rule.ReinforceConfig.Count)));
    }

    [Fact]
    public async Task Positions_ShowEditAndExport()
    {
        // Lists the positions of rule-fut-1 on baf for BTC with swap. The value 97500 appears once
        // the seeded data has loaded.
        var (server, context, app) = await Open("/contract/futurepositionlist?RuleGID=rule-fut-1&ApiCode=baf&CoinName=BTC&EqualCoinName=swap");
        await using var s = server; await using var c = context;
        app.WaitForAssertion(() => Assert.Contains("97500", app.Markup));

        app.Click("Export");
        // Export reports a file whose name starts with position_strategy_.
        app.WaitForAssertion(() => Assert.Contains("position_strategy_", app.Markup));
        app.Click("Edit");
        app.Click("Add");
        app.Click("Save");
        app.Confirm();

        // After adding a row and confirming the save, rule-fut-1 must have two positions on the
        // server.
        app.WaitForAssertion(() => Assert.Equal(2, server.State.FuturePositions.Count(p => p.RuleRecordGID == "rule-fut-1")));
    }

    [Fact]
    public async Task Templates_CreateEditDeleteAndExport()
    {
        var (server, context, app) = await Open("/contract/templatefutureop");
        await using var s = server; await using var c = context;
        app.WaitForAssertion(() => Assert.Contains("Template name", app.Markup));

        foreach (var (label, value) in new[] { ("Template name", "Grid"), ("Target currency", "ETH") })
            app.Set(label, value);
        foreach (var (label, value) in new[] { ("Initial entry amount", 1m), ("Max position amount", 5m), ("Additional entry multiplier", 1m), ("Additional entry change", 1m) })
            app.Set(label, value);
        app.Click("Save");
        app.WaitForAssertion(() => Assert.Contains(server.State.FutureTemplates, t => t.TemplateName == "Grid"));
        // The server assigns the new template's GID, which the edit link and the later checks use.
        var gid = server.State.FutureTemplates.Single(t => t.TemplateName == "Grid").GID;

        app.WaitForAssertion(() => Assert.Contains($"/contract/templatefutureop?GID={gid}", app.Markup));
        // The route change runs through the renderer's InvokeAsync.
        await app.InvokeAsync(() => context.Services.GetRequiredService<NavigationManager>().NavigateTo($"/contract/templatefutureop?GID={gid}"));
        app.WaitForAssertion(() => Assert.Contains("value=\"Grid\"", app.Markup));
        app.Set("Initial entry amount", 3m);
        app.Click("Save");
        app.WaitForAssertion(() => Assert.Equal(3m, server.State.FutureTemplates.Single(t => t.GID == gid).OpenAmt));

        app.WaitForAssertion(() => Assert.Contains("Grid", app.Markup));
        // In the template row, the first button exports and the second deletes after confirmation.
        await app.InvokeAsync(() => app.FindAll("tr").First(r => r.TextContent.Contains("Grid")).QuerySelectorAll("button")[0].Click());
        app.Set("Encryption key", "k3y");
        app.Click("Export");
        app.WaitForAssertion(() => Assert.Contains("Grid.tpf", app.Markup));
        await app.InvokeAsync(() => app.FindAll("tr").First(r => r.TextContent.Contains("Grid")).QuerySelectorAll("button")[1].Click());
        app.Confirm();
        app.WaitForAssertion(() => Assert.DoesNotContain(server.State.FutureTemplates, t => t.GID == gid));
    }

    /// <summary>
    /// A .tpf holding a contract template imports one template. A .txt is refused. A .tpf holding a
    /// spot template is refused as not a valid contract template.
    /// </summary>
    [Theory]
    [InlineData("t.tpf", "contract", true, "Action successful")]
    [InlineData("t.txt", "contract", false, "Please upload a .tpf file")]
    [InlineData("t.tpf", "spot", false, "not a valid contract template")]
    public async Task Templates_Import_TakesOnlyContractTemplateFiles(string name, string type, bool imported, string message)
    {
        var (server, context, app) = await Open("/contract/templatefuture");
        await using var s = server; await using var c = context;
        app.WaitForAssertion(() => Assert.Contains("Futures long", app.Markup));
        var before = server.State.FutureTemplates.Count;
        var tpl = System.Text.Json.JsonSerializer.Serialize(new FutureTemplate { TemplateName = "Imported", OpenAmt = 7 });
        // The file is the TemplateFile JSON, with the template itself nested as a JSON string,
        // encrypted with Utils.AesEncrypt under k3y.
        var file = Utils.AesEncrypt(System.Text.Json.JsonSerializer.Serialize(new TemplateFile { TemplateName = "Imported", TemplateType = type, TemplatePara = tpl, IndicatorList = "[]" }), "k3y");

        // UploadFiles returns only once the import dialog closes, so it runs on another task while
        // the dialog is driven below.
        var upload = Task.Run(() => app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText(file, name)));
        // Only the .tpf cases go through the decryption dialog. The .txt case needs no clicks.
        if (name.EndsWith(".tpf"))
        {
            app.Set("Decryption key", "k3y");
            app.Click("Decrypt");
            app.Click("Import");
        }
        await upload;

        app.WaitForAssertion(() => Assert.Contains(message, app.Markup));
        // The server's template count grows by one only in the successful case.
        Assert.Equal(before + (imported ? 1 : 0), server.State.FutureTemplates.Count);
    }

    [Fact]
    public async Task Templates_ImportUnderAnotherKey_ShowsDecryptionError()
    {
        var (server, context, app) = await Open("/contract/templatefuture");
        await using var s = server; await using var c = context;
        app.WaitForAssertion(() => Assert.Contains("Futures long", app.Markup));
        var before = server.State.FutureTemplates.Count;
        var tpl = System.Text.Json.JsonSerializer.Serialize(new FutureTemplate { TemplateName = "Imported", OpenAmt = 7 });
        var file = Utils.AesEncrypt(System.Text.Json.JsonSerializer.Serialize(new TemplateFile { TemplateName = "Imported", TemplateType = "contract", TemplatePara = tpl, IndicatorList = "[]" }), "k3y");

        var upload = Task.Run(() => app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText(file, "t.tpf")));
        // A key other than k3y must make decryption fail and leave Import disabled. Cancel then
        // closes the dialog without adding a template.
        app.Set("Decryption key", "other");
        app.Click("Decrypt");

        app.WaitForAssertion(() => Assert.Contains("Error occurred during decryption", app.Find(".mud-dialog").TextContent));
        Assert.True(app.FindAll(".mud-dialog button").Single(b => b.TextContent.Trim() == "Import").HasAttribute("disabled"));
        app.Click("Cancel");
        await upload;
        Assert.Equal(before, server.State.FutureTemplates.Count);
    }

    /// <summary>
    /// With options 2, 1 and 1 the three indicator GIDs are copied from the template. With all
    /// three options 0, the rule's indicator GIDs come out empty.
    /// </summary>
    [Theory]
    [InlineData(2, 1, 1, "ind-open", "ind-close", "ind-drop")]
    [InlineData(0, 0, 0, "", "", "")]
    public void CopyFutureRuleFromTemplate_CopiesSettingsAndKeepsIdentity(int openDirect, int closeOption, int dropOption, string open, string close, string drop)
    {
        var tpl = new FutureTemplate
        {
            GID = "tpl", TemplateName = "T", CoinsName = "BTC", OpenType = 1, LeverageType = 20,
            OpenAmt = 2m, MaxReinforceAmount = 8m, ReinforceRate = 1.5m, CancelExpireLen = 0,
            OpenDirect = openDirect, IndicatorGID = "ind-open",
            CloseOption = closeOption, CloseIndicatorGID = "ind-close",
            DropOption = dropOption, DropIndicatorGID = "ind-drop",
            SwitchInstrumentBeforeDelivery = 2, SwitchInstrumentType = 3,
            ReinforceConfig = [new ReinforceItemInfo { ReinforceRate = 2m }],
        };
        // The rule's GID, exchange, coin and OpenType differ from the template's, and they must
        // survive the copy.
        var rule = new FutureRule { GID = "r1", ApiCode = "okx", CoinsName = "ETH", OpenType = 0, LeverageType = 5, SwitchInstrumentBeforeDelivery = 7, SwitchInstrumentType = 1 };

        RuleUtils.CopyFutureRuleFromTemplate(rule, tpl);

        // The template's CancelExpireLen of 0 becomes 10 on the rule. The amount and rate fields
        // are copied unchanged.
        Assert.Equal((2m, 8m, 1.5m, 10), (rule.OpenAmt, rule.MaxReinforceAmount, rule.ReinforceRate, rule.CancelExpireLen));
        Assert.Equal((open, close, drop), (rule.IndicatorGID, rule.CloseIndicatorGID, rule.DropIndicatorGID));
        // The reinforce list is shared by reference rather than copied, so a change made through
        // either object shows in the other.
        Assert.Same(tpl.ReinforceConfig, rule.ReinforceConfig);
        // Leverage and the instrument switch settings come from the template: 20, 2 and 3 replace
        // 5, 7 and 1.
        Assert.Equal((20, 2, 3), (rule.LeverageType, rule.SwitchInstrumentBeforeDelivery, rule.SwitchInstrumentType));
        Assert.Equal(("r1", "okx", "ETH", 0), (rule.GID, rule.ApiCode, rule.CoinsName, rule.OpenType));
    }
}
