/*
 * Records one order or fee entry with its account, coins, amounts, profit, status and timestamps,
 * plus read-only labels and a local-time view. Most properties store their values unchanged.
 * RecordTypeName and StatusName map codes to Chinese labels with a fallback for unknown codes.
 * ProfitsAmt and ProfitsPercent are read through Utils.RoundDecimal, and DisplayCreateTime
 * converts the seconds-based CreateTime through Utils.From_UnixTime. Utils comes from
 * CaltaZa.DataProcess, so rounding and time display both depend on that class.
 */
using System;
using CaltaZa.DataProcess;

namespace CaltaZa.DTO
{
    public class OrderRecordInfo
    {
        private string _GID = "";
        public string GID
        {
            get { return _GID; }
            set { _GID = value; }
        }

        private string _ApiBillID = "";
        public string ApiBillID
        {
            get { return _ApiBillID; }
            set { _ApiBillID = value; }
        }

        /// <summary>
        /// ApiBillID and this id are separate fields, and neither setter fills the other.
        /// </summary>
        private string _ClientBillID = "";
        /// <summary>
        /// 反订阅下单唯一ID（内控编号）
        /// </summary>
        public string ClientBillID
        {
            get { return _ClientBillID; }
            set { _ClientBillID = value; }
        }

        /// <summary>
        /// One field holds either a template GID or a position GID, so the value alone does not
        /// tell which kind it is.
        /// </summary>
        private string _RuleOrPositionGID = "";
        /// <summary>
        /// 模板ID或下单仓位ID
        /// </summary>
        public string RuleOrPositionGID
        {
            get { return _RuleOrPositionGID; }
            set { _RuleOrPositionGID = value; }
        }

        private string _ApiCode = "";
        public string ApiCode
        {
            get { return _ApiCode; }
            set { _ApiCode = value; }
        }

        private string _ApiName = "";
        public string ApiName
        {
            get { return _ApiName; }
            set { _ApiName = value; }
        }

        private string _AccountGID = "";
        public string AccountGID
        {
            get { return _AccountGID; }
            set { _AccountGID = value; }
        }

        private string _AccountName = "";
        public string AccountName
        {
            get { return _AccountName; }
            set { _AccountName = value; }
        }

        private string _CoinsName = "";
        /// <summary>
        /// 下单的币种
        /// </summary>
        public string CoinsName
        {
            get { return _CoinsName; }
            set { _CoinsName = value; }
        }

        private string _EqualCoinName = "";
        /// <summary>
        /// 交易对的币种
        /// </summary>
        public string EqualCoinName
        {
            get { return _EqualCoinName; }
            set { _EqualCoinName = value; }
        }

        /// <summary>
        /// Starts at 0, whereas FutureTemplate.LeverageType starts at 10, so a record built without
        /// copying leverage shows 0.
        /// </summary>
        private int _LeverageType = 0;
        /// <summary>
        /// 杠杆倍数
        /// </summary>
        public int LeverageType
        {
            get { return _LeverageType; }
            set { _LeverageType = value; }
        }

        private int _RuleType = 0;
        /// <summary>
        /// 补仓方式
        /// </summary>
        public int RuleType
        {
            get { return _RuleType; }
            set { _RuleType = value; }
        }

        /// <summary>
        /// An int, even though its summary names sides. This class does not map the int to those
        /// names.
        /// </summary>
        private int _PositionSide = 0;
        /// <summary>
        /// 多空方向，Single-单向（只有多），Buy-多，Sell-空
        /// </summary>
        public int PositionSide
        {
            get { return _PositionSide; }
            set { _PositionSide = value; }
        }

        private int _RecordType = 0;
        /// <summary>
        /// 订单类型，0-买，1-卖，2-开仓，3-平仓，4-资金费，5-利息
        /// </summary>
        public int RecordType
        {
            get { return _RecordType; }
            set { _RecordType = value; }
        }

        public string RecordTypeName
        {
            get
            {
                // Checks codes 0 through 5 in turn. Any other code, such as 6 or -1, falls through
                // to the unknown label.
                if (_RecordType == 0) return "买入";
                if (_RecordType == 1) return "卖出";
                if (_RecordType == 2) return "开仓";
                if (_RecordType == 3) return "平仓";
                if (_RecordType == 4) return "资金费";
                if (_RecordType == 5) return "利息";
                return "未知";
            }
        }

        private decimal _TradeAmt = 0m;
        /// <summary>
        /// 交易金额
        /// </summary>
        public decimal TradeAmt
        {
            get { return _TradeAmt; }
            set { _TradeAmt = value; }
        }

        private decimal _AvgPrice = 0m;
        /// <summary>
        /// 订单的平均成交价
        /// </summary>
        public decimal AvgPrice
        {
            get { return _AvgPrice; }
            set { _AvgPrice = value; }
        }

        private decimal _FilledAmt = 0m;
        /// <summary>
        /// 订单的成交量
        /// </summary>
        public decimal FilledAmt
        {
            get { return _FilledAmt; }
            set { _FilledAmt = value; }
        }

