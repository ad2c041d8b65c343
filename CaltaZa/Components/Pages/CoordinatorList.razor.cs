/*
 * Shows the coordinators of one kind, chosen by the CoorType query value ("spot" or "future"), and
 * lets the user create, edit, change the status of and delete them through dialogs that call the
 * backend API. On initialization the page sets its title, fetches the list once, then starts a
 * loop that fetches it again every two seconds until Dispose cancels the shared token source.
 * LoadList is the one place that fills Elements, and the _loading flag makes overlapping fetches
 * skip. Results of saves, status changes and deletes are reported as snackbar messages.
 */
using Blazored.LocalStorage;
using CaltaZa.Components.Dialogs;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Collections;

namespace CaltaZa.Components.Pages
{
    [Route("/coordinatorlist")]
    public partial class CoordinatorList : ProtectedPageBase, IDisposable
    {
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IPreferenceService PreferenceService { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = null!;
        [Inject] private ApiService ApiService { get; set; } = null!;
        [Inject] private DataService DataService { get; set; } = null!;
        [Inject] private AuthService AuthService { get; set; } = null!;
        [Inject] private LayoutService LayoutService { get; set; } = null!;
        [Inject] private AppState State { get; set; } = null!;
        [Inject] private ILocalStorageService LocalStorage { get; set; } = null!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

        /// <summary>
        /// Replaced as a whole on each load, never changed in place; a failed fetch leaves it empty
        /// rather than keeping the old rows.
        /// </summary>
        IEnumerable<CoordinatorInfo> Elements = new List<CoordinatorInfo>();
        /// <summary>
        /// Read from the query string, e.g. /coordinatorlist?CoorType=spot, and passed on both to
        /// the list request and to the edit dialog.
        /// </summary>
        [SupplyParameterFromQuery] public string CoorType { get; set; } = "";
        /// <summary>
        /// Stays empty when CoorType is neither known value.
        /// </summary>
        string PageName = "";

        /// <summary>
        /// Shared by the polling loop and Dispose; cancelling it makes the pending
        /// WaitForNextTickAsync throw, which ends the loop.
        /// </summary>
        CancellationTokenSource _cts = new CancellationTokenSource();
        bool _loading;

        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();
            // The title is the two localized strings joined with no separator.
            if (CoorType == "spot")
            {
                LayoutService.UpdateTitle(L["Spot"] + L["Coordinator"]);
                PageName = L["Spot"] + L["Coordinator"];
            }
            else if (CoorType == "future")
            {
                LayoutService.UpdateTitle(L["Future"] + L["Coordinator"]);
                PageName = L["Future"] + L["Coordinator"];
            }
            else
            {
                // 如果不在以上两个类型，即为异常情况
                LayoutService.UpdateTitle(L["Unknown"]);
            }

            await LoadList();
            StartPollingLoop();
        }

        private async Task LoadList()
        {
            // When a fetch is already running, for example a slow request still pending when a
            // poll tick arrives, this call returns at once without loading.
            if (_loading)
                return;

            _loading = true;
            var res = await ApiService.GetAsync<CoordinatorInfo[]>("/api/CoordinatorList", $"CoorType={CoorType}");
            // On success a null payload becomes an empty array, so Elements is never null.
            if (res.Success)
                Elements = res.Data ?? Array.Empty<CoordinatorInfo>();
            else
                Elements = new List<CoordinatorInfo>();
            _loading = false;
            // Needed because this also runs from the timer loop, outside the usual event-driven
            // render.
            StateHasChanged();
        }

        private async Task StartPollingLoop()
        {
            // The loop awaits each LoadList before waiting again, and PeriodicTimer gives at most
            // one pending tick, so ticks missed during a slow load do not pile up.
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(2));
            try
            {
                // The empty catch below absorbs the cancellation raised by Dispose, and any
                // exception from LoadList, so the loop just stops.
                while (await timer.WaitForNextTickAsync(_cts.Token))
                    await LoadList();
            }
            catch { }
        }

