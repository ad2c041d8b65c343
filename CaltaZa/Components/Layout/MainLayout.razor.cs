/*
 * Shows the page frame only after the stored connection passes AuthService's check. On init it
 * publishes its snackbar for ApiService and subscribes to layout, loading and logout events. After
 * the first render it reads the stored address, port and key, then either sends the user to login
 * or applies the stored theme. Logout deletes the stored key; Dispose drops every subscription.
 */
using CaltaZa.Enums;
using Microsoft.AspNetCore.Components;

namespace CaltaZa.Components.Layout
{
    public partial class MainLayout
    {
        /// <summary>
        /// The snackbar of the layout on screen; the singleton ApiService shows its errors here.
        /// </summary>
        public static ISnackbar? GlobalSnackbar { get; private set; }

        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private NavigationManager Nav { get; set; } = null!;
        [Inject] private AuthService AuthService { get; set; } = null!;
        [Inject] private LayoutService LayoutService { get; set; } = null!;
        [Inject] private AppState State { get; set; } = null!;
        [Inject] private ILocalStorageService LocalStorage { get; set; } = null!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

        private MudThemeProvider? _themeProvider;
        private ThemeMode _themeMode = ThemeMode.Light;
        private bool _isDarkMode;
        private bool _drawerOpen = true;
        private bool _authChecked;

        protected override void OnInitialized()
        {
            // Static, so the layout initialized last is the one whose snackbar shows ApiService
            // errors.
            GlobalSnackbar = Snackbar;
            LayoutService.OnStateChanged += Refresh;
            State.OnLoadingChanged += Refresh;
            AuthService.OnLogout += OnLogout;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender) return;

            // The guard: a page is shown only after the stored connection has been checked.
            var ip = await LocalStorage.GetItemAsync<string>("server_ip");
            var port = await LocalStorage.GetItemAsync<int?>("server_port");
            var key = await LocalStorage.GetItemAsync<string>("server_key");
            // Missing stored values reach CheckAuth as "" and 0.
            AuthService.CheckAuth(ip ?? "", port ?? 0, key ?? "");
            if (!AuthService.IsAuthenticated)
            {
                Nav.NavigateTo("/login");
                return;
            }

            // With no stored mode, GetValueOrDefault gives Light, the enum's first value.
            await SetThemeMode((await LocalStorage.GetItemAsync<ThemeMode?>("user_theme_mode")).GetValueOrDefault());
            _authChecked = true;
            StateHasChanged();
        }

        private async Task SetThemeMode(ThemeMode mode)
        {
            _themeMode = mode;
            // System follows the browser only once the theme provider is bound; before that it
            // counts as light.
            _isDarkMode = mode == ThemeMode.Dark || (mode == ThemeMode.System && _themeProvider != null && await _themeProvider.GetSystemDarkModeAsync());
            State.IsDarkMode = _isDarkMode;
            await LocalStorage.SetItemAsync("user_theme_mode", mode);
        }

        private async void OnLogout()
        {
            await LocalStorage.RemoveItemAsync("server_key");
            // The event may be raised outside the renderer's context, so navigation goes through
            // InvokeAsync.
            await InvokeAsync(() => Nav.NavigateTo("/login"));
        }

        private void Refresh() => InvokeAsync(StateHasChanged);

        public void Dispose()
        {
            // Unsubscribing stops the services from re-rendering a layout that is gone.
            LayoutService.OnStateChanged -= Refresh;
            State.OnLoadingChanged -= Refresh;
            AuthService.OnLogout -= OnLogout;
        }
    }
}
