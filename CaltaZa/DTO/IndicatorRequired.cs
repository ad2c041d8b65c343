/*
 * Describes one data source an indicator needs: the name, the K-line source and type, the
 * exclusion flag and the parameters. Per its summaries, it also has slots for the computed value,
 * a comparison value, the previous value and two auxiliary arrays. Definition and results live on
 * the same object, so an instance read after computation carries values that were not part of its
 * definition. All slots are plain stored values with their own defaults.
 */
using System;

namespace CaltaZa.DTO
{
    /// <summary>
    /// 指标中需要使用的数据源
    /// </summary>
    public class IndicatorRequired
    {
        private string _IndicatorName = "";
        /// <summary>
        /// 指标的名称，便于以后引用
        /// </summary>
        public string IndicatorName
        {
            get { return _IndicatorName; }
            set { _IndicatorName = value; }
        }

        private string _KlineDataSource = "";
        /// <summary>
        /// k线数据源：TC-主K线,TI-指标数据,7,20-具体K中某一项数据
        /// </summary>
        public string KlineDataSource
        {
            get { return _KlineDataSource; }
            set { _KlineDataSource = value; }
        }

        private int _DeleteRecentKline = 0;
        /// <summary>
        /// 是否排除当前中的那一支K线,如果是ETH，这个值默认为0-不涉及到ETH.
        /// </summary>
        public int DeleteRecentKline
        {
            get { return _DeleteRecentKline; }
            set { _DeleteRecentKline = value; }
        }

        /// <summary>
        /// Defaults to 1, unlike IndicatorResult.KlineType, which starts at 0.
        /// </summary>
        private int _KLineType = 1;
        /// <summary>
        /// K线类型，默认为1
        /// </summary>
        public int KLineType
        {
            get { return _KLineType; }
            set { _KLineType = value; }
        }

        /// <summary>
        /// The parameters are decimals here, while IndicatorItem.InputParams holds strings. Nothing
        /// in either class converts between them.
        /// </summary>
        private decimal[] _InputParams = Array.Empty<decimal>();
        /// <summary>
        /// 指标的参数
        /// </summary>
        public decimal[] InputParams
        {
            get { return _InputParams; }
            set { _InputParams = value; }
        }

        /// <summary>
        /// Defaults to 7. The name is spelled SugguestCode here and SuggestCode in IndicatorResult,
        /// so mapping code must use each spelling as it stands.
        /// </summary>
        private int _SugguestCode = 7;
        /// <summary>
        /// 要达到的提示码，默认收涨，可能为比率
        /// </summary>
        public int SugguestCode
        {
            get { return _SugguestCode; }
            set { _SugguestCode = value; }
        }

        /// <summary>
        /// 指标计算好后得到的终值
        /// </summary>
        private decimal _IndicatorValue = 0m;
        /// <summary>
        /// The summary for this value sits on the private field above, not on this property.
        /// </summary>
        public decimal IndicatorValue
        {
            get { return _IndicatorValue; }
            set { _IndicatorValue = value; }
        }


        /// <summary>
        /// 比较值大小，带主K线下单的比较，如果主K为买入时，-1可用于平手判断，1-指数更大，主线被吊，2-主线代表多的深度更大
        /// </summary>
        private decimal _IndicatorValueCompare = -1m;
        /// <summary>
        /// Starts at -1 rather than 0; it is the only negative default in this class. The summary
        /// for this value is attached to the field above.
        /// </summary>
        public decimal IndicatorValueCompare
        {
            get { return _IndicatorValueCompare; }
            set { _IndicatorValueCompare = value; }
        }

        private decimal _IndicatorValueBack = 0m;
        /// <summary>
        /// 上一次指标的值
        /// </summary>
        public decimal IndicatorValueBack
        {
            get { return _IndicatorValueBack; }
            set { _IndicatorValueBack = value; }
        }

        /// <summary>
        /// IndicatorViceStart and IndicatorViceEnd start as empty arrays and are set independently.
        /// Nothing here keeps their lengths equal.
        /// </summary>
        private decimal[] _IndicatorViceStart = Array.Empty<decimal>();
        public decimal[] IndicatorViceStart
        {
            get { return _IndicatorViceStart; }
            set { _IndicatorViceStart = value; }
        }

        private decimal[] _IndicatorViceEnd = Array.Empty<decimal>();
        public decimal[] IndicatorViceEnd
        {
            get { return _IndicatorViceEnd; }
            set { _IndicatorViceEnd = value; }
        }
    }
}
