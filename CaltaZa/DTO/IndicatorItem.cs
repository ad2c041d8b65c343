/*
 * Describes one indicator shown on a chart: its name, its input and output parameter strings and a
 * descriptive label, all stored exactly as given.
 */
using System;

namespace CaltaZa.DTO
{
    /// <summary>
    /// 当前K线图表上显示的指标项目
    /// </summary>
    public class IndicatorItem
    {
        private string _IndicatorName = "";
        /// <summary>
        /// 指标名称，可以通过IndicatorName来判断指标类型，P-Price,Index
        /// </summary>
        public string IndicatorName
        {
            get { return _IndicatorName; }
            set { _IndicatorName = value; }
        }

        /// <summary>
        /// Both arrays start as Array.Empty, a shared zero-length instance, so a fresh item never
        /// reads as null. Once a caller assigns an array, the getter returns that same array, so
        /// changing its elements changes this item.
        /// </summary>
        private string[] _InputParams = Array.Empty<string>();
        /// <summary>
        /// 指标的参数
        /// </summary>
        public string[] InputParams
        {
            get { return _InputParams; }
            set { _InputParams = value; }
        }

        private string[] _OutputParams = Array.Empty<string>();
        /// <summary>
        /// 指标的终值数据项目
        /// </summary>
        public string[] OutputParams
        {
            get { return _OutputParams; }
            set { _OutputParams = value; }
        }

        private string _IndicatorDesc = "";
        /// <summary>
        /// 带描述的指标名称
        /// </summary>
        public string IndicatorDesc
        {
            get => _IndicatorDesc;
            set => _IndicatorDesc = value;
        }
    }
}
