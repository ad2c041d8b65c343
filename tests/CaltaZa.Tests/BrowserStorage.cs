using System.Text;
using System.Text.Json;
using Microsoft.JSInterop;
using MudBlazor;

namespace CaltaZa.Tests;

/// <summary>
/// The page's JavaScript as the components see it in a test: localStorage kept in memory, every
/// other call answered with nothing.
/// </summary>
public class BrowserStorage : IJSRuntime
{
    public Dictionary<string, string> Items { get; } = new();

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    public virtual ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
    {
        object? result = null;
        switch (identifier)
        {
            case "localStorage.getItem":
                result = Items.GetValueOrDefault((string)args![0]!);
                break;
            case "localStorage.setItem":
                Items[(string)args![0]!] = (string)args[1]!;
                break;
            case "localStorage.removeItem":
                Items.Remove((string)args![0]!);
                break;
        }
        return ValueTask.FromResult(result is null ? default! : (TValue)result);
    }

    public void Set<T>(string key, T value) => Items[key] = JsonSerializer.Serialize(value);
}

/// <summary>
/// The browser as a desktop window, so the pages show their wide layout, with a viewport that
/// tells a virtualized list that its first rows are in view; it keeps every call it gets.
/// </summary>
public sealed class WideScreen : BrowserStorage
{
    public List<(string Identifier, object?[] Args)> Calls { get; } = [];

    public override ValueTask<T> InvokeAsync<T>(string identifier, CancellationToken cancellationToken, object?[]? args)
    {
        lock (Calls) Calls.Add((identifier, args ?? []));
        if (identifier == "mudResizeListener.getBrowserWindowSize")
            return ValueTask.FromResult((T)(object)new BrowserWindowSize { Width = 1400, Height = 900 });
        if (identifier == "Blazor._internal.Virtualize.init" && args?[0] is { } reference)
        {
            // Called from the list's render, on the renderer's context: the rows come in after it.
            var list = reference.GetType().GetProperty("Value")!.GetValue(reference)!;
            var visible = list.GetType().GetMethod("OnSpacerBeforeVisible")!;
            SynchronizationContext.Current!.Post(_ => visible.Invoke(list, [0f, 0f, 900f]), null);
        }
        return base.InvokeAsync<T>(identifier, cancellationToken, args);
    }
}

/// <summary>
/// Keeps the text of the last file the page hands the browser to download.
/// </summary>
public sealed class Downloads : BrowserStorage
{
    public string? File;

    public override ValueTask<T> InvokeAsync<T>(string id, CancellationToken token, object?[]? args)
    {
        if (id == "downloadFileFromBase64")
            File = Encoding.UTF8.GetString(Convert.FromBase64String((string)args![2]!));
        return base.InvokeAsync<T>(id, token, args);
    }
}

/// <summary>
/// The host page's <c>fileHelper.readTextFile</c>: reads the file CaltaZa serves under
/// <c>_content/CaltaZa/</c> (or under another root, to make the read fail).
/// </summary>
public sealed class PageScripts(string? webRoot = null) : BrowserStorage
{
    public static readonly string WebRoot = Path.Combine(FindRoot(AppContext.BaseDirectory), "CaltaZa", "wwwroot");

    private static string FindRoot(string dir) => System.IO.File.Exists(Path.Combine(dir, "IxdeTo.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir)!);

    /// <summary>The text served at a URL under <c>_content/CaltaZa/</c>.</summary>
    public static string Read(string url, string? webRoot = null) => System.IO.File.ReadAllText(Path.Combine(webRoot ?? WebRoot, url.Split("_content/CaltaZa/")[1]));

    public override ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) =>
        identifier == "fileHelper.readTextFile"
            ? ValueTask.FromResult((TValue)(object)Read((string)args![0]!, webRoot))
            : base.InvokeAsync<TValue>(identifier, cancellationToken, args);
}
