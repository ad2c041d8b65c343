/*
 * Code-behind for a page that lists kline types and lets the user create, edit and delete them
 * through API calls. On startup it fetches the list once, and every successful change fetches it
 * again. The fields _loading and _loadSuccess record the last fetch, and the create/edit dialog
 * checks them before it opens. Saves and deletes set the shared State.IsLoading flag while their
 * request runs.
 */
namespace CaltaZa.Components.Pages;

using CaltaZa.Components.Dialogs;
using CaltaZa.DTO;
using CaltaZa.Services;
using CaltaZa.Languages;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;

[Route("/klinetypelist")]
public partial class KlineTypeList : ProtectedPageBase
{
    [Inject]
    private ISnackbar? Snackbar { get; set; }

    [Inject]
    private IPreferenceService? PreferenceService { get; set; }

    [Inject]
    private IDialogService? DialogService { get; set; }

    [Inject]
    private NavigationManager? Nav { get; set; }

    [Inject]
    private ApiService? ApiService { get; set; }

    [Inject]
    private DataService? DataService { get; set; }

    [Inject]
    private AuthService? AuthService { get; set; }

    [Inject]
    private LayoutService? LayoutService { get; set; }

    [Inject]
    private AppState? State { get; set; }

    [Inject]
    private ILocalStorageService? LocalStorage { get; set; }

    [Inject]
    private IStringLocalizer<AppStrings>? L { get; set; }

    private IEnumerable<KlineType> Elements = new List<KlineType>();
    private bool _loading = false;

    private bool _loadSuccess = false;

    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
        LayoutService.UpdateTitle(L["Candlestick_Settings"]);

        await LoadList();
    }

    private async Task LoadList()
    {
        _loading = true;
        // Any failed response leaves an empty list and sets _loadSuccess false, which later blocks
        // opening the dialog.
        var res = await ApiService.GetAsync<KlineType[]>("/api/KlineTypeList", "");
        if (res.Success)
        {
            _loadSuccess = true;
            // A successful response with null data still yields an empty list, so Elements is
            // never null.
            Elements = res.Data ?? [];
        }
        else
        {
            _loadSuccess = false;
            Elements = new List<KlineType>();
        }
        _loading = false;
        // Forces a re-render, because this runs after awaits and is also called from the dialog
        // and delete handlers.
        this.StateHasChanged();
    }

    private async Task CreateKlineTypeDialog(KlineType? kt = null)
    {
        // The dialog is refused while a fetch is running or after a failed one, so edits are never
        // made against a list that is stale or missing.
        if (_loading)
        {
            Snackbar?.Add(L["Please_wait_while_loading"], Severity.Error);
            return;
        }

        if (!_loadSuccess)
        {
            Snackbar?.Add(L["Failed_to_load_data"], Severity.Error);
            return;
        }

        string? ActionName = L["Create"];
        // Only a model with a positive TimeLen counts as an edit. Null, or TimeLen 0, shows
        // "Create", though that model is still passed in as DefaultModel.
        if ((kt is not null) && (kt.TimeLen > 0))
        {
            ActionName = L["Edit"];
        }
        var parameters = new DialogParameters
        {
            { "ActionName", ActionName },
            { "DefaultModel", kt }
        };
        // With backdrop click and Escape turned off, only the dialog's own buttons can close it.
        var options = new DialogOptions()
        {
            NoHeader = true,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            MaxWidth = MaxWidth.ExtraSmall,
            FullWidth = true
        };
        // If no dialog service is injected, dialog and result become null, Canceled is treated as
        // true, and nothing is saved.
        var dialog = await (DialogService?.ShowAsync<EditKlineTypeDialog>("", parameters, options) ?? Task.FromResult<IDialogReference?>(null));
        var result = await (dialog?.Result ?? Task.FromResult<DialogResult?>(null));
        if (!(result?.Canceled ?? true))
        {
            if (result?.Data is KlineType KlineTypeModel)
            {
                this.StateHasChanged();
                State.IsLoading = true;
                var res = await ApiService.PostAsync<KlineType, ApiResponse<string>>("/api/KlineTypeUpdate", "", KlineTypeModel);
                if (res.Success)
                {
                    await LoadList();
                }
                else
                {
                    Snackbar?.Add(res.Message ?? L["Unknown_Error"], Severity.Error);
                }
                // Cleared whether the save succeeded or failed.
                State.IsLoading = false;
            }
        }
    }

    private async Task DeleteKlineTypeItem(int TimeLen)
    {
        var check = await ActionConfirmDialog(L["Confirm"], L["Confirm_Deletion"], L["Confirm_Deletion_FinalConfirm"]);
        if (check)
        {
            State.IsLoading = true;
            // TimeLen serves as the item key and is sent in the query string of a GET request.
            var res = await ApiService.GetAsync<ApiResponse<string>>("/api/KlineTypeDelete", $"TimeLen={TimeLen.ToString()}");
            if (res.Success)
            {
                // Unlike a save, a delete reports success with a snackbar before the list is
                // reloaded.
                Snackbar?.Add(L["Action_Successful"], Severity.Info);
                await LoadList();
            }
            else
            {
                Snackbar?.Add(res.Message ?? L["Unknown_Error"], Severity.Error);
            }
            State.IsLoading = false;
            this.StateHasChanged();
        }
    }


}
