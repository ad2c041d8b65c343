/*
 * Holds one key and one value, both long and both 0 by default, with no checks. A list of these
 * can carry entries whose keys repeat.
 */
namespace CaltaZa.DTO
{
    public class LongKeyValueInfo
    {
        private long _Key = 0;
        /// <summary>
        /// 键
        /// </summary>
        public long Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        private long _Value = 0;
        /// <summary>
        /// 值
        /// </summary>
        public long Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
    }
}
