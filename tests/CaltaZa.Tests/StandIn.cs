using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Server;

namespace CaltaZa.Tests;

/// <summary>
/// The server stand-in, run in-process on a free loopback port with a key chosen at run time and
/// fresh seeded state.
/// </summary>
public sealed class StandIn : IAsyncDisposable
{
    private readonly WebApplication _app;

    private StandIn(WebApplication app, int port)
    {
        _app = app;
        Port = port;
    }

    public int Port { get; }
    public ServerState State => _app.Services.GetRequiredService<ServerState>();
    public string Key
    {
        get => State.Key;
        set => State.Key = value;
    }

    public static async Task<StandIn> StartAsync()
    {
        var app = ServerApp.Create(["--urls=http://127.0.0.1:0", "--AdminKey=" + Guid.NewGuid().ToString("N")]);
        await app.StartAsync();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return new StandIn(app, new Uri(address).Port);
    }

    /// <summary>
    /// Stores the session as the login page does.
    /// </summary>
    public void LogIn(BrowserStorage storage)
    {
        storage.Set("server_ip", "127.0.0.1");
        storage.Set("server_port", Port);
        storage.Set("server_key", Key);
    }

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
