/*
 * Exercises the app shell end to end: logging in, choosing the language, the session guard and
 * log-out, the home page, switching servers, general settings, and how ApiService signs requests
 * and reports results. Most tests either start a server with StandIn.StartAsync and build a
 * context from a BrowserStorage, or call Open with that storage. The same storage object is then
 * read back through its Items dictionary to see what the app saved, such as serverlist, server_key
 * and server_port. Server-side effects are checked through server.State and server.Key.
 * SubmitLogin, ChangeKey and FreePort hold the input steps that several tests share.
 */
using System.Globalization;
using Bunit;
using CaltaZa.DTO;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace CaltaZa.Tests;

public class ShellTests
{

    /// <summary>
    /// The current address comes from the context's NavigationManager, which lets tests check which
    /// page the app moved to.
    /// </summary>
    private static string Uri(BunitContext context) => context.Services.GetRequiredService<NavigationManager>().Uri;

    /// <summary>
    /// The three inputs are the server IP, the port and the key, in that order. The method clicks
    /// "Enter system" and returns without waiting, so callers wait for the outcome themselves.
    /// </summary>
    private static IRenderedComponent<CaltaZa.Components.App> SubmitLogin(BunitContext context, int port, string key)
    {
        var app = context.RenderAt("/login");
        app.FindAll("input")[0].Change("127.0.0.1");
        app.FindAll("input")[1].Input(port.ToString());
        app.FindAll("input")[2].Change(key);
        app.Click("Enter system");
        return app;
    }

    [Fact]
    public async Task Login_WithRightKey_GoesHomeAndSavesServer()
    {
        await using var server = await StandIn.StartAsync();
        var storage = new BrowserStorage();
        await using var context = TestApp.Create(storage);

        var app = SubmitLogin(context, server.Port, server.Key);

        // A successful log-in adds the address and port to the saved serverlist entry.
        app.WaitForAssertion(() => Assert.Contains($"127.0.0.1:{server.Port}", storage.Items.GetValueOrDefault("serverlist") ?? ""));
        app.WaitForAssertion(() => Assert.EndsWith("/", Uri(context)));
        // Contains is used rather than Equal because the stored value is JSON text, so the key
        // arrives wrapped in quotes, as the equality check on "\"new-key\"" later in this file
        // shows.
        Assert.Contains(server.Key, storage.Items["server_key"]);
    }

    [Theory]
    [InlineData(true, "The server key is wrong.")]
    [InlineData(false, "refused")]
    public async Task Login_Refused_ShowsMessageAndStays(bool serverListens, string message)
    {
        await using var server = await StandIn.StartAsync();
        // With a listening server the wrong key is rejected by the server. With a free port
        // nothing answers, so the connection is refused.
        int port = serverListens ? server.Port : FreePort();
        await using var context = TestApp.Create(new BrowserStorage());

        var app = SubmitLogin(context, port, "wrong");

        app.WaitForAssertion(() => Assert.Contains(message, app.Markup));
        // A refused log-in leaves the address on /login.
        Assert.EndsWith("/login", Uri(context));
    }

    [Theory]
    [InlineData("zh-Hans", "系统登录", "进入系统")]
    [InlineData("zh-Hant", "系統登錄", "進入系統")]
    public async Task Language_ChosenChinese_ShowsLoginPageInIt(string culture, string title, string button)
    {
        // Both process-wide defaults are saved before the app can change them, so the finally
        // block can put them back.
        var (defaultCulture, defaultUICulture) = (CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture);
        try
        {
            var storage = new BrowserStorage();
            storage.Set("user_culture", culture);
            await using var context = TestApp.Create(storage);

            var app = context.RenderAt("/login");

            app.WaitForAssertion(() => Assert.Equal(title, app.Find("h4").TextContent));
            // The app bar repeats the page title in the chosen language.
            Assert.Equal(title, app.Find(".mud-appbar h6").TextContent);
            Assert.Contains(app.FindAll("button"), b => b.TextContent.Trim() == button);
        }
        finally
        {
            // The app sets the process-wide default culture; later tests expect English.
            (CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture) = (defaultCulture, defaultUICulture);
        }
    }

    [Fact]
    public async Task Guard_KeepsStoredSession_AndLogoutReturnsToLogin()
    {
        var storage = new BrowserStorage();
        // Open leaves a session in the given storage, so the guard lets "/" render instead of
        // sending the test to /login.
        var (server, context, app) = await Open("/", storage);
        await using var s = server; await using var c = context;

        app.WaitForAssertion(() => Assert.Contains($"127.0.0.1:{server.Port}", app.Markup));
        app.FindAll(".mud-nav-link").Single(a => a.TextContent.Contains("Logout")).Click();

        app.WaitForAssertion(() => Assert.EndsWith("/login", Uri(context)));
        // Logging out removes the stored key, which keeps the guard from restoring the session
        // later.
        Assert.False(storage.Items.ContainsKey("server_key"));
    }

