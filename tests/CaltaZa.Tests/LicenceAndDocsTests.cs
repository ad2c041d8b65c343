using System.Reflection;
using Bunit;
using CaltaZa.Components.Pages;
using Microsoft.JSInterop;

namespace CaltaZa.Tests;

/// <summary>
/// Licence activations and their log-in dialog, the developer docs, AI integration and the terms.
/// </summary>
public class LicenceAndDocsTests
{
    private const string Refused = "The licence service is not available on this server.";

    [Fact]
    public async Task ActivationList_ShowsTheServersLicenceState()
    {
        await using var server = await StandIn.StartAsync();
        var storage = new BrowserStorage();
        server.LogIn(storage);
        await using var context = TestApp.Create(storage);

        var app = context.RenderAt("/activationlist");

        app.WaitForAssertion(() => Assert.Contains("Authorized account: Not logged in", app.Find(".mud-alert").TextContent));
        Assert.True(app.Find(".mud-alert a").HasAttribute("hidden"));
        Assert.Contains("No records", app.Find("table").TextContent);
    }

    [Theory]
    [InlineData("Get code")]
    [InlineData("Enable module")]
    public async Task LicenceLogIn_SendCodeAndVerify_AreRefused(string button)
    {
        await using var server = await StandIn.StartAsync();
        var storage = new BrowserStorage();
        server.LogIn(storage);
        await using var context = TestApp.Create(storage);
        var app = OpenLicenceLogIn(context);

        app.FindAll(".mud-dialog input")[0].Change("user@example.com");
        app.FindAll(".mud-dialog input")[1].Input("123456");
        app.Find(".mud-dialog .mud-select .mud-input-control").MouseDown();
        app.FindAll(".mud-list-item").First(i => i.TextContent.Contains("Crypto spot")).Click();
        app.FindAll(".mud-dialog button").Single(b => b.TextContent == button).Click();

        app.WaitForAssertion(() => Assert.Contains(Refused, app.Find(".mud-snackbar").TextContent));
        Assert.Contains(app.FindAll(".mud-dialog button"), b => b.TextContent == "Get code");
    }

    [Theory]
    [InlineData("", "123456")]
    [InlineData("user@example.com", "")]
    public async Task LicenceLogIn_WithEmptyAccountOrCode_IsCaughtByTheDialog(string account, string code)
    {
        await using var server = await StandIn.StartAsync();
        var storage = new BrowserStorage();
        server.LogIn(storage);
        await using var context = TestApp.Create(storage);
        var app = OpenLicenceLogIn(context);

        app.FindAll(".mud-dialog input")[0].Change(account);
        app.FindAll(".mud-dialog input")[1].Input(code);
        app.FindAll(".mud-dialog button").Single(b => b.TextContent == "Enable module").Click();

        app.WaitForAssertion(() => Assert.Contains(code == "" ? "Enter verification code" : "Required", app.Find(".mud-dialog .mud-input-error").TextContent));
        Assert.Empty(app.FindAll(".mud-snackbar"));
    }

    [Fact]
    public async Task LicenceLogIn_GetCodeWithUntouchedAccount_IsCaughtByTheDialog()
    {
        await using var server = await StandIn.StartAsync();
        var storage = new BrowserStorage();
        server.LogIn(storage);
        await using var context = TestApp.Create(storage);
        var app = OpenLicenceLogIn(context);

        app.FindAll(".mud-dialog button").Single(b => b.TextContent == "Get code").Click();

        app.WaitForAssertion(() => Assert.Contains("Required", app.Find(".mud-dialog .mud-input-error").TextContent));
        Assert.Empty(app.FindAll(".mud-snackbar"));
    }

