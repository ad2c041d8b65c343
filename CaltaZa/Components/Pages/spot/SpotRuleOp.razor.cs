/*
 * Creates or edits a spot rule held in model. Initialization sets the page title from ProductType
 * and loads the indicator, fee-solution and exchange lists. When GID is present it then fetches
 * that rule and switches to edit mode. Changing the exchange clears the account, quote currency,
 * instruments and account type, then reloads their option lists; changing the quote currency
 * reloads the instruments. Reinforce and resistance rows are edited through dialogs.
 * IsSuperReInforce decides which reinforce fields SaveRule requires before it posts the rule and
 * returns to the list.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Blazored.LocalStorage;
using CaltaZa;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Services;
using CaltaZa.Components.Dialogs;
using CaltaZa.Languages;

namespace CaltaZa.Components.Pages.spot;

/// <summary>
/// 轮动策略（多币种马丁）
/// </summary>
[Route("/spot/spotruleop")]
public partial class SpotRuleOp : ProtectedPageBase
{
    /// <summary>
    /// The framework assigns these injected services before OnInitializedAsync runs; the null!
    /// initializers only satisfy nullable analysis.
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
    
    /// <summary>
    /// Read from the query string. A non-empty value puts the page in edit mode for that rule; an
    /// empty or missing value puts it in create mode.
    /// </summary>
    [SupplyParameterFromQuery]
    public string? GID { get; set; }
    /// <summary>
    /// SaveRule calls ValidateAsync on this form and reads IsValid before any of its own field
    /// checks.
    /// </summary>
    private MudForm form = null!;
    /// <summary>
    /// Set to 1 when the loaded or template-filled rule has at least one ReinforceConfig row. In
    /// SaveRule, 0 requires ReinforceRate and ReinforcePercent above zero; any other value requires
    /// at least one row instead.
    /// </summary>
    private int IsSuperReInforce = 0;
    /// <summary>
    /// Records only whether the last indicator request succeeded; on failure the list itself falls
    /// back to empty.
    /// </summary>
    private bool loadIndicatorSuccess = false;
    private bool loadFeeSolutionSuccess = false;

    
    /// <summary>
    /// An empty ProductType redirects home and returns before any request is sent. Otherwise the
    /// three list requests run one after another, each awaited, before the rule itself is fetched.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
        if(string.IsNullOrEmpty(ProductType)){
            Nav.NavigateTo("/", false);
            return;
        }
        // Each of the three known product types maps to its own localized title suffix; any other
        // non-empty value gets the generic Spot label.
        if(ProductType=="garrovel_spot"){
            LayoutService.UpdateTitle($"{L["Trade"]} - {L["Crypto_Spot"]}");
        }else if(ProductType=="garrovel_mstock"){
            LayoutService.UpdateTitle($"{L["Trade"]} - {L["IBKR"]}");
        }else if(ProductType=="garrovel_astock"){
            LayoutService.UpdateTitle($"{L["Trade"]} - {L["A_Shares"]}");
        }else{
            LayoutService.UpdateTitle($"{L["Trade"]} - {L["Spot"]}");
        }
        
        await loadIndicatorList();
        
        await loadFeeSolutionList();
        
        await GetApiTypeList();
        
        if(!string.IsNullOrEmpty(GID)){
            IsCreate = false;
            ActionName = L["Edit"];
            await GetRuleItem(GID);
            // GetRuleItem can navigate away without assigning model, so model is null-checked
            // before its rows are read. A saved rule that has rows reopens in per-row mode.
            if(model != null && model.ReinforceConfig != null && model.ReinforceConfig.Count > 0){
                IsSuperReInforce = 1;
            }
        }else{
            IsCreate = true;
            ActionName = L["Create"];
        }
    }

    /// <summary>
    /// Replaces model only when the call succeeds with data. A success with null data shows the
    /// server message; a failed call shows a load error. Both cases go back to the rule list for
    /// the same product type and leave model unchanged. StateHasChanged re-renders the page after
    /// the swap.
    /// </summary>
    private async Task GetRuleItem(string GID){
        var result = await ApiService.GetAsync<SpotRule>("/api/SpotRuleItem", $"GID={GID}");
        if (result.Success)
        {
            if (result.Data != null)
            {
                model = result.Data;
            }else{
                Snackbar?.Add(result.Message ?? L["Unknown_Error"], Severity.Error);
                Nav.NavigateTo($"/spot/spotrulelist?ProductType={ProductType}", false, false);
            }
        }
        else
        {
            Snackbar?.Add(L["Failed_to_load_data_s"], Severity.Error);
            Nav.NavigateTo($"/spot/spotrulelist?ProductType={ProductType}", false, false);
        }
        StateHasChanged();
    }
    
    /// <summary>
    /// Failure yields an empty list rather than null, so the edit dialogs that receive
    /// IndicatorList always get a collection.
    /// </summary>
    private async Task loadIndicatorList(){
        var result = await ApiService.GetAsync<Indicator[]>("/api/IndicatorList","");
        if (result.Success)
        {
            loadIndicatorSuccess = true;
            IndicatorList = result.Data ?? [];
        }
        else
        {
            loadIndicatorSuccess = false;
            IndicatorList = new List<Indicator>();
        }
    }
    /// <summary>
    /// Follows the same pattern as loadIndicatorList: success with null data and failure both leave
    /// an empty, non-null list.
    /// </summary>
    private async Task loadFeeSolutionList(){
        var result = await ApiService.GetAsync<FeeSolution[]>("/api/FeeSolutionList","");
        if (result.Success)
        {
            loadFeeSolutionSuccess = true;
            FeeSolutionList = result.Data ?? [];
        }
        else
        {
            loadFeeSolutionSuccess = false;
            FeeSolutionList = new List<FeeSolution>();
        }
    }
    
    /// <summary>
    /// Runs only after confirmation. List.Remove deletes the first element equal to ri and does
    /// nothing if there is none.
    /// </summary>
    private async Task DeleteReinforceItem(ReinforceItemInfo ri){
        var result = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Confirm_Deletion_FinalConfirm"],false,Color.Error);
        if (result)
        {
            model.ReinforceConfig.Remove(ri);
        }
    }
    private async Task CopyReinforceItem(ReinforceItemInfo ri){
        var result = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Copy_parameters_to_subsequent_rows"],false,Color.Warning);
        if (result)
        {
            // The copy goes directly after its source. For example, copying row 2 of five puts the
            // copy at 3 and shifts the old rows 3 and 4 to 4 and 5.
            int index = model.ReinforceConfig.IndexOf(ri);
            // The inserted row is a new object, built by serializing ri and deserializing the
            // text, rather than ri itself.
            var copy = JsonHelper.Deserialize<ReinforceItemInfo>(JsonHelper.Serialize(ri));
            model.ReinforceConfig.Insert(index+1,copy);
        }
    }
    /// <summary>
    /// With no rows it shows a warning and opens no dialog. Otherwise the dialog gets the live
    /// ReinforceConfig list, and its result is awaited only so the method ends when the dialog
    /// closes.
    /// </summary>
    private async Task ReinforceCalc(){
        if(model.ReinforceConfig == null || model.ReinforceConfig.Count == 0){
            Snackbar?.Add(L["No_reinforce_items_to_calculate"], Severity.Warning);
            return;
        }
        
        var parameters = new DialogParameters();
        parameters.Add("ActionName",L["Reinforce_calculate"].ToString());
        parameters.Add("items",model.ReinforceConfig);
      
        // With no header, backdrop click or Escape, the dialog closes only through its own
        // buttons.
        var options = new DialogOptions { NoHeader = true,BackdropClick = false, CloseOnEscapeKey = false,MaxWidth = MaxWidth.Small, FullWidth = true };
        
        var dialog = await DialogService.ShowAsync<ReinforceCalcDialog>("", parameters, options);
        
        var result = await dialog.Result;

        return;
    }
    /// <summary>
    /// A rowIndex above -1 edits that row, and -1 creates a new one. A null ri starts from a fresh
    /// item. A cancelled dialog or null data leaves the list untouched.
    /// </summary>
    private async Task EditReinforceItemDialog(int rowIndex,ReinforceItemInfo? ri = null){
        string dialogTitle = L["Create"];
        if(rowIndex > -1){
            dialogTitle = L["Edit"];
        }
        if(ri == null){
            ri = new ReinforceItemInfo();
        }
        var parameters = new DialogParameters();
        parameters.Add("ActionName",dialogTitle);
        parameters.Add("DefaultModel",ri);
        parameters.Add("IndicatorList",IndicatorList);
        parameters.Add("RowIndex",rowIndex);
      
        var options = new DialogOptions { NoHeader = true,BackdropClick = false, CloseOnEscapeKey = false,MaxWidth = MaxWidth.Small, FullWidth = true };
        
        var dialog = await DialogService.ShowAsync<EditReinforceItemDialog>("", parameters, options);
        
        var result = await dialog.Result;
        
        if (result is { Canceled: false } && result.Data != null)
        {
            var resultData = (ReinforceItemInfo)result.Data;
            if(rowIndex > -1){
                // Stores the object the dialog returned in that slot, not the ri that was passed
                // in.
                model.ReinforceConfig[rowIndex] = resultData;
            }else{
                model.ReinforceConfig.Add(resultData);
            }
        }
        return;
    }
    /// <summary>
    /// Mirrors CopyReinforceItem for resistance rows: after confirmation, a
    /// serialized-and-deserialized copy is inserted right after ri.
    /// </summary>
    private async Task CopyResistanceItem(ResistanceItemInfo ri){
        var result = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Copy_parameters_to_subsequent_rows"],false,Color.Warning);
        if (result)
        {
            int index = model.ResistanceConfig.IndexOf(ri);
            var copy = JsonHelper.Deserialize<ResistanceItemInfo>(JsonHelper.Serialize(ri));
            model.ResistanceConfig.Insert(index+1,copy);
        }
    }
    /// <summary>
    /// Mirrors DeleteReinforceItem: after confirmation, the first resistance row equal to ri is
    /// removed.
    /// </summary>
    private async Task DeleteResistanceItem(ResistanceItemInfo ri){
        var result = await ActionConfirmDialog(L["Confirm"], L["Confirm_Action"], L["Confirm_Deletion_FinalConfirm"],false,Color.Error);
        if (result)
        {
            model.ResistanceConfig.Remove(ri);
        }
    }
    /// <summary>
    /// Mirrors EditReinforceItemDialog for resistance rows. A rowIndex of -1 appends the returned
    /// item; any other value replaces that row.
    /// </summary>
    private async Task EditResistanceItemDialog(int rowIndex,ResistanceItemInfo? ri = null){
        string dialogTitle = L["Create"];
        if(rowIndex > -1){
            dialogTitle = L["Edit"];
        }
        if(ri == null){
            ri = new ResistanceItemInfo();
        }
        var parameters = new DialogParameters();
        parameters.Add("ActionName",dialogTitle);
        parameters.Add("DefaultModel",ri);
        parameters.Add("IndicatorList",IndicatorList);
        parameters.Add("RowIndex",rowIndex);
      
        var options = new DialogOptions { NoHeader = true,BackdropClick = false, CloseOnEscapeKey = false,MaxWidth = MaxWidth.Small, FullWidth = true };
        
        var dialog = await DialogService.ShowAsync<EditResistanceItemDialog>("", parameters, options);
        
        var result = await dialog.Result;
        
        if (result is { Canceled: false } && result.Data != null)
        {
            var resultData = (ResistanceItemInfo)result.Data;
            if(rowIndex > -1){
                model.ResistanceConfig[rowIndex] = resultData;
            }else{
                model.ResistanceConfig.Add(resultData);
            }
        }
        return;
    }
    
    /// <summary>
    /// After a confirmed pick, RuleUtils.CopySpotRuleFromTemplate fills model from the template.
    /// The mode flag is then recomputed in both directions, so a template without rows switches
    /// back to single-rate mode.
    /// </summary>
    private async Task SelectTemplate(){
        string dialogTitle = L["Select_Spot_Template"];
        
        var parameters = new DialogParameters();
        parameters.Add("ActionName",dialogTitle);
      
        var options = new DialogOptions { NoHeader = true,BackdropClick = false, CloseOnEscapeKey = false,MaxWidth = MaxWidth.Small, FullWidth = true };
        
        var dialog = await DialogService.ShowAsync<SelectSpotTplDialog>("", parameters, options);
        
        var result = await dialog.Result;
        
        if (result is { Canceled: false } && result.Data != null)
        {
            var selTpl = (SpotTemplate)result.Data;
            RuleUtils.CopySpotRuleFromTemplate(model,selTpl);
            if(model != null && model.ReinforceConfig != null && model.ReinforceConfig.Count > 0){
                IsSuperReInforce = 1;
            }else{
                IsSuperReInforce = 0;
            }
        }
        return;
    }

    /// <summary>
    /// Checks run in a fixed order and stop at the first failure, so each attempt shows one
    /// message. The order is: form validation, then the create-only selections, then the shared
    /// numeric fields, then the mode-specific reinforce fields.
    /// </summary>
    private async Task SaveRule()
    {
        await form.ValidateAsync();
        StateHasChanged();
        
        if (!form.IsValid)
        {
            return;
        }
        
        // Only a new rule (empty GID) must carry these selections. When editing, they are skipped
        // and CoinsName is not rebuilt from SelectedCoins.
        if(string.IsNullOrEmpty(model.GID)){
             if(string.IsNullOrEmpty(model.ApiCode)){
                Snackbar.Add($"{L["Please_select_an_exchange"]}", Severity.Error);
                return;
            }
            
            if (string.IsNullOrEmpty(model.AccountGID))
            {
                 Snackbar.Add($"{L["Please_select_an_account"]}", Severity.Error);
                return;
            }
            
            if (SelectedCoins == null || SelectedCoins.Count() <= 0)
            {
                 Snackbar.Add($"{L["Please_select_a_instrument"]}", Severity.Error);
                return;
            }
            // Joins the selected instruments with commas, so ["A","B"] becomes "A,B". This
            // assignment happens before the quote-currency check, so it stays set even if that
            // check fails.
            model.CoinsName = string.Join(",",SelectedCoins);
            if (string.IsNullOrEmpty(model.EqualCoinName))
            {
                 Snackbar.Add($"{L["Please_select_a_quote_currency"]}", Severity.Error);
                return;
            }
            if (string.IsNullOrEmpty(model.LeverageType))
            {
                 Snackbar.Add($"{L["Please_select_an_account_type"]}", Severity.Error);
                return;
            }
        }
        
        if (model.OpenTimeLimit <= 0)
        {
            Snackbar.Add($"{L["Please_Input_Monitoring_Duration"]}", Severity.Error);
            return;
        }
        
        // An OpenDirect of 2 needs an entry indicator, and any CloseOption above 0 needs a close
        // indicator.
        if (model.OpenDirect == 2 && string.IsNullOrEmpty(model.IndicatorGID))
        {
            Snackbar.Add($"{L["Please_Select_Entry_Indicators"]}", Severity.Error);
            return;
        }
        
        if (model.CloseOption > 0 && string.IsNullOrEmpty(model.CloseIndicatorGID))
        {
            Snackbar.Add($"{L["Please_Select_Close_Indicators"]}", Severity.Error);
            return;
        }
        
        if (model.OpenAmt <= 0)
        {
            Snackbar.Add($"{L["Please_enter_the_initial_opening_quantity"]}", Severity.Error);
            return;
        }
        
        if (model.MaxReinforceAmount <= 0)
        {
            Snackbar.Add($"{L["Please_Enter_Max_Holding_Quantity"]}", Severity.Error);
            return;
        }
        
        if (model.CancelExpireLen <= 0)
        {
            Snackbar.Add($"{L["Please_Enter_Order_Timeout"]}", Severity.Error);
            return;
        }
        
        if (IsSuperReInforce == 0)
        {
            if (model.ReinforceRate <= 0)
            {
                Snackbar.Add($"{L["Please_Enter_Additional_Entry_Multiplier"]}", Severity.Error);
                return;
            }
            if (model.ReinforcePercent <= 0)
            {
                Snackbar.Add($"{L["Please_Enter_Price_Change"]}", Severity.Error);
                return;
            }
        }
        else
        {
            if (model.ReinforceConfig == null || model.ReinforceConfig.Count == 0)
            {
                Snackbar.Add($"{L["Please_add_at_least_one_additional_entry_setting"]}", Severity.Error);
                return;
            }
        }
        
        StateHasChanged();
        
        // The loading flag covers the post and is cleared after either outcome; on success the
        // navigation call is issued before it is cleared.
        State.IsLoading = true;
        // ProductType goes in the query string and the whole model goes in the request body.
        var result = await ApiService.PostAsync<SpotRule, ApiResponse<string>>("/api/SpotRuleSave", $"ProductType={ProductType}", model);

        if (result.Success)
        {
            Snackbar?.Add(L["Action_Successful"], Severity.Success);
            // 重定向
            Nav.NavigateTo($"/spot/spotrulelist?ProductType={ProductType}", false, false);
        }
        else
        {
            Snackbar?.Add(result.Message ?? L["Unknown_Error"], Severity.Error);
        }
        State.IsLoading = false;
    }
    
    
    /// <summary>
    /// For example, ProductType "garrovel_spot" gives the query
    /// "ApiType=0&amp;ProductCode=garrovel_spot". A failed request leaves an empty list.
    /// </summary>
    private async Task GetApiTypeList()
    {
        var result = await ApiService.GetAsync<ExchangeApi[]>("/api/ApiTypeList", $"ApiType=0&ProductCode="+ProductType);
        if (result.Success)
        {
            ApiTypeList = result.Data ?? [];
        }
        else
        {
            ApiTypeList = new List<ExchangeApi>(); // If failed, initialize as empty list
        }
        
        StateHasChanged();
    }
    
    /// <summary>
    /// The dependent fields are cleared first so no account, quote currency or instrument from the
    /// previous exchange survives. An empty exchange code empties all three lists without sending
    /// requests. Otherwise the three requests run in sequence, and each failure empties only its
    /// own list.
    /// </summary>
    private async Task OnApiTypeChanged()
    {
        var apicode = model.ApiCode;
        model.AccountGID = "";
        model.EqualCoinName = "";
        model.CoinsName = "";
        model.LeverageType = "";
        SelectedCoins = [];

        if (!string.IsNullOrEmpty(apicode))
        {
            var result = await ApiService.GetAsync<ApiAccount[]>("/api/ApiList", $"ApiCode={apicode}");
            if (result.Success)
            {
                ApiAccountList = result.Data ?? [];
            }
            else
            {
                ApiAccountList = [];
            }

            var equalCoinsResponse = await ApiService.GetAsync<string[]>("/api/SpotEqualCoinList", $"ApiCode={apicode}");
            if (equalCoinsResponse.Success)
            {
                EqualCoinsList = equalCoinsResponse.Data ?? [];
            }
            else
            {
                EqualCoinsList = [];
            }

            var leverageTypesResponse = await ApiService.GetAsync<StrKeyValueInfo[]>("/api/SpotLeverageTypeList", $"ApiCode={apicode}");
            if (leverageTypesResponse.Success)
            {
                LeverageTypeList = leverageTypesResponse.Data ?? [];
            }
            else
            {
                LeverageTypeList = [];
            }
        }
        else
        {
            ApiAccountList = [];
            EqualCoinsList = [];
            LeverageTypeList = [];
        }

        StateHasChanged();
    }
    
    /// <summary>
    /// Instruments are fetched only when both the exchange and the quote currency are set;
    /// otherwise the list is emptied. Results are sorted ascending with the default string
    /// comparison. SelectedCoins is not cleared here.
    /// </summary>
    private async Task OnEqualCoinChanged()
    {
        var apicode = model.ApiCode;
        var equalcoin = model.EqualCoinName;

        if (!string.IsNullOrEmpty(apicode) && !string.IsNullOrEmpty(equalcoin))
        {
            var result = await ApiService.GetAsync<string[]>("/api/SpotCoinList", $"ApiCode={apicode}&EqualCoinName={equalcoin}");
            if (result.Success)
            {
                var data = result.Data ?? [];
                if (data != null)
                {
                    CoinsList = data.OrderBy(x => x);
                }
            }
            else
            {
                CoinsList = [];
            }
        }
        else
        {
            CoinsList = [];
        }
        
        StateHasChanged();
    }
}
