/*
 * Holds the state of a Blazor page: the product type from the query string, the SpotRule being
 * edited, and lookup lists the page can show.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using CaltaZa.DTO;

namespace CaltaZa.Components.Pages.spot
{
	public partial class SpotRuleOp : ProtectedPageBase
	{

		/// <summary>
		/// Defaults to "garrovel_spot" when the query string carries no ProductType value.
		/// </summary>
		[SupplyParameterFromQuery] public string ProductType { get; set; } = "garrovel_spot";

		/// <summary>
		/// Starts as a new SpotRule, so the model is not null before any data is loaded.
		/// </summary>
		private SpotRule model = new SpotRule();
		
		/// <summary>
		/// Lists start empty rather than null, so enumerating them before assignment yields
		/// nothing.
		/// </summary>
		private IEnumerable<Indicator> IndicatorList = new List<Indicator>();
		private IEnumerable<FeeSolution> FeeSolutionList = new List<FeeSolution>();

        private string ActionName = "";

		private IEnumerable<ExchangeApi> ApiTypeList = new List<ExchangeApi>();

        private IEnumerable<ApiAccount> ApiAccountList = new List<ApiAccount>();

        private IEnumerable<StrKeyValueInfo> LeverageTypeList = new List<StrKeyValueInfo>();

		private IEnumerable<string> EqualCoinsList = new List<string>();
        private IEnumerable<string> CoinsList = new List<string>();
        private IEnumerable<string> SelectedCoins = new List<string>();

        /// <summary>
        /// Starts true, so the page is in create mode until something sets it false.
        /// </summary>
        private bool IsCreate = true;
    }
}
