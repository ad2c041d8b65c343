/*
 * Reports page code that loads summed profit rows from the server for the current filter fields
 * and fills the exchange and account pickers. On initialization it sets the page title, then
 * awaits the report search before it fetches the exchange list. Picking an exchange clears the
 * chosen account and reloads the accounts for that code. Each load replaces one list field and
 * calls StateHasChanged so the new data renders.
 */
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;


namespace CaltaZa.Components.Pages;

public partial class Reports : ProtectedPageBase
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
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    /// <summary>
    /// Set around the report request so the page can show that a search is running.
    /// </summary>
    private bool _loading = false;

    private string ApiCode = "";
    private string AccountGID = "";
    private string CoinName = "";
    /// <summary>
    /// These defaults go into the query unchanged on the first search at page load.
    /// </summary>
    private int TimeType =7;
    private int PositionSide = -1;
    private int OrderStatus = 2;
    /// <summary>
    /// The lists start empty rather than null, so a render before any load has something to
    /// enumerate.
    /// </summary>
    private IEnumerable<ExchangeApi>? ApiTypeList = new List<ExchangeApi>();
    private IEnumerable<ApiAccount>? ApiAccountList = new List<ApiAccount>();
    private IEnumerable<ProfitInfo>? Profits = new List<ProfitInfo>();

    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
        LayoutService.UpdateTitle(L["Reports"]);

        // The search finishes before the exchange list is requested, so the exchange picker fills
        // in only after the report arrives.
        await SearchReports();
        await GetCryptoApiTypeList();
        
    }

    private async Task SearchReports()
    {
        _loading = true;
        // Empty filters are still sent: with the defaults the query is
        // ApiCode=&AccountGID=&CoinsName=&TimeType=7&PositionSide=-1.
        var response = await ApiService.GetAsync<ProfitInfo[]>("/api/SumReports", $"ApiCode={ApiCode}&AccountGID={AccountGID}&CoinsName={CoinName}&TimeType={TimeType}&PositionSide={PositionSide}");

        if (response.Success)
        {
            // A successful response with no data becomes an empty array, so Profits is not null
            // after this call.
            Profits = response.Data ?? Array.Empty<ProfitInfo>();
        }
        else
        {
            Profits = new List<ProfitInfo>();
            Snackbar.Add(response.Message ?? L["Unknown_Error"], Severity.Error);
        }
       
        _loading = false;
        // Renders the new rows and the cleared loading flag together.
        StateHasChanged();
    }

    private async Task GetCryptoApiTypeList()
    {
        var response = await ApiService.GetAsync<ExchangeApi[]>("/api/CryptoApiTypeList", $"ApiType=-1");

        if (response.Success)
        {
            ApiTypeList = response.Data ?? Array.Empty<ExchangeApi>();
        }
        else
        {
            // A failed lookup leaves an empty picker and shows no message.
            ApiTypeList = new List<ExchangeApi>();
        }
        
        StateHasChanged();
    }

    private async Task OnApiTypeChanged()
    {
        // The empty code is the "All" exchange choice, which has no accounts to fetch, so the list
        // is cleared instead. The account is cleared too, so one chosen under the previous exchange
        // is not searched.
        AccountGID = "";
        if (!string.IsNullOrEmpty(ApiCode))
        {
            var response = await ApiService.GetAsync<ApiAccount[]>("/api/CryptoApiList", $"ApiCode={ApiCode}");

            if (response.Success)
            {
                ApiAccountList = response.Data ?? Array.Empty<ApiAccount>();
            }
            else
            {
                // A failed lookup empties the account list without a message, unlike SearchReports,
                // which shows the error.
                ApiAccountList = Array.Empty<ApiAccount>();
            }
        }
        else
        {
            ApiAccountList = Array.Empty<ApiAccount>();
        }
        
        // Re-renders once both the account and the account list are updated.
        StateHasChanged();
    }

}
