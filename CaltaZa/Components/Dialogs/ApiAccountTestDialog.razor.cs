/*
 * Blazor dialog logic that tests an API account by posting it to a test endpoint and showing the
 * outcome as a localized text report. The report starts as a not-started message, reads testing
 * while the request runs, then shows either a connected message or the server's error text. Cancel
 * closes the dialog through the cascaded dialog instance.
 */
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using CaltaZa.DTO;
using CaltaZa.Services;

namespace CaltaZa.Components.Dialogs
{
	public partial class ApiAccountTestDialog
	{

		[Inject] private DataService DataService { get; set; }
		[Inject] private IPreferenceService PreferenceService { get; set; }
		[Inject] private IDialogService DialogService { get; set; }
		[Inject] private NavigationManager Nav { get; set; }
		[Inject] private ApiService ApiService { get; set; }
		[Inject] private AuthService AuthService { get; set; }
		[Inject] private LayoutService LayoutService { get; set; }
		[Inject] private AppState State { get; set; }
		[Inject] private ILocalStorageService LocalStorage { get; set; }
		[Inject] private IStringLocalizer<Languages.AppStrings> L { get; set; }
		[CascadingParameter] private IMudDialogInstance MudDialog { get; set; }
		[Parameter] public ApiAccount ApiItem { get; set; }
		bool IsTesting = false;
		string TestReport = "";

		private void Cancel()
		{
			MudDialog.Cancel();
		}
		protected override async Task OnInitializedAsync()
		{
			base.OnInitialized();
			TestReport = L["Not_Started"];
		}
		private async Task StartTest()
		{
			IsTesting = true;
			TestReport = L["Testing"] + "...";
			// The whole ApiItem goes as the request body, and only the response's Success flag
			// decides which message is shown.
			var response = await ApiService.PostAsync<ApiAccount, ApiResponse<string>>("/api/ApiAccountTest", "", ApiItem);
			if (response.Success)
			{
				TestReport = L["API_Connected"];
			}
			else
			{
				// A null server message falls back to the localized unknown-error text.
				TestReport = response.Message ?? L["Unknown_Error"];
			}
			IsTesting = false;
			// Asks for a re-render so the final report and cleared testing flag are displayed.
			StateHasChanged();
		}

	}
}
