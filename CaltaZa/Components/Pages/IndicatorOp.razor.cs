/*
 * Drives a Blazor page that creates or edits an indicator combo, choosing edit mode when a GID
 * query value is present and loading that indicator first. It then loads indicator item
 * configurations and candlestick types, which the item dialog needs before it will open. The
 * model's required-indicator list is changed in place by the dialog and by row deletion. Saving
 * validates the form, requires at least one entry and posts the whole model, returning to the
 * indicators list on success.
 */
using System.Linq;

using CaltaZa.DTO;
using CaltaZa.Services;

using Microsoft.AspNetCore.Components;

using MudBlazor;

namespace CaltaZa.Components.Pages;

[Route("/indicatorop")]
public partial class IndicatorOp : ProtectedPageBase
{
    /// <summary>
    /// Shared by every method: LoadItem replaces it wholesale, while the dialog and delete handlers
    /// change its IndicatorRequiredList in place.
    /// </summary>
    private Indicator model = new();
    private MudForm? form;
    /// <summary>
    /// These three flags start true and turn false only when the matching request fails or returns
    /// no data.
    /// </summary>
    private bool LoadItemSuccess = true;
    private bool LoadConfigSuccess = true;
    private bool LoadKLineTypeListSuccess = true;

    [SupplyParameterFromQuery]
    public string? GID { get; set; }
    private string ActionName = "";
    private IEnumerable<IndicatorItem> IndicatorItemList = new List<IndicatorItem>();
    private IEnumerable<KlineType> KlineTypeList = new List<KlineType>();

    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();

        LayoutService.UpdateTitle(L["Technical_Indicators"]);

        // A non-empty GID selects edit mode; loading happens before the lists are fetched because
        // each await runs in turn.
        if (!string.IsNullOrEmpty(GID))
        {
            ActionName = $"{L["Edit"]} {L["Indicator_Combo"]}";
            await LoadItem(GID);
        }
        else
        {
            ActionName = $"{L["Create"]} {L["Indicator_Combo"]}";
        }

