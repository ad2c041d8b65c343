/// <summary>
/// Portfolio
/// 帳務管理
/// </summary>

using Blazored.LocalStorage;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;


namespace CaltaZa.Components.Pages
{
    /// <summary>
    /// Routable page at /assets that shows per-coin balances for one exchange account, built with
    /// hand-written RenderTreeBuilder code rather than Razor markup.
    /// </summary>
    [Route("/assets")]
    public class Assets : ProtectedPageBase
    {


        /// <summary>
        /// Services supplied by dependency injection; the null! initializers only silence nullable
        /// warnings, because the framework sets these properties before OnInitializedAsync runs.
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
        //param


        IEnumerable<ExchangeApi> ApiTypeList = new List<ExchangeApi>();
        IEnumerable<ApiAccount> ApiAccountList = new List<ApiAccount>();
        IEnumerable<CoinAsset> Elements = new List<CoinAsset>();

        /// <summary>
        /// The search filters use an empty string to mean nothing is chosen; LoadList refuses to
        /// call the server while SearchAccountGID is empty, and an empty SearchCoinName is still
        /// sent as an empty query value.
        /// </summary>
        string SearchApiCode { get; set; } = "";
        string SearchAccountGID { get; set; } = "";
        string SearchCoinName { get; set; } = "";

        /// <summary>
        /// Passed to the table's Loading parameter, so it shows a progress bar while LoadList
        /// awaits the assets request.
        /// </summary>
        private bool _loading;


        /// <summary>
        /// default
        /// </summary>
        /// <returns></returns>
        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();
            // The title is set before the first await, so it is already shown while the exchange
            // list request is pending.
            LayoutService.UpdateTitle(L["Portfolio"]);

            //get api type from server
            await GetApiTypeList();

        }

        /// <summary>
        /// Runs when the exchange dropdown changes: it stores the chosen code, fetches that
        /// exchange's accounts and replaces ApiAccountList, which the account dropdown rebuilds its
        /// items from on the next render.
        /// </summary>
        private async Task OnApiTypeChanged(string apicode)
        {
            // Cleared first because any chosen account belonged to the previous exchange; since
            // the account select is bound to this value, it also appears blank again, and LoadList
            // will ask for a new choice.
            SearchAccountGID = "";
            if (!string.IsNullOrEmpty(apicode))
            {
                SearchApiCode = apicode;
                // For example, choosing an exchange whose code is "XYZ" sends the query
                // "ApiCode=XYZ" to /api/ApiList.
                var response = await ApiService.GetAsync<ApiAccount[]>(
                    "/api/ApiList",
                    $"ApiCode={apicode}"
                );

                if (response.Success)
                {
                    // A successful reply with null Data is treated the same as an empty account
                    // list.
                    ApiAccountList = response.Data ?? Array.Empty<ApiAccount>();
                }
                else
                {
                    // On failure the account list is emptied, so the dropdown has no items to
                    // choose.
                    ApiAccountList = new List<ApiAccount>();
                }
            }
            else
            {
                // Clearing the exchange also clears its account list, so the account dropdown
                // cannot offer accounts from an exchange that is no longer selected.
                SearchApiCode = "";
                ApiAccountList = Array.Empty<ApiAccount>();
            }

            // Forces a render so the account dropdown shows the new items at once.
            StateHasChanged(); // Refresh UI if needed
        }


        /// <summary>
        /// get api type list
        /// </summary>
        /// <returns></returns>
        private async Task GetApiTypeList()
        {

            // Requests the exchange list with a fixed ApiType query value; the reply fills the
            // exchange dropdown.
            var response = await ApiService.GetAsync<ExchangeApi[]>(
            "/api/ApiTypeList"
            , $"ApiType=-1"
            );

            if (response.Success)
            {
                // A null Data payload is replaced with an empty array so the dropdown loop never
                // iterates null.
                ApiTypeList = response.Data ?? Array.Empty<ExchangeApi>();
            }
            else
            {
                ApiTypeList = new List<ExchangeApi>();
            }

            // Renders again so the dropdown picks up the list that has just arrived.
            StateHasChanged(); // Refresh UI if needed
        }



