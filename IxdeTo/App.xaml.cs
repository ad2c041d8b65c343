/*
 * Configures the app at startup: the constructor loads its XAML and redirects WebView2 user data
 * into the app data directory, then CreateWindow wraps MainPage in a titled window.
 */
using System;
using System.IO;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;


namespace IxdeTo;

public partial class App : global::Microsoft.Maui.Controls.Application
{
    public App()
    {
        this.InitializeComponent();
        this.ConfigureWebViewDataFolder();
    }

    protected override global::Microsoft.Maui.Controls.Window CreateWindow(global::Microsoft.Maui.IActivationState? activationState)
    {
        var window = new Window(new MainPage());

        var title = Microsoft.Maui.ApplicationModel.AppInfo.Current.Name;

        // A null or empty app name falls back to a fixed name, which both the window and its title
        // bar then use.
        if (string.IsNullOrEmpty(title))
            title = "TALLETOR Deluxe";

        window.Title = title;
        window.TitleBar = new global::Microsoft.Maui.Controls.TitleBar
        {
            Title = title,
        };

        return window;
    }

    private void ConfigureWebViewDataFolder()
    {
        var dataFolder = Path.Combine(FileSystem.AppDataDirectory, "WebView2");
        Environment.SetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER", dataFolder);
    }
}
