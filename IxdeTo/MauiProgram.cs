/*
 * Builds the MAUI app by registering the App class and a font, wiring services for dependency
 * injection, and storing the running platform in a static client type before building the host.
 * Most services are singletons, while the layout and file download services are scoped. The client
 * type is set before Build is called, so it is in place once the app exists.
 */
using CaltaZa.Services;
using IxdeTo.Services;
using CaltaZa.DataProcess;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Hosting;
using MudBlazor;
using MudBlazor.Services;
using MudBlazor.Translations;
using Blazored.LocalStorage;

namespace IxdeTo;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder(true);
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                // The alias OpenSansRegular is the name XAML uses to refer to this font file.
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            });

        builder.Services.AddSingleton<ApiService>();
        builder.Services.AddSingleton<DataService>();
        builder.Services.AddSingleton<AuthService>();
        // Registers the Blazor web view host that renders Razor components inside the native page.
        builder.Services.AddMauiBlazorWebView();
        builder.Services.AddLocalization();
        builder.Services.AddMudServices();
        builder.Services.AddMudTranslations();
        builder.Services.AddBlazoredLocalStorage();
        builder.Services.AddMudMarkdownServices();
        
        // 注册应用程序状态服务
        builder.Services.AddSingleton<AppState>();
        // 注册布局服务
        builder.Services.AddScoped<LayoutService>();
        // 注册文件下载服务
        builder.Services.AddScoped<FileDownloadService>();
        // 注册首选项服务
        builder.Services.AddSingleton<IPreferenceService, MauiPreferenceService>();

        // 设置客户端类型
        if (DeviceInfo.Current.Platform == DevicePlatform.Android)
        {
            // ClientType is static, so this value is process-wide and shared by every use of
            // BaseProcess.
            BaseProcess.ClientType = "android";
        }
        else if(DeviceInfo.Current.Platform == DevicePlatform.WinUI)
        {
            BaseProcess.ClientType = "win";
        }
        else if(DeviceInfo.Current.Platform == DevicePlatform.MacCatalyst)
        {
            BaseProcess.ClientType = "mac";
        }
        else if(DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            BaseProcess.ClientType = "ios";
        }
        else
        {
            // Any platform not matched above is reported as android, the same value as the first
            // branch.
            BaseProcess.ClientType = "android";
        }

        return builder.Build();
    }
}
