/*
 * Blazor page code-behind that lists HTTP proxies fetched from the API, opens a dialog to create
 * or edit one, and deletes entries after confirmation. LoadList fills Elements and sets the
 * _loading and _loadSuccess flags, which the create/edit path checks before it opens its dialog.
 * After a successful save or delete the page reloads the whole list instead of patching Elements
 * locally. State.IsLoading is raised around each write request.
 */
using Blazored.LocalStorage;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Pages;

[Route("/httpproxylist")]

/// <summary>
/// Http代理管理页面
/// </summary>
public partial class HttpProxyList : ProtectedPageBase
{
    /// <summary>
    /// 弹窗服务
    /// </summary>
    [Inject] private ISnackbar Snackbar { get; set; } = null!;


    [Inject] IPreferenceService PreferenceService { get; set; } = null!;

    [Inject] IDialogService DialogService { get; set; } = null!;

    [Inject] NavigationManager Nav { get; set; } = null!;

    [Inject] ApiService ApiService { get; set; } = null!;

    [Inject] DataService DataService { get; set; } = null!;

    [Inject] AuthService AuthService { get; set; } = null!;

    [Inject] LayoutService LayoutService { get; set; } = null!;

    [Inject] AppState State { get; set; } = null!;

    [Inject] ILocalStorageService LocalStorage { get; set; } = null!;
    [Inject] IStringLocalizer<AppStrings> L { get; set; } = null!;

    /// <summary>
    /// True while LoadList awaits the API, and CreateHttpProxyDialog refuses to open the dialog
    /// while it is set.
    /// </summary>
    private bool _loading = false;
    /// <summary>
    /// Holds whether the most recent LoadList call succeeded. It is false until the first load
    /// returns, so create and edit stay blocked after a failed fetch.
    /// </summary>
    private bool _loadSuccess = false;
    /// <summary>
    /// 代理清单绑定
    /// </summary>
    private IEnumerable<HttpProxy> Elements = [];
    /// <summary>
    /// 页面初始化
    /// </summary>
    /// <returns></returns>
    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
        LayoutService.UpdateTitle(L["Http_Proxy_Settings"]);
        await LoadList();
    }
    /// <summary>
    /// 加载代理列表
    /// </summary>
    /// <returns></returns>
    private async Task LoadList()
    {
        _loading = true;
        ApiResponse<HttpProxy[]> result = await ApiService.GetAsync<HttpProxy[]>("/api/HttpProxyList");
        if (result.Success)
        {
            _loadSuccess = true;
            // A successful response with null Data becomes an empty sequence, so the bound list
            // never receives null.
            Elements = result.Data ?? [];
        }
        else
        {
            _loadSuccess = false;
            Elements = [];
        }
        _loading = false;
        // Re-renders with the new Elements and flags, including when LoadList runs after a save or
        // delete.
        StateHasChanged();
    }
    /// <summary>
    /// 新建或编辑代理
    /// </summary>
    /// <returns></returns>
    private async Task CreateHttpProxyDialog(HttpProxy? hp = null)
    {
        if (!_loading)
        {
            if (_loadSuccess == true)
            {
                string actionName = L["Create"];
                // An item with a non-empty GID is treated as an existing entry and gets the Edit
                // title. A null item or an empty GID means Create.
                if (hp != null && !string.IsNullOrEmpty(hp.GID))
                {
                    actionName = L["Edit"];
                }
                var parameters = new DialogParameters();
                parameters.Add("ActionName", actionName);
                // May be null when creating, in which case the dialog receives no default model.
                parameters.Add("DefaultModel", hp);

                // The dialog can be closed only through its own controls, because neither a
                // backdrop click nor the Escape key dismisses it.
                var options = new DialogOptions
                {
                    NoHeader = true,
                    BackdropClick = false,
                    CloseOnEscapeKey = false,
                    MaxWidth = MaxWidth.ExtraSmall,
                    FullWidth = true
                };
                IDialogReference dialog = await DialogService.ShowAsync<Components.Dialogs.EditHttpProxyDialog>("", parameters, options);
                DialogResult res = await dialog.Result;
                // The page saves only when the dialog is confirmed and returns an HttpProxy. Any
                // other result does nothing.
                if (res is not null && !res.Canceled)
                {
                    if (res.Data != null)
                    {
                        if (res.Data is HttpProxy result)
                        {
                            StateHasChanged();
                            State.IsLoading = true;
                            // Create and edit both post to this same endpoint.
                            ApiResponse<ApiResponse<string>> saveResponse = await ApiService.PostAsync<HttpProxy, ApiResponse<string>>("/api/HttpProxyUpdate", "", result);
                            if (saveResponse.Success)
                            {
                                await LoadList();
                            }
                            else
                            {
                                // When the save fails, the list is left as it was and the message
                                // falls back to the localized Unknown_Error text.
                                Snackbar?.Add(saveResponse.Message ?? L["Unknown_Error"], Severity.Error);
                            }
                            State.IsLoading = false;
                        }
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
    /// <summary>
    /// 删除代理
    /// </summary>
    /// <param name="GID"></param>
    /// <returns></returns>
    private async Task DeleteHttpProxyItem(string GID)
    {
        if (await ActionConfirmDialog(L["Confirm"], L["Confirm_Deletion"], L["Confirm_Deletion_FinalConfirm"]))
        {
            State.IsLoading = true;
            // The GID is sent as a query argument in the form GID=value.
            ApiResponse<ApiResponse<string>> result = await ApiService.GetAsync<ApiResponse<string>>("/api/HttpProxyDelete", $"GID={GID}");
            if (result.Success)
            {
                Snackbar?.Add(L["Action_Successful"], Severity.Info);
                await LoadList();
            }
            else
            {
                Snackbar?.Add(result.Message ?? L["Unknown_Error"], Severity.Error);
            }
            // IsLoading is cleared after both success and failure.
            State.IsLoading = false;
            StateHasChanged();
        }
    }

}
