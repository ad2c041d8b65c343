/*
 * Reports the outcome of an indicator test run: a text result, the per-step results with the
 * last-run indicator last, and a time.
 */
using System;

namespace CaltaZa.DTO
{
    public class IndicatorResultTestResponse
    {
        /// <summary>
        /// 指标的检测状态
        /// </summary>
        public IndicatorResultTestResponse()
        { 

        }

        /// <summary>
        /// A string, not a bool, and it starts as "false". Per its summary, a failure appends a
        /// reason, so a failure value no longer equals "false" once the reason follows it.
        /// </summary>
        private string _Result = "false";
        /// <summary>
        /// true/false false后面跟上具体的原因
        /// </summary>
        public string Result
        {
            get { return _Result; }
            set { _Result = value; }
        }

        private System.Collections.Generic.List<CaltaZa.DTO.IndicatorResult> _ItemResults = new System.Collections.Generic.List<CaltaZa.DTO.IndicatorResult>();
        /// <summary>
        /// 指标计算的详细结果，最后执行的指标结果对应的最后一个数组
        /// </summary>
        public System.Collections.Generic.List<CaltaZa.DTO.IndicatorResult> ItemResults
        {
            get { return _ItemResults; }
            set { _ItemResults = value; }
        }

        /// <summary>
        /// Stays DateTime.MinValue until set.
        /// </summary>
        private DateTime _Time;
        /// <summary>
        /// 指标执行时间觉得哪个k线是最新的
        /// </summary>
        public DateTime Time
        {
            get { return _Time; }
            set { _Time = value; }
        }
    }
}