        // Leaving the page ends the polling loop.
        public void Dispose() => _cts.Cancel();

        /// <summary>
        /// Asks for confirmation, then sends the coordinator's GID and the Status value; the list
        /// is not reloaded here, so the new status shows up on the next poll tick.
        /// </summary>
        private async Task SetCoorinatorStatus(CoordinatorInfo ci, int Status)
        {
            DialogParameters parameters = new DialogParameters();
            parameters.Add("ContentText", L["Confirm_the_action"].ToString());
            parameters.Add("ButtonText", L["Confirm"].ToString());
            parameters.Add("Color", Color.Primary);

            var options = new DialogOptions
            {
                MaxWidth = MaxWidth.Large, FullWidth = true,
                Position = DialogPosition.Center,
                CloseOnEscapeKey = true
            };

            var dialogRef = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), parameters, options);
            var result = await dialogRef.Result;

            // A null result or a cancelled dialog means nothing is sent.
            if (result != null && !result.Canceled)
            {
                var res = await ApiService.GetAsync<ApiResponse<string>>("/api/CoordinatorStatus", $"GID={ci.GID}&Status={Status}");
                if (res.Success)
                {
                    // The server's message is preferred; the localized text is used only when it
                    // is null.
                    Snackbar.Add(res.Message ?? L["Action_Successful"], Severity.Info);
                }
                else
                {
                    Snackbar.Add(res.Message ?? L["Unknown_Error"], Severity.Error);
                }

                StateHasChanged();
            }
        }

        /// <summary>
        /// Create and edit both pass ci as the dialog's starting model; isEdit only changes the
        /// action label shown.
        /// </summary>
        private async Task OpenEditDialog(CoordinatorInfo ci, bool isEdit)
        {
            string actionName = L["Create"];
            if (isEdit)
                actionName = L["Edit"];


            DialogParameters parameters = new DialogParameters();
            parameters.Add("ActionName", actionName);
            parameters.Add("CoorType", CoorType);
            parameters.Add("DefaultModel", ci);

            var options = new DialogOptions
            {
                NoHeader = true, BackdropClick = false,
                CloseOnEscapeKey = false, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true
            };

            var dialogRef =
                await DialogService.ShowAsync<EditCoordinatorDialog>("", parameters, options);
            var result = await dialogRef.Result;

            if (result != null && !result.Canceled)
            {
                // Only a confirmed dialog that returned data is saved; that data is cast to
                // CoordinatorInfo and posted.
                if (result.Data != null)
                {
                    var smodel = (CoordinatorInfo)result.Data;
                    var res = await ApiService.PostAsync<CoordinatorInfo, string>("/api/CoordinatorSave", "", smodel);
                    if (res.Success)
                    {
                        Snackbar.Add(L["Action_Successful"], Severity.Success);
                        // Reloads right after a successful save instead of waiting for the next
                        // poll.
                        await LoadList();
                    }
                    else
                        Snackbar.Add(res.Message ?? L["Unknown_Error"], Severity.Error);
                }
            }
        }

        private async Task DeleteItem(string GID)
        {
            // ActionConfirmDialog comes from the base page; the delete request is sent only when
            // it returns true.
            if (await ActionConfirmDialog(L["Confirm"], L["Confirm_Deletion"], L["Confirm_Deletion_FinalConfirm"], false, Color.Warning))
            {
                // While the delete request runs, poll ticks find _loading set and skip their
                // fetch.
                _loading = true;
                var res = await ApiService.GetAsync<string>("/api/CoordinatorDelete", $"GID={GID}");
                if (res.Success)
                {
                    await LoadList();
                }
                else
                    Snackbar.Add(res.Message ?? L["Unknown_Error"], Severity.Error);

                _loading = false;
                StateHasChanged();
            }
        }
    }
}
