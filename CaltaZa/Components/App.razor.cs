using Blazored.LocalStorage;
using CaltaZa.Components.Layout;
using CaltaZa.Components.Pages;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components;

/// <summary>
/// App main logic
/// </summary>
public class App : ComponentBase
{
    /// <summary>  
    /// Represents the service used for managing user preferences within the application.  
    /// </summary>  
    /// <remarks>This field is initialized by the dependency injection framework and provides access to user  
    /// preference-related operations. It is typically injected into components or services that require  
    /// interaction with user settings.</remarks>  
    [Inject]
    private IPreferenceService PreferenceService { get; set; } = default!;

    [Inject] private IDialogService DialogService { get; set; } = default!;

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ApiService ApiService { get; set; } = default!;
    [Inject] private DataService DataService { get; set; } = default!;
    [Inject] private AuthService AuthService { get; set; } = default!;
    [Inject] private LayoutService LayoutService { get; set; } = default!;
    [Inject] private AppState State { get; set; } = default!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;  
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    // =======================  
    //           GUI  
    // =======================

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // 包裹多语言容器
        // 将 Router 和 LayoutView 整体移入 LanguageContainer
        // 这样 LanguageContainer 在等待 LocalStorage 时，会显示 Loading。
        builder.OpenComponent<LanguageContainer>(0);
        // Wrapping the whole Router in the language container means no page renders before the
        // stored culture is applied, so pages never format text with the wrong culture first.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Router>(2);
            content.AddComponentParameter(3, "AppAssembly", typeof(App).Assembly);
            // Unmatched URLs render the NotFound page type.
            content.AddComponentParameter(4, "NotFoundPage", typeof(Pages.NotFound));
            // Found is a RenderFragment<RouteData>, so this lambda runs again for every matched
            // route and receives that route's data.
            content.AddAttribute(5, "Found", (RenderFragment<RouteData>)(routeData => found =>
            {
                found.OpenComponent<RouteView>(6);
                found.AddComponentParameter(7, "RouteData", routeData);
                // Pages without their own layout are placed inside MainLayout.
                found.AddComponentParameter(8, "DefaultLayout", typeof(MainLayout));
                found.CloseComponent();
                // After navigation, focus moves to the first h1 of the new page; the same
                // routeData is passed so it fires on route changes.
                found.OpenComponent<FocusOnNavigate>(10);
                found.AddComponentParameter(11, "RouteData", routeData);
                found.AddComponentParameter(12, "Selector", "h1");
                found.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
  

}
