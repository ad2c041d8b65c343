/*
 * Drives the licence activation page, the developer docs, the AI integration page and the terms
 * page through the rendered App. Each test calls Open to get a server, a test context and the
 * rendered app, and disposes the first two with await using. Licence calls that reach the server
 * are expected to come back with one shared refusal message, while empty fields are stopped by the
 * dialog's own validation before that. OpenLicenceLogIn is the shared path into the log-in dialog.
 * The docs and terms tests pick the language through a stored user_culture value and check the
 * heading or document address that follows.
 */
using Bunit;

namespace CaltaZa.Tests;

/// <summary>
/// Licence activations and their log-in dialog, the developer docs, AI integration and the terms.
/// </summary>
public class LicenceAndDocsTests
{
    /// <summary>
    /// Exact text the snackbar must contain whenever a licence request reaches the server and is
    /// turned down.
    /// </summary>
    private const string Refused = "The licence service is not available on this server.";

    [Fact]
    public async Task ActivationList_ShowsTheServersLicenceState()
    {
        var (server, context, app) = await Open("/activationlist");
        // Re-declaring the deconstructed server and context under await using disposes both when
        // the test ends, even if an assertion throws.
        await using var s = server; await using var c = context;

        // Waiting on the alert text first lets the page finish loading the licence state before
        // anything else is checked.
        app.WaitForAssertion(() => Assert.Contains("Authorized account: Not logged in", app.Find(".mud-alert").TextContent));
        // While no account is logged in, the alert's log-out link is rendered but hidden.
        Assert.True(app.Find(".mud-alert a").HasAttribute("hidden"));
        Assert.Contains("No records", app.Find("table").TextContent);
    }

    [Theory]
    [InlineData("Get code")]
    [InlineData("Enable module")]
    public async Task LicenceLogIn_SendCodeAndVerify_AreRefused(string button)
    {
        // The same set-up serves both buttons, so each case differs only in which dialog button is
        // finally clicked.
        var (server, context, app) = await Open("/activationlist");
        await using var s = server; await using var c = context;
        OpenLicenceLogIn(app);

        // The account field is filled with Change and the code field with Input, matching the
        // event each field reacts to.
        app.FindAll(".mud-dialog input")[0].Change("user@example.com");
        app.FindAll(".mud-dialog input")[1].Input("123456");
        // A mouse-down on the select's control opens its list, so the product item can then be
        // clicked.
        app.Find(".mud-dialog .mud-select .mud-input-control").MouseDown();
        app.FindAll(".mud-list-item").First(i => i.TextContent.Contains("Crypto spot")).Click();
        app.FindAll(".mud-dialog button").Single(b => b.TextContent == button).Click();

        app.WaitForAssertion(() => Assert.Contains(Refused, app.Find(".mud-snackbar").TextContent));
        // After a refusal the dialog stays open and still offers Get code.
        Assert.Contains(app.FindAll(".mud-dialog button"), b => b.TextContent == "Get code");
    }

    [Theory]
    [InlineData("", "123456")]
    [InlineData("user@example.com", "")]
    public async Task LicenceLogIn_WithEmptyAccountOrCode_IsCaughtByTheDialog(string account, string code)
    {
        var (server, context, app) = await Open("/activationlist");
        await using var s = server; await using var c = context;
        OpenLicenceLogIn(app);

        app.FindAll(".mud-dialog input")[0].Change(account);
        app.FindAll(".mud-dialog input")[1].Input(code);
        app.FindAll(".mud-dialog button").Single(b => b.TextContent == "Enable module").Click();

        // The expected message follows the empty field: an empty code gives "Enter verification
        // code", and an empty account gives "Required".
        app.WaitForAssertion(() => Assert.Contains(code == "" ? "Enter verification code" : "Required", app.Find(".mud-dialog .mud-input-error").TextContent));
        // No snackbar means the refusal message never appeared, which is how the test tells that
        // validation stopped the request.
        Assert.Empty(app.FindAll(".mud-snackbar"));
    }

    [Fact]
    public async Task LicenceLogIn_GetCodeWithUntouchedAccount_IsCaughtByTheDialog()
    {
        var (server, context, app) = await Open("/activationlist");
        await using var s = server; await using var c = context;
        OpenLicenceLogIn(app);

        // The account field is never touched here, so its required check must fire even without a
        // change event.
        app.FindAll(".mud-dialog button").Single(b => b.TextContent == "Get code").Click();

        app.WaitForAssertion(() => Assert.Contains("Required", app.Find(".mud-dialog .mud-input-error").TextContent));
        Assert.Empty(app.FindAll(".mud-snackbar"));
    }