    [Fact]
    public async Task Home_ShowsSysInfoAndTodaysProfit_AndRestartClearsUpdate()
    {
        var (server, context, app) = await Open("/");
        await using var s = server; await using var c = context;

        // The pattern accepts either of two balance lines from the server's system info.
        app.WaitForAssertion(() => Assert.Matches(@"(USDT: 24\.07|BTC: 0\.00)", app.Markup));
        Assert.Contains("Paper trading", app.Markup);
        app.FindAll("a").Single(a => a.TextContent.Contains("Restart for update")).Click();
        // The restart link asks for confirmation before the request is sent, and that request is
        // what clears the server's new-version flag.
        app.Confirm();
        app.WaitForAssertion(() => Assert.False(server.State.ServerHasNewVersion));
    }

    [Fact]
    public async Task Home_AfterServerKeyChange_LogsOutOn401()
    {
        var storage = new BrowserStorage();
        var (server, context, app) = await Open("/", storage);
        await using var s = server; await using var c = context;
        app.WaitForAssertion(() => Assert.Contains("Paper trading", app.Markup));

        // After the server's key changes, the next signed request the page makes is answered with
        // 401, which logs the app out.
        server.Key = "changed";

        app.WaitForAssertion(() => Assert.EndsWith("/login", Uri(context)));
        // A 401 log-out clears the stored key in the same way as the Logout link does.
        Assert.False(storage.Items.ContainsKey("server_key"));
    }

    [Fact]
    public async Task SwitchServer_ListsSavedServers_AndSwitches()
    {
        await using var server = await StandIn.StartAsync();
        var storage = new BrowserStorage();
        server.LogIn(storage);
        // One saved entry points at the running server with its real key.
        storage.Set("serverlist", $"[{{\"serverName\":\"Stand-in\",\"serverIP\":\"127.0.0.1\",\"serverPort\":{server.Port},\"serverKey\":\"{server.Key}\"}}]");
        // The current port and key are overwritten with other values, so the checks after Switch
        // only pass if switching wrote the entry's values back.
        storage.Set("server_port", 1);
        storage.Set("server_key", "old");
        await using var context = TestApp.Create(storage);

        var app = context.RenderAt("/switchserver");
        app.WaitForAssertion(() => Assert.Contains("Stand-in", app.Markup));
        app.Click("Switch");
        app.Confirm();

        app.WaitForAssertion(() => Assert.Equal(server.Port.ToString(), storage.Items["server_port"]));
        Assert.Contains(server.Key, storage.Items["server_key"]);
    }

