using System.Globalization;
using Blazored.LocalStorage;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components;

/// <summary>
/// Language container component for managing localization (We indeed do NOT need a extra .razor file.)
/// </summary>
public class LanguageContainer : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }


    /// <summary>  
    /// Indicates whether the component has been initialized.  
    /// </summary>  
    /// <remarks>This field is typically used to track the initialization status of the component,   
    /// ensuring that certain operations or configurations are performed only once.</remarks>  
    private bool _isInitialized = false;

    // Support languages list
    private const string CultureEnglish = "en-US";
    private const string CultureSimplifiedChinese = "zh-Hans";
    private const string CultureTraditionalChinese = "zh-Hant";

    // ===============
    // Dependency Injections for Routing page
    // ===============
    [Inject]
    private ILocalStorageService LocalStorage { get; set; } = default!;

    /// <summary>  
    /// Represents the service used for managing user preferences within the application.  
    /// </summary>  
    /// <remarks>This field is initialized by the dependency injection framework and provides access to user  
    /// preference-related operations. It is typically injected into components or services that require  
    /// interaction with user settings.</remarks>  
    [Inject]
    private IPreferenceService PreferenceService { get; set; } = default!;


    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ApiService ApiService { get; set; } = default!;
    [Inject] private DataService DataService { get; set; } = default!;
    [Inject] private AuthService AuthService { get; set; } = default!;
    [Inject] private LayoutService LayoutService { get; set; } = default!;
    [Inject] private AppState State { get; set; } = default!;  
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;


    // ===============
    // Next, all the functions
    // ===============


    /// <summary>  
    /// Lifecycle method invoked after each render of the component.  
    /// </summary>  
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Local storage goes through JS interop, which is unavailable during prerender, so the
        // read is deferred to the first interactive render.
        if (firstRender)
        {
            try
            {
                // 1. Read stored language
                var lang = await LocalStorage.GetItemAsync<string>("user_culture");
                
                // 2. Normalize
                var culture = GetNormalizedCulture(lang);
                
                // 3. Custom culture
                ApplyCulture(culture);
                // The cascaded value must match what ApplyCulture set, or children reading the
                // cascade would disagree with the thread culture.
                _currentCulture = culture;
            }
            catch (Exception)
            {
                // Any failure reading storage, including interop errors or a stored value that
                // can't be turned into a culture, drops to English instead of leaving the app
                // without a culture.
                var fallback = new CultureInfo(CultureEnglish);
                ApplyCulture(fallback);
                _currentCulture = fallback;                
            }
            finally
            {
                // 不管成功失败，最后都让组件渲染，确保 App 不会卡在 Loading
                _isInitialized = true;
                // StateHasChanged is required because changing _isInitialized inside
                // OnAfterRenderAsync does not by itself cause a re-render.
                StateHasChanged();
            }
        }
    }

    /// <summary>  
    /// Standardizes a raw language string into a valid <see cref="CultureInfo"/> object.  
    /// </summary>  
    /// <param name="rawLang">The raw language input, which may include underscores, casing variations, or regional identifiers  
    /// (e.g., "zh_hk", "EN", or "en-us").</param>  
    /// <returns>A <see cref="CultureInfo"/> object representing the normalized culture:  
    /// <list type="bullet">  
    /// <item><description>Defaults to English (<c>en-US</c>) for <c>null</c>, empty, or unrecognized inputs.</description></item>  
    /// <item><description>Maps Hong Kong, Taiwan, and Macau identifiers to Traditional Chinese (<c>zh-Hant</c>).</description></item>  
    /// <item><description>Maps other Chinese variants to Simplified Chinese (<c>zh-Hans</c>).</description></item>  
    /// </list>  
    /// </returns>  
    private CultureInfo GetNormalizedCulture(string? rawLang)
    {
        // Null, empty or whitespace-only input means nothing was stored, so English is used.
        if (string.IsNullOrWhiteSpace(rawLang))
            return new CultureInfo(CultureEnglish);

        // Standardize to 'en-US' format from potential 'en_US'
        var lang = rawLang.Replace("_", "-").Trim();

        // 1. English (en-US)
        if (lang.Equals(CultureEnglish, StringComparison.OrdinalIgnoreCase))
            return new CultureInfo(CultureEnglish);

        // 2. Simplified Chinese (zh-Hans)
        if (lang.Equals(CultureSimplifiedChinese, StringComparison.OrdinalIgnoreCase))
        {
            // Exact matches come before the prefix checks so canonical names return without the
            // region scan.
            return new CultureInfo(CultureSimplifiedChinese);
        }

        // 3. Traditional Chinese (zh-Hant)
        if (lang.Equals(CultureTraditionalChinese, StringComparison.OrdinalIgnoreCase))
        {
            // This branch only catches the exact canonical name; forms like zh-Hant-TW fall
            // through to the zh prefix check.
            return new CultureInfo(CultureTraditionalChinese);
        }

        // 4. General zh fallback
        if (lang.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
        {
            // Check for HK/TW/MO regions inside a general zh request
            if (lang.Contains("HK", StringComparison.OrdinalIgnoreCase) ||
                lang.Contains("TW", StringComparison.OrdinalIgnoreCase) ||
                lang.Contains("MO", StringComparison.OrdinalIgnoreCase) || 
                lang.Contains("Hant", StringComparison.OrdinalIgnoreCase)
                )
                return new CultureInfo(CultureTraditionalChinese);

            // Any other zh value, such as zh-CN or a bare zh, becomes Simplified. The region test
            // is a substring check, so "zh-TW" and "zh_hk" both give Traditional.
            return new CultureInfo(CultureSimplifiedChinese);
        }

        // fallback, e.g. for en-*
        if (lang.StartsWith("en", StringComparison.OrdinalIgnoreCase))
        {
            // Gives the same result as the default below; it only names the en-* case.
            return new CultureInfo(CultureEnglish);
        }

        // 5. Default to English
        return new CultureInfo(CultureEnglish);
    }

    /// <summary>  
    /// Applies the specified culture settings to the current thread, updating both the culture and UI culture.  
    /// </summary>  
    /// <param name="culture">The culture to apply. This determines formatting, parsing, and other culture-specific behaviors.</param>  
    private void ApplyCulture(CultureInfo culture)
    {
        // Set current thread culture so that string.Format & IStringLocalizer uses the correct culture
        CultureInfo.DefaultThreadCurrentCulture = culture;
        // The Default* setters affect threads and async flows started later; the Current* setters
        // below affect the current flow, so both are needed.
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentCulture = culture;
        // IStringLocalizer picks resource files by CurrentUICulture; CurrentCulture governs number
        // and date formatting.
        CultureInfo.CurrentUICulture = culture;
    }

    // ===============
    // GUI
    // ===============

    /// <summary>  
    /// Stores the current culture information for the application.  
    /// </summary>  
    private CultureInfo _currentCulture = new CultureInfo(CultureSimplifiedChinese);

    /// <summary>  
    /// Constructs the Blazor component tree for rendering.  
    /// </summary>  
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Child content is withheld until the culture is applied, so no child sees the initial
        // placeholder culture.
        if (_isInitialized)
        {
            // Descendants can take the culture through [CascadingParameter] and re-render when the
            // app passes a new value.
            builder.OpenComponent<CascadingValue<CultureInfo>>(0);
            builder.AddComponentParameter(1, "Value", _currentCulture);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)((content) => {
                    content.AddContent(3, ChildContent);
                }
                ));
            builder.CloseComponent();
        }
        else
        {
            // Shown until OnAfterRenderAsync sets _isInitialized and triggers StateHasChanged
            builder.AddMarkupContent(4, "<div style=\"display:flex; justify-content:center; align-items:center; height:100vh; background-color:#fafafa;\"><p style=\"font-family:sans-serif; color:#666; font-size: 14px;\">Loading Preferences...</p></div>");
        }
    }

}
