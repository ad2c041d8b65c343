/*
 * Holds application-wide settings whose defaults come from field initializers: simplified Chinese
 * as the language, production mode, the K-line disable flag on, and market-data auto-close and
 * proxy off. The empty constructor adds nothing, so these initializers are exactly what a new
 * instance carries.
 */
namespace CaltaZa.DTO
{
    public class MainConfig
    {
        public MainConfig()
        { }

        private string _LangCode = "zh-Hans";
        /// <summary>
        /// 语言种类，比如中文和英文
        /// </summary>
        public string LangCode
        {
            get { return _LangCode; }
            set { _LangCode = value; }
        }

        /// <summary>
        /// Per its summary, only development or production are expected, but the setter stores any
        /// string.
        /// </summary>
        private string _WorkType = "production";
        /// <summary>
        /// development or production
        /// </summary>
        public string WorkType
        {
            get { return _WorkType; }
            set { _WorkType = value; }
        }

        private int _DisabledKline = 1;
        /// <summary>
        /// 1-禁用1S秒的K线获取，因为1S的K线目前看已没有作用，主K线已变为2秒，副K加载会多消耗大量资源，0-反之
        /// </summary>
        public int DisabledKline
        {
            get { return _DisabledKline; }
            set { _DisabledKline = value; }
        }

        private int _AutoCloseMarketData = 0;
        /// <summary>
        /// 自动关闭行情
        /// </summary>
        public int AutoCloseMarketData
        {
            get { return _AutoCloseMarketData; }
            set { _AutoCloseMarketData = value; }
        }

        private int _EnableProxy = 0;
        /// <summary>
        /// 开启代理
        /// </summary>
        public int EnableProxy
        {
            get { return _EnableProxy; }
            set { _EnableProxy = value; }
        }
    }
}
