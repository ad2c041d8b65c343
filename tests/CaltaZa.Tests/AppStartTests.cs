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
}
