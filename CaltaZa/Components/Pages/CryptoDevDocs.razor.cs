/*
 * Picks a developer markdown document by the current UI culture, reads its text through the
 * JavaScript helper `fileHelper.readTextFile`, and renders it inside a padded MudPaper.
 * `markdownContent` is the only state linking loading to rendering: while it is empty the paper
 * shows a spinner and a loading caption, and once `OnInitializedAsync` fills it (with the document
 * or an error text) the next render swaps in a MudMarkdown view.
 */
using Blazored.LocalStorage;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

namespace CaltaZa.Components.Pages;

[Route("/cryptodevdocs")]
public class CryptoDevDocs : ProtectedPageBase
{
    private string markdownContent = string.Empty;

    [Inject] private ISnackbar Snackbar { get; set; }
    [Inject] private IJSRuntime JS { get; set; }
    [Inject] private IPreferenceService PreferenceService { get; set; }
    [Inject] private IDialogService DialogService { get; set; }
    [Inject] private NavigationManager Nav { get; set; }
    [Inject] private ApiService ApiService { get; set; }
    [Inject] private DataService DataService { get; set; }
    [Inject] private AuthService AuthService { get; set; }
    [Inject] private LayoutService LayoutService { get; set; }
    [Inject] private AppState State { get; set; }
    [Inject] private ILocalStorageService LocalStorage { get; set; }
    [Inject] private IStringLocalizer<AppStrings> L { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // The name is lower-cased so the comparisons below work whatever the casing. Only "en",
        // "en-*" and exactly "zh-hant" have their own files; any other culture, for example
        // "zh-hant-tw" or "fr-fr", falls through to the simplified Chinese document.
        var lang = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower();
        var docPath = "../_content/CaltaZa/docs/devdocs_en_us.md";
        if (lang == "en" || lang.StartsWith("en-"))
        {
            docPath = "../_content/CaltaZa/docs/devdocs_en_us.md";
        }
        else if (lang == "zh-hant")
        {
            docPath = "../_content/CaltaZa/docs/devdocs_zh_hant.md";
        }
        else
        {
            docPath = "../_content/CaltaZa/docs/devdocs_zh_hans.md";
        }
        try
        {
            markdownContent = await JS.InvokeAsync<string>("fileHelper.readTextFile", docPath);
        }
        catch (Exception ex)
        {
            // A failed read shows its error in place of the document as well as in the snackbar,
            // so the page does not stay on the spinner.
            markdownContent = "error: " + ex.Message;
            Snackbar.Add(markdownContent, Severity.Error);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-4");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderPaperContent);
        builder.CloseComponent();
    }

    private void RenderPaperContent(RenderTreeBuilder content)
    {
        // Null or empty means not loaded yet, so a document that reads back as an empty string
        // also keeps the spinner on screen.
        if (string.IsNullOrEmpty(markdownContent))
        {
            content.OpenComponent<MudProgressCircular>(0);
            content.AddComponentParameter(1, "Indeterminate", true);
            content.AddComponentParameter(2, "Color", Color.Primary);
            content.CloseComponent();
            content.OpenComponent<MudText>(3);
            content.AddComponentParameter(4, "Typo", Typo.body1);
            content.AddComponentParameter(5, "Class", "mt-2");
            content.AddComponentParameter(6, "ChildContent", (RenderFragment)(text => text.AddContent(0, "loading...")));
            content.CloseComponent();
            return;
        }
        // This branch uses sequence numbers distinct from the spinner branch so the renderer
        // treats the markdown view as a different frame, not an update of the spinner.
        content.OpenComponent<MudMarkdown>(7);
        content.AddComponentParameter(8, "Value", markdownContent);
        content.CloseComponent();
    }
}
