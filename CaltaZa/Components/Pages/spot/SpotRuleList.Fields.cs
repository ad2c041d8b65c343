/*
 * Holds the state of a spot rule list page: the loaded rules, the current selection, the search
 * filters and the lists that feed them, a profit summary keyed by string, and the objects used for
 * cancellation and locking.
 */
using CaltaZa.DTO;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Collections.Concurrent;

namespace CaltaZa.Components.Pages.spot
{
    public partial class SpotRuleList : ProtectedPageBase, IDisposable
    {
        /// <summary>
        /// Bound from the query string; when the URL has no ProductType value, the page falls back
        /// to "garrovel_spot".
        /// </summary>
        [SupplyParameterFromQuery]
        public string ProductType { get; set; } = "garrovel_spot";
        private List<SpotRule> RuleList = new();
        /// <summary>
        /// A set, so under SpotRule's equality a rule can be selected at most once.
        /// </summary>
        private HashSet<SpotRule> _selectedItems = new();
        private string SearchApiCode { get; set; } = "";
        private IEnumerable<ExchangeApi> ApiTypeList = new List<ExchangeApi>();
        private string SearchAccountGID { get; set; } = ""; // 檢索條件:所屬公司，用於API查詢
        private IEnumerable<ApiAccount> ApiAccountList = new List<ApiAccount>();
        /// <summary>
        /// Both numeric filters start at -1 rather than at any chosen value.
        /// </summary>
        private int SearchOpenType { get; set; } = -1;
        private int SearchStatus { get; set; } = -1;
        private IEnumerable<string> SortList = new List<string>();
        private string SearchSort { get; set; } = "";
        private string SearchCoinName { get; set; } = "";
        /// <summary>
        /// Created with the page, so a token exists before any search or cancel happens.
        /// </summary>
        private CancellationTokenSource _cts = new();

        /// <summary>
        /// A concurrent dictionary, so several tasks can add or replace entries without taking
        /// ToggleSelectionLockHelper.
        /// </summary>
        private ConcurrentDictionary<string, SummaryProfitItem> ProfitReportData = new();

        /// <summary>
        /// Readonly, so every lock on it uses the same monitor for the page's lifetime.
        /// </summary>
        private readonly object ToggleSelectionLockHelper = new();
    }
}
