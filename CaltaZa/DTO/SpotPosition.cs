/*
 * Represents one spot position record for a coin under an account and a rule. It holds the planned
 * target price, amount and coins, the actual fill at open and at close, fees, expected profit, the
 * last change prices and state codes. Every field is a plain settable value. Strings start empty,
 * numbers start at zero and times start at DateTime.MinValue, so a fresh instance reads as state
 * 0, holding.
 */
using System;

namespace CaltaZa.DTO
{
    public class SpotPosition
    {
        private string _GID = "";
        /// <summary>
        /// Empty until assigned; the class does not generate an ID.
        /// </summary>
        public string GID { get => _GID; set => _GID = value; }

        // 账号识别码
        private string _ApiCode = "";
        public string ApiCode { get => _ApiCode; set => _ApiCode = value; }

        // API名称
        private string _ApiName = "";
        public string ApiName { get => _ApiName; set => _ApiName = value; }

        // 账户GID
        private string _AccountGID = "";
        public string AccountGID { get => _AccountGID; set => _AccountGID = value; }

        // 账户名
        private string _AccountName = "";
        public string AccountName { get => _AccountName; set => _AccountName = value; }

        // 币名
        private string _CoinsName = "";
        public string CoinsName { get => _CoinsName; set => _CoinsName = value; }

        // 计价币名称
        private string _EqualCoinName = "";
        public string EqualCoinName { get => _EqualCoinName; set => _EqualCoinName = value; }

        // 开仓状态(0:开多, 1:补多)
        private int _OpenType = 0;
        public int OpenType { get => _OpenType; set => _OpenType = value; }

        // 补仓序号（0为正常开多，1点补多，2以上则依次递加）
        private int _PositionOrder = 0;
        /// <summary>
        /// Set independently of OpenType; nothing here keeps the two consistent.
        /// </summary>
        public int PositionOrder { get => _PositionOrder; set => _PositionOrder = value; }

        // 交易规则代号
        private string _RuleRecordGID = "";
        public string RuleRecordGID { get => _RuleRecordGID; set => _RuleRecordGID = value; }

        // 目标价格
        private decimal _TargetPrice = 0;
        /// <summary>
        /// The Target fields hold the planned order, while the Hold and Close fields below hold
        /// what actually filled, so plan and fill can be compared.
        /// </summary>
        public decimal TargetPrice { get => _TargetPrice; set => _TargetPrice = value; }

        // 购买比率下达的投入金金额
        private decimal _TargetInvestAmt = 0;
        public decimal TargetInvestAmt { get => _TargetInvestAmt; set => _TargetInvestAmt = value; }

        // 目标币数（根据目标价格得出的预期值）
        private decimal _TargetCoinsAmt = 0;
        public decimal TargetCoinsAmt { get => _TargetCoinsAmt; set => _TargetCoinsAmt = value; }

        // 开仓实际交易价
        private decimal _HoldPrice = 0;
        public decimal HoldPrice { get => _HoldPrice; set => _HoldPrice = value; }

        // 开仓实际投入金
        private decimal _HoldInvestAmt = 0;
        public decimal HoldInvestAmt { get => _HoldInvestAmt; set => _HoldInvestAmt = value; }

        // 开仓实际币数
        private decimal _HoldCoinsAmt = 0;
        /// <summary>
        /// Actual coins bought at open; the close trio below mirrors this with price, invested
        /// amount and coins.
        /// </summary>
        public decimal HoldCoinsAmt { get => _HoldCoinsAmt; set => _HoldCoinsAmt = value; }

        // 平仓实际交易价
        private decimal _ClosePrice = 0;
        public decimal ClosePrice { get => _ClosePrice; set => _ClosePrice = value; }

        // 平仓实际投入金
        private decimal _CloseInvestAmt = 0;
        public decimal CloseInvestAmt { get => _CloseInvestAmt; set => _CloseInvestAmt = value; }

        // 平仓实际币数
        private decimal _CloseCoinsAmt = 0;
        public decimal CloseCoinsAmt { get => _CloseCoinsAmt; set => _CloseCoinsAmt = value; }

        // 开仓交易手续费（在开仓账单处理操作中填入）
        private decimal _OpenTradeFee = 0;
        public decimal OpenTradeFee { get => _OpenTradeFee; set => _OpenTradeFee = value; }

        // 平仓交易手续费（在开仓账单处理操作中填入）
        private decimal _CloseTradeFee = 0;
        public decimal CloseTradeFee { get => _CloseTradeFee; set => _CloseTradeFee = value; }

        // 预期盈利
        private decimal _TotalProfit = 0;
        /// <summary>
        /// A stored figure, not derived from the prices and fees above; it changes only when
        /// assigned.
        /// </summary>
        public decimal TotalProfit { get => _TotalProfit; set => _TotalProfit = value; }

        // 开仓操作的上次价格
        private decimal _LastChangeForOpen = 0;
        /// <summary>
        /// Mirrors the same-named pair in SpotRule but is a separate field; nothing here keeps the
        /// two in sync.
        /// </summary>
        public decimal LastChangeForOpen { get => _LastChangeForOpen; set => _LastChangeForOpen = value; }

        // 平仓操作的上次价格
        private decimal _LastChangeForClose = 0;
        public decimal LastChangeForClose { get => _LastChangeForClose; set => _LastChangeForClose = value; }

        // 最后更新时间
        private DateTime _LastUpdate = DateTime.MinValue;
        /// <summary>
        /// DateTime.MinValue marks a record that was never updated, since it is earlier than any
        /// real timestamp.
        /// </summary>
        public DateTime LastUpdate { get => _LastUpdate; set => _LastUpdate = value; }

        // 持仓状态(0:持仓中, 1:取消中, 2:挂单待开, 3:已取消, 4:已完成)
        private int _IsDone = 0;
        /// <summary>
        /// An int status code; the default 0 is the holding state, and values outside 0 to 4 are
        /// stored unchanged.
        /// </summary>
        public int IsDone { get => _IsDone; set => _IsDone = value; }

        // 指标代号
        private string _IndicatorGID = "";
        public string IndicatorGID { get => _IndicatorGID; set => _IndicatorGID = value; }

        // 指标是否匹配
        private int _IndicatorMatch = 0;
        public int IndicatorMatch { get => _IndicatorMatch; set => _IndicatorMatch = value; }

        // 委托时间
        private DateTime _CreateTime = DateTime.MinValue;
        /// <summary>
        /// Like LastUpdate, this starts at DateTime.MinValue until the order time is assigned.
        /// </summary>
        public DateTime CreateTime { get => _CreateTime; set => _CreateTime = value; }
    }
}
