/*
 * Defines a named indicator as a list of data-source requirements plus an expression string, a
 * remark and a cache length. It is a stored description only and evaluates nothing itself.
 * IndicatorTypeName derives a display label from IndicatorType.
 */
using System;
using System.Collections.Generic;

namespace CaltaZa.DTO
{
    public class Indicator
    {
        private string _GID = "";
        /// <summary>
        /// 指标唯一编号
        /// </summary>
        public string GID
        {
            get { return _GID; }
            set { _GID = value; }
        }

        private string _IndicatorName = "";
        /// <summary>
        /// 指标名称
        /// </summary>
        public string IndicatorName
        {
            get { return _IndicatorName; }
            set { _IndicatorName = value; }
        }

        private int _IndicatorType = 0;
        /// <summary>
        /// 指标类型，0-Buy,1-Sell
        /// </summary>
        public int IndicatorType
        {
            get { return _IndicatorType; }
            set { _IndicatorType = value; }
        }
        /// <summary>
        /// Read-only and recomputed on every read. A value of 0 gives Buy, and every other value,
        /// such as 1, 2 or -1, gives Sell.
        /// </summary>
        public string IndicatorTypeName
        {
            get
            {
                if (_IndicatorType == 0)
                    return "Buy";
                else
                    return "Sell";
            }
        }

        /// <summary>
        /// Each Indicator gets its own empty list. The getter hands out that list, so callers edit
        /// it in place, and the setter can replace it with null.
        /// </summary>
        private List<IndicatorRequired> _IndicatorRequiredList = new List<IndicatorRequired>();
        /// <summary>
        /// 指标使用到的指标列表, DataTable[K线类型-小时、天:指标名称:指标参数]
        /// </summary>
        public List<IndicatorRequired> IndicatorRequiredList
        {
            get { return _IndicatorRequiredList; }
            set { _IndicatorRequiredList = value; }
        }

        private string _FlowExpr = "";
        /// <summary>
        /// 流程表达式[_$IND01]>0 && [$IND02]>=1000
        /// </summary>
        public string FlowExpr
        {
            get { return _FlowExpr; }
            set { _FlowExpr = value; }
        }

        private string _Remark = "";
        /// <summary>
        /// 系统自动备注
        /// </summary>
        public string Remark
        {
            get { return _Remark; }
            set { _Remark = value; }
        }

        /// <summary>
        /// An int, so a millisecond value here caps at int.MaxValue, 2147483647, or about 24.8
        /// days.
        /// </summary>
        private int _CacheLen = 0;
        /// <summary>
        /// 缓存时间，合计所有的K线周期，常用于在价格监控那边当成新的synthetic重算次数，一般为最大的K线小时数的1.5倍数|只用于指数校验中的价格监控,毫秒
        /// </summary>
        public int CacheLen
        {
            get { return _CacheLen; }
            set { _CacheLen = value; }
        }

        /// <summary>
        /// Stays DateTime.MinValue until assigned.
        /// </summary>
        private DateTime _CreateTime;
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime
        {
            get { return _CreateTime; }
            set { _CreateTime = value; }
        }
    }
}
