/*
 * Shows the fee profiles from `/api/FeeSolutionList` in a MudTable and lets the user create, edit
 * or delete them, reloading the list after each successful change. `_loading` and `_loadSuccess`,
 * set by `LoadList`, decide whether the create/edit dialog may open. That dialog returns the
 * edited profile, which is posted to `/api/FeeSolutionUpdate`. Deletion first asks for
 * confirmation, then calls `/api/FeeSolutionDelete` with the profile's GID. Both save and delete
 * raise `State.IsLoading` around their server call.
 */
using Blazored.LocalStorage;
using CaltaZa.Components.Dialogs;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Pages;

[Route("/feesolutionlist")]
public class FeeSolutionList : ProtectedPageBase
{
    private IEnumerable<CaltaZa.DTO.FeeSolution> Elements = new List<CaltaZa.DTO.FeeSolution>();

    bool _loading = false;
    bool _loadSuccess = false;

    [Inject] private ISnackbar Snackbar { get; set; }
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
        // Runs the base class's synchronous initialization hook before the title is set and the
        // list is loaded.
        base.OnInitialized();
        LayoutService.UpdateTitle(L["Trading_Fees"]);
        await LoadList();
    }

    async Task LoadList()
    {
        // Set before the await so the first render, which happens when initialization yields,
        // shows the table's loading bar and so the dialog refuses to open.
        this._loading = true;
        var response = await ApiService.GetAsync<CaltaZa.DTO.FeeSolution[]>("/api/FeeSolutionList");
        if (response.Success)
        {
            this._loadSuccess = true;
            // A successful response with no data becomes an empty array, so the table shows its
            // no-records content instead of receiving null.
            this.Elements = response.Data ?? Array.Empty<CaltaZa.DTO.FeeSolution>();
        }
        else
        {
            this._loadSuccess = false;
            // A failed load clears the list and leaves `_loadSuccess` false, which makes the
            // create/edit dialog report a load failure instead of opening.
            this.Elements = new List<CaltaZa.DTO.FeeSolution>();
        }
        this._loading = false;
        // Forces a render so the table picks up the new items and the cleared loading flag at
        // once, even when this is awaited in the middle of a save or delete handler.
        this.StateHasChanged();
    }

    async Task CreateFeeSolutionDialog(CaltaZa.DTO.FeeSolution? fs = null)
    {
        if (this._loading == false)
        {
            if (this._loadSuccess == true)
            {
                var actionName = L["Create_Profile"];
                // A profile with a non-empty GID is an existing record and gets the edit title;
                // null, or a missing or empty GID, means create. The profile is passed as the
                // dialog's default model either way, including when it is null.
                if (fs != null && fs.GID != null && fs.GID != "")
                {
                    actionName = L["Edit_Profile"];
                }
                var parameters = new DialogParameters();
                parameters.Add("ActionName", (string)actionName);
                parameters.Add("DefaultModel", fs);

                // Backdrop clicks and Escape are disabled, so the dialog closes only through its
                // own buttons.
                var options = new DialogOptions
                {
                    NoHeader = true,
                    BackdropClick = false,
                    CloseOnEscapeKey = false,
                    MaxWidth = MaxWidth.ExtraSmall,
                    FullWidth = true
                };

                var dialog = await DialogService.ShowAsync<EditFeeSolutionDialog>("", parameters, options);
                var result = await dialog.Result;
                // Only a confirmed result that carries data goes on to be saved; the direct cast
                // expects that data to be a FeeSolution.
                if (result is not null && result.Canceled == false && result.Data is not null)
                {
                    FeeSolution? edit = (FeeSolution)result.Data;
                    if (edit is not null)
                    {
                        this.StateHasChanged();
                        State.IsLoading = true;
                        // On success the table is reloaded from the server instead of patched
                        // locally; on failure the server's message is shown, or a generic error
                        // when it has none.
                        var response = await ApiService.PostAsync<FeeSolution, ApiResponse<string>>("/api/FeeSolutionUpdate", "", edit);
                        if (response.Success)
                        {
                            await LoadList();
                        }
                        else
                        {
                            Snackbar?.Add(response.Message ?? L["Unknown_Error"], Severity.Error);
                        }
                        State.IsLoading = false;
                    }
                }
            }
            else
            {
                Snackbar?.Add(L["Failed_to_load_data"], Severity.Error);
            }
        }
        else
        {
            Snackbar?.Add(L["Please_wait_while_loading"], Severity.Error);
        }
    }

    async Task DeleteFeeSolutionItem(string GID)
    {
        // Uses the confirmation helper from the base page with the warning colour; nothing is sent
        // unless it returns true.
        var rv = await this.ActionConfirmDialog(L["Confirm"], L["Confirm_Deletion"], L["Confirm_Deletion_FinalConfirm"], false, Color.Warning);
        if (rv)
        {
            State.IsLoading = true;
            // The profile is identified only by its GID, passed in the query string as "GID=...".
            var response = await ApiService.GetAsync<ApiResponse<string>>("/api/FeeSolutionDelete", $"GID={GID}");
            if (response.Success)
            {
                Snackbar?.Add(L["Action_Successful"], Severity.Info);
                await LoadList();
            }
            else
            {
                Snackbar?.Add(response.Message ?? L["Unknown_Error"], Severity.Error);
            }
            State.IsLoading = false;
            // Re-renders after `State.IsLoading` is cleared, because `LoadList` has already
            // rendered while the flag was still set.
            this.StateHasChanged();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<FeeSolution>>(0);
        builder.AddComponentParameter(1, "Items", Elements);
        builder.AddComponentParameter(2, "Hover", true);
        builder.AddComponentParameter(3, "Breakpoint", Breakpoint.Sm);
        builder.AddComponentParameter(4, "Loading", _loading);
        builder.AddComponentParameter(5, "Dense", true);
        builder.AddComponentParameter(6, "LoadingProgressColor", Color.Info);
        builder.AddComponentParameter(7, "Style", "margin:10px;");
        // With int.MaxValue rows per page, all profiles appear on one page.
        builder.AddComponentParameter(8, "RowsPerPage", int.MaxValue);
        builder.AddComponentParameter(9, "ToolBarContent", (RenderFragment)RenderToolBar);
        builder.AddComponentParameter(10, "HeaderContent", (RenderFragment)RenderHeader);
        // The row template is built from the item each row is given, so each row's buttons close
        // over their own profile.
        builder.AddComponentParameter(11, "RowTemplate", (RenderFragment<FeeSolution>)(item => row => RenderRow(row, item)));
        builder.AddComponentParameter(12, "NoRecordsContent", (RenderFragment)RenderNoRecords);
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps a plain string as child content; shared by the toolbar button, header cells and the
    /// empty-table message.
    /// </summary>
    private static RenderFragment TextContent(string text) => content => content.AddContent(0, text);

    private void RenderToolBar(RenderTreeBuilder toolBar)
    {
        toolBar.OpenComponent<MudSpacer>(0);
        toolBar.CloseComponent();
        toolBar.OpenComponent<MudButton>(1);
        toolBar.AddComponentParameter(2, "Variant", Variant.Filled);
        toolBar.AddComponentParameter(3, "StartIcon", Icons.Material.Outlined.Add);
        toolBar.AddComponentParameter(4, "Color", Color.Primary);
        toolBar.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreateFeeSolutionDialog(null)));
        toolBar.AddComponentParameter(6, "ChildContent", TextContent(L["Create_Profile"]));
        toolBar.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder header)
    {
        AddHeaderCell(header, L["Profile_Name"], null);
        AddHeaderCell(header, L["Open_Rate"], null);
        AddHeaderCell(header, L["Close_Rate"], null);
        // The action column has no title and a fixed width to hold the edit and delete buttons.
        AddHeaderCell(header, "--", "width:125px;");
    }

    /// <summary>
    /// The Style parameter is added only when a style is given, so the other header cells keep
    /// their default width.
    /// </summary>
    private static void AddHeaderCell(RenderTreeBuilder header, string text, string? style)
    {
        header.OpenComponent<MudTh>(0);
        if (style != null)
        {
            header.AddComponentParameter(1, "Style", style);
        }
        header.AddComponentParameter(2, "ChildContent", TextContent(text));
        header.CloseComponent();
    }

    private void RenderRow(RenderTreeBuilder row, FeeSolution item)
    {
        row.OpenComponent<MudTd>(0);
        // The explicit cast passes the localized text as a string; without it the parameter would
        // receive the LocalizedString object.
        row.AddComponentParameter(1, "DataLabel", (string)L["Profile_Name"]);
        row.AddComponentParameter(2, "ChildContent", TextContent(item.SolutionName));
        row.CloseComponent();

        AddRateCell(row, L["Open_Rate"], item.OpenRate);
        AddRateCell(row, L["Close_Rate"], item.CloseRate);

        row.OpenComponent<MudTd>(3);
        row.AddComponentParameter(4, "ChildContent", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudIconButton>(0);
            actions.AddComponentParameter(1, "Variant", Variant.Filled);
            actions.AddComponentParameter(2, "Icon", Icons.Material.Outlined.Edit);
            actions.AddComponentParameter(3, "Color", Color.Primary);
            actions.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreateFeeSolutionDialog(item)));
            actions.CloseComponent();
            actions.AddMarkupContent(5, "&nbsp;");
            actions.OpenComponent<MudIconButton>(6);
            actions.AddComponentParameter(7, "Variant", Variant.Filled);
            actions.AddComponentParameter(8, "Icon", Icons.Material.Outlined.Delete);
            actions.AddComponentParameter(9, "Color", Color.Secondary);
            actions.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteFeeSolutionItem(item.GID)));
            actions.CloseComponent();
        }));
        row.CloseComponent();
    }

    /// <summary>
    /// Shows the raw rate followed by the same rate times 100 as a percentage in parentheses: a
    /// rate of 0.0015 appears with 0.0015 × 100 = 0.15 and a percent sign after it.
    /// </summary>
    private static void AddRateCell(RenderTreeBuilder row, string label, decimal rate)
    {
        row.OpenComponent<MudTd>(0);
        row.AddComponentParameter(1, "DataLabel", label);
        row.AddComponentParameter(2, "ChildContent", (RenderFragment)(cell =>
        {
            cell.AddContent(0, rate);
            cell.AddMarkupContent(1, " (");
            cell.AddContent(2, (rate * 100m).ToString("G0"));
            cell.AddMarkupContent(3, "%)");
        }));
        row.CloseComponent();
    }

    /// <summary>
    /// Shown when `Elements` is empty, which includes the cleared list after a failed load.
    /// </summary>
    private void RenderNoRecords(RenderTreeBuilder noRecords)
    {
        noRecords.OpenComponent<MudText>(0);
        noRecords.AddComponentParameter(1, "ChildContent", TextContent(L["No_records"]));
        noRecords.CloseComponent();
    }
}
