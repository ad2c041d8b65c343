/*
 * Pairs a language code with its display name. Both are plain strings that default to empty and
 * are stored as given.
 */
namespace CaltaZa.DTO
{
    public class LngType
    {
        private string _LngCode = "";
        /// <summary>
        /// 语言种类，比如中文和英文
        /// </summary>
        public string LngCode
        {
            get => _LngCode;
            set => _LngCode = value;
        }

        private string _LngName = "";
        /// <summary>
        /// 语言名称
        /// </summary>
        public string LngName
        {
            set => _LngName = value;
            get => _LngName;
        }
    }
}
