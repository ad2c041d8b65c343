/*
 * Login page that takes a server address, port and key, validates the form and passes the values
 * to AuthService.Login. The outcome comes back through the AuthService.OnLogin event, which is
 * subscribed in OnInitialized and removed in Dispose. On success the handler stores the values in
 * local storage, merges them into a JSON "serverlist" history keyed by IP and port, then reloads
 * the app at the root. Failures from the login call or the history save are shown as snackbar
 * messages instead of being thrown.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.ComponentModel.DataAnnotations;

namespace CaltaZa.Components.Pages
{
    [Route("/login")]
    [Layout(typeof(Layout.LoginLayout))]
    public partial class Login : ProtectedPageBase, IDisposable
    {
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IPreferenceService PreferenceService { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private NavigationManager Nav { get; set; }
        [Inject] private ApiService ApiService { get; set; }
        [Inject] private DataService DataService { get; set; }
        [Inject] private AuthService AuthService { get; set; }
        [Inject] private Services.LayoutService LayoutService { get; set; }
        [Inject] private Services.AppState State { get; set; }
        [Inject] private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; }
        [Inject] private IStringLocalizer<AppStrings> L { get; set; }

        private LoginModel model = new();

        public class LoginModel
        {
            public string IpAddress { get; set; } = "";

            /// <summary>
            /// Valid values are 1 through 65535, the range of TCP port numbers; 1820 is the preset
            /// value.
            /// </summary>
            [Range(1, 65535)]
            public int Port { get; set; } = 1820;

            public string ServerKey { get; set; } = "";
        }

        private bool success;
        private bool _isProcessing;
        /// <summary>
        /// OnLoginSubmit does nothing while this reference is null.
        /// </summary>
        private MudForm form;

        protected override void OnInitialized()
        {
            // Must stay paired with the unsubscribe in Dispose, or the service would keep calling
            // back into a discarded page.
            AuthService.OnLogin += OnLogin;
        }

        public void Dispose() => AuthService.OnLogin -= OnLogin;

        /// <summary>
        /// Runs for every OnLogin the service raises while this page is subscribed; keyOK selects
        /// between saving the connection and showing authMsg.
        /// </summary>
        private async void OnLogin(string serverip, int serverport, string key, bool keyOK, string authMsg)
        {
            if (keyOK)
            {
                Snackbar.Add(L["Login_successful"].ToString(), Severity.Success);

                // Save server IP and port to LocalStorage
                await LocalStorage.SetItemAsync("server_ip", serverip);
                // These keys hold only the most recent connection, separate from the "serverlist"
                // history.
                await LocalStorage.SetItemAsync("server_port", serverport);
                await LocalStorage.SetItemAsync("server_key", key);

                // Save server connection info
                ServerConnectionInfo sci = new() { ServerIP = serverip, ServerPort = serverport, ServerKey = key };
                // Add history record of Server IP and Port
                await SaveServerConnectionInfo(sci);

                // Passing true forces a full browser reload, so the root page starts from fresh
                // state.
                StateHasChanged();
                Nav.NavigateTo("/", true);
            }
            else
            {
                Snackbar.Add(authMsg, Severity.Error);
            }
        }
        private async Task SaveServerConnectionInfo(ServerConnectionInfo sci)
        {
            try
            {
                if (sci == null) return;
                if (string.IsNullOrEmpty(sci.ServerName))
                    sci.ServerName = $"{sci.ServerIP}:{sci.ServerPort}";
                // Stays null when nothing is stored; JSON that parses to null becomes an empty
                // array, which then takes the append path.
                ServerConnectionInfo[] sciArray = null;
                string strSci = await LocalStorage.GetItemAsync<string>("serverlist");
                if (!string.IsNullOrEmpty(strSci))
                    sciArray = JsonHelper.Deserialize<ServerConnectionInfo[]>(strSci) ?? Array.Empty<ServerConnectionInfo>();
                if (sciArray != null)
                {
                    // Check if this record exists
                    ServerConnectionInfo theSCI = null;
                    for (int i = 0; i < sciArray.Length; i++)
                    {
                        var _sci = sciArray[i];
                        // Entries match on IP and port only; name and key are not compared.
                        if (_sci.ServerIP == sci.ServerIP && _sci.ServerPort == sci.ServerPort)
                        {
                            theSCI = _sci;
                            break;
                        }
                    }
                    if (theSCI == null)
                    {
                        // Add this record
                        ArrayList al = new ArrayList();
                        for (int i = 0; i < sciArray.Length; i++)
                            al.Add(sciArray[i]);
                        al.Add(sci);
                        // Copies the existing entries in order and puts the new one last.
                        sciArray = (ServerConnectionInfo[])al.ToArray(typeof(ServerConnectionInfo));

                        // Serialize to JSON string and save
                        await LocalStorage.SetItemAsync("serverlist", JsonHelper.Serialize(sciArray));
                    }
                    else if (theSCI.ServerKey != sci.ServerKey)
                    {
                        // Update the key only in same match
                        theSCI.ServerKey = sci.ServerKey;
                        // Serialize to JSON string and save
                        await LocalStorage.SetItemAsync("serverlist", JsonHelper.Serialize(sciArray));
                    }
                    // None needs to update if matched completely
                }
                else
                {
                    // Create ServerConnectionInfo[] with one record
                    sciArray = [sci];
                    // Serialize to JSON string and save
                    await LocalStorage.SetItemAsync("serverlist", JsonHelper.Serialize(sciArray));
                }
            }
            catch (Exception ex)
            {
                // Any error reading, parsing or writing the history shows the login-failed
                // message, even though authentication already succeeded.
                Snackbar.Add(L["Login_failed__0_", ex.Message].ToString(), Severity.Error);
            }
        }
        private async Task OnLoginSubmit()
        {
            if (form != null)
            {
                await form.ValidateAsync();
                // Login is attempted only after validation has run and passed.
                if (form.IsValid)
                {
                    try
                    {
                        // Stays true only while the awaited call runs; the finally block clears it
                        // on success or exception. The login result arrives through OnLogin, not
                        // from this call.
                        _isProcessing = true;
                        await AuthService.Login(model.IpAddress, model.Port, model.ServerKey);
                    }
                    catch (Exception ex)
                    {
                        Snackbar.Add(L["Login_failed__0_", ex.Message].ToString(), Severity.Error);
                    }
                    finally { _isProcessing = false; }
                }
            }
        }
    }
}
