/*
 * Carries one computed indicator output for an exchange code, coin and related coin, and K-line
 * period. It holds a suggestion code, the final value, auxiliary values, the last close price and
 * the K-line id. Every property stores what is assigned, with defaults of empty strings, zeros or
 * an empty array.
 */
using System;

namespace CaltaZa.DTO
{
    public class IndicatorResult
    {
        private string _IndicatorName = "";
        /// <summary>
        /// 指标名称
        /// </summary>
        public string IndicatorName
        {
            get { return _IndicatorName; }
            set { _IndicatorName = value; }
        }

        private string _ApiCode = "";
        /// <summary>
        /// 交易所编号
        /// </summary>
        public string ApiCode
        {
            get { return _ApiCode; }
            set { _ApiCode = value; }
        }

        private string _CoinName = "";
        /// <summary>
        /// 币种名称
        /// </summary>
        public string CoinName
        {
            get { return _CoinName; }
            set { _CoinName = value; }
        }

        private string _EqualCoinName = "";
        /// <summary>
        /// 关联交易物名称
        /// </summary>
        public string EqualCoinName
        {
            get { return _EqualCoinName; }
            set { _EqualCoinName = value; }
        }

        private int _KlineType = 0;
        /// <summary>
        /// 结果K线周期
        /// </summary>
        public int KlineType
        {
            get { return _KlineType; }
            set { _KlineType = value; }
        }

        /// <summary>
        /// Spelled SuggestCode here and defaults to 0, whereas IndicatorRequired spells it
        /// SugguestCode and defaults to 7.
        /// </summary>
        private int _SuggestCode = 0;
        /// <summary>
        /// 结果提示码
        /// </summary>
        public int SuggestCode
        {
            get { return _SuggestCode; }
            set { _SuggestCode = value; }
        }

        private decimal _IndicatorValue = 0m;
        /// <summary>
        /// 指标终值
        /// </summary>
        public decimal IndicatorValue
        {
            get { return _IndicatorValue; }
            set { _IndicatorValue = value; }
        }

        /// <summary>
        /// Starts as a shared empty array, so reading Length on a fresh result gives 0 rather than
        /// throwing.
        /// </summary>
        private decimal[] _IndicatorVice = Array.Empty<decimal>();
        /// <summary>
        /// 指标辅值
        /// </summary>
        public decimal[] IndicatorVice
        {
            get { return _IndicatorVice; }
            set { _IndicatorVice = value; }
        }

        private decimal _ClosePrice = 0m;
        /// <summary>
        /// 最后的一个收盘价
        /// </summary>
        public decimal ClosePrice
        {
            get { return _ClosePrice; }
            set { _ClosePrice = value; }
        }

        /// <summary>
        /// A long rather than an int, because millisecond ids quickly exceed int.MaxValue,
        /// 2147483647. For example, 3000000000 fits here but not in an int.
        /// </summary>
        private long _KlineID = 0;
        /// <summary>
        /// Kline到毫秒的ID
        /// </summary>
        public long KlineID
        {
            get { return _KlineID; }
            set { _KlineID = value; }
        }
    }
}
