/*
 * Carries one row of profit statistics for a single date and settlement coin: summed profit, net
 * profit, fees, interest, bill count and trade volume. Nothing here adds up or checks anything.
 * Each total is whatever the caller assigns, every numeric field starts at zero and each string
 * starts empty.
 */
namespace CaltaZa.DTO
{
    /// <summary>
    /// 盈利信息
    /// 用于显示盈利统计数据（按日期和结算币种分组）
    /// </summary>
    public class ProfitInfo
    {
        /// <summary>
        /// Kept as an int so eight-digit year-month-day values sort numerically in calendar order;
        /// zero means no date has been set.
        /// </summary>
        private int _DateIndex = 0;
        /// <summary>
        /// 日期索引（YYYYMMDD格式，用于数据库查询排序）
        /// </summary>
        public int DateIndex { get => _DateIndex; set => _DateIndex = value; }

        private string _SettleCoinName = "";
        /// <summary>
        /// 结算币种名称
        /// 用于显示上标，如 BTC、USDT
        /// </summary>
        public string SettleCoinName { get => _SettleCoinName; set => _SettleCoinName = value; }

        private string _DateString = "";
        /// <summary>
        /// 日期字符串（YYYY/MM/DD格式，用于面板显示）
        /// </summary>
        public string DateString { get => _DateString; set => _DateString = value; }

        private decimal _ProfitsAmt = 0;
        /// <summary>
        /// 总盈利金额（加法求和）
        /// </summary>
        public decimal ProfitsAmt { get => _ProfitsAmt; set => _ProfitsAmt = value; }

        /// <summary>
        /// This value is stored, not computed, so it matches the formula only if the caller sets it
        /// that way; for example ProfitsAmt 10, FeeAmt 1.5 and InterestAmt 0.2 give 8.7.
        /// </summary>
        private decimal _NetProfitsAmt = 0;
        /// <summary>
        /// 净盈利金额（加法求和）
        /// ProfitsAmt - FeeAmt + InterestAmt
        /// </summary>
        public decimal NetProfitsAmt { get => _NetProfitsAmt; set => _NetProfitsAmt = value; }

        private decimal _FeeAmt = 0;
        /// <summary>
        /// 总手续费金额（加法求和）
        /// </summary>
        public decimal FeeAmt { get => _FeeAmt; set => _FeeAmt = value; }

        private decimal _InterestAmt = 0;
        /// <summary>
        /// 总利息金额（加法求和，合约类账户特有）
        /// </summary>
        public decimal InterestAmt { get => _InterestAmt; set => _InterestAmt = value; }

        private int _BillCount = 0;
        /// <summary>
        /// 账单数量
        /// </summary>
        public int BillCount { get => _BillCount; set => _BillCount = value; }

        private decimal _TradeVolume = 0;
        /// <summary>
        /// 交易量（加法求和）
        /// </summary>
        public decimal TradeVolume { get => _TradeVolume; set => _TradeVolume = value; }
    }
}