    [Theory]
    [InlineData(false, "Logout of account on the server")]
    [InlineData(true, "Confirm to remove module")]
    public async Task LicenceLogOutAndModuleRemoval_AreRefused(bool removeModule, string question)
    {
        await using var server = await StandIn.StartAsync();
        var storage = new BrowserStorage();
        server.LogIn(storage);
        await using var context = TestApp.Create(storage);
        var app = context.RenderAt("/activationlist");
        app.WaitForAssertion(() => Assert.Contains("Not logged in", app.Find(".mud-alert").TextContent));

        if (removeModule)
        {
            // The stand-in holds no module, so no row offers its button: the page's handler is called as the button calls it.
            var page = app.FindComponent<ActivationList>().Instance;
            _ = app.InvokeAsync(() => (Task)typeof(ActivationList).GetMethod("RemoveAuthItem", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(page, ["garrovel_spot"])!);
        }
        else
        {
            // The page renders once more when its start finishes; a click on the render before is retried.
            app.WaitForAssertion(() => app.Find(".mud-alert a").Click());
        }
        app.WaitForAssertion(() => Assert.Contains(question, app.Find(".mud-dialog").TextContent));
        app.FindAll(".mud-dialog button").Single(b => b.TextContent == "Confirm").Click();

        app.WaitForAssertion(() => Assert.Contains(Refused, app.Find(".mud-snackbar").TextContent));
    }

    [Theory]
    [InlineData("en-US", "What this client is")]
    [InlineData("zh-Hans", "本客户端是什么")]
    [InlineData("zh-Hant", "本用戶端是什麼")]
    public async Task DevDocs_ShowTheMarkdownOfTheCurrentLanguage(string culture, string heading)
    {
        await using var server = await StandIn.StartAsync();
        var storage = new BrowserStorage();
        server.LogIn(storage);
        storage.Set("user_culture", culture);
        await using var context = TestApp.Create(storage);
        context.Services.AddSingleton<IJSRuntime>(new PageScripts(storage));

        var app = context.RenderAt("/cryptodevdocs");

        app.WaitForAssertion(() => Assert.Equal(heading, app.Find(".mud-markdown-body h2").TextContent));
    }

    [Fact]
    public async Task DevDocs_FailedRead_ShowsTheErrorInsteadOfTheSpinner()
    {
        await using var server = await StandIn.StartAsync();
        var storage = new BrowserStorage();
        server.LogIn(storage);
        await using var context = TestApp.Create(storage);
        context.Services.AddSingleton<IJSRuntime>(new PageScripts(storage, Path.Combine(PageScripts.WebRoot, "missing")));

        var app = context.RenderAt("/cryptodevdocs");

        app.WaitForAssertion(() => Assert.StartsWith("error: ", app.Find(".mud-markdown-body").TextContent));
        Assert.DoesNotContain("loading...", app.Markup);
    }

    [Fact]
    public async Task AiIntegration_ShowsItsPage()
    {
        await using var server = await StandIn.StartAsync();
        var storage = new BrowserStorage();
        server.LogIn(storage);
        await using var context = TestApp.Create(storage);

        var app = context.RenderAt("/aiintegration");

        app.WaitForAssertion(() => Assert.Equal("coming soon", app.Find("h3").TextContent));
    }

    [Theory]
    [InlineData("en-US", "agreement_en_us.pdf")]
    [InlineData("zh-Hans", "agreement_zh_hans.pdf")]
    [InlineData("zh-Hant", "agreement_zh_hant.pdf")]
    public async Task Terms_ShowTheAgreementOfTheCurrentLanguage(string culture, string file)
    {
        await using var server = await StandIn.StartAsync();
        var storage = new BrowserStorage();
        server.LogIn(storage);
        storage.Set("user_culture", culture);
        await using var context = TestApp.Create(storage);

        var app = context.RenderAt("/termsofservice");

        app.WaitForAssertion(() => Assert.Equal("_content/CaltaZa/docs/" + file, app.Find("iframe").GetAttribute("src")));
        Assert.True(File.Exists(Path.Combine(PageScripts.WebRoot, "docs", file)));
    }

    private static IRenderedComponent<CaltaZa.Components.App> OpenLicenceLogIn(BunitContext context)
    {
        var app = context.RenderAt("/activationlist");
        app.WaitForAssertion(() => Assert.Contains("Not logged in", app.Find(".mud-alert").TextContent));
        // The page renders once more when its start finishes; a click on the render before is retried.
        app.WaitForAssertion(() => app.FindAll("button").Single(b => b.TextContent == "New authorization module").Click());
        app.WaitForElement(".mud-dialog input");
        return app;
    }

    /// <summary>
    /// The host page's <c>fileHelper.readTextFile</c>: reads the file CaltaZa serves under
    /// <c>_content/CaltaZa/</c> (or under another root, to make the read fail); every other call
    /// goes to <see cref="BrowserStorage"/>.
    /// </summary>
    private sealed class PageScripts(BrowserStorage storage, string? webRoot = null) : IJSRuntime
    {
        public static readonly string WebRoot = Path.Combine(FindRoot(AppContext.BaseDirectory), "001_CaltaZa", "src", "wwwroot");

        private static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "IxdeTo.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir)!);

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => InvokeAsync<TValue>(identifier, CancellationToken.None, args);

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
        {
            if (identifier != "fileHelper.readTextFile")
            {
                return storage.InvokeAsync<TValue>(identifier, cancellationToken, args);
            }
            var path = ((string)args![0]!).Split("_content/CaltaZa/")[1];
            return ValueTask.FromResult((TValue)(object)File.ReadAllText(Path.Combine(webRoot ?? WebRoot, path)));
        }
    }
}
