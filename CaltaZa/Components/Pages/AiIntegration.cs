/*
 * Registers a page at /aiintegration whose only output is a static "coming soon" heading, with no
 * state, lifecycle code or event handlers.
 */
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace CaltaZa.Components.Pages
{
    [Route("/aiintegration")]
    public class AiIntegration : ComponentBase
    {
        [Inject] private IPreferenceService PreferenceService { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private NavigationManager Nav { get; set; }
        [Inject] private ApiService ApiService { get; set; }
        [Inject] private DataService DataService { get; set; }
        [Inject] private AuthService AuthService { get; set; }
        [Inject] private LayoutService LayoutService { get; set; }
        [Inject] private AppState State { get; set; }
        [Inject] private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; }
        [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Languages.AppStrings> L { get; set; }

        /// <summary>
        /// Renders one frame, with nothing reading injected services or data.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The heading is added as raw markup in one frame at sequence 0, so Blazor does not
            // build it element by element.
            builder.AddMarkupContent(0, "<h3>coming soon</h3>");
        }
    }
}
