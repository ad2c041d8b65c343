/*
 * Renders a settings page that loads the server's main configuration and its supported language
 * list through ApiService. The user can edit five options and save them back, restart the server,
 * and change the remote admin password. The markup is built by hand in BuildRenderTree from small
 * helpers that each open a render-tree region, so their own sequence numbers can start at zero.
 * OnInitializedAsync fetches the languages and then the configuration; if the configuration load
 * fails or returns no data, LoadConfigSuccess stays false, which disables both Save buttons and
 * makes SaveSettings return early. A successful password change writes the new key to local
 * storage, both under server_key and in the stored server list, and then reloads the app at the
 * root.
 */
using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using CaltaZa.DTO;
using CaltaZa.Services;
using CaltaZa.DataProcess;
using Blazored.LocalStorage;
using Microsoft.Extensions.Localization;
using CaltaZa.Languages;

namespace CaltaZa.Components.Pages;

[Route("/generalsettings")]
public class GeneralSettings : ProtectedPageBase
{
    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;

    [Inject]
    private IPreferenceService PreferenceService { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    [Inject]
    private ApiService ApiService { get; set; } = default!;

    [Inject]
    private DataService DataService { get; set; } = default!;

    [Inject]
    private AuthService AuthService { get; set; } = default!;

    [Inject]
    private LayoutService LayoutService { get; set; } = default!;

    [Inject]
    private AppState State { get; set; } = default!;

    [Inject]
    private ILocalStorageService LocalStorage { get; set; } = default!;

    [Inject]
    IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// Starts as an empty MainConfig and is replaced wholesale by LoadConfig. The select callbacks
    /// write straight into it, and SaveSettings posts it as the request body.
    /// </summary>
    private MainConfig model = new MainConfig();
    MudForm form = null!;
    /// <summary>
    /// Gates saving: both Save buttons render disabled while this is false, and SaveSettings checks
    /// it again before posting.
    /// </summary>
    private bool LoadConfigSuccess = false;

    /// <summary>
    /// Feeds the language select. LoadLngList sets it to an empty list rather than null when the
    /// call fails or returns nothing, so the select just shows no options.
    /// </summary>
    IEnumerable<LngType> LngTypeList = new List<LngType>();

    /// <summary>
    /// These three strings are bound to the password fields. They are only checked in
    /// ChangePassword and are cleared after a successful change.
    /// </summary>
    private string OldServerKey = "";
    private string NewServerKey = "";
    private string ConfirmServerKey = "";
    MudForm formkey = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddAttribute(1, "MaxWidth", MaxWidth.Small);
        builder.AddAttribute(2, "Class", "my-8");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<MudForm>(0);
            container.AddAttribute(1, "Model", model);
            // The reference captured here is what SaveSettings validates. The second form below
            // has no Model, so the password inputs are checked by hand in ChangePassword instead.
            container.AddAttribute(2, "ChildContent", (RenderFragment)(content => RenderSection(content, L["General_Settings"], BuildSettingsGrid)));
            container.AddComponentReferenceCapture(3, value => form = (MudForm)value);
            container.CloseComponent();

            container.OpenComponent<MudForm>(4);
            container.AddAttribute(5, "ChildContent", (RenderFragment)(content => RenderSection(content, L["Update_remote_admin_password"], BuildPasswordGrid)));
            container.AddComponentReferenceCapture(6, value => formkey = (MudForm)value);
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildSettingsGrid(RenderTreeBuilder grid)
    {
        // The option tuples and the bound model property must share one type, because RenderSelect
        // infers T from both. Here T is the type of LngCode.
        RenderSelect(grid, 0, L["Server_Side_Language"], model.LangCode, value => model.LangCode = value,
            LngTypeList.Select(lng => (lng.LngCode, lng.LngName)));

        RenderSelect(grid, 1, L["Run_Mode"].Value + "(" + L["Server_restart_is_required"].Value + ")", model.WorkType, value => model.WorkType = value,
            new[] { ("production", L["Live_Trading"].Value), ("simulation", L["Paper_Trading"].Value) });

        RenderSelect(grid, 2, L["Enable_Http_Proxy"].Value + "(" + L["Server_restart_is_required"].Value + ")", model.EnableProxy, value => model.EnableProxy = value,
            new[] { (0, L["Disabled"].Value), (1, L["Enabled"].Value) });

        // This is a "disabled" flag, so its labels run the other way from the proxy select above:
        // 0 is shown as Enabled and 1 as Disabled.
        RenderSelect(grid, 3, L["Disable_K_Line_Ingestion"], model.DisabledKline, value => model.DisabledKline = value,
            new[] { (0, L["Enabled"].Value), (1, L["Disabled"].Value) });

        RenderSelect(grid, 4, L["Auto_stop_Idle_Data_Ingestion"], model.AutoCloseMarketData, value => model.AutoCloseMarketData = value,
            new[] { (0, L["Enabled"].Value), (1, L["Disabled"].Value) });

        RenderGridItem(grid, 5, item =>
        {
            RenderButton(item, 0, Color.Primary, SaveSettings, !LoadConfigSuccess, L["Save"]);
            // Adds a non-breaking space between the two buttons so they do not touch.
            item.AddMarkupContent(1, "\r\n&nbsp;\r\n");
            // Restart is never disabled, even when the configuration failed to load.
            RenderButton(item, 2, Color.Warning, RestartServerSide, false, L["Restart_Server"]);
        });
    }

    private void BuildPasswordGrid(RenderTreeBuilder grid)
    {
        RenderPasswordField(grid, 0, L["Original_Admin_Password"], OldServerKey, value => OldServerKey = value);
        RenderPasswordField(grid, 1, L["New_Admin_Password"], NewServerKey, value => NewServerKey = value);
        RenderPasswordField(grid, 2, L["Confirm_Admin_Password"], ConfirmServerKey, value => ConfirmServerKey = value);

        // The password Save button depends on the configuration load too, although ChangePassword
        // itself does not check LoadConfigSuccess.
        RenderGridItem(grid, 3, item => RenderButton(item, 0, Color.Primary, ChangePassword, !LoadConfigSuccess, L["Save"]));
    }

    /// <summary>
    /// Wraps one block of content in a paper card: a heading with the given title, a divider, then
    /// the caller's fragment inside a MudGrid.
    /// </summary>
    private static void RenderSection(RenderTreeBuilder builder, string title, RenderFragment gridContent)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddAttribute(1, "Elevation", 0);
        builder.AddAttribute(2, "Class", "pa-6");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudText>(0);
            paper.AddAttribute(1, "Typo", Typo.h6);
            paper.AddAttribute(2, "Class", "mb-4");
            paper.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
            paper.CloseComponent();

            paper.OpenComponent<MudDivider>(4);
            paper.AddAttribute(5, "Class", "mb-6");
            paper.CloseComponent();

            paper.OpenComponent<MudGrid>(6);
            paper.AddAttribute(7, "ChildContent", gridContent);
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private static void RenderGridItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        // Opening a region gives the inner frames their own sequence space, so the 0, 1, 2 used
        // below cannot clash with the caller's numbers.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "xs", 12);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds a full-width outlined dropdown with one MudSelectItem per option tuple. Each item
    /// shows Text, and choosing it passes Value to setValue.
    /// </summary>
    private void RenderSelect<T>(RenderTreeBuilder builder, int sequence, string label, T value, Action<T> setValue, IEnumerable<(T Value, string Text)> options)
    {
        RenderGridItem(builder, sequence, item =>
        {
            item.OpenComponent<MudSelect<T>>(0);
            item.AddAttribute(1, "Label", label);
            item.AddAttribute(2, "Variant", Variant.Outlined);
            item.AddAttribute(3, "Margin", Margin.Dense);
            item.AddAttribute(4, "FullWidth", true);
            item.AddAttribute(5, "Value", value);
            // Creating the callback with this as receiver makes Blazor re-render the page after
            // setValue runs, so the new selection shows at once.
            item.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
            item.AddAttribute(7, "ChildContent", (RenderFragment)(select =>
            {
                // The options are enumerated each time the fragment renders, so a lazy sequence
                // such as the Select over LngTypeList reflects the list as it is at that moment.
                foreach (var option in options)
                {
                    select.OpenComponent<MudSelectItem<T>>(0);
                    select.AddAttribute(1, "Value", option.Value);
                    select.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, option.Text)));
                    select.CloseComponent();
                }
            }));
            item.CloseComponent();
        });
    }

    /// <summary>
    /// Builds a masked text field. Its value lives only in the page field that setValue writes to.
    /// </summary>
    private void RenderPasswordField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setValue)
    {
        RenderGridItem(builder, sequence, item =>
        {
            item.OpenComponent<MudTextField<string>>(0);
            item.AddAttribute(1, "Label", label);
            item.AddAttribute(2, "InputType", InputType.Password);
            item.AddAttribute(3, "Variant", Variant.Outlined);
            item.AddAttribute(4, "Margin", Margin.Dense);
            item.AddAttribute(5, "Value", value);
            item.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            item.CloseComponent();
        });
    }

    /// <summary>
    /// Unlike the other helpers, this does not wrap the button in a MudItem; callers place it
    /// inside a grid item themselves.
    /// </summary>
    private void RenderButton(RenderTreeBuilder builder, int sequence, Color color, Func<Task> onClick, bool disabled, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "Variant", Variant.Filled);
        builder.AddAttribute(2, "Color", color);
        builder.AddAttribute(3, "Margin", "Margin.Dense");
        builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(5, "Disabled", disabled);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();

        LayoutService.UpdateTitle(L["General_Settings"]);

        // The two loads run one after the other. The language options are in place before the
        // configuration that picks among them arrives.
        await LoadLngList();
        await LoadConfig();
    }

    private async Task LoadLngList()
    {
        // The response wrapper gives Success, Data and Message. A failed call shows Message, or a
        // localized fallback when Message is null.
        var resonse = await ApiService.GetAsync<LngType[]>("/api/SupportedLngList", "");

        if (resonse.Success)
        {
            if (resonse.Data != null)
            {
                LngTypeList = resonse.Data;
            }
            else
            {
                // A successful call with no data still yields an empty list, but without an error
                // message.
                LngTypeList = [];
            }
        }
        else
        {
            LngTypeList = [];
            Snackbar?.Add(resonse.Message ?? L["Unknown_Error"], Severity.Error);
        }

        StateHasChanged();
    }

    private async Task LoadConfig()
    {
        // Unlike LoadLngList, a failure here shows nothing to the user. It only leaves
        // LoadConfigSuccess false and the model as it was.
        var resonse = await ApiService.GetAsync<MainConfig>("/api/GetMainConfig", "");

        if (resonse.Success)
        {
            if (resonse.Data != null)
            {
                LoadConfigSuccess = true;

                // Swapping the reference rebinds the form and every select on the next render.
                model = resonse.Data;
            }
            else
            {
                LoadConfigSuccess = false;
            }
        }
        else
        {
            LoadConfigSuccess = false;
        }

        StateHasChanged();
    }

    private async Task ChangePassword()
    {
        // Fields are checked in order, and only the first problem is reported. For example, an
        // empty original and an empty new password report just the original one.
        if (string.IsNullOrEmpty(OldServerKey))
        {
            Snackbar.Add(L["Original_Admin_Password_Required"], Severity.Error);

            return;
        }
        if (string.IsNullOrEmpty(NewServerKey))
        {
            Snackbar.Add(L["New_Admin_Password_Required"], Severity.Error);

            return;
        }
        if (string.IsNullOrEmpty(ConfirmServerKey))
        {
            Snackbar.Add(L["Confirm_Admin_Password_Required"], Severity.Error);

            return;
        }

        // This is an ordinal comparison, so "Abc" and "abc" count as a mismatch.
        if (NewServerKey != ConfirmServerKey)
        {
            Snackbar.Add(L["Passwords_Do_Not_Match"], Severity.Error);
            return;

        }

        PasswordChangeRequest changedata = new PasswordChangeRequest();
        changedata.OldServerKey = OldServerKey;
        changedata.NewServerKey = NewServerKey;
        changedata.ConfirmServerKey = ConfirmServerKey;

        // All three values are sent, including the confirmation that was already compared locally.
        var resonse = await ApiService.PostAsync<PasswordChangeRequest, ApiResponse<string>>("/api/ChangePassword", "", changedata);

        if (resonse.Success)
        {
            // 成功
            Snackbar?.Add(L["Action_Successful"], Severity.Success);

            // The new key is stored under server_key and is also merged into the saved server list
            // for the current address and port.
            await LocalStorage.SetItemAsync("server_key", NewServerKey);

            ServerConnectionInfo serverinfo = new ServerConnectionInfo()
            {
                ServerIP = ApiService.GetServerIpAddress(),
                ServerPort = ApiService.GetServerPort(),
                ServerKey = NewServerKey,
            };

            await SaveServerConnectionInfo(serverinfo);

            // The fields are cleared before navigating, so the old and new keys are not left in
            // the page's state.
            OldServerKey = "";
            NewServerKey = "";
            ConfirmServerKey = "";
            StateHasChanged();

            // Passing true forces a full browser load of the root instead of an in-app route
            // change.
            Nav.NavigateTo("/", true);

        }
        else
        {
            // 失败
            Snackbar?.Add(resonse.Message ?? L["Unknown_Error"], Severity.Error);
        }
    }

    private async Task SaveServerConnectionInfo(ServerConnectionInfo sci)
    {
        try
        {
            if (sci == null)
                return;

            // 没有说明连接名的，以服务器的地址为名
            if (string.IsNullOrEmpty(sci.ServerName))
            {
                // A connection with no name is labelled by its address, for example ServerIP
                // "host" and ServerPort 8080 give "host:8080".
                sci.ServerName = sci.ServerIP + ":" + sci.ServerPort;
            }

            ServerConnectionInfo[]? serverlist = null;

            // 读取现有的服务器列表
            string? jsonstr = await LocalStorage.GetItemAsync<string>("serverlist");
            if (!string.IsNullOrEmpty(jsonstr))
            {
                // Once something is stored, serverlist is non-null even if parsing yields null, so
                // the code takes the search path below with an empty array. Only a missing or
                // empty entry takes the create-new path.
                serverlist = JsonHelper.Deserialize<ServerConnectionInfo[]>(jsonstr) ?? [];
            }

            if (serverlist != null)
            {
                ServerConnectionInfo? findserver = null;
                for (int i = 0; i < serverlist.Length; i++)
                {
                    // Entries are matched by IP and port together. The name plays no part, so an
                    // existing entry keeps its own name.
                    if (serverlist[i].ServerIP == sci.ServerIP && serverlist[i].ServerPort == sci.ServerPort)
                    {
                        findserver = serverlist[i];
                        break;
                    }
                }

                // On no match, the existing entries are copied into an ArrayList, the new
                // connection is appended, and the result is turned back into a typed array before
                // it is written back.
                if (findserver == null)
                {
                    // 不存在，增加
                    ArrayList alist = new ArrayList();
                    for (int i = 0; i < serverlist.Length; i++)
                    {
                        alist.Add(serverlist[i]);
                    }
                    alist.Add(sci);

                    serverlist = (ServerConnectionInfo[])alist.ToArray(typeof(ServerConnectionInfo));

                    // 保存
                    await LocalStorage.SetItemAsync("serverlist", JsonHelper.Serialize(serverlist));
                }
                else
                {
                    // 存在
                    if (findserver.ServerKey != sci.ServerKey)
                    {
                        // Only the key is updated in place, and storage is rewritten only when the
                        // key actually differs, so saving the same key twice writes nothing.
                        findserver.ServerKey = sci.ServerKey;

                        await LocalStorage.SetItemAsync("serverlist", JsonHelper.Serialize(serverlist));
                    }
                }
            }
            else
            {
                // 增加
                serverlist = [sci];

                // 保存
                await LocalStorage.SetItemAsync("serverlist", JsonHelper.Serialize(serverlist));
            }
        }
        catch (Exception ex)
        {
            // Any error while reading, parsing or writing the list is shown through the localized
            // login-failure text with the exception message filled in.
            Snackbar.Add(L["Login_failed__0_", ex.Message].ToString(), Severity.Error);
        }
    }

    private async Task SaveSettings()
    {
        // Validation runs before the re-render, so any field errors appear even when the method
        // then returns.
        await form.ValidateAsync();

        StateHasChanged();

        if (!form.IsValid)
        {
            return;
        }
        else
        {
            // This still guards the post when the button is reached another way, so defaults are
            // never saved over a configuration that was never loaded.
            if (LoadConfigSuccess == false)
            {
                return;
            }
        }

        // The shared loading flag is set for the length of the request and cleared after either
        // outcome.
        State.IsLoading = true;

        var resonse = await ApiService.PostAsync<MainConfig, ApiResponse<string>>("/api/SaveMainConfig", "", model);
        if (resonse.Success)
        {
            // 成功
            Snackbar?.Add(L["Action_Successful"], Severity.Success);

            // After a successful save, the configuration is fetched again so the form shows what
            // the server now holds.
            await LoadConfig();

        }
        else
        {
            // 失败
            Snackbar?.Add(resonse.Message ?? L["Unknown_Error"], Severity.Error);
        }

        State.IsLoading = false;

        StateHasChanged();
    }

    private async Task RestartServerSide()
    {
        bool? result = await ActionConfirmDialog(L["Confirm"], L["Confirm_to_Restart_Server"], L["Confirm_to_Restart_Server_FinalConfirm"], false, Color.Warning);
        // Only an explicit false stops here. Any other result, including null, goes on to the
        // restart request.
        if (result == false)
        {
            return;
        }

        State.IsLoading = true;

        // The restart is a GET with no body, and on success it shows an informational message
        // rather than a success one.
        var resonse = await ApiService.GetAsync<ApiResponse<string>>("/api/Restart", "");

        if (resonse.Success)
        {
            // 成功
            Snackbar?.Add(L["Action_Successful"], Severity.Info);

        }
        else
        {
            // 失败
            Snackbar?.Add(resonse.Message ?? L["Unknown_Error"], Severity.Error);
        }

        State.IsLoading = false;

        StateHasChanged();
    }


}