        /// <summary>
        /// 載入清單
        /// </summary>
        /// <returns></returns>
        async Task LoadList()
        {
            //api/AssetsList
            if (string.IsNullOrEmpty(SearchAccountGID))
            {
                // Without an account there is nothing to query, so the user is told to pick one
                // and no request is made.
                Snackbar.Add(L["Please_select_an_account"], Severity.Error);
                return;
            }

            // Set before the await; because LoadList runs as an event callback, Blazor renders
            // when the method first yields, so the table shows its loading bar while the request
            // is pending.
            _loading = true;
            // With account GID "a1" and coin text "BTC", the query becomes
            // "AccountGID=a1&CoinsName=BTC"; with no coin text it ends in "CoinsName=".
            var response = await ApiService.GetAsync<CoinAsset[]>(
                "/api/AssetsList",
                $"AccountGID={SearchAccountGID}&CoinsName={SearchCoinName}"
            );

            if (response.Success)
            {
                Elements = response.Data ?? Array.Empty<CoinAsset>();
            }
            else
            {
                // On failure the rows of an earlier search are dropped, so the table shows its
                // empty-state text instead of stale balances.
                Elements = new List<CoinAsset>();
                // Shows the server's message when it gave one, otherwise the localized
                // unknown-error text.
                Snackbar.Add(response.Message ?? L["Unknown_Error"], Severity.Error);
            }
            // Turned off after both branches, so the table leaves its loading state whether the
            // request succeeded or failed.
            _loading = false;

            StateHasChanged(); // Refresh UI if needed
        }


        /// <summary>
        /// page layout
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Injects a style block that defines the searchText class used by the three inputs and
            // the button below, capping each at 120px wide with an 8px gap on the right.
            builder.AddMarkupContent(0, "<style type=\"text/css\">\r\n    .searchText {\r\n        max-width: 120px;\r\n        margin-right: 8px !important;\r\n    }\r\n</style>\r\n\r\n");

            // search bar
            builder.OpenComponent<MudPaper>(1);
            builder.AddComponentParameter(2, "Class", "ma-2");
            // Each ChildContent is a nested RenderFragment lambda with its own builder, so the
            // toolbar is built only when MudPaper renders its content.
            builder.AddAttribute(3, "ChildContent", new RenderFragment(paper =>
            {
                paper.OpenComponent<MudToolBar>(4);
                paper.AddAttribute(5, "ChildContent", new RenderFragment(toolbar =>
                {
                    toolbar.OpenElement(6, "div");
                    toolbar.AddAttribute(7, "class", "d-flex align-center");

                    // exchange
                    toolbar.OpenComponent<MudSelect<string>>(8);
                    // .Value passes the plain localized string rather than the LocalizedString
                    // object, to match the component's string parameter.
                    toolbar.AddComponentParameter(9, "Label", L["Exchange"].Value);
                    toolbar.AddComponentParameter(10, "Placeholder", L["Select"].Value);
                    toolbar.AddComponentParameter(11, "Variant", Variant.Outlined);
                    toolbar.AddComponentParameter(12, "Margin", Margin.Dense);
                    toolbar.AddComponentParameter(13, "Class", "searchText");
                    // The exchange select has no bound Value; its change is routed to
                    // OnApiTypeChanged, which updates the search state and reloads the accounts.
                    toolbar.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, OnApiTypeChanged));
                    toolbar.AddComponentParameter(15, "RelativeWidth", DropdownWidth.Adaptive);
                    toolbar.AddAttribute(16, "ChildContent", new RenderFragment(items =>
                    {
                        // Inside the loop every item reuses the same sequence numbers, 17 to 20;
                        // sequence numbers mark source positions rather than item counts, so the
                        // diff still works however long the list is.
                        foreach (var item in ApiTypeList)
                        {
                            items.OpenComponent<MudSelectItem<string>>(17);
                            // The item's value is the ApiCode string, which is what
                            // OnApiTypeChanged receives when the user picks it.
                            items.AddComponentParameter(18, "Value", item.ApiCode);
                            items.AddAttribute(19, "ChildContent", new RenderFragment(text => text.AddContent(20, item.ApiName)));
                            items.CloseComponent();
                        }
                    }));
                    toolbar.CloseComponent();

                    // account
                    toolbar.OpenComponent<MudSelect<string>>(22);
                    toolbar.AddComponentParameter(23, "Placeholder", L["Select"].Value);
                    toolbar.AddComponentParameter(24, "Label", L["Account"].Value);
                    toolbar.AddComponentParameter(25, "Variant", Variant.Outlined);
                    toolbar.AddComponentParameter(26, "Margin", Margin.Dense);
                    toolbar.AddComponentParameter(27, "Class", "searchText");
                    toolbar.AddComponentParameter(28, "RelativeWidth", DropdownWidth.Adaptive);
                    // Binding Value to SearchAccountGID lets OnApiTypeChanged reset the shown
                    // selection by clearing the field.
                    toolbar.AddComponentParameter(29, "Value", SearchAccountGID);
                    // The lambda only stores the chosen GID; no request is made until the search
                    // button is pressed.
                    toolbar.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SearchAccountGID = value));
                    toolbar.AddAttribute(31, "ChildContent", new RenderFragment(items =>
                    {
                        foreach (var item in ApiAccountList)
                        {
                            items.OpenComponent<MudSelectItem<string>>(32);
                            // Each option's value is the account GID, which LoadList later sends
                            // as AccountGID.
                            items.AddComponentParameter(33, "Value", item.GID);
                            items.AddAttribute(34, "ChildContent", new RenderFragment(text => text.AddContent(35, item.AccountName)));
                            items.CloseComponent();
                        }
                    }));
                    toolbar.CloseComponent();

                    // coin name
                    toolbar.OpenComponent<MudTextField<string>>(37);
                    toolbar.AddComponentParameter(38, "Label", L["Assets"].Value);
                    toolbar.AddComponentParameter(39, "Placeholder", $"{L["Search"]}...");
                    toolbar.AddComponentParameter(40, "Variant", Variant.Outlined);
                    toolbar.AddComponentParameter(41, "Margin", Margin.Dense);
                    toolbar.AddComponentParameter(42, "Class", "searchText");
                    toolbar.AddComponentParameter(43, "Value", SearchCoinName);
                    // Like the account select, this only records the text; it takes effect when
                    // LoadList next runs.
                    toolbar.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SearchCoinName = value));
                    toolbar.CloseComponent();