        // Both lists must be non-empty before IndicatorItemEditDialog will open, so a failed load
        // here blocks adding or editing entries.
        await LoadConfig();
        await LoadKlineTypeList();
    }

    private async Task SaveIndicator()
    {
        await form.ValidateAsync();
        StateHasChanged();
        if (!form.IsValid)
        {
            return;
        }

        // Form validation does not cover the entry list, so a null or empty list is rejected here
        // with its own message.
        if (this.model.IndicatorRequiredList == null || this.model.IndicatorRequiredList.Count <= 0)
        {
            Snackbar.Add($"{L["Add_at_least_one_indicator"]}", Severity.Error);
            return;
        }

        StateHasChanged();
        // The loading state is cleared after either outcome of the post below.
        State.IsLoading = true;

        var apiResponse = await ApiService.PostAsync<Indicator, ApiResponse<string>>("/api/IndicatorUpdate", "", this.model);
        if (apiResponse.Success)
        {
            Snackbar?.Add($"{L["Action_Successful"]}", Severity.Success);

            Nav.NavigateTo($"/indicators");
        }
        else
        {
            Snackbar?.Add(apiResponse.Message ?? $"{L["Unknown_Error"]}", Severity.Error);
        }

        State.IsLoading = false;
    }

    private async Task DeleteIndicatorItem(IndicatorRequired item)
    {
        if (this.model != null && this.model.IndicatorRequiredList != null)
        {
            this.model.IndicatorRequiredList.Remove(item);
        }
    }

    /// <summary>
    /// A rowIndex of -1 means create and appends the result; any other index replaces that row, so
    /// rowIndex 2 overwrites the third entry.
    /// </summary>
    private async Task IndicatorItemEditDialog(int rowIndex, IndicatorRequired? ir = null)
    {
        if (this.IndicatorItemList == null || this.IndicatorItemList.Count() <= 0)
        {
            Snackbar.Add($"{L["No_indicator_configurations_were_read"]}", Severity.Error);
            return;
        }
        if (this.KlineTypeList == null || this.KlineTypeList.Count() <= 0)
        {
            Snackbar.Add($"{L["No_candlestick_types_were_read"]}", Severity.Error);
            return;
        }

        string actionName = $"{L["Create"]}";
        if (rowIndex > -1)
        {
            actionName = $"{L["Edit"]}";
        }

        // A new entry defaults to the first configured indicator name; First() cannot throw here
        // because the list was checked as non-empty above.
        if (ir == null)
        {
            ir = new IndicatorRequired();
            ir.IndicatorName = this.IndicatorItemList.First().IndicatorName;
        }

        var parameters = new DialogParameters
        {
            { "ActionName", actionName },
            { "DefaultModel", ir },
            { "IndicatorItemList", IndicatorItemList },
            { "KlineTypeList", KlineTypeList },
            { "RowIndex", rowIndex }
        };
        var options = new DialogOptions
        {
            NoHeader = false,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            MaxWidth = MaxWidth.Large,
            FullWidth = true
        };
        var dialog = await DialogService.ShowAsync<Dialogs.EditIndicatorItemDialog>("", parameters, options);
        var result = await dialog.Result;

        // A cancelled dialog or one that returns no data leaves the list unchanged; otherwise the
        // data is cast to IndicatorRequired.
        if (result != null && !result.Canceled && result.Data != null)
        {
            var data = (IndicatorRequired)result.Data;

            if (rowIndex > -1)
            {
                this.model.IndicatorRequiredList[rowIndex] = data;
            }
            else
            {
                this.model.IndicatorRequiredList.Add(data); 
            }
        }
    }

    /// <summary>
    /// A successful response with null data keeps the current model, while a failed request resets
    /// it to an empty Indicator.
    /// </summary>
    private async Task LoadItem(string GID)
    {
        var apiResponse = await ApiService.GetAsync<Indicator>("/api/IndicatorData", $"GID={GID}");
        if (apiResponse.Success)
        {
            if (apiResponse.Data != null)
            {
                LoadItemSuccess = true;

                this.model = apiResponse.Data;
            }
            else
            {
                LoadItemSuccess = false;
            }
        }
        else
        {
            this.model = new Indicator();
            LoadItemSuccess = false;
        }

        StateHasChanged();
    }

    /// <summary>
    /// If the request fails, the list becomes empty; if it succeeds with null data, the earlier
    /// list is kept. Either way the flag becomes false.
    /// </summary>
    private async Task LoadConfig()
    {
        var apiResponse = await ApiService.GetAsync<IndicatorItem[]>("/api/IndicatorItemConfig", "");
        if (apiResponse.Success)
        {
            if (apiResponse.Data != null)
            {
                LoadConfigSuccess = true;

                this.IndicatorItemList = apiResponse.Data;
            }
            else
            {
                LoadConfigSuccess = false;
            }
        }
        else
        {
            this.IndicatorItemList = Array.Empty<IndicatorItem>();
            LoadConfigSuccess = false;
        }

        StateHasChanged();
    }

    /// <summary>
    /// Same pattern as LoadConfig: an empty list after a failure makes the dialog report that no
    /// candlestick types were read.
    /// </summary>
    private async Task LoadKlineTypeList()
    {
        var apiResponse = await ApiService.GetAsync<KlineType[]>("/api/KlineTypeList", "");
        if (apiResponse.Success)
        {
            if (apiResponse.Data != null)
            {
                LoadKLineTypeListSuccess = true;

                this.KlineTypeList = apiResponse.Data ?? Array.Empty<KlineType>();
            }
            else
            {
                LoadKLineTypeListSuccess = false;
            }
        }
        else
        {
            LoadKLineTypeListSuccess = false;

            this.KlineTypeList = new List<KlineType>();
        }

        StateHasChanged();
    }
}
