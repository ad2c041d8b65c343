// The start of the app on this machine, where MAUI has no platform head: it does the MAUI
// platform's part and no more. It builds the app with IxdeTo.MauiProgram.CreateMauiApp(), creates
// IxdeTo.MainPage, and shows that page's BlazorWebView, with the app's own services, in a page
// that a browser opens at the configured address ("Urls" in appsettings.json or --urls). The
// browser is the web view: its messages travel over a WebSocket (see SocketWebViewManager).
using IxdeTo;
using MauiHost;
using Microsoft.AspNetCore.Components.WebView.Maui;

var mauiApp = MauiProgram.CreateMauiApp();
var webView = new MainPage().FindByName<BlazorWebView>("blazorWebView");

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, EnvironmentName = Environments.Development });
builder.WebHost.UseStaticWebAssets();
var app = builder.Build();
app.UseWebSockets();

// As the platform's web view does: the host page's folder is the content root.
var hostPage = webView.HostPage ?? "wwwroot/index.html";
var hostPageFile = Path.GetFileName(hostPage);
var files = app.Environment.WebRootFileProvider;

app.Map(SocketWebViewManager.SocketPath, async context =>
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        return;
    }
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    var manager = new SocketWebViewManager(mauiApp.Services, BaseUri(context), files, hostPageFile, socket);
    await manager.RunAsync(webView.RootComponents, context.RequestAborted);
    // Not awaited: components that call the page's scripts while they close would wait for a
    // page that has gone.
    _ = manager.DisposeAsync().AsTask();
});

app.MapFallback("{*path}", async context =>
{
    await using var manager = new SocketWebViewManager(mauiApp.Services, BaseUri(context), files, hostPageFile, null);
    await manager.ServeAsync(context);
});

app.Run();

static Uri BaseUri(HttpContext context) => new($"{context.Request.Scheme}://{context.Request.Host}/");
