/*
 * Shows a dialog that fetches coordinators of the requested type from the API and lets the user
 * pick one. On initialization the component calls LoadList, which sets the loading flag, requests
 * "/api/CoordinatorList" with CoorType in the query, stores the result in Elements and triggers a
 * re-render. BuildRenderTree draws a paper panel with a title built from ActionName, a close
 * button, and a table bound to Elements and the loading flag. Pressing a row's select button
 * closes the dialog with that row's CoordinatorInfo as an Ok result, while the close button closes
 * it with no data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Dialogs;

/// <summary>
/// Renders through BuildRenderTree instead of a markup template, and relies on the MudBlazor dialog
/// host to cascade MudDialog.
/// </summary>
public class SelectCoordinatorDialog : ComponentBase
{
    /// <summary>
    /// These hold MudBlazor icon strings used for the title, the close button and each row's select
    /// button.
    /// </summary>
    private const string LockIcon = Icons.Material.Filled.Lock;
    private const string CloseIcon = Icons.Material.Filled.Close;
    private const string EditIcon = Icons.Material.Outlined.Edit;

    /// <summary>Dialog Panel ：Dialog Panel</summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>Button action name ：按鈕動作名稱</summary>
    [Parameter] public string ActionName { get; set; } = "";

    /// <summary>Coordinator Type ：协调程序类型</summary>
    [Parameter] public string CoorType { get; set; } = "";

    [Inject] private ISnackbar snackbar { get; set; } = null!;
    [Inject] private IPreferenceService PreferenceService { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ApiService ApiService { get; set; } = null!;
    [Inject] private DataService DataService { get; set; } = null!;
    [Inject] private AuthService AuthService { get; set; } = null!;
    [Inject] private LayoutService LayoutService { get; set; } = null!;
    [Inject] private AppState State { get; set; } = null!;
    [Inject] private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    /// <summary>
    /// Starts as an empty list so the table has items before the first load finishes; LoadList
    /// replaces it wholesale rather than adding to it.
    /// </summary>
    private IEnumerable<CoordinatorInfo> Elements = new List<CoordinatorInfo>();
    /// <summary>
    /// Bound to the table's Loading parameter; it is true only while LoadList is waiting on the
    /// API.
    /// </summary>
    private bool _loading = false;

    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
        // The list is fetched once per component instance, and CoorType is read at that moment, so
        // a later change to it does not refetch.
        await LoadList();
    }

    private void CloseDialog()
    {
        MudDialog.Close();
    }

    /// <summary>Load list ：取回資料</summary>
    private async Task LoadList()
    {
        _loading = true;

        // The second argument is "CoorType=" plus the parameter, e.g. "CoorType=A" when CoorType
        // is "A".
        var resp = await ApiService.GetAsync<CoordinatorInfo[]>("/api/CoordinatorList", $"CoorType={CoorType}");

        if (resp.Success)
        {
            // A successful response with null Data still yields an empty sequence, so the table
            // shows its no-records text instead of receiving null Items.
            Elements = resp.Data ?? Array.Empty<CoordinatorInfo>();
        }
        else
        {
            // On failure the list is cleared and no message is shown, so the user sees the same
            // empty-table text as for an empty result.
            Elements = new List<CoordinatorInfo>();
        }

        _loading = false;
        // The fetch completes during initialization, so this re-render makes the table drop its
        // loading indicator and show the fetched rows.
        StateHasChanged();
    }

    /// <summary>Select coordinator ：選取協調器</summary>
    private async Task SelectCoor(CoordinatorInfo coor)
    {
        // The Ok result carries the chosen row back to whoever awaits the dialog's result.
        MudDialog.Close(DialogResult.Ok(coor));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the renderer can match nodes across renders; gaps
        // between them are allowed as long as each stays the same.
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Elevation", 3);
        builder.AddComponentParameter(2, "Class", "pa-6");
        builder.AddComponentParameter(3, "Style", "overflow: auto;");
        // The header row places the title on the left and the close button on the right through
        // the flex justify-space-between class.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenElement(5, "div");
            paper.AddAttribute(6, "class", "d-flex justify-space-between align-center mb-4");

            paper.OpenComponent<MudText>(7);
            paper.AddComponentParameter(8, "Typo", Typo.h6);
            paper.AddAttribute(9, "ChildContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudIcon>(10);
                title.AddComponentParameter(11, "Icon", LockIcon);
                title.AddComponentParameter(12, "Class", "mr-2");
                title.CloseComponent();
                title.AddContent(13, " ");
                title.AddContent(14, ActionName);
            }));
            paper.CloseComponent();

            paper.OpenComponent<MudIconButton>(16);
            paper.AddComponentParameter(17, "Icon", CloseIcon);
            paper.AddComponentParameter(18, "Variant", Variant.Text);
            // The callback is created with this component as receiver so the component re-renders
            // after the click.
            paper.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
            paper.CloseComponent();

            paper.CloseElement();

            paper.OpenComponent<MudTable<CoordinatorInfo>>(21);
            paper.AddComponentParameter(22, "Items", Elements);
            paper.AddComponentParameter(23, "Dense", true);
            paper.AddComponentParameter(24, "Breakpoint", Breakpoint.Sm);
            paper.AddComponentParameter(25, "Loading", _loading);
            paper.AddComponentParameter(26, "Hover", true);
            paper.AddComponentParameter(27, "LoadingProgressColor", Color.Info);
            paper.AddComponentParameter(28, "Style", "margin:10px;");
            // Setting rows per page to int.MaxValue puts every coordinator on a single page.
            paper.AddComponentParameter(29, "RowsPerPage", int.MaxValue);
            paper.AddComponentParameter(30, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTh>(31);
                header.AddAttribute(32, "ChildContent", (RenderFragment)(cell => cell.AddContent(33, L["Name"].Value)));
                header.CloseComponent();

                header.OpenComponent<MudTh>(35);
                header.AddAttribute(36, "ChildContent", (RenderFragment)(cell => cell.AddContent(37, L["Status"].Value)));
                header.CloseComponent();

                header.OpenComponent<MudTh>(39);
                header.AddComponentParameter(40, "Style", "text-align:right");
                header.AddAttribute(41, "ChildContent", (RenderFragment)(cell => cell.AddContent(42, L["Action"].Value)));
                header.CloseComponent();
            }));
            // The template runs once per item, and context is that row's CoordinatorInfo, captured
            // by each cell lambda below.
            paper.AddComponentParameter(43, "RowTemplate", (RenderFragment<CoordinatorInfo>)(context => row =>
            {
                row.OpenComponent<MudTd>(44);
                row.AddComponentParameter(45, "DataLabel", L["Name"].Value);
                row.AddAttribute(46, "ChildContent", (RenderFragment)(cell => cell.AddContent(47, context.CoordinatorName)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(49);
                row.AddComponentParameter(50, "DataLabel", L["Status"].Value);
                row.AddAttribute(51, "ChildContent", (RenderFragment)(cell =>
                {
                    // Only status 1 displays as Working; any other value, including 0 or an
                    // unknown code, displays as Not_Started.
                    if (context.Status == 1)
                    {
                        cell.AddContent(52, L["Working"].Value);
                        return;
                    }
                    cell.AddContent(53, L["Not_Started"].Value);
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(55);
                row.AddComponentParameter(56, "DataLabel", "--");
                row.AddComponentParameter(57, "Style", "text-align:right");
                row.AddAttribute(58, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudButton>(59);
                    cell.AddComponentParameter(60, "Variant", Variant.Filled);
                    cell.AddComponentParameter(61, "Size", Size.Small);
                    cell.AddComponentParameter(62, "StartIcon", EditIcon);
                    cell.AddComponentParameter(63, "Color", Color.Primary);
                    // The lambda captures this row's context, so each button passes its own
                    // coordinator even though all share SelectCoor.
                    cell.AddComponentParameter(64, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectCoor(context)));
                    cell.AddAttribute(65, "ChildContent", (RenderFragment)(label => label.AddContent(66, L["Select"].Value)));
                    cell.CloseComponent();
                }));
                row.CloseComponent();
            }));
            // Shown whenever Elements is empty, whether the API returned no rows or the request
            // failed.
            paper.AddComponentParameter(67, "NoRecordsContent", (RenderFragment)(empty =>
            {
                empty.OpenComponent<MudText>(68);
                empty.AddAttribute(69, "ChildContent", (RenderFragment)(text => text.AddContent(70, L["No_records"].Value)));
                empty.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
