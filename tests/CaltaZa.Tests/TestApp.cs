using Bunit;
using CaltaZa.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using MudBlazor;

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
    /// Starts the server stand-in (its state first changed by <paramref name="seed"/>), logs in
    /// as the login page does and starts the app at the given path; the page's JavaScript is
    /// <paramref name="storage"/>, a new <see cref="BrowserStorage"/> if none is given.
    /// </summary>
    public static async Task<(StandIn Server, BunitContext Context, IRenderedComponent<App> App)> Open(string path, BrowserStorage? storage = null, Action<Server.ServerState>? seed = null)
    {
        var server = await StandIn.StartAsync();
        seed?.Invoke(server.State);
        storage ??= new BrowserStorage();
        server.LogIn(storage);
        var context = Create(storage);
        return (server, context, context.RenderAt(path));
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

    /// <summary>
    /// Clicks the button, link or menu item with this text (or title): an open dialog's before
    /// the page's (in its open popovers and menus, then its main content; not the navigation's).
    /// </summary>
    public static void Click(this IRenderedComponent<App> app, string text) => app.Act(() =>
        app.FindAll(".mud-dialog button").Reverse().Concat(app.FindAll(".mud-popover-open button, .mud-menu-item, .mud-main-content button, .mud-main-content a"))
            .First(b => b.TextContent.Trim().Equals(text, StringComparison.OrdinalIgnoreCase) || b.GetAttribute("title") == text).Click());

    public static void Confirm(this IRenderedComponent<App> app) => app.Click("Confirm");

    /// <summary>
    /// Opens the page's toolbar menu and clicks one of its items.
    /// </summary>
    public static void Menu(this IRenderedComponent<App> app, string item)
    {
        app.Act(() => app.FindAll(".mud-main-content .mud-toolbar button[aria-haspopup=menu]").Last().Click());
        app.Click(item);
    }

    /// <summary>
    /// Opens the select with this label (an open dialog's before the page's) and clicks the item
    /// whose value is <paramref name="item"/>, or else whose text holds it.
    /// </summary>
    public static void Pick<T>(this IRenderedComponent<App> app, string label, T item)
    {
        app.Act(() => app.FindAll(".mud-dialog .mud-select").Concat(app.FindAll(".mud-select"))
            .First(s => s.QuerySelector("label")?.TextContent.Contains(label) == true).QuerySelector(".mud-input-control")!.MouseDown());
        app.Act(() =>
        {
            // Only the open list's items render their text.
            var text = app.FindComponents<MudSelectItem<T>>().Where(i => Equals(i.Instance.Value, item)).Select(i => string.Concat(i.Nodes.Select(n => n.TextContent)).Trim()).FirstOrDefault(t => t != "");
            app.FindAll(".mud-popover-open .mud-list-item").First(e => text != null ? e.TextContent.Trim() == text : item is string s && e.TextContent.Contains(s)).Click();
        });
    }

    /// <summary>
    /// Fills the field with this label (an open dialog's before the page's): a text goes in as
    /// the browser sends it (input for fields marked Immediate, else change), a number through
    /// the numeric field's ValueChanged.
    /// </summary>
    public static void Set<T>(this IRenderedComponent<App> app, string label, T value) where T : notnull => app.Act(() =>
    {
        if (value is not string)
        {
            _ = app.FindComponents<MudNumericField<T>>().First(f => f.Instance.Label?.StartsWith(label) == true).Instance.ValueChanged.InvokeAsync(value);
            return;
        }
        var input = app.FindAll(".mud-dialog .mud-input-control").Concat(app.FindAll(".mud-input-control"))
            .First(c => c.QuerySelector("label")?.TextContent.Trim().TrimEnd('*').StartsWith(label) == true).QuerySelector("input")!;
        try { input.Change(value); } catch (MissingEventHandlerException) { input.Input(value); }
    });
}
