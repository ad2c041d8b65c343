/*
 * Shows a candlestick (K-line) chart that JavaScript draws inside a MudBlazor dialog. The render
 * tree holds a header with the ApiName title and a close button, plus a 500px-high host div whose
 * id is ChartContainerId. After the first render, the component fetches the period list from the
 * server and works out the theme, quote currency and chart language. It then registers a .NET
 * reference to ApiService with JavaScript and calls klineHelper.initChart. Dispose tears the chart
 * down only if initialization finished, and it releases the .NET reference if one was created.
 */
using Blazored.LocalStorage;
using CaltaZa.DTO;
using CaltaZa.Enums;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace CaltaZa.Components.Dialogs;

public class KLineChartDialog : ComponentBase, IDisposable
{
    /// <summary>
    /// Set only after initChart returns. It stops a second initialization and tells Dispose whether
    /// there is a chart to tear down.
    /// </summary>
    private bool isInitialized = false;
    /// <summary>
    /// Handed to JavaScript so script code can call into ApiService. It must be disposed to release
    /// the object held for interop.
    /// </summary>
    private DotNetObjectReference<ApiService>? dotNetRef;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>
    /// Used both as the host div's DOM id and as the first initChart argument, which lets the
    /// script find its element.
    /// </summary>
    [Parameter] public string ChartContainerId { get; set; } = "talletor-kline-chart";

    [Parameter] public string ApiCode { get; set; } = "";

    [Parameter] public string CoinName { get; set; } = "";

    [Parameter] public string EqualCoinName { get; set; } = "";

    [Parameter] public string SettleCoinName { get; set; } = "";

    /// <summary>
    /// A value of 1 takes the settle-coin currency path. Any other value quotes prices in
    /// EqualCoinName.
    /// </summary>
    [Parameter] public int MarketType { get; set; }

    [Parameter] public string ApiName { get; set; } = "";

