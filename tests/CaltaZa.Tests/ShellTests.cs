using Bunit;
using Microsoft.AspNetCore.Components;

namespace CaltaZa.Tests;

public class ShellTests
{
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Signature_WithWrongKey_IsRefused(bool rightKey)
    {
        await using var server = await StandIn.StartAsync();
        var storage = new BrowserStorage();
        await using var context = TestApp.Create(storage);
        var auth = context.Services.GetRequiredService<AuthService>();
        string? message = null;
        Action<string, int, string, bool, string> onLogin = (_, _, _, _, m) => message = m;
        auth.OnLogin += onLogin;

        var ok = await auth.Login("127.0.0.1", server.Port, rightKey ? server.Key : "wrong");

        auth.OnLogin -= onLogin;
        Assert.Equal(rightKey, ok);
        Assert.Equal(rightKey ? "" : "The server key is wrong.", message);
    }
}
