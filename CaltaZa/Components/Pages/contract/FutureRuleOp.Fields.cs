/*
 * Holds the state of a Blazor page component for creating or editing a future rule. That state is
 * a query-string product type defaulting to garrovel_contract, the FutureRule model bound to the
 * form, lists of indicators, fee solutions, exchange APIs, API accounts, time types and coins, and
 * flags for create versus edit mode. Every collection starts as an empty list, so it can be
 * enumerated before any data is assigned.
 */
using System.Collections.Generic;
using System.Net.Http.Json;
using CaltaZa.DTO;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;

namespace CaltaZa.Components.Pages.contract
{
    public partial class FutureRuleOp : ProtectedPageBase
    {
        #region "field"

        /// <summary>
        /// 产品类型链接参数
        /// </summary>
        [SupplyParameterFromQuery]
        public string ProductType { get; set; } = "garrovel_contract";

        /// <summary>
        /// 表单数据绑定模型
        /// </summary>
        private FutureRule model = new FutureRule();

        /// <summary>
        /// 指标列表
        /// </summary>
        private IEnumerable<Indicator> IndicatorList = new List<Indicator>();

        /// <summary>
        /// 手续费方案列表
        /// </summary>
        private IEnumerable<FeeSolution> FeeSolutionList = new List<FeeSolution>();

        /// <summary>
        /// 操作名
        /// 新增或者编辑
        /// </summary>
        private string ActionName = "";
        /// <summary>
        /// Defaults to true, so the InstID selection starts in multi-select mode.
        /// </summary>
        private bool IsInstIDMultiSelect = true;
        /// <summary>
        /// Starts as an empty list rather than null, so markup or code enumerating it works before
        /// data is loaded.
        /// </summary>
        private IEnumerable<ExchangeApi> ApiTypeList = new List<ExchangeApi>();
        private IEnumerable<ApiAccount> ApiAccountList = new List<ApiAccount>();
        private IEnumerable<StrKeyValueInfo> FutureTimeTypeList = new List<StrKeyValueInfo>();
        private IEnumerable<string> CoinsList = new List<string>();

        /// <summary>
        /// 关注的合约列表
        /// </summary>
        private IEnumerable<string> SelectedCoins = new List<string>();
        /// <summary>
        /// 判断是否新增
        /// true--新增
        /// false--编辑
        /// </summary>
        private bool IsCreate = true;
        #endregion
    }
}
