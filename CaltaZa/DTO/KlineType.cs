/*
 * Describes one K-line period by a unique name, a length and a parent length, plus an int flag for
 * built-in entries. All are plain stored values.
 */
namespace CaltaZa.DTO
{
    public class KlineType
    {
        private string _KlineName = "";
        /// <summary>
        /// K线名称，唯一
        /// </summary>
        public string KlineName
        {
            get { return _KlineName; }
            set { _KlineName = value; }
        }

        /// <summary>
        /// TimeLen and ParentTimeLen both start at 0 and are not checked against each other here,
        /// so a parent shorter than the child is accepted.
        /// </summary>
        private int _TimeLen = 0;
        /// <summary>
        /// K线时间
        /// </summary>
        public int TimeLen
        {
            get { return _TimeLen; }
            set { _TimeLen = value; }
        }

        private int _ParentTimeLen = 0;
        /// <summary>
        /// 父K线秒数
        /// </summary>
        public int ParentTimeLen
        {
            get { return _ParentTimeLen; }
            set { _ParentTimeLen = value; }
        }

        /// <summary>
        /// An int flag rather than a bool, 0 by default.
        /// </summary>
        private int _IsSystem = 0;
        /// <summary>
        /// 是否为系统自带
        /// </summary>
        public int IsSystem
        {
            get { return _IsSystem; }
            set { _IsSystem = value; }
        }
    }
}
