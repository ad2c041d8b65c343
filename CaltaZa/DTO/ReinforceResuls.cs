/*
 * Records one planned reinforcement step: its index, planned entry price, coins invested,
 * resulting average price, total holding value and the drop shown at that step.
 */
namespace CaltaZa.DTO
{
    /// <summary>
    /// 补仓结果
    /// </summary>
    public class ReinforceResuls
    {
        private int _IndexNo = 0;
        public int IndexNo { get => _IndexNo; set => _IndexNo = value; }

        // 本次计划补仓开仓价
        private decimal? _OpenPrice = null;
        /// <summary>
        /// Each amount in this class is nullable and starts null, so an unset value stays
        /// distinguishable from a real zero.
        /// </summary>
        public decimal? OpenPrice { get => _OpenPrice; set => _OpenPrice = value; }

        // 本次开仓投入币数
        private decimal? _OpenAmt = null;
        public decimal? OpenAmt { get => _OpenAmt; set => _OpenAmt = value; }

        // 本次平均价
        private decimal? _AvgPrice = null;
        public decimal? AvgPrice { get => _AvgPrice; set => _AvgPrice = value; }

        // 本次补仓总价值金额
        private decimal? _HoldAmt = null;
        public decimal? HoldAmt { get => _HoldAmt; set => _HoldAmt = value; }

        // 补仓时的跌幅体现
        private decimal? _LossPercent = null;
        public decimal? LossPercent { get => _LossPercent; set => _LossPercent = value; }
    }
}
