using System.Text.Json;
using Microsoft.JSInterop;

namespace CaltaZa.Tests;

/// <summary>
/// The page's JavaScript as the components see it in a test: localStorage kept in memory, every
/// other call answered with nothing.
/// </summary>
public sealed class BrowserStorage : IJSRuntime
{
    public Dictionary<string, string> Items { get; } = new();

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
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
