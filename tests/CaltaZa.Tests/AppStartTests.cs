using Bunit;
using CaltaZa.Components;
using Microsoft.AspNetCore.Components;

namespace CaltaZa.Tests;

public class AppStartTests
{
    [Fact]
    public async Task App_WithoutStoredServer_ShowsLoginPage()
    {
        await using var context = TestApp.Create(new BrowserStorage());

        var app = context.RenderAt("/");

        app.WaitForAssertion(() => Assert.Contains("Enter system", app.Markup));
        Assert.EndsWith("/login", context.Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task Guard_WithStoredServer_ShowsPage_AndLogoutReturnsToLogin()
    {
        var storage = new BrowserStorage();
        storage.Set("server_ip", "127.0.0.1");
        storage.Set("server_port", 1);
        storage.Set("server_key", "key");
        await using var context = TestApp.Create(storage);
        var nav = context.Services.GetRequiredService<NavigationManager>();

        var app = context.RenderAt("/switchserver");

        app.WaitForAssertion(() => Assert.Contains("mud-table", app.Markup));
        Assert.EndsWith("/switchserver", nav.Uri);

        await app.InvokeAsync(() => context.Services.GetRequiredService<AuthService>().Logout());

        app.WaitForAssertion(() => Assert.EndsWith("/login", nav.Uri));
        Assert.False(storage.Items.ContainsKey("server_key"));
    }

    [Theory]
    [InlineData("127.0.0.1", 1820, "", false)]
    [InlineData("", 1820, "key", false)]
    [InlineData("127.0.0.1", 0, "key", false)]
    [InlineData("127.0.0.1", 1820, "key", true)]
    public void CheckAuth_NeedsAddressPortAndKey(string ip, int port, string key, bool authenticated)
    {
        var auth = new AuthService(null!, null!);

        auth.CheckAuth(ip, port, key);

        Assert.Equal(authenticated, auth.IsAuthenticated);
        Assert.Equal(authenticated ? key : "", auth.ServerKey);
    }
}
