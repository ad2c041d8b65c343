/*
 * Describes one tradable symbol for one API source: identifying names, trading limits, support
 * flags, market figures and trading or liquid time lists. Two read-only properties build
 * identifiers from the names: SymbolKey joins CoinName, EqualCoinName and ApiCode, and Symbol
 * joins the two coin names. MinSize and PriceStep substitute 1 for a non-positive stored value, so
 * readers always see at least 1. Every other member returns its field unchanged, and FxRate starts
 * at 1 rather than 0.
 */
using CaltaZa.DataProcess;

namespace CaltaZa.DTO
{
    public class SymbolPair
    {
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

        private string _SymbolName = "";
        public string SymbolName
        {
            get { return _SymbolName; }
            set { _SymbolName = value; }
        }

        private string _CoinName = "";
        public string CoinName
        {
            get { return _CoinName; }
            set { _CoinName = value; }
        }

        private string _EqualCoinName = "";
        public string EqualCoinName
        {
            get { return _EqualCoinName; }
            set { _EqualCoinName = value; }
        }

        public string SymbolKey
        {
            // Requires non-null coin names and a non-empty ApiCode, otherwise returns "". For
            // example, "btc", "usdt" and "x1" give "BTC_USDT_X1". Empty coin names still pass the
            // check, so "", "" and "x1" give "__X1".
            get { if (_CoinName != null && _EqualCoinName != null && _ApiCode != "") { return (_CoinName + "_" + _EqualCoinName + "_" + _ApiCode).ToUpper(); } return ""; }
        }

        /// <summary>
        /// Both coin names must be non-null and non-empty, otherwise the result is "". Unlike
        /// SymbolKey, case is kept and ApiCode plays no part: "btc" and "usdt" give "btc/usdt".
        /// </summary>
        public string Symbol { get { if (_CoinName != null && _CoinName != "" && _EqualCoinName != null && _EqualCoinName != "") { return _CoinName + "/" + _EqualCoinName; } return ""; } }

        private Decimal _MinAmt = 0M;
        public Decimal MinAmt { get { return _MinAmt; } set { _MinAmt = value; } }

        private Decimal _MinSize = 0M;
        /// <summary>
        /// A stored 0 or negative reads as 1: set 0 and the getter gives 1; set 0.01 and it gives
        /// 0.01. Callers never get a non-positive size back.
        /// </summary>
        public Decimal MinSize { get { if (_MinSize <= 0M) { return 1M; } return _MinSize; } set { _MinSize = value; } }

        private Int32 _PricePrecision = 0;
        public Int32 PricePrecision { get { return _PricePrecision; } set { _PricePrecision = value; } }

        private Int32 _PriceStep = 0;
        /// <summary>
        /// Same fallback as MinSize, for an integer: a non-positive stored value reads as 1.
        /// </summary>
        public Int32 PriceStep { get { if (_PriceStep <= 0) { return 1; } return _PriceStep; } set { _PriceStep = value; } }

        private string _SettleCoin = "";
        public string SettleCoin { get { return _SettleCoin; } set { _SettleCoin = value; } }

        private Decimal _BoardLotSize = 0M;
        public Decimal BoardLotSize { get { return _BoardLotSize; } set { _BoardLotSize = value; } }

        private int _MarketDataDisabled = 0;
        public int MarketDataDisabled { get { return _MarketDataDisabled; } set { _MarketDataDisabled = value; } }

        private bool _MarginSupport = false;
        public bool MarginSupport { get { return _MarginSupport; } set { _MarginSupport = value; } }

        private bool _SuperMarginSupport = false;
        public bool SuperMarginSupport { get { return _SuperMarginSupport; } set { _SuperMarginSupport = value; } }

        private bool _PledgeSupport = false;
        public bool PledgeSupport { get { return _PledgeSupport; } set { _PledgeSupport = value; } }

        private int _SymbolLevel = 0;
        public int SymbolLevel { get { return _SymbolLevel; } set { _SymbolLevel = value; } }

        private decimal _Vol24H = 0M;
        public decimal Vol24H { get { return _Vol24H; } set { _Vol24H = value; } }

        private decimal _ChangeRate24H = 0M;
        public decimal ChangeRate24H { get { return _ChangeRate24H; } set { _ChangeRate24H = value; } }

        private string _TokenAddress = "";
        public string TokenAddress { get { return _TokenAddress; } set { _TokenAddress = value; } }

        private string _Category = "";
        public string Category { get { return _Category; } set { _Category = value; } }

        /// <summary>
        /// Starts at 1 rather than 0, so a symbol whose rate was never set reads as 1.
        /// </summary>
        private decimal _FxRate = 1M;
        public decimal FxRate { get { return _FxRate; } set { _FxRate = value; } }

        private string _PrimaryExch = "";
        public string PrimaryExch { get { return _PrimaryExch; } set { _PrimaryExch = value; } }

        private string _TimeZoneId = "";
        public string TimeZoneId { get { return _TimeZoneId; } set { _TimeZoneId = value; } }

        /// <summary>
        /// Both time lists start empty and are replaced wholesale by their setters.
        /// </summary>
        private List<LongKeyValueInfo> _TradingTimeList = new List<LongKeyValueInfo>();
        public List<LongKeyValueInfo> TradingTimeList { get { return _TradingTimeList; } set { _TradingTimeList = value; } }

        private List<LongKeyValueInfo> _LiquidTimeList = new List<LongKeyValueInfo>();
        public List<LongKeyValueInfo> LiquidTimeList { get { return _LiquidTimeList; } set { _LiquidTimeList = value; } }

        private long _CreateTime = 0;
        public long CreateTime { get { return _CreateTime; } set { _CreateTime = value; } }
    }
}
