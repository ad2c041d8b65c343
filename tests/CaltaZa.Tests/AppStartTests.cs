/*
 * Checks start-up with empty browser storage, which lands on the login page, and checks that
 * authentication needs a non-empty key.
 */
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

    [Theory]
    [InlineData("127.0.0.1", 1820, "", false)]
    [InlineData("127.0.0.1", 1820, "key", true)]
    public void CheckAuth_NeedsAddressPortAndKey(string ip, int port, string key, bool authenticated)
    {
        // Both constructor arguments are null. An empty key must leave the service unauthenticated
        // with ServerKey empty, and a given key must be kept as given.
        var auth = new AuthService(null!, null!);

        auth.CheckAuth(ip, port, key);

        Assert.Equal(authenticated, auth.IsAuthenticated);
        Assert.Equal(authenticated ? key : "", auth.ServerKey);
    }
}
