/*
 * Drives the root-path dashboard, which polls the server every two seconds for system information
 * and redraws itself from the latest answer. OnInitializedAsync starts StartPollingLoop without
 * awaiting it, and that loop calls LoadSysInfo on each tick until Dispose cancels the shared _cts.
 * LoadSysInfo copies the response into sysInfo and three display strings. BuildRenderTree reads
 * sysInfo and those strings on every render to fill an app bar, two version alerts and four stat
 * cards. RestartServer is reached only from the server-update alert link. It asks for confirmation
 * and then calls the restart endpoint.
 */
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using System.Text.Json;

namespace CaltaZa.Components.Pages
{
    /// <summary>
    /// Maps this component to the site root, and IDisposable lets the renderer call Dispose when
    /// the page is left, which is what stops the polling loop.
    /// </summary>
    [Route("/")]
    public class Home : ProtectedPageBase, IDisposable
    {
        /// <summary>
        /// Shared by StartPollingLoop, whose timer wait observes its token, and Dispose, which
        /// cancels it. It is created once per component instance and never replaced, so a disposed
        /// page cannot restart polling.
        /// </summary>
        private CancellationTokenSource _cts = new();

        #region Inject
        /// <summary>
        /// These properties are filled by the Blazor injector after construction, which is why they
        /// start as null!. They must not be used in a constructor but are set by the time
        /// OnInitializedAsync runs.
        /// </summary>
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IPreferenceService PreferenceService { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private NavigationManager Nav { get; set; } = null!;
        [Inject] private ApiService ApiService { get; set; } = null!;
        [Inject] private DataService DataService { get; set; } = null!;
        [Inject] private AuthService AuthService { get; set; } = null!;
        [Inject] private LayoutService LayoutService { get; set; } = null!;
        [Inject] private AppState State { get; set; } = null!;
        [Inject] private ILocalStorageService LocalStorage { get; set; } = null!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
        #endregion

        #region Vars
        /// <summary>
        /// Starts as a fresh instance rather than null because the first render happens before any
        /// poll has completed, and BuildRenderTree reads its members unconditionally.
        /// </summary>
        private SysInfo sysInfo = new();
        /// <summary>
        /// Placeholder shown on the profit card until a successful poll replaces it with a coin
        /// name and amount, or with "0".
        /// </summary>
        private string DisplayProfitStr = "loading...";
        /// <summary>
        /// Rendered inside the app bar's "(ver.…)" suffix, so before the first poll the bar reads
        /// "(ver.loading...)".
        /// </summary>
        private string ServerVersionName = "loading...";
        /// <summary>
        /// Replaced by a localized paper or live trading label once the server reports its mode.
        /// </summary>
        private string IsSimulatedStr = "loading...";
        #endregion

        #region Icons
        /// <summary>
        /// Each of these holds a MudBlazor Material icon value, fixed at compile time and passed
        /// straight to MudIcon in the cards below.
        /// </summary>
        private const string SpeedIcon = Icons.Material.Filled.Speed;
        private const string DownloadIcon = Icons.Material.Filled.VerticalAlignBottom;
        private const string UploadIcon = Icons.Material.Filled.VerticalAlignTop;
        private const string MemoryIcon = Icons.Material.Filled.Memory;
        private const string DiskIcon = Icons.Material.Filled.Save;
        #endregion

        /// <summary>
        /// The first data arrives only after the timer's first two-second tick, because
        /// PeriodicTimer does not fire at start. The placeholders therefore stay visible for about
        /// two seconds.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();
            // The returned task is discarded, so initialization finishes at once and the page
            // renders while the loop keeps running in the background for the component's lifetime.
            StartPollingLoop();                         // keep 'lightweight loop'
        }

