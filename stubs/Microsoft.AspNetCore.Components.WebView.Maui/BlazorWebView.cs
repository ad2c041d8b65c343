// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package, which is not served
// here: the members the app's XAML and MauiProgram use. BlazorWebView only holds what the page
// declares (host page, start path, root components); the program that shows the page
// (stubs/MauiHost) reads it and runs the web view itself.
using System.Collections.ObjectModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public class BlazorWebView : View
    {
        public string? HostPage { get; set; }

        public string StartPath { get; set; } = "/";

        public ObservableCollection<RootComponent> RootComponents { get; } = new();
    }

    public class RootComponent
    {
        public string? Selector { get; set; }

        public Type? ComponentType { get; set; }
    }

    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            return services.AddBlazorWebView();
        }
    }
}
