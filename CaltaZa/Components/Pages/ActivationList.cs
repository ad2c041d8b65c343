/*
 * Shows the account authorized on the server and a table of its licensed modules, and offers
 * logout, module removal and a dialog to add modules. LoadAuthList is the one place that fetches
 * /api/AuthItemList and resets the account fields and the row list. The page calls it on start and
 * again after each successful action, so the table always reflects the server's latest answer. The
 * render tree is built by hand: an alert with the account and a logout link, then a MudTable whose
 * toolbar, header and rows come from helper methods. _loading and _loadSuccess decide whether the
 * add-module dialog may open.
 */
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CaltaZa.Components.Pages
{
    [Route("/activationlist")]
    public class ActivationList : ProtectedPageBase
    {
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IPreferenceService PreferenceService { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private NavigationManager Nav { get; set; }
        [Inject] private ApiService ApiService { get; set; }
        [Inject] private DataService DataService { get; set; }
        [Inject] private AuthService AuthService { get; set; }
        [Inject] private LayoutService LayoutService { get; set; }
        [Inject] private AppState State { get; set; }
        [Inject] private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; }
        [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Languages.AppStrings> L { get; set; }

        /// <summary>
        /// Real account name, empty when no account is logged in or loading failed; an empty value
        /// hides the logout link and is passed to the add-module dialog.
        /// </summary>
        private string _LoginAccount = "";
        /// <summary>
        /// Text shown in the alert: either the account name or a localized status such as loading,
        /// not logged in or loading failed.
        /// </summary>
        private string _LoginAccountText = "";
        /// <summary>
        /// Set only from the add-module dialog's result and handed back to the next dialog, so a
        /// value entered once is offered again.
        /// </summary>
        private string _DefaultSmsCode = "";
        /// <summary>
        /// Rows for the table; the code resets it to an empty list rather than null when there is
        /// nothing to show.
        /// </summary>
        private IEnumerable<SoftAuthItem>? Elements = new List<SoftAuthItem>();
        /// <summary>
        /// True while LoadAuthList is waiting; it drives the table's progress bar and blocks the
        /// add-module dialog.
        /// </summary>
        private bool _loading = false;
        /// <summary>
        /// Records whether the last load succeeded; the add-module dialog refuses to open after a
        /// failed load.
        /// </summary>
        private bool _loadSuccess = false;

        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();
            // Placeholder text until LoadAuthList replaces it with the account name or a status.
            _LoginAccountText = L["Loading"];
            LayoutService.UpdateTitle(L["Activation_Renewal"]);
            await LoadAuthList();
        }
        private async Task RemoveAuthItem(string productCode)
        {
            // Nothing happens when the user declines the confirmation.
            bool isConfirmed = await this.ActionConfirmDialog(L["Confirm"], L["Remove_Module"], L["Confirm_To_Remove_Module"]);
            if (isConfirmed)
            {
                State.IsLoading = true;
                // The product code is sent as the ProductCode query parameter.
                var query = $"ProductCode={productCode}";
                var removeRes = await ApiService.GetAsync<ApiResponse<string?>>("/api/RemoveAuthItem", query);
                if (removeRes!.Success)
                {
                    Snackbar?.Add(L["Action_Successful"], Severity.Info);
                    // Reloading removes the deleted module from the table.
                    await LoadAuthList();
                }
                else
                {
                    // Falls back to a generic localized error when the server sends no message.
                    Snackbar?.Add(removeRes.Message ?? L["Unknown_Error"], Severity.Error);
                }
                // The shared loading flag is cleared on both success and failure.
                State.IsLoading = false;
                StateHasChanged();
            }
        }
        private async Task LogOutSoftAccount()
        {
            bool isConfirmed = await this.ActionConfirmDialog(L["Confirm"], L["Logout"], L["Logout_of_account_on_the_server"]);
            if (isConfirmed)
            {
                State.IsLoading = true;
                // The current UTC Unix timestamp goes with the logout request as the ts parameter.
                var ts = Utils.Unix_TimeStamp(DateTime.UtcNow);
                var query = $"ts={ts}";
                var res = await ApiService.GetAsync<ApiResponse<string?>>("/api/LogOutAccount", query);
                if (res!.Success)
                {
                    Snackbar?.Add(L["Action_Successful"], Severity.Info);
                    // The reload picks up whatever account state the server now reports, which
                    // updates the alert and the logout link.
                    await LoadAuthList();
                }
                else
                {
                    Snackbar?.Add(res.Message ?? L["Unknown_Error"], Severity.Error);
                }
                State.IsLoading = false;
                StateHasChanged();
            }
        }
        private async Task CreateModuleDialog()
        {
            // Opening the dialog mid-load would pass a stale or empty module list, so it is
            // refused with a message.
            if (!_loading)
            {
                if (_loadSuccess)
                {
                    // Builds a comma-separated list of current product codes with a trailing
                    // comma; codes A and B give "A,B,".
                    var currentAuthList = "";
                    if (Elements is not null)
                    {
                        foreach (var item in Elements)
                        {
                            currentAuthList = currentAuthList + item.ProductCode + ",";
                        }
                    }
                    // A null result means the dialog was cancelled, and the page is left
                    // unchanged.
                    var result = await this.OpenCreateModuleDialog(_LoginAccount, _DefaultSmsCode, currentAuthList);
                    if (result is not null)
                    {
                        // Keeps the account and code the user entered, then reloads to show any
                        // newly added modules.
                        _LoginAccount = result.Value.Item1;
                        _DefaultSmsCode = result.Value.Item2;
                        await LoadAuthList();
                    }
                }
                else
                {
                    Snackbar?.Add(L["Failed_to_load_auth_data"], Severity.Error);
                }
            }
            else
            {
                Snackbar?.Add(L["Please_wait_while_loading"], Severity.Error);
            }
        }
        private async Task LoadAuthList()
        {
            _loading = true;
            var res = await ApiService.GetAsync<SoftAuth>("/api/AuthItemList", "");
            if (res!.Success)
            {
                _loadSuccess = true;
                // Only a non-empty LoginAccount counts as logged in; otherwise any returned list
                // is ignored and the table is cleared.
                if (res.Data is not null && res.Data.LoginAccount is not null && res.Data.LoginAccount != "")
                {
                    _LoginAccount = res.Data.LoginAccount;
                    _LoginAccountText = res.Data.LoginAccount;
                    Elements = res.Data.AuthList;
                }
                else
                {
                    _LoginAccount = "";
                    _LoginAccountText = L["Not_Logged_In"];
                    Elements = new List<SoftAuthItem>();
                }
            }
            else
            {
                // On failure the account is cleared, which hides logout, and _loadSuccess blocks
                // the add-module dialog.
                _loadSuccess = false;
                _LoginAccount = "";
                _LoginAccountText = L["Loading_Failed"];
                Elements = new List<SoftAuthItem>();
            }
            // Cleared after either branch; StateHasChanged is needed because this runs after
            // awaits and event handlers.
            _loading = false;
            StateHasChanged();
        }
        private string GetExpireTime(long ts)
        {
            var dt = ts.From_UnixTime();
            // Expiry timestamps at or after the 2049 cutoff are shown as never expiring; earlier
            // ones are formatted year-month-day.
            if (dt >= new DateTime(2049, 1, 1))
            {
                return L["Never_Expires"];
            }
            else
            {
                return dt.ToString("yyyy-MM-dd");
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position so Blazor's diff can match frames
            // between renders.
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Normal);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddContent(3, (string)L["Authorized_Account"]);
                alert.AddContent(4, ": ");
                alert.AddContent(5, _LoginAccountText);
                alert.AddMarkupContent(6, " &nbsp;&nbsp; ");
                alert.OpenComponent<MudLink>(7);
                // The logout link is hidden whenever no account name is held.
                alert.AddComponentParameter(8, "hidden", string.IsNullOrEmpty(_LoginAccount));
                alert.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LogOutSoftAccount));
                alert.AddComponentParameter(10, "ChildContent", (RenderFragment)(link => link.AddContent(11, (string)L["Logout"])));
                alert.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTable<SoftAuthItem>>(12);
            // Items is read again on each render, so reassigning Elements in LoadAuthList replaces
            // the rows.
            builder.AddComponentParameter(13, "Items", Elements);
            builder.AddComponentParameter(14, "Hover", true);
            builder.AddComponentParameter(15, "Breakpoint", Breakpoint.Sm);
            builder.AddComponentParameter(16, "Loading", _loading);
            builder.AddComponentParameter(17, "Dense", true);
            builder.AddComponentParameter(18, "LoadingProgressColor", Color.Info);
            builder.AddComponentParameter(19, "Style", "margin:10px;");
            // int.MaxValue rows per page puts every module on a single page.
            builder.AddComponentParameter(20, "RowsPerPage", int.MaxValue);
            builder.AddComponentParameter(21, "ToolBarContent", (RenderFragment)BuildToolBar);
            builder.AddComponentParameter(22, "HeaderContent", (RenderFragment)BuildHeader);
            // For each item, MudTable calls this template, which hands the row builder and item to
            // BuildRow.
            builder.AddComponentParameter(23, "RowTemplate", (RenderFragment<SoftAuthItem>)(item => row => BuildRow(row, item)));
            builder.AddComponentParameter(24, "NoRecordsContent", (RenderFragment)(empty =>
            {
                empty.OpenComponent<MudText>(25);
                empty.AddComponentParameter(26, "ChildContent", (RenderFragment)(text => text.AddContent(27, (string)L["No_records"])));
                empty.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildToolBar(RenderTreeBuilder toolbar)
        {
            toolbar.OpenComponent<MudSpacer>(0);
            toolbar.CloseComponent();
            toolbar.OpenComponent<MudButton>(1);
            toolbar.AddComponentParameter(2, "Variant", Variant.Filled);
            toolbar.AddComponentParameter(3, "StartIcon", Icons.Material.Filled.Login);
            toolbar.AddComponentParameter(4, "Color", Color.Primary);
            // The button opens the add-module flow in CreateModuleDialog.
            toolbar.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateModuleDialog));
            toolbar.AddComponentParameter(6, "ChildContent", (RenderFragment)(button => button.AddContent(7, (string)L["New_Authorization_Module"])));
            toolbar.CloseComponent();
        }

        private void BuildHeader(RenderTreeBuilder header)
        {
            // Sequences step by 10 because AddHeaderCell uses sequence, sequence+1 and sequence+2;
            // the second cell takes 10, 11 and 12.
            AddHeaderCell(header, 0, L["Module"]);
            AddHeaderCell(header, 10, L["Max_Position_USD_"]);
            AddHeaderCell(header, 20, L["APIs_per_Exchange"]);
            AddHeaderCell(header, 30, L["Expiration_Date"]);
            // Header for the column that holds each row's remove button.
            AddHeaderCell(header, 40, "--");
        }

        private static void AddHeaderCell(RenderTreeBuilder header, int sequence, string text)
        {
            header.OpenComponent<MudTh>(sequence);
            header.AddComponentParameter(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 2, text)));
            header.CloseComponent();
        }

        private void BuildRow(RenderTreeBuilder row, SoftAuthItem item)
        {
            row.OpenComponent<MudTd>(0);
            row.AddComponentParameter(1, "DataLabel", (string)L["Module"]);
            // The product code is turned into a display name by DataService.GetModuleName.
            row.AddComponentParameter(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(3, DataService.GetModuleName(item.ProductCode))));
            row.CloseComponent();

            row.OpenComponent<MudTd>(4);
            row.AddComponentParameter(5, "DataLabel", (string)L["Max_Position_USD_"]);
            row.AddComponentParameter(6, "ChildContent", (RenderFragment)(cell =>
            {
                // A HoldLimit of 0 or below is shown as unlimited; 5000 is shown as "5000 (USD)".
                if (item.HoldLimit > 0)
                {
                    cell.OpenElement(7, "span");
                    cell.AddContent(8, item.HoldLimit);
                    cell.AddContent(9, " (USD)");
                    cell.CloseElement();
                }
                else
                {
                    cell.OpenElement(10, "span");
                    cell.AddContent(11, (string)L["Unlimited"]);
                    cell.CloseElement();
                }
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(12);
            row.AddComponentParameter(13, "DataLabel", (string)L["APIs_per_Exchange"]);
            // Number of APIs allowed per exchange, shown as the raw AuthCount.
            row.AddComponentParameter(14, "ChildContent", (RenderFragment)(cell => cell.AddContent(15, item.AuthCount)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(16);
            row.AddComponentParameter(17, "DataLabel", (string)L["Expiration_Date"]);
            // ExpireTime is a Unix timestamp formatted by GetExpireTime.
            row.AddComponentParameter(18, "ChildContent", (RenderFragment)(cell => cell.AddContent(19, GetExpireTime(item.ExpireTime))));
            row.CloseComponent();

            row.OpenComponent<MudTd>(20);
            row.AddComponentParameter(21, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudButton>(22);
                cell.AddComponentParameter(23, "Variant", Variant.Filled);
                cell.AddComponentParameter(24, "Color", Color.Secondary);
                // The lambda captures this row's item, so each button removes its own product
                // code.
                cell.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAuthItem(item.ProductCode)));
                cell.AddComponentParameter(26, "ChildContent", (RenderFragment)(button => button.AddContent(27, (string)L["Remove_Module"])));
                cell.CloseComponent();
            }));
            row.CloseComponent();
        }
    }
}