        /// <summary>
        /// Re-entrancy guard for LoadSysInfo. It is set before the request and cleared in finally,
        /// so a thrown exception cannot leave it stuck at true and block all later polls.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// Fetches one SysInfo snapshot and turns it into display strings. On success it updates
        /// sysInfo, version, mode and profit. On failure it shows a snackbar and keeps the previous
        /// values. It always requests a re-render at the end.
        /// </summary>
        private async Task LoadSysInfo()
        {
            if (isLoading) return;
            isLoading = true;

            // Any exception from the request or the formatting is swallowed here. The polling loop
            // keeps running and the page keeps showing the last good values.
            try
            {
                // 메인화면-시스템정보 읽기 API 요청
                var response = await ApiService.GetAsync<SysInfo>("/api/GetSysInfo");

                // Only a successful response touches the state. Otherwise the server's message, or
                // a localized unknown-error text when it is null, is shown as an error snackbar.
                if (response.Success)
                {
                    // A successful response with no payload becomes an empty SysInfo, so sysInfo
                    // never becomes null after a poll.
                    sysInfo = response.Data ?? new();

                    if (sysInfo != null)
                    {
                        // The server version code is shown as its plain ToString text in the app
                        // bar.
                        ServerVersionName = sysInfo.ServerVersionCode.ToString();
                        IsSimulatedStr = sysInfo.IsSimulated
                                ? L["Paper_Trading"]
                                : L["Live_Trading"];

                        // A null or empty profit list yields "0". One entry is shown directly.
                        // With several entries, one is picked at random on each poll, so the card
                        // can change coin every two seconds.
                        if (sysInfo.Profits != null && sysInfo.Profits.Length > 0)
                        {
                            if (sysInfo.Profits.Length > 1)
                            {
                                // The index comes from Utils.RandNumber given Length - 1 and 0.
                                // For three profit entries the call is RandNumber(2, 0), and the
                                // result indexes Profits directly.
                                var idx = Utils.RandNumber(sysInfo.Profits.Length - 1, 0);
                                // Builds "CoinName: amount", with the net profit passed through
                                // Utils.RoundDecimal to two decimal places before ToString.
                                DisplayProfitStr = sysInfo.Profits[idx].SettleCoinName + ": " + Utils.RoundDecimal(sysInfo.Profits[idx].NetProfitsAmt, 2).ToString();
                            }
                            else
                            {
                                DisplayProfitStr = sysInfo.Profits[0].SettleCoinName + ": " + Utils.RoundDecimal(sysInfo.Profits[0].NetProfitsAmt, 2).ToString();
                            }
                            
                        }
                        else
                        {
                            // With no profit entries the card shows a bare "0" with no coin name.
                            DisplayProfitStr = "0";
                        }
                    }

                }
                else Snackbar.Add(response.Message ?? L["Unknown_Error"], Severity.Error);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Clearing the flag before the re-render request means the next tick can start a
                // new load even if the render is slow.
                isLoading = false;
                // InvokeAsync dispatches StateHasChanged onto the component's renderer context,
                // because this method runs from the background timer loop rather than from a UI
                // event. It runs on success, failure and exception alike.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Runs only after the user confirms. It then calls the restart endpoint and reports the
        /// outcome in a snackbar, raising the shared State.IsLoading flag for the duration of the
        /// request.
        /// </summary>
        private async Task RestartServer()
        {
            // ActionConfirmDialog receives a title, a message and a final confirmation text plus a
            // warning color. Nothing is sent to the server unless it returns true.
            bool result = await ActionConfirmDialog(L["Confirm"], L["Confirm_to_Restart_Server"], L["Confirm_to_Restart_Server_FinalConfirm"], false, Color.Warning);
            if (result)
            {
                // AppState is shared across components, so setting IsLoading here lets other parts
                // of the UI show a busy state while the restart request is in flight.
                State.IsLoading = true;

                // Unlike LoadSysInfo, this request is not wrapped in try/catch.
                var response = await ApiService.GetAsync<ApiResponse<string>>("/api/Restart");
                if (response.Success) Snackbar?.Add(L["Action_Successful"], Severity.Info);
                else Snackbar?.Add(response.Message ?? L["Unknown_Error"], Severity.Error);

                State.IsLoading = false;
                // A direct StateHasChanged call is enough here because this method is invoked
                // through an EventCallback on the component's own context.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Ticks every two seconds and awaits each LoadSysInfo before waiting again. If a load
        /// outlasts the period, PeriodicTimer returns one pending tick immediately rather than one
        /// per missed interval, so loads never pile up.
        /// </summary>
        private async Task StartPollingLoop()
        {
            // PeriodicTimer는 중단 없이 주기적으로 틱을 발생시킵니다.
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(2)); // 2초마다 정확히 한 번씩 실행

            // Cancelling _cts makes WaitForNextTickAsync throw OperationCanceledException, which
            // ends the loop quietly. Any other exception also ends the loop silently, and the
            // using declaration disposes the timer on exit.
            try
            {
                // WaitAsync는 다음 틱까지 대기하고 true를 반환합니다.
                while (await timer.WaitForNextTickAsync(_cts.Token))
                {
                    await LoadSysInfo();
                }
            }
            catch (OperationCanceledException)
            {
                // 정상 종료
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cancel stops the polling loop. Its exception is swallowed so the token source is still
        /// disposed in finally even if cancellation throws, for example on a second Dispose call.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _cts?.Cancel();
            }
            catch { }
            finally
            {
                _cts?.Dispose();
            }
        }

        /// <summary>
        /// Hand-written render tree. Each sequence number is a fixed constant per call site that
        /// Blazor's diff uses to match frames between renders, so numbers must not be computed or
        /// reused when editing. Gaps such as 12 and 14 are allowed. Values are read from sysInfo
        /// and the display strings at render time, so every poll's re-render shows fresh data.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Top bar: server address, version and trading mode
            builder.OpenComponent<MudAppBar>(0);
            builder.AddComponentParameter(1, "Elevation", 0);
            builder.AddComponentParameter(2, "Color", Color.Transparent);
            builder.AddComponentParameter(3, "Fixed", false);
            // Keeps the bar stuck just below the main app bar while scrolling. The negative top
            // margin cancels the container's vertical spacing, with 16px used when that CSS
            // variable is undefined.
            builder.AddComponentParameter(4, "Style", "position: sticky; top: var(--mud-appbar-height); z-index: 1000; margin-top: calc(-1 * var(--mud-container-spacing-vertical-1, 16px));");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(appBar =>
            {
                appBar.OpenComponent<MudText>(6);
                appBar.AddComponentParameter(7, "Typo", Typo.subtitle2);
                appBar.AddAttribute(8, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(9, L["Server_IP"].Value);
                    text.AddContent(10, ": ");
                    // Shows address and port from ApiService followed by the version, for example
                    // "host:port(ver.loading...)" until the first poll fills ServerVersionName.
                    text.AddContent(11, $"{ApiService.GetServerIpAddress()}:{ApiService.GetServerPort()}(ver.{ServerVersionName})");
                }));
                appBar.CloseComponent();

                appBar.OpenComponent<MudSpacer>(13);
                appBar.CloseComponent();

                appBar.OpenComponent<MudText>(15);
                appBar.AddComponentParameter(16, "Typo", Typo.subtitle2);
                appBar.AddAttribute(17, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(18, L["Trading_Mode"].Value);
                    text.AddContent(19, ": ");
                    text.AddContent(20, IsSimulatedStr);
                }));
                appBar.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudContainer>(22);
            builder.AddComponentParameter(23, "MaxWidth", MaxWidth.Large);
            builder.AddComponentParameter(24, "Class", "mt-4");
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudGrid>(26);
                container.AddAttribute(27, "ChildContent", (RenderFragment)(grid =>
                {
                    // New client version alert
                    grid.OpenComponent<MudItem>(28);
                    grid.AddComponentParameter(29, "xs", 12);
                    // The alert is always part of the tree, and its visibility follows the flag
                    // through the hidden parameter. A default SysInfo therefore keeps it hidden
                    // only if ClientHasNewVersion defaults to false.
                    grid.AddComponentParameter(30, "hidden", !sysInfo.ClientHasNewVersion);
                    grid.AddAttribute(31, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudAlert>(32);
                        item.AddComponentParameter(33, "Severity", Severity.Success);
                        item.AddAttribute(34, "ChildContent", (RenderFragment)(alert =>
                        {
                            alert.AddContent(35, L["New_client_version_available"].Value);
                            alert.AddContent(36, ", ");
                            alert.OpenComponent<MudLink>(37);
                            // The update link goes to whatever URL the server reported in
                            // ClientUpdateURL.
                            alert.AddComponentParameter(38, "Href", sysInfo.ClientUpdateURL);
                            alert.AddAttribute(39, "ChildContent", (RenderFragment)(link =>
                            {
                                link.AddContent(40, L["Update_Now"].Value);
                            }));
                            alert.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // New server version alert
                    grid.OpenComponent<MudItem>(42);
                    grid.AddComponentParameter(43, "xs", 12);
                    grid.AddComponentParameter(44, "hidden", !sysInfo.ServerHasNewVersion);
                    grid.AddAttribute(45, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudAlert>(46);
                        item.AddComponentParameter(47, "Severity", Severity.Warning);
                        item.AddAttribute(48, "ChildContent", (RenderFragment)(alert =>
                        {
                            alert.AddContent(49, L["New_server_version_available"].Value);
                            alert.AddContent(50, ", ");
                            alert.OpenComponent<MudLink>(51);
                            // Creating the callback with this as receiver makes Blazor re-render
                            // this component after RestartServer's task completes, in addition to
                            // its own StateHasChanged call.
                            alert.AddComponentParameter(52, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RestartServer));
                            alert.AddAttribute(53, "ChildContent", (RenderFragment)(link =>
                            {
                                link.AddContent(54, L["Restart_for_Update"].Value);
                                link.AddContent(55, "?");
                            }));
                            alert.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // Profit card
                    grid.OpenComponent<MudItem>(57);
                    grid.AddComponentParameter(58, "xs", 12);
                    // On MudBlazor's 12-column grid, xs 12 gives one card per row on phones, sm 6
                    // gives two per row, and md 3 gives all four stat cards on one row (12 / 3 =
                    // 4).
                    grid.AddComponentParameter(59, "sm", 6);
                    grid.AddComponentParameter(60, "md", 3);
                    grid.AddAttribute(61, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudPaper>(62);
                        item.AddComponentParameter(63, "Elevation", 4);
                        item.AddComponentParameter(64, "Class", "pa-4");
                        // The colored left border sets the profit card apart from the CPU card,
                        // which uses the primary palette color.
                        item.AddComponentParameter(65, "Style", "border-left: 6px solid var(--mud-palette-success);");
                        item.AddAttribute(66, "ChildContent", (RenderFragment)(paper =>
                        {
                            paper.OpenComponent<MudText>(67);
                            paper.AddComponentParameter(68, "Typo", Typo.subtitle2);
                            paper.AddComponentParameter(69, "Color", Color.Secondary);
                            paper.AddAttribute(70, "ChildContent", (RenderFragment)(text =>
                            {
                                text.AddContent(71, L["Todays_Profit"].Value);
                            }));
                            paper.CloseComponent();

                            paper.OpenComponent<MudText>(73);
                            paper.AddComponentParameter(74, "Typo", Typo.h6);
                            paper.AddAttribute(75, "ChildContent", (RenderFragment)(text =>
                            {
                                text.OpenElement(76, "b");
                                // Shows whatever LoadSysInfo last produced, the "loading..."
                                // placeholder before the first successful poll.
                                text.AddContent(77, DisplayProfitStr);
                                text.CloseElement();
                            }));
                            paper.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // CPU card
                    grid.OpenComponent<MudItem>(79);
                    grid.AddComponentParameter(80, "xs", 12);
                    grid.AddComponentParameter(81, "sm", 6);
                    grid.AddComponentParameter(82, "md", 3);
                    grid.AddAttribute(83, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudPaper>(84);
                        item.AddComponentParameter(85, "Elevation", 4);
                        // overflow-hidden clips the CPU card's content to the paper so it stays
                        // inside the card.
                        item.AddComponentParameter(86, "Class", "pa-4 overflow-hidden");
                        item.AddComponentParameter(87, "Style", "border-left: 6px solid var(--mud-palette-primary);");
                        item.AddAttribute(88, "ChildContent", (RenderFragment)(paper =>
                        {
                            paper.OpenComponent<MudText>(89);
                            paper.AddComponentParameter(90, "Typo", Typo.subtitle2);
                            paper.AddComponentParameter(91, "Color", Color.Secondary);
                            paper.AddAttribute(92, "ChildContent", (RenderFragment)(text =>
                            {
                                text.AddContent(93, L["CPU_Usage"].Value);
                            }));
                            paper.CloseComponent();

                            paper.OpenComponent<MudStack>(95);
                            paper.AddComponentParameter(96, "Row", true);
                            paper.AddComponentParameter(97, "AlignItems", AlignItems.Center);
                            paper.AddAttribute(98, "ChildContent", (RenderFragment)(stack =>
                            {
                                stack.OpenComponent<MudIcon>(99);
                                stack.AddComponentParameter(100, "Icon", SpeedIcon);
                                stack.AddComponentParameter(101, "Color", Color.Success);
                                stack.AddComponentParameter(102, "Size", Size.Small);
                                stack.CloseComponent();

                                stack.OpenComponent<MudText>(104);
                                stack.AddComponentParameter(105, "Typo", Typo.h6);
                                stack.AddAttribute(106, "ChildContent", (RenderFragment)(text =>
                                {
                                    text.OpenElement(107, "b");
                                    // The CPU value is rendered through AddContent's object
                                    // overload, which uses its ToString, with a literal percent
                                    // sign appended.
                                    text.AddContent(108, sysInfo.Usage.CpuUsage);
                                    text.AddContent(109, "%");
                                    text.CloseElement();
                                }));
                                stack.CloseComponent();
                            }));
                            paper.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // Network card
                    grid.OpenComponent<MudItem>(111);
                    grid.AddComponentParameter(112, "xs", 12);
                    grid.AddComponentParameter(113, "sm", 6);
                    grid.AddComponentParameter(114, "md", 3);
                    grid.AddAttribute(115, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudPaper>(116);
                        item.AddComponentParameter(117, "Elevation", 4);
                        item.AddComponentParameter(118, "Class", "pa-4");
                        item.AddAttribute(119, "ChildContent", (RenderFragment)(paper =>
                        {
                            paper.OpenComponent<MudStack>(120);
                            paper.AddComponentParameter(121, "Row", true);
                            paper.AddComponentParameter(122, "AlignItems", AlignItems.Center);
                            paper.AddAttribute(123, "ChildContent", (RenderFragment)(stack =>
                            {
                                stack.OpenComponent<MudIcon>(124);
                                stack.AddComponentParameter(125, "Icon", DownloadIcon);
                                stack.AddComponentParameter(126, "Color", Color.Success);
                                stack.AddComponentParameter(127, "Size", Size.Small);
                                stack.CloseComponent();

                                stack.OpenComponent<MudText>(129);
                                stack.AddComponentParameter(130, "Typo", Typo.subtitle1);
                                stack.AddAttribute(131, "ChildContent", (RenderFragment)(text =>
                                {
                                    text.OpenElement(132, "b");
                                    // The download and upload speeds arrive from the server
                                    // already formatted as text, so no unit conversion happens on
                                    // this page.
                                    text.AddContent(133, sysInfo.Usage.NetworkDownSpeedHuman);
                                    text.CloseElement();
                                }));
                                stack.CloseComponent();
                            }));
                            paper.CloseComponent();

                            paper.OpenComponent<MudStack>(135);
                            paper.AddComponentParameter(136, "Row", true);
                            paper.AddComponentParameter(137, "AlignItems", AlignItems.Center);
                            paper.AddAttribute(138, "ChildContent", (RenderFragment)(stack =>
                            {
                                stack.OpenComponent<MudIcon>(139);
                                stack.AddComponentParameter(140, "Icon", UploadIcon);
                                stack.AddComponentParameter(141, "Color", Color.Success);
                                stack.AddComponentParameter(142, "Size", Size.Small);
                                stack.CloseComponent();

                                stack.OpenComponent<MudText>(144);
                                stack.AddComponentParameter(145, "Typo", Typo.subtitle1);
                                stack.AddAttribute(146, "ChildContent", (RenderFragment)(text =>
                                {
                                    text.OpenElement(147, "b");
                                    text.AddContent(148, sysInfo.Usage.NetworkUpSpeedHuman);
                                    text.CloseElement();
                                }));
                                stack.CloseComponent();
                            }));
                            paper.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // Memory and disk card
                    grid.OpenComponent<MudItem>(150);
                    grid.AddComponentParameter(151, "xs", 12);
                    grid.AddComponentParameter(152, "sm", 6);
                    grid.AddComponentParameter(153, "md", 3);
                    grid.AddAttribute(154, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudPaper>(155);
                        item.AddComponentParameter(156, "Elevation", 4);
                        item.AddComponentParameter(157, "Class", "pa-4");
                        item.AddAttribute(158, "ChildContent", (RenderFragment)(paper =>
                        {
                            paper.OpenComponent<MudStack>(159);
                            paper.AddComponentParameter(160, "Row", true);
                            paper.AddComponentParameter(161, "AlignItems", AlignItems.Center);
                            paper.AddAttribute(162, "ChildContent", (RenderFragment)(stack =>
                            {
                                stack.OpenComponent<MudIcon>(163);
                                stack.AddComponentParameter(164, "Icon", MemoryIcon);
                                stack.AddComponentParameter(165, "Color", Color.Success);
                                stack.AddComponentParameter(166, "Size", Size.Small);
                                stack.CloseComponent();

                                stack.OpenComponent<MudText>(168);
                                stack.AddComponentParameter(169, "Typo", Typo.subtitle1);
                                stack.AddAttribute(170, "ChildContent", (RenderFragment)(text =>
                                {
                                    text.OpenElement(171, "b");
                                    // Memory is also shown as server-formatted text, unlike disk
                                    // usage below, which is a raw value with "%" added.
                                    text.AddContent(172, sysInfo.Usage.MemoryUsageHuman);
                                    text.CloseElement();
                                }));
                                stack.CloseComponent();
                            }));
                            paper.CloseComponent();

                            paper.OpenComponent<MudStack>(174);
                            paper.AddComponentParameter(175, "Row", true);
                            paper.AddComponentParameter(176, "AlignItems", AlignItems.Center);
                            paper.AddAttribute(177, "ChildContent", (RenderFragment)(stack =>
                            {
                                stack.OpenComponent<MudIcon>(178);
                                stack.AddComponentParameter(179, "Icon", DiskIcon);
                                stack.AddComponentParameter(180, "Color", Color.Success);
                                stack.AddComponentParameter(181, "Size", Size.Small);
                                stack.CloseComponent();

                                stack.OpenComponent<MudText>(183);
                                stack.AddComponentParameter(184, "Typo", Typo.subtitle1);
                                stack.AddAttribute(185, "ChildContent", (RenderFragment)(text =>
                                {
                                    text.OpenElement(186, "b");
                                    // Disk usage is rendered as its plain value followed by a
                                    // percent sign, the same way as the CPU figure.
                                    text.AddContent(187, sysInfo.Usage.DiskUsage);
                                    text.AddContent(188, "%");
                                    text.CloseElement();
                                }));
                                stack.CloseComponent();
                            }));
                            paper.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
