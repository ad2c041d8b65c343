/*
 * Runs a login dialog for an account that must look like a phone number or an email address,
 * together with a verification code and a selected module. On initialization it copies the
 * prefilled parameters, builds a de-duplicated set of module codes from a comma-separated
 * parameter, and loads the module list from DataService. SendCheckCode validates only the account
 * field, asks the API to send a code and starts a 60-second countdown on success. HandleForm
 * validates the whole form and posts the login request; on success it closes the dialog and
 * returns the account, code and module.
 */
using Blazored.LocalStorage;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text.RegularExpressions;
using System.Timers;

namespace CaltaZa.Components.Dialogs
{
    public partial class AuthAccessDialog
    {
        [Inject] private ISnackbar snackbar { get; set; }
        [Inject] private IPreferenceService PreferenceService { get; set; }
        [Inject] IDialogService DialogService { get; set; }
        [Inject] private NavigationManager Nav { get; set; }
        [Inject] ApiService ApiService { get; set; }
        [Inject] DataService DataService { get; set; }
        [Inject] AuthService AuthService { get; set; }
        [Inject] LayoutService LayoutService { get; set; }
        [Inject] AppState State { get; set; }
        [Inject] private ILocalStorageService LocalStorage { get; set; } = null!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;


        [CascadingParameter]
        IMudDialogInstance MudDialog { get; set; }

        MudForm form;

        private string AccountName = "";

        private string SmsCode = "";

        private string SelectedModule = "";

        /// <summary>
        /// Filled in OnInitializedAsync from AddedModuleCodeList and holds only trimmed, non-empty,
        /// distinct codes.
        /// </summary>
        private IEnumerable<string> ForbidenModuleCodeList = new HashSet<string>();

        /// <summary>
        /// Loaded once from DataService.GetModuleList during initialization.
        /// </summary>
        private Dictionary<string, string> ProductList = new();

        [Parameter]
        public string DefaultAccount { get; set; } = "";

        [Parameter]
        public string DefaultSmsCode { get; set; } = "";

        [Parameter]
        public string AddedModuleCodeList { get; set; } = "";

        /// <summary>
        /// Lets SendCheckCode validate just the account input before a code is requested, without
        /// validating the whole form.
        /// </summary>
        MudTextField<string> _AccountNameField;


        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();

            AccountName = DefaultAccount;
            SmsCode = DefaultSmsCode;

            // For example, "A, B,,A" splits into "A", " B", "" and "A", which gives the set
            // {"A","B"}. An empty parameter leaves the set empty.
            if (AddedModuleCodeList != null)
            {
                var list = AddedModuleCodeList.Split(',');
                var uniqueSet = new HashSet<string>();
                foreach (var item in list)
                {
                    var trimmed = item.Trim();
                    if(trimmed!=null && trimmed!="" && !uniqueSet.Contains(trimmed))
                    {
                        uniqueSet.Add(trimmed);
                    }
                }
                ForbidenModuleCodeList = uniqueSet;
            }
            // The notice appears only when both the account and the code arrive prefilled.
            if(!(string.IsNullOrEmpty(AccountName)||string.IsNullOrEmpty(SmsCode)))
            {
                snackbar?.Add(L["Verification_code_prefilled_notice"], Severity.Info);
            }

            ProductList = DataService.GetModuleList();

        }



        void CloseDialog()
        {
            MudDialog.Close();
        }

        /// <summary>
        /// Stays true only while the send request is in flight. _countdown holds the seconds left
        /// after a successful send.
        /// </summary>
        private bool IsSendingSmsCode = false;
        private int _countdown = 0;
        private System.Timers.Timer? _timer;
        private async Task SendCheckCode()
        {
            // The account field is validated first, so an empty or never-touched value stops here.
            await _AccountNameField.ValidateAsync();
            if (_AccountNameField.HasErrors)
            {
                return;
            }

            IsSendingSmsCode = true;

            var request = new UserRequestSmsCode()
            {
                Account = AccountName,
                SmsType = "login"
            };

            var result = await ApiService.PostAsync<UserRequestSmsCode, string>("/api/SendVerifyCode", "", request);

            if (result.Success)
            {
                // Start countdown
                _countdown = 60;
                // Ticks every 1000 ms starting from 60, so the timer stops on the 60th tick, when
                // _countdown reaches 0.
                _timer = new System.Timers.Timer(1000);
                _timer.Elapsed += (s, e) =>
                {
                    _countdown--;
                    if (_countdown <= 0)
                    {
                        _timer?.Stop();
                    }
                    // System.Timers.Timer raises Elapsed on a thread-pool thread, so the re-render
                    // is marshalled through InvokeAsync.
                    InvokeAsync(StateHasChanged);
                };
                _timer.Start();
            }
            else
            {
                snackbar?.Add(result.Message ?? L["Unknown"], Severity.Error);
            }

            // Runs after both the success and failure branches, so the flag is cleared either way
            // before re-rendering.
            IsSendingSmsCode = false;
            StateHasChanged();
        }

        /// <summary>
        /// Returns null for blank input, so this check adds no error there. Otherwise the value
        /// must match one of the two patterns, or a fixed error message is returned.
        /// </summary>
        private string ValidateAccountInput(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            string phonePattern = @"^1[3-9]\d{9}$";
            string emailPattern = @"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$";

            if (Regex.IsMatch(value, phonePattern))
            {
                return null;
            }

            if (Regex.IsMatch(value, emailPattern))
            {
                return null;
            }
            return "格式不正确，请输入有效的手机号或邮箱"; 
        }

        async Task HandleForm()
        {
            await form.ValidateAsync();
            if(!form.IsValid)
            {
                return;
            }


            // The selected module is sent as ProductCode.
            var request = new UserRequestVerifyCodeLogin()
            {
                Account = AccountName,
                SmsCode = SmsCode,
                ProductCode = SelectedModule
            };

            // Cleared after both outcomes, including after the dialog has closed on success.
            State.IsLoading = true;
            var result = await ApiService.PostAsync<UserRequestVerifyCodeLogin, ApiResponse<string>>("/api/VerifyCodeLogin", "", request);
            if (result.Success)
            {
                // The caller receives this tuple as the Data of the dialog result.
                var resultValue = (AccountName, SmsCode, SelectedModule);
                MudDialog.Close(DialogResult.Ok(resultValue));
            }
            else
            {
                // Falls back to the localized Unknown_Error text when the server message is null
                // or empty.
                string message = L["Unknown_Error"];
                if (result.Message != null && result.Message != "")
                {
                    message = result.Message;
                }

                snackbar?.Add(message, Severity.Info);
            }

            State.IsLoading = false;
        }
    }
}
