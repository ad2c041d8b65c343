using Bunit;
using Microsoft.JSInterop;

namespace CaltaZa.Tests;

/// <summary>
/// Licence activations and their log-in dialog, the developer docs, AI integration and the terms.
/// </summary>
public class LicenceAndDocsTests
{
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

    /// <summary>
    /// The host page's <c>fileHelper.readTextFile</c>: reads the file CaltaZa serves under
    /// <c>_content/CaltaZa/</c>; every other call goes to <see cref="BrowserStorage"/>.
    /// </summary>
    private sealed class PageScripts(BrowserStorage storage) : IJSRuntime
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
            return ValueTask.FromResult((TValue)(object)File.ReadAllText(Path.Combine(WebRoot, path)));
        }
    }
}