    [Fact]
    public async Task SwitchServer_CoversThePageUntilTheLoginAnswers()
    {
        // A server that takes the connection and never answers, until it stops.
        var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        // Port 0 lets the system choose a free port. The listener accepts connections but nothing
        // reads from them or answers.
        silent.Start();
        var storage = new BrowserStorage();
        storage.Set("serverlist", $"[{{\"serverName\":\"Silent\",\"serverIP\":\"127.0.0.1\",\"serverPort\":{((System.Net.IPEndPoint)silent.LocalEndpoint).Port},\"serverKey\":\"k\"}}]");

        var (server, context, app) = await Open("/switchserver", storage);
        await using var s = server; await using var c = context;
        app.WaitForAssertion(() => Assert.Contains("Silent", app.Markup));
        app.Click("Switch");
        app.Confirm();

        // While the log-in request is pending, an overlay with "Loading..." covers the page.
        app.WaitForAssertion(() => Assert.Contains("Loading...", app.Find(".mud-overlay").TextContent));
        // Stopping the listener ends the pending connection, so the request fails and the page has
        // to report the error and remove the overlay.
        silent.Stop();
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll(".mud-snackbar")));
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".mud-overlay")));
    }

    [Fact]
    public async Task GeneralSettings_LoadsAndSavesMainConfig()
    {
        var (server, context, app) = await Open("/generalsettings");
        await using var s = server; await using var c = context;

        app.WaitForAssertion(() => Assert.Contains("Paper trading", app.Markup));
        Assert.Contains("English", app.Markup);
        // The second string select on the page is the run mode, and its ValueChanged callback is
        // invoked directly instead of through the list.
        var runMode = app.FindComponents<MudSelect<string>>()[1];
        await app.InvokeAsync(() => runMode.Instance.ValueChanged.InvokeAsync("production"));
        app.FindAll("button").First(b => b.TextContent.Contains("Save")).Click();

        // Saving sends the whole main config, so the server's WorkType changes and the page then
        // shows "Live trading".
        app.WaitForAssertion(() => Assert.Equal("production", server.State.MainConfig.WorkType));
        app.WaitForAssertion(() => Assert.Contains("Live trading", app.Markup));
    }

    [Fact]
    public async Task GeneralSettings_ChangesAdminKey_AndAppKeepsWorking()
    {
        var storage = new BrowserStorage();
        var (server, context, app) = await Open("/generalsettings", storage);
        await using var s = server; await using var c = context;
        // A serverlist entry holding the current key is needed so that the key change has a saved
        // entry to update.
        storage.Set("serverlist", $"[{{\"serverName\":\"s\",\"serverIP\":\"127.0.0.1\",\"serverPort\":{server.Port},\"serverKey\":\"{server.Key}\"}}]");
        app.WaitForAssertion(() => Assert.Contains("Paper trading", app.Markup));

        await ChangeKey(app, server.Key, "new-key", "new-key");

        app.WaitForAssertion(() => Assert.Equal("new-key", server.Key));
        app.WaitForAssertion(() => Assert.Contains("new-key", storage.Items["serverlist"]));
        // The stored current key is the new key as JSON text.
        Assert.Equal("\"new-key\"", storage.Items["server_key"]);
        app.WaitForAssertion(() => Assert.EndsWith("/", Uri(context)));
        // A second context built from the same storage acts as a reload. Its home page only
        // renders if the stored new key matches the server's.
        await using var reloaded = TestApp.Create(storage);
        var home = reloaded.RenderAt("/");
        home.WaitForAssertion(() => Assert.Contains("Paper trading", home.Markup));
    }

    [Theory]
    [InlineData("wrong-old", "n", "n", "The old server key is wrong.")]
    [InlineData(null, "n", "m", "Passwords do not match")]
    public async Task GeneralSettings_KeyChangeRefused_ShowsMessage(string? oldKey, string newKey, string confirm, string message)
    {
        // A null old key in the inline data means the server's real key is typed, so only the
        // mismatched confirmation can cause the refusal.
        var (server, context, app) = await Open("/generalsettings");
        await using var s = server; await using var c = context;
        string key = server.Key;
        app.WaitForAssertion(() => Assert.Contains("Paper trading", app.Markup));

        await ChangeKey(app, oldKey ?? key, newKey, confirm);

        app.WaitForAssertion(() => Assert.Contains(message, app.Markup));
        // In both refused cases the server keeps its original key.
        Assert.Equal(key, server.Key);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Signature_WithWrongKey_Is401AndLogsOut(bool rightKey)
    {
        await using var server = await StandIn.StartAsync();
        await using var context = TestApp.Create(new BrowserStorage());
        var auth = context.Services.GetRequiredService<AuthService>();
        // CheckAuth sets the address, port and key directly, without going through the log-in
        // page.
        auth.CheckAuth("127.0.0.1", server.Port, rightKey ? server.Key : "wrong");

        var reply = await context.Services.GetRequiredService<ApiService>().GetAsync<MainConfig>("/api/GetMainConfig");

        // With the wrong key the signed request fails with HTTP 401, and the service also drops
        // its authenticated state.
        Assert.Equal(rightKey, reply.Success);
        Assert.Equal(rightKey ? 200 : 401, reply.HttpCode);
        Assert.Equal(rightKey, auth.IsAuthenticated);
    }

    [Theory]
    [InlineData("/api/IndicatorDelete", "GID=none", "No such indicator.")]
    [InlineData("/api/NoSuchCall", "", "Not found: /api/NoSuchCall")]
    public async Task ApiService_HandsServerMessageToCaller(string endpoint, string query, string message)
    {
        await using var server = await StandIn.StartAsync();
        await using var context = TestApp.Create(new BrowserStorage());
        context.Services.GetRequiredService<AuthService>().CheckAuth("127.0.0.1", server.Port, server.Key);

        // An unknown endpoint and a failing known call both come back with Success false and the
        // server's message unchanged.
        var reply = await context.Services.GetRequiredService<ApiService>().GetAsync<string>(endpoint, query);

        Assert.False(reply.Success);
        Assert.Equal(message, reply.Message);
    }

    /// <summary>
    /// The page's three password inputs are the old key, the new key and its confirmation, in that
    /// order.
    /// </summary>
    private static async Task ChangeKey(IRenderedComponent<CaltaZa.Components.App> app, string oldKey, string newKey, string confirm)
    {
        app.FindAll("input[type=password]")[0].Change(oldKey);
        app.FindAll("input[type=password]")[1].Change(newKey);
        app.FindAll("input[type=password]")[2].Change(confirm);
        // The last Save button is taken because the page also has an earlier Save that stores the
        // main config.
        await app.InvokeAsync(() => app.FindAll("button").Last(b => b.TextContent.Contains("Save")).Click());
    }

    private static int FreePort()
    {
        // Binding port 0 makes the system pick a free port. Reading it and stopping the listener
        // leaves a port that nothing listens on, so a later connection is refused.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
