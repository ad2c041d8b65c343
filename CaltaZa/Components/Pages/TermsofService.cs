/*
 * Shows the terms of service as a PDF chosen by the current UI culture, embedded in a full-size
 * frame inside a paper panel. OnInitializedAsync picks the URL and BuildRenderTree reads it.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Blazored.LocalStorage;
using MudBlazor;
using CaltaZa.Languages;
using CaltaZa.Services;

namespace CaltaZa.Components.Pages
{
    [Route("/termsofservice")]
    public class TermsofService : ProtectedPageBase
    {
        [Inject]
        private IPreferenceService PreferenceService { get; set; } = null!;

        [Inject]
        private IDialogService DialogService { get; set; } = null!;

        [Inject]
        private NavigationManager Nav { get; set; } = null!;

        [Inject]
        private ApiService ApiService { get; set; } = null!;

        [Inject]
        private DataService DataService { get; set; } = null!;

        [Inject]
        private AuthService AuthService { get; set; } = null!;
        [Inject]
        private LayoutService LayoutService { get; set; } = null!;
        [Inject]
        private AppState State { get; set; } = null!;
        [Inject]
        private ILocalStorageService LocalStorage { get; set; } = null!;
        [Inject]
        private IStringLocalizer<AppStrings> L { get; set; } = null!;
        /// <summary>
        /// Empty until OnInitializedAsync picks a document. That method has no await, so it
        /// finishes before the first render and the frame gets a chosen path.
        /// </summary>
        private string PdfUrl = "";

        protected override async Task OnInitializedAsync()
        {
            LayoutService.UpdateTitle(L["Terms_of_Service"]);

            // The culture name is lower-cased so matching ignores case. For example, "en-GB"
            // becomes "en-gb", which starts with "en-" and selects the English file.
            var cultureCurrent = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower();
            if (cultureCurrent == "en" || cultureCurrent.StartsWith("en-"))
            {
                // These paths are relative to the app base and point at static assets served by
                // the CaltaZa library.
                PdfUrl = "_content/CaltaZa/docs/agreement_en_us.pdf";
            }
            else if (cultureCurrent == "zh-hant")
            {
                // Only the exact name "zh-hant" reaches this branch. A longer name such as
                // "zh-hant-tw" does not equal it and falls through to the last branch.
                PdfUrl = "_content/CaltaZa/docs/agreement_zh_hant.pdf";
            }
            else
            {
                // Every other culture, including any non-English language, gets this file.
                PdfUrl = "_content/CaltaZa/docs/agreement_zh_hans.pdf";
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Class", "pa-4");
            // The paper takes 90% of the viewport height, and the frame's 100% width and height
            // fill it.
            builder.AddComponentParameter(2, "Height", "90vh");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenElement(4, "iframe");
                paper.AddAttribute(5, "src", PdfUrl);
                paper.AddAttribute(6, "width", "100%");
                paper.AddAttribute(7, "height", "100%");
                paper.AddAttribute(8, "style", "border: none;");
                paper.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