    [Parameter] public int PricePrecision { get; set; } = 6;

    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Inject] private ISnackbar snackbar { get; set; } = default!;

    [Inject] private IPreferenceService PreferenceService { get; set; } = default!;

    [Inject] private IDialogService DialogService { get; set; } = default!;

    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Inject] private ApiService ApiService { get; set; } = default!;

    [Inject] private DataService DataService { get; set; } = default!;

    [Inject] private AuthService AuthService { get; set; } = default!;

    [Inject] private LayoutService LayoutService { get; set; } = default!;

    [Inject] private AppState State { get; set; } = default!;

    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// The render tree is built by hand. Each sequence number must stay fixed for its call site so
    /// Blazor's diffing can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Elevation", 0);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenElement(3, "div");
            paper.AddAttribute(4, "class", "d-flex justify-space-between align-center");
            paper.OpenComponent<MudText>(5);
            paper.AddComponentParameter(6, "Class", "ml-2");
            paper.AddAttribute(7, "ChildContent", (RenderFragment)(title =>
            {
                title.OpenElement(8, "div");
                title.AddAttribute(9, "class", "d-flex align-center");
                title.AddAttribute(10, "style", "gap: 2px;");
                title.OpenComponent<MudIcon>(11);
                title.AddComponentParameter(12, "Icon", Icons.Material.Filled.Timeline);
                title.AddComponentParameter(13, "Class", "mr-2");
                title.AddComponentParameter(14, "Size", Size.Small);
                title.CloseComponent();
                title.AddMarkupContent(15, "\r\n                ");
                title.OpenComponent<MudText>(16);
                title.AddComponentParameter(17, "Typo", Typo.h6);
                title.AddComponentParameter(18, "Inline", true);
                title.AddAttribute(19, "ChildContent", (RenderFragment)(name =>
                {
                    name.AddContent(20, ApiName);
                }));
                title.CloseComponent();
                title.CloseElement();
            }));
            paper.CloseComponent();
            paper.AddMarkupContent(21, "\r\n        ");
            paper.OpenComponent<MudIconButton>(22);
            paper.AddComponentParameter(23, "Icon", Icons.Material.Filled.Close);
            paper.AddComponentParameter(24, "Variant", Variant.Text);
            paper.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
            paper.CloseComponent();
            paper.CloseElement();
            paper.AddMarkupContent(26, "\r\n    ");
            paper.OpenElement(27, "div");
            // The outer div gives the chart a definite 500px height. The inner host fills it at
            // 100%, so the script sees a non-zero size.
            paper.AddAttribute(28, "style", "width: 100%; height: 500px; position: relative;");
            paper.OpenElement(29, "div");
            paper.AddAttribute(30, "id", ChartContainerId);
            paper.AddAttribute(31, "style", "width: 100%; height: 100%;");
            paper.CloseElement();
            paper.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Setup runs here and not in OnInitialized because the host div must already exist in the DOM
    /// before JavaScript can attach to it.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && !isInitialized)
        {
            var klinetypes = await ApiService.GetAsync<KlineType[]>("/api/KlineTypeList", "");
            if (klinetypes.Success)
            {
                // A null Data becomes an empty array, which then falls through to the
                // configuration error message.
                KlineType[] ktlist = (klinetypes.Data ?? Array.Empty<KlineType>());
                if (ktlist != null && ktlist.Length > 0)
                {
                    // A missing stored value reads as the enum's default, so only a stored Dark
                    // gives the dark chart theme.
                    ThemeMode CurrMode = (await LocalStorage.GetItemAsync<ThemeMode?>("user_theme_mode")).GetValueOrDefault();
                    string klinetheme = "light";
                    if (CurrMode == ThemeMode.Dark)
                    {
                        klinetheme = "dark";
                    }
                    // The server's first period becomes the default. Every TimeLen is sent in
                    // minutes, so TimeLen 60 becomes {value: 60, unit: "minute"}.
                    object defaultperiod = new { value = ktlist[0].TimeLen, unit = "minute", name = ktlist[0].KlineName };
                    List<object> periods = new List<object>();
                    for (int i = 0; i < ktlist.Length; i++)
                    {
                        periods.Add(new { value = ktlist[i].TimeLen, unit = "minute", name = ktlist[i].KlineName });
                    }

                    string priceCurrency = SettleCoinName;
                    // For example, with CoinName BTC: if SettleCoinName is empty or BTC, prices
                    // are quoted in USD, and if it is USDT, they are quoted in USDT.
                    if (MarketType == 1)
                    {
                        if (string.IsNullOrEmpty(SettleCoinName) || SettleCoinName == CoinName)
                        {
                            priceCurrency = "USD";
                        }
                        else
                        {
                            priceCurrency = SettleCoinName;
                        }
                    }
                    else
                    {
                        priceCurrency = EqualCoinName;
                    }
                    string ChartLngCode = "en-US";
                    // Any Chinese culture, including zh-TW, maps to zh-CN. All other cultures get
                    // English.
                    if (CultureInfo.CurrentUICulture.Name.StartsWith("zh-"))
                    {
                        ChartLngCode = "zh-CN";
                    }
                    // The reference is registered with the script before initChart runs.
                    dotNetRef = DotNetObjectReference.Create(ApiService);
                    await JS.InvokeVoidAsync("registerApiService", dotNetRef);
                    await JS.InvokeVoidAsync("klineHelper.initChart", ChartContainerId, ApiCode, CoinName, EqualCoinName, priceCurrency, MarketType, periods, defaultperiod, ChartLngCode, klinetheme, PricePrecision);
                    // If either JS call throws, this stays false and Dispose skips disposeChart.
                    // There is no retry, because later renders have firstRender false.
                    isInitialized = true;
                }
                else
                {
                    // On either failure path only a snackbar message appears, and the chart host
                    // stays empty.
                    snackbar.Add(L["Incorrect_candlestick_period_type_configuration"], Severity.Error);
                }
            }
            else
            {
                snackbar.Add(L["Failed_to_read_candlestick_period"], Severity.Error);
            }
        }
    }

    /// <summary>
    /// Dispose is synchronous, so disposeChart is started without being awaited. The try/catch only
    /// covers exceptions thrown while starting the call.
    /// </summary>
    public void Dispose()
    {
        if (isInitialized)
        {
            try
            {
                _ = JS.InvokeVoidAsync("klineHelper.disposeChart");
            }
            catch (Exception)
            {
            }
        }
        // This is still null when initialization never reached the registration step.
        dotNetRef?.Dispose();
    }

    /// <summary>
    /// Closes the dialog without passing a result.
    /// </summary>
    private async Task CloseDialog()
    {
        MudDialog.Close();
    }
}
