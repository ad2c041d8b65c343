using Bunit;
using CaltaZa.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace CaltaZa.Tests;

/// <summary>
/// The app's own services, built by MauiProgram, behind a bUnit context whose browser is
/// <see cref="BrowserStorage"/>. The services that talk to the page's JavaScript are made per
/// context, as the web view makes them per page; everything else comes from MauiProgram.
/// </summary>
public static class TestApp
{
    private static readonly Lazy<IServiceProvider> MauiServices = new(() => IxdeTo.MauiProgram.CreateMauiApp().Services);

    public static BunitContext Create(BrowserStorage storage)
    {
        // Pages wait on the in-process server: give them the time a loaded machine needs.
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        var context = new BunitContext();
        context.Services.AddSingleton<IJSRuntime>(storage);
        context.Services.AddBlazoredLocalStorage();
        context.Services.AddMudServices();
        context.Services.AddLocalization();
        context.Services.AddScoped<LayoutService>();
        context.Services.AddScoped<FileDownloadService>();
        context.Services.AddFallbackServiceProvider(MauiServices.Value);
        return context;
    }

    /// <summary>
    /// Starts the app as the web view does, at the given path.
    /// </summary>
    public static IRenderedComponent<App> RenderAt(this BunitContext context, string path)
    {
        context.Services.GetRequiredService<NavigationManager>().NavigateTo(path);
        return context.Render<App>();
    }

    /// <summary>
    /// Finds and acts in one dispatch, retried until the element is there (the pages re-render as
    /// their requests come back).
    /// </summary>
    public static void Act(this IRenderedComponent<App> app, Action act)
    {
        for (var end = DateTime.Now + BunitContext.DefaultWaitTimeout; ; Thread.Sleep(50))
        {
            try { app.InvokeAsync(act).GetAwaiter().GetResult(); return; }
            catch (Exception e) when (DateTime.Now < end && e is InvalidOperationException or ElementNotFoundException or Bunit.Rendering.UnknownEventHandlerIdException or NullReferenceException) { }
        }
    }
}
