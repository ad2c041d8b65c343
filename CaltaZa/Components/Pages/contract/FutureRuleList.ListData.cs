/*
 * Fetches future rules for a Blazor page, using the search fields and the query-string ProductType
 * as filters, then optionally reorders them by one of six amount sort modes. From that single pass
 * it rebuilds the selected-row set from rules still returned and totals profit, investment,
 * pre-profit and count per settlement coin. The results replace RuleList, _selectedItems and
 * ProfitReportData, and the component re-renders. The isLoadingList flag stops overlapping loads.
 */
using CaltaZa.DTO;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using System.Collections.Concurrent;

namespace CaltaZa.Components.Pages.contract
{
    public partial class FutureRuleList : ProtectedPageBase, IDisposable
    {
        [SupplyParameterFromQuery]
        public string ProductType { get; set; } = "garrovel_contract";

        private List<FutureRule> RuleList = new();
        private HashSet<FutureRule> _selectedItems = new();
        private IEnumerable<ExchangeApi> ApiTypeList = new List<ExchangeApi>();
        private IEnumerable<ApiAccount> ApiAccountList = new List<ApiAccount>();

        private IEnumerable<string> SortList = new List<string>();

        private string SearchApiCode { get; set; } = "";
        private string SearchAccountGID { get; set; } = "";
        private int SearchOpenType { get; set; } = -1;
        private int SearchStatus { get; set; } = -1;

        private string SearchSort { get; set; } = "";

        private string SearchCoinName { get; set; } = "";

        private CancellationTokenSource _cts = new();

        ConcurrentDictionary<string, SummaryProfitItem> ProfitReportData = new();
        /// <summary>
        /// LoadList swaps the whole _selectedItems set under this lock.
        /// </summary>
        private readonly object ToggleSelectionLockHelper = new object(); // 专用锁对象

        private async Task LoadList()
        {
            // A call made while a load is running returns at once without fetching.
            if (isLoadingList)
                return;

            isLoadingList = true;

            Exception? backgroundException = null;

            try
            {

                // All seven filters are always sent, including empty strings and -1 values.
                var apiResponse = await ApiService.GetAsync<FutureRule[]>("/api/FutureRuleList", $"ApiCode={SearchApiCode}&AccountGID={SearchAccountGID}&OpenType={SearchOpenType}&Status={SearchStatus}&SortName={SearchSort}&CoinsName={SearchCoinName}&ProductType={ProductType}");


                if (apiResponse.Success)
                {
                    // Null data is treated as an empty list, so an empty result clears RuleList
                    // rather than failing.
                    IEnumerable<FutureRule> rlist = apiResponse.Data ?? Array.Empty<FutureRule>();



                    var profitTotals = new ConcurrentDictionary<string, SummaryProfitItem>();
                    if (rlist is not null && rlist.Count() > 0)
                    {
                        // Modes 1–3 sort ascending by InvestAmt, PreProfitsAmt or ProfitsAmt, and
                        // 4–6 sort descending by the same fields. Any other SortBy keeps the
                        // server's order. The ordering is deferred, so it is evaluated in the loop
                        // below and again at ToList.
                        if (SortBy == 1)
                        {
                            rlist = rlist.OrderBy(x => x.InvestAmt);
                        }
                        else if (SortBy == 2)
                        {
                            rlist = rlist.OrderBy(x => x.PreProfitsAmt);
                        }
                        else if (SortBy == 3)
                        {
                            rlist = rlist.OrderBy(x => x.ProfitsAmt);
                        }
                        else if (SortBy == 4)
                        {
                            rlist = rlist.OrderByDescending(x => x.InvestAmt);
                        }
                        else if (SortBy == 5)
                        {
                            rlist = rlist.OrderByDescending(x => x.PreProfitsAmt);
                        }
                        else if (SortBy == 6)
                        {
                            rlist = rlist.OrderByDescending(x => x.ProfitsAmt);
                        }

                    }

                    if (rlist != null)
                    {
                        // Only rules present in this response can stay selected, so selected rules
                        // that are no longer returned drop out.
                        var selectedList = new HashSet<FutureRule>();
                        foreach (var item in rlist)
                        {
                            if (IsInSelectedItems(item.GID))
                            {
                                selectedList.Add(item);
                            }
                            // Rules with no SettleCoin count toward neither the totals nor an
                            // ItemCount.
                            if (!string.IsNullOrEmpty(item.SettleCoin))
                            {
                                // Example: two USDT rules with ProfitsAmt 5 and -2 and InvestAmt
                                // 100 and 50 give ProfitAmt 3, InvestAmt 150 and ItemCount 2.
                                // PreProfitsAmt accumulates into PreLoss.
                                if (profitTotals.ContainsKey(item.SettleCoin))
                                {
                                    var sitem = profitTotals[item.SettleCoin];
                                    sitem.ProfitAmt += item.ProfitsAmt;
                                    sitem.InvestAmt += item.InvestAmt;
                                    sitem.PreLoss += item.PreProfitsAmt;
                                    sitem.ItemCount += 1;

                                    // Writing sitem back keeps the totals correct even if
                                    // SummaryProfitItem is a struct.
                                    profitTotals[item.SettleCoin] = sitem;


                                }
                                else
                                {
                                    SummaryProfitItem sitem = new SummaryProfitItem();
                                    sitem.ProfitAmt = item.ProfitsAmt;
                                    sitem.InvestAmt = item.InvestAmt;
                                    sitem.PreLoss = item.PreProfitsAmt;
                                    sitem.ItemCount = 1;

                                    profitTotals.TryAdd(item.SettleCoin, sitem);
                                }
                            }
                        }
                        // Totals are built in a local dictionary and assigned once, so the field
                        // holds either the old totals or the complete new ones.
                        ProfitReportData = profitTotals;
                        // 线程安全赋值
                        lock (ToggleSelectionLockHelper)
                        {
                            _selectedItems = selectedList;
                        }
                        RuleList = rlist.ToList();
                    }
                    else
                    {
                        RuleList = new List<FutureRule>();
                    }
                }
                else
                {
                    // An unsuccessful response clears only the list, and the previous totals and
                    // selection stay in place.
                    RuleList = new List<FutureRule>();
                }

            }
            catch (Exception ex)
            {
                // The exception is held so that the loading flag is reset and the view refreshes
                // before it is rethrown below.
                backgroundException = ex;
            }

            isLoadingList = false;
            // InvokeAsync runs StateHasChanged on the renderer's context, because this code may
            // resume off it after the await.
            await InvokeAsync(StateHasChanged);

            if (backgroundException != null) throw backgroundException;
        }
    }
}