                    // search button
                    toolbar.OpenComponent<MudButton>(46);
                    toolbar.AddComponentParameter(47, "Variant", Variant.Outlined);
                    toolbar.AddComponentParameter(48, "Margin", "Margin.Dense");
                    toolbar.AddComponentParameter(49, "Color", Color.Primary);
                    // The button is the only trigger for LoadList, so changing the filters never
                    // reloads the table by itself.
                    toolbar.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadList));
                    toolbar.AddAttribute(51, "ChildContent", new RenderFragment(text => text.AddContent(52, L["Search"].Value)));
                    toolbar.CloseComponent();

                    toolbar.CloseElement();

                    // The spacer fills the rest of the toolbar after the filter group.
                    toolbar.OpenComponent<MudSpacer>(54);
                    toolbar.CloseComponent();
                }));
                paper.CloseComponent();
            }));
            builder.CloseComponent();

            // table
            builder.OpenComponent<MudTable<CoinAsset>>(56);
            // Elements is read on each render, so replacing the collection in LoadList and calling
            // StateHasChanged is enough to refresh the rows.
            builder.AddComponentParameter(57, "Items", Elements);
            builder.AddComponentParameter(58, "Hover", true);
            // At and below the small breakpoint MudTable stacks each row as label and value pairs,
            // which is what the DataLabel values in RowTemplate supply.
            builder.AddComponentParameter(59, "Breakpoint", Breakpoint.Sm);
            builder.AddComponentParameter(60, "Loading", _loading);
            builder.AddComponentParameter(61, "Dense", true);
            builder.AddComponentParameter(62, "LoadingProgressColor", Color.Info);
            builder.AddComponentParameter(63, "Style", "margin:10px;");
            // A page size of int.MaxValue puts all returned assets on one page.
            builder.AddComponentParameter(64, "RowsPerPage", int.MaxValue);
            builder.AddComponentParameter(65, "HeaderContent", new RenderFragment(header =>
            {
                header.OpenComponent<MudTh>(66);
                header.AddAttribute(67, "ChildContent", new RenderFragment(th => th.AddContent(68, L["Exchange"].Value)));
                header.CloseComponent();

                header.OpenComponent<MudTh>(70);
                header.AddAttribute(71, "ChildContent", new RenderFragment(th => th.AddContent(72, L["Account"].Value)));
                header.CloseComponent();

                header.OpenComponent<MudTh>(74);
                header.AddAttribute(75, "ChildContent", new RenderFragment(th => th.AddContent(76, L["Assets"].Value)));
                header.CloseComponent();

                header.OpenComponent<MudTh>(78);
                header.AddAttribute(79, "ChildContent", new RenderFragment(th =>
                {
                    th.OpenComponent<MudTableSortLabel<CoinAsset>>(80);
                    // Each sort label orders the rows on the client by the key it returns, here
                    // Free, boxed to object; Exchange, Account and Assets have no sort label and
                    // cannot be sorted.
                    th.AddComponentParameter(81, "SortBy", new Func<CoinAsset, object>(x => x.Free));
                    th.AddAttribute(82, "ChildContent", new RenderFragment(text => text.AddContent(83, L["Available"].Value)));
                    th.CloseComponent();
                }));
                header.CloseComponent();

                header.OpenComponent<MudTh>(85);
                header.AddAttribute(86, "ChildContent", new RenderFragment(th =>
                {
                    th.OpenComponent<MudTableSortLabel<CoinAsset>>(87);
                    th.AddComponentParameter(88, "SortBy", new Func<CoinAsset, object>(x => x.Locked));
                    th.AddAttribute(89, "ChildContent", new RenderFragment(text => text.AddContent(90, L["Locked"].Value)));
                    th.CloseComponent();
                }));
                header.CloseComponent();

                header.OpenComponent<MudTh>(92);
                header.AddAttribute(93, "ChildContent", new RenderFragment(th =>
                {
                    th.OpenComponent<MudTableSortLabel<CoinAsset>>(94);
                    th.AddComponentParameter(95, "SortBy", new Func<CoinAsset, object>(x => x.Interest));
                    th.AddAttribute(96, "ChildContent", new RenderFragment(text => text.AddContent(97, L["Interest"].Value)));
                    th.CloseComponent();
                }));
                header.CloseComponent();

                header.OpenComponent<MudTh>(99);
                header.AddAttribute(100, "ChildContent", new RenderFragment(th =>
                {
                    th.OpenComponent<MudTableSortLabel<CoinAsset>>(101);
                    th.AddComponentParameter(102, "SortBy", new Func<CoinAsset, object>(x => x.Borrowed));
                    th.AddAttribute(103, "ChildContent", new RenderFragment(text => text.AddContent(104, L["Borrowed"].Value)));
                    th.CloseComponent();
                }));
                header.CloseComponent();

                header.OpenComponent<MudTh>(106);
                header.AddAttribute(107, "ChildContent", new RenderFragment(th =>
                {
                    th.OpenComponent<MudTableSortLabel<CoinAsset>>(108);
                    th.AddComponentParameter(109, "SortBy", new Func<CoinAsset, object>(x => x.Net));
                    th.AddAttribute(110, "ChildContent", new RenderFragment(text => text.AddContent(111, L["NetAsset"].Value)));
                    th.CloseComponent();
                }));
                header.CloseComponent();
            }));
            // RowTemplate is called once per CoinAsset, with that item as context, and builds one
            // cell per header column in the same order.
            builder.AddComponentParameter(112, "RowTemplate", new RenderFragment<CoinAsset>(context => row =>
            {
                row.OpenComponent<MudTd>(113);
                // DataLabel is the column name shown beside the value when the table is in its
                // stacked small-screen layout.
                row.AddComponentParameter(114, "DataLabel", L["Exchange"].Value);
                row.AddAttribute(115, "ChildContent", new RenderFragment(td => td.AddContent(116, context.ApiName)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(118);
                row.AddComponentParameter(119, "DataLabel", L["Account"].Value);
                row.AddAttribute(120, "ChildContent", new RenderFragment(td => td.AddContent(121, context.AccountName)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(123);
                row.AddComponentParameter(124, "DataLabel", L["Assets"].Value);
                row.AddAttribute(125, "ChildContent", new RenderFragment(td => td.AddContent(126, context.CoinName)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(128);
                row.AddComponentParameter(129, "DataLabel", L["Available"].Value);
                // The numeric fields go to AddContent as they are, so they appear in their default
                // string form with no number formatting.
                row.AddAttribute(130, "ChildContent", new RenderFragment(td => td.AddContent(131, context.Free)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(133);
                row.AddComponentParameter(134, "DataLabel", L["Locked"].Value);
                row.AddAttribute(135, "ChildContent", new RenderFragment(td => td.AddContent(136, context.Locked)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(138);
                row.AddComponentParameter(139, "DataLabel", L["Interest"].Value);
                row.AddAttribute(140, "ChildContent", new RenderFragment(td => td.AddContent(141, context.Interest)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(143);
                row.AddComponentParameter(144, "DataLabel", L["Borrowed"].Value);
                row.AddAttribute(145, "ChildContent", new RenderFragment(td => td.AddContent(146, context.Borrowed)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(148);
                row.AddComponentParameter(149, "DataLabel", L["NetAsset"].Value);
                row.AddAttribute(150, "ChildContent", new RenderFragment(td => td.AddContent(151, context.Net)));
                row.CloseComponent();
            }));
            // Shown by the table when Elements is empty, both before the first search and after a
            // failed or empty reply.
            builder.AddComponentParameter(152, "NoRecordsContent", new RenderFragment(empty =>
            {
                empty.OpenComponent<MudText>(153);
                empty.AddAttribute(154, "ChildContent", new RenderFragment(text => text.AddContent(155, L["No_records"].Value)));
                empty.CloseComponent();
            }));
            builder.CloseComponent();
        }


    }



}