    // The stand-in holds no module, so no row offers the page's Remove module button: only the log-out is reached.
    [Fact]
    public async Task LicenceLogOutAndModuleRemoval_AreRefused()
    {
        var (server, context, app) = await Open("/activationlist");
        await using var s = server; await using var c = context;
        app.WaitForAssertion(() => Assert.Contains("Not logged in", app.Find(".mud-alert").TextContent));

        // The page renders once more when its start finishes; a click on the render before is retried.
        app.WaitForAssertion(() => app.Find(".mud-alert a").Click());
        // The log-out link opens a confirmation dialog, and only its Confirm button sends the
        // request.
        app.WaitForAssertion(() => Assert.Contains("Logout of account on the server", app.Find(".mud-dialog").TextContent));
        app.FindAll(".mud-dialog button").Single(b => b.TextContent == "Confirm").Click();

        app.WaitForAssertion(() => Assert.Contains(Refused, app.Find(".mud-snackbar").TextContent));
    }

    [Theory]
    [InlineData("en-US", "What this client is")]
    [InlineData("zh-Hans", "本客户端是什么")]
    [InlineData("zh-Hant", "本用戶端是什麼")]
    public async Task DevDocs_ShowTheMarkdownOfTheCurrentLanguage(string culture, string heading)
    {
        // The docs page reads user_culture through PageScripts, so the culture is set there
        // instead of in browser storage.
        var scripts = new PageScripts();
        scripts.Set("user_culture", culture);
        // Each inline case pairs a culture with the h2 heading expected from that language's
        // markdown.
        var (server, context, app) = await Open("/cryptodevdocs", scripts);
        await using var s = server; await using var c = context;

        app.WaitForAssertion(() => Assert.Equal(heading, app.Find(".mud-markdown-body h2").TextContent));
    }

    [Fact]
    public async Task DevDocs_FailedRead_ShowsTheErrorInsteadOfTheSpinner()
    {
        // Rooting PageScripts at a folder that does not exist makes the markdown read fail.
        var (server, context, app) = await Open("/cryptodevdocs", new PageScripts(Path.Combine(PageScripts.WebRoot, "missing")));
        await using var s = server; await using var c = context;

        // On failure the markdown body shows text starting with "error: ", and the loading text is
        // gone.
        app.WaitForAssertion(() => Assert.StartsWith("error: ", app.Find(".mud-markdown-body").TextContent));
        Assert.DoesNotContain("loading...", app.Markup);
    }

    [Fact]
    public async Task AiIntegration_ShowsItsPage()
    {
        var (server, context, app) = await Open("/aiintegration");
        await using var s = server; await using var c = context;

        // The page's only content checked is its h3 text.
        app.WaitForAssertion(() => Assert.Equal("coming soon", app.Find("h3").TextContent));
    }

    [Theory]
    [InlineData("en-US", "agreement_en_us.pdf", "English")]
    [InlineData("zh-Hans", "agreement_zh_hans.pdf", "Simplified Chinese")]
    [InlineData("zh-Hant", "agreement_zh_hant.pdf", "Traditional Chinese")]
    public async Task Terms_ShowTheAgreementOfTheCurrentLanguage(string culture, string file, string edition)
    {
        // Unlike the docs test, the terms page takes its culture from browser storage.
        var storage = new BrowserStorage();
        storage.Set("user_culture", culture);
        var (server, context, app) = await Open("/termsofservice", storage);
        await using var s = server; await using var c = context;

        // The frame's address is the docs path joined with the file name from the inline case.
        app.WaitForAssertion(() => Assert.Equal("_content/CaltaZa/docs/" + file, app.Find("iframe").GetAttribute("src")));
        // What the frame shows: the agreement's text, here its edition line, from the document at its address.
        Assert.Contains($"Edition: {edition}", PageScripts.Read(app.Find("iframe").GetAttribute("src")!));
    }

    /// <summary>
    /// Waiting for the "Not logged in" alert makes sure the licence state has loaded before the
    /// button is looked up.
    /// </summary>
    private static void OpenLicenceLogIn(IRenderedComponent<CaltaZa.Components.App> app)
    {
        app.WaitForAssertion(() => Assert.Contains("Not logged in", app.Find(".mud-alert").TextContent));
        // The page renders once more when its start finishes; a click on the render before is retried.
        app.WaitForAssertion(() => app.FindAll("button").Single(b => b.TextContent == "New authorization module").Click());
        // Returning only once the dialog's inputs exist lets callers index them straight away.
        app.WaitForElement(".mud-dialog input");
    }
}
