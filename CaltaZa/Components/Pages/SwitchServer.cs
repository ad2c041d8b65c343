/*
 * Lists saved server connections from browser local storage in a grid, where each row can be
 * renamed, deleted or used to log in to that server. The list is read at initialization into
 * _elements, and edits or deletions write the whole list back as JSON under the same serverlist
 * key. A switch asks for confirmation, shows a login overlay and calls AuthService.Login. The
 * outcome comes back through the AuthService OnLogin event, which this page subscribes to on
 * initialization and removes in Dispose. On success the server values are stored and the app is
 * reloaded at its root; on failure the message is shown as an error.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Blazored.LocalStorage;
using MudBlazor;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;

namespace CaltaZa.Components.Pages
{
    [Route("/switchserver")]
    public class SwitchServer : ProtectedPageBase, IDisposable
    {
        [Inject]
        private ISnackbar Snackbar { get; set; } = null!;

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
        /// Rows shown by the grid. It is replaced wholesale on load and otherwise changed in place,
        /// so edits and deletions persist the same instances the grid shows.
        /// </summary>
        private List<ServerConnectionInfo> _elements = new();
        private MudDataGrid<ServerConnectionInfo>? _elementGrid;
        /// <summary>
        /// True from the moment a confirmed switch starts until OnLogin answers; it alone controls
        /// whether the overlay is visible.
        /// </summary>
        private bool _isLogining = false;

        /// <summary>
        /// Subscribes to the shared AuthService login event before the list loads; Dispose removes
        /// the handler when the page goes away.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();
            LayoutService.UpdateTitle(L["Switch_Server"]);

            AuthService.OnLogin += OnLogin;

            await LoadServerConnectionList();
        }

        /// <summary>
        /// Without this, the shared AuthService would keep calling this page's handler after the
        /// page is gone, so a later login elsewhere would still show snackbars, write storage and
        /// navigate.
        /// </summary>
        public void Dispose() => AuthService.OnLogin -= OnLogin;

        /// <summary>
        /// Handles every login raised by AuthService while the page is alive, not only the ones
        /// started here. It is async void because an event handler returns nothing to await.
        /// </summary>
        private async void OnLogin(string serverip, int serverport, string key, bool keyOK, string authMsg)
        {
            // Both flags are cleared first, on success and failure alike, so neither loading state
            // is left set whichever way the login ends.
            State.IsLoading = false;
            _isLogining = false;
            if (keyOK)
            {
                //监听的是通用的登录事件，需要判断是否已经登录
                Snackbar.Add(L["Login_successful"].ToString(), Severity.Success);

                // The connection values are awaited into local storage before navigating, so they
                // are written before the page reloads.
                await LocalStorage.SetItemAsync("server_ip", serverip);
                await LocalStorage.SetItemAsync("server_port", serverport);
                await LocalStorage.SetItemAsync("server_key", key);

                StateHasChanged();

                // forceLoad is true, so the browser loads the root afresh instead of routing
                // inside the running app, and its in-memory state is discarded.
                Nav.NavigateTo("/", true);

            }
            else
            {
                // On failure the page stays where it is and the list is unchanged; the text shown
                // is whatever AuthService passed as authMsg.
                Snackbar.Add(authMsg, Severity.Error);
            }
        }

        private async Task LoadServerConnectionList()
        {
            // Starts from an empty list each time, so a missing or unreadable entry leaves the
            // grid with no rows.
            _elements = new List<ServerConnectionInfo>();
            ServerConnectionInfo[]? list = null;
            // The list is stored as one JSON string, the same form that DeleteServer and
            // OpenEditCellDialog write back.
            string? rawList = await LocalStorage.GetItemAsync<string?>("serverlist");
            if (!string.IsNullOrEmpty(rawList))
            {
                // A null or empty string skips this step and leaves list null, and a value that
                // deserializes to null becomes an empty array, so both cases end with no rows.
                list = JsonHelper.Deserialize<ServerConnectionInfo[]>(rawList) ?? Array.Empty<ServerConnectionInfo>();
            }

            if (list != null)
                for (int i = 0; i < list.Length; i++)
                {
                    _elements.Add(list[i]);
                }
        }

        private async Task SwitchToServer(ServerConnectionInfo sci)
        {
            // Nothing happens unless the confirmation dialog returns true.
            if (await ActionConfirmDialog(L["Confirm"], L["Switch_Server"], L["Confirm_To_SwitchServer"], false, Color.Info))
            {
                //开始登录
                State.IsLoading = true;
                _isLogining = true;
                // Re-renders right away so the overlay appears before the awaited login call.
                StateHasChanged();
                // No result is read here. Completion is reported through the OnLogin event, which
                // clears the flags set above.
                await AuthService.Login(sci.ServerIP, sci.ServerPort, sci.ServerKey);
            }
        }

        private async Task DeleteServer(ServerConnectionInfo sci)
        {
            if (await ActionConfirmDialog(L["Confirm"], L["Confirm_Deletion"], L["Confirm_Deletion_FinalConfirm"], false, Color.Info))
            {
                // Removes the row's item and then rewrites the full remaining list, so storage
                // matches the grid once the click callback re-renders the page.
                _elements.Remove(sci);
                if (_elements != null)
                {
                    await LocalStorage.SetItemAsync("serverlist", JsonHelper.Serialize(_elements));
                }
            }
        }

        private async Task OpenEditCellDialog(ServerConnectionInfo sci)
        {
            // A non-null result is taken as the new name, and the current name is passed in as the
            // starting value.
            var editStr = await EditCellDialog(L["Confirm"], L["Edit"], L["ServerName"], sci.ServerName, true, Color.Primary);
            if (editStr != null)
            {
                // The row object is edited in place. Because it is the same instance held in
                // _elements, serializing _elements stores the new name.
                sci.ServerName = editStr;
                if (_elements != null)
                {
                    await LocalStorage.SetItemAsync("serverlist", JsonHelper.Serialize(_elements));
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers here are fixed literals so that Blazor's diff can match each frame
            // between renders. They must stay constant for each call site and increase through the
            // method, and gaps between them are allowed.
            builder.OpenComponent<MudDataGrid<ServerConnectionInfo>>(0);
            builder.AddComponentParameter(1, "Items", _elements);
            builder.AddComponentParameter(2, "Bordered", true);
            builder.AddComponentParameter(3, "Dense", true);
            builder.AddComponentParameter(4, "Striped", true);
            builder.AddComponentParameter(5, "Style", "margin:10px;");
            builder.AddAttribute(6, "ToolBarContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudText>(7);
                toolbar.AddComponentParameter(8, "Typo", Typo.h6);
                toolbar.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(10, "切换服务器")));
                toolbar.CloseComponent();
                toolbar.OpenComponent<MudSpacer>(12);
                toolbar.CloseComponent();
            }));
            builder.AddAttribute(13, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<PropertyColumn<ServerConnectionInfo, string>>(14);
                columns.AddComponentParameter(15, "Property", (Expression<Func<ServerConnectionInfo, string>>)(x => x.ServerName));
                columns.AddComponentParameter(16, "Title", (string)L["ServerName"]);
                // The name cell shows the name text followed by an edit button for that row's
                // item.
                columns.AddComponentParameter(17, "CellTemplate", (RenderFragment<CellContext<ServerConnectionInfo>>)(context => cell =>
                {
                    cell.AddContent(18, context.Item.ServerName);
                    cell.OpenComponent<MudIconButton>(20);
                    cell.AddComponentParameter(21, "Size", Size.Small);
                    cell.AddComponentParameter(22, "Icon", Icons.Material.Outlined.Edit);
                    // Each button callback is created with this page as its receiver, so the page
                    // re-renders after the handler's task finishes; that is how edits and
                    // deletions show up in the grid.
                    cell.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditCellDialog(context.Item)));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();

                columns.OpenComponent<PropertyColumn<ServerConnectionInfo, string>>(25);
                columns.AddComponentParameter(26, "Property", (Expression<Func<ServerConnectionInfo, string>>)(x => x.ServerIP));
                columns.AddComponentParameter(27, "Title", (string)L["Server_IP"]);
                columns.CloseComponent();

                columns.OpenComponent<PropertyColumn<ServerConnectionInfo, int>>(29);
                columns.AddComponentParameter(30, "Property", (Expression<Func<ServerConnectionInfo, int>>)(x => x.ServerPort));
                columns.AddComponentParameter(31, "Title", (string)L["Server_Port"]);
                columns.CloseComponent();

                // A template column with no bound property holds the switch and delete actions for
                // each row.
                columns.OpenComponent<TemplateColumn<ServerConnectionInfo>>(33);
                columns.AddComponentParameter(34, "CellClass", "d-flex justify-between");
                columns.AddComponentParameter(35, "CellTemplate", (RenderFragment<CellContext<ServerConnectionInfo>>)(context => cell =>
                {
                    cell.OpenComponent<MudButton>(36);
                    cell.AddComponentParameter(37, "Size", Size.Small);
                    cell.AddComponentParameter(38, "StartIcon", Icons.Material.Outlined.SyncAlt);
                    cell.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchToServer(context.Item)));
                    cell.AddAttribute(40, "ChildContent", (RenderFragment)(content => content.AddContent(41, (string)L["Switch"])));
                    cell.CloseComponent();
                    cell.AddMarkupContent(42, "&nbsp;&nbsp;");
                    cell.OpenComponent<MudButton>(43);
                    cell.AddComponentParameter(44, "Size", Size.Small);
                    cell.AddComponentParameter(45, "StartIcon", Icons.Material.Outlined.Delete);
                    cell.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteServer(context.Item)));
                    cell.AddAttribute(47, "ChildContent", (RenderFragment)(content => content.AddContent(48, (string)L["Delete"])));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();
            }));
            builder.AddAttribute(49, "NoRecordsContent", (RenderFragment)(noRecords =>
            {
                noRecords.OpenComponent<MudText>(50);
                noRecords.AddAttribute(51, "ChildContent", (RenderFragment)(text => text.AddContent(52, (string)L["No_records"])));
                noRecords.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(53, value => _elementGrid = (MudDataGrid<ServerConnectionInfo>)value);
            builder.CloseComponent();

            //正在登录过渡层
            builder.OpenComponent<MudOverlay>(55);
            builder.AddComponentParameter(56, "DarkBackground", true);
            // A high z-index so the overlay stacks above the page content while a login is in
            // progress.
            builder.AddComponentParameter(57, "ZIndex", 9999);
            // This overlay is driven by _isLogining, not by State.IsLoading: SwitchToServer sets it
            // when its login starts and OnLogin clears it when the login answers.
            builder.AddComponentParameter(58, "Visible", _isLogining);
            // This is a two-way binding. If the overlay reports a visibility change, the field
            // follows it, so the next render does not reopen the overlay.
            builder.AddComponentParameter(59, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _isLogining = value));
            builder.AddAttribute(60, "ChildContent", (RenderFragment)(overlay =>
            {
                overlay.OpenComponent<MudStack>(61);
                overlay.AddComponentParameter(62, "AlignItems", AlignItems.Center);
                overlay.AddAttribute(63, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudProgressCircular>(64);
                    stack.AddComponentParameter(65, "Color", Color.Primary);
                    stack.AddComponentParameter(66, "Indeterminate", true);
                    stack.AddComponentParameter(67, "Size", Size.Large);
                    stack.CloseComponent();
                    stack.OpenComponent<MudText>(69);
                    stack.AddComponentParameter(70, "Typo", Typo.h6);
                    stack.AddComponentParameter(71, "Color", Color.Info);
                    stack.AddAttribute(72, "ChildContent", (RenderFragment)(text => text.AddContent(73, "Loading...")));
                    stack.CloseComponent();
                }));
                overlay.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
