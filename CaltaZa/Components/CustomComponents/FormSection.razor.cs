/*
 * Draws a full-width section heading as one grid row: a divider line, an uppercase title, then a
 * second divider that fills the rest of the row. The Centered parameter decides only the first
 * divider: a flexible one splits free space with the trailing line so the title sits mid-row,
 * while a fixed 24px one keeps the title near the left edge.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using Blazored.LocalStorage;
using Microsoft.Extensions.Localization;
using CaltaZa.Services;
using CaltaZa.Languages;

namespace CaltaZa.Components.CustomComponents
{
    public class FormSection : ComponentBase
    {
        /// <summary>
        /// Grows to take free space, so paired with the trailing line the title ends up centered.
        /// </summary>
        private const string CenteredLeadLine = "<div style=\"flex-grow: 1; border-bottom: 1px solid var(--mud-palette-divider);\"></div>";
        /// <summary>
        /// Fixed width, so the title starts 24px from the row's left edge.
        /// </summary>
        private const string ShortLeadLine = "<div style=\"width: 24px; border-bottom: 1px solid var(--mud-palette-divider);\"></div>";
        private const string TrailingLine = "<div style=\"flex-grow: 1; border-bottom: 1px solid var(--mud-palette-divider);\"></div>";
        private const string TitleStyle = "color: var(--mud-palette-text-secondary); font-weight: bold; white-space: nowrap; letter-spacing: 1px; text-transform: uppercase;";

        [Parameter] public bool Centered { get; set; } = false;

        [Parameter] public string Title { get; set; } = "";

        [Parameter] public string Class { get; set; } = "";

        [Parameter] public string Style { get; set; } = "";


        [Inject] IPreferenceService PreferenceService { get; set; } = default!;
        [Inject] IDialogService DialogService { get; set; } = default!;
        [Inject] NavigationManager Nav { get; set; } = default!;
        [Inject] ApiService ApiService { get; set; } = default!;
        [Inject] DataService DataService { get; set; } = default!;
        [Inject] AuthService AuthService { get; set; } = default!;
        [Inject] LayoutService LayoutService { get; set; } = default!;
        [Inject] AppState State { get; set; } = default!;
        [Inject] Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; } = default!;
        [Inject] IStringLocalizer<AppStrings> L { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            // The caller's Class is appended to the fixed layout classes, e.g. "pa-2" gives
            // "d-flex align-center mt-6 mb-4 pa-2".
            builder.AddComponentParameter(2, "Class", "d-flex align-center mt-6 mb-4 " + Class);
            builder.AddComponentParameter(3, "Style", Style);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(row =>
            {
                // Each branch uses its own sequence number (5 or 6), so Blazor's diff treats a
                // switch of Centered as a replaced node.
                if (Centered)
                {
                    row.AddMarkupContent(5, CenteredLeadLine);
                }
                else
                {
                    row.AddMarkupContent(6, ShortLeadLine);
                }

                row.OpenComponent<MudText>(7);
                row.AddComponentParameter(8, "Typo", Typo.button);
                row.AddComponentParameter(9, "Class", "mx-3");
                row.AddComponentParameter(10, "Style", TitleStyle);
                // The title goes in as text content, so it is HTML-encoded, unlike the raw markup
                // of the divider constants.
                row.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(12, Title)));
                row.CloseComponent();

                // Always emitted, so the row ends with a line that fills the remaining width.
                row.AddMarkupContent(13, TrailingLine);
            }));
            builder.CloseComponent();
        }
    }
}