        private decimal _TradePrice = 0m;
        /// <summary>
        /// 订单价格
        /// </summary>
        public decimal TradePrice
        {
            get { return _TradePrice; }
            set { _TradePrice = value; }
        }

        private decimal _ProfitsAmt = 0m;
        /// <summary>
        /// 盈亏金额
        /// </summary>
        public decimal ProfitsAmt
        {
            // The value is stored at full precision, and only this getter passes it through
            // Utils.RoundDecimal with 6 digits, so a read can differ from the stored field.
            get { return Utils.RoundDecimal(_ProfitsAmt, 6); }
            set { _ProfitsAmt = value; }
        }

        private decimal _ProfitsPercent = 0m;
        /// <summary>
        /// 盈亏比率
        /// </summary>
        public decimal ProfitsPercent
        {
            // Rounded with 4 digits instead of 6, so percent reads carry fewer decimals than
            // ProfitsAmt reads.
            get { return Utils.RoundDecimal(_ProfitsPercent, 4); }
            set { _ProfitsPercent = value; }
        }

        private decimal _TradeFee = 0m;
        /// <summary>
        /// 手续费排除资金费用和利息
        /// </summary>
        public decimal TradeFee
        {
            get { return _TradeFee; }
            set { _TradeFee = value; }
        }

        private int _Status = 0;
        /// <summary>
        /// 订单状态 0-待确定 1-部分完成 2-全部完成 3-撤消订单 4-交易所拒绝
        /// </summary>
        public int Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        public string StatusName
        {
            get
            {
                // Follows the same pattern as RecordTypeName: codes 0 through 4 map to labels, and
                // anything else, including 5, falls back to the unknown label.
                if (_Status == 0) return "待确定";
                if (_Status == 1) return "部分完成";
                if (_Status == 2) return "全部完成";
                if (_Status == 3) return "撤消订单";
                if (_Status == 4) return "交易所拒绝";
                return "未知";
            }
        }

        private string _TradeRemark = "";
        /// <summary>
        /// 交易备注
        /// </summary>
        public string TradeRemark
        {
            get { return _TradeRemark; }
            set { _TradeRemark = value; }
        }

        private string _InstrumentID = "";
        /// <summary>
        /// 交割合约
        /// </summary>
        public string InstrumentID
        {
            get { return _InstrumentID; }
            set { _InstrumentID = value; }
        }

        /// <summary>
        /// An int flag with default 0.
        /// </summary>
        private int _IsConfirmed = 0;
        /// <summary>
        /// 是否已经平账，收益与手续费统计是否已经做过处理
        /// </summary>
        public int IsConfirmed
        {
            get { return _IsConfirmed; }
            set { _IsConfirmed = value; }
        }

        private string _SettleCoin = "";
        /// <summary>
        /// 结算币种,非币种，但是PNL的结币币种
        /// </summary>
        public string SettleCoin
        {
            get { return _SettleCoin; }
            set { _SettleCoin = value; }
        }

        private long _UpdateTime = 0L;
        /// <summary>
        /// 最后更新时间
        /// </summary>
        public long UpdateTime
        {
            get { return _UpdateTime; }
            set { _UpdateTime = value; }
        }

        /// <summary>
        /// CreateTime counts seconds, as DisplayCreateTime treats it, while CreateTimeMillSeconds
        /// holds milliseconds. The two are set independently, so nothing keeps them in step.
        /// </summary>
        private long _CreateTime = 0L;
        /// <summary>
        /// 下单订单的时间
        /// </summary>
        public long CreateTime
        {
            get { return _CreateTime; }
            set { _CreateTime = value; }
        }

        private long _CreateTimeMillSeconds = 0L;
        /// <summary>
        /// 下单订单的时间，毫秒数，给我们分析提供便播
        /// </summary>
        public long CreateTimeMillSeconds
        {
            get { return _CreateTimeMillSeconds; }
            set { _CreateTimeMillSeconds = value; }
        }

        /// <summary>
        /// Converts CreateTime, in seconds, to local time with the local UTC offset at that time, so
        /// daylight saving is applied, e.g. UTC+8 adds 28800.
        /// </summary>
        public DateTime DisplayCreateTime
        {
            get
            {
                // The offset comes from the machine's local zone, so the same record displays
                // differently on hosts in different zones.
                TimeZoneInfo timeZoneInfo = TimeZoneInfo.Local;
                // Floors the offset to whole seconds and adds it to CreateTime before converting
                // once more. For example, CreateTime 100000 at a UTC+5:30 offset passes 100000 +
                // 19800 = 119800 to From_UnixTime.
                return Utils.From_UnixTime(_CreateTime + Convert.ToInt64(Math.Floor((timeZoneInfo.GetUtcOffset(Utils.From_UnixTime(_CreateTime)).TotalSeconds))));
            }
        }
    }
}
