/*
 * Names one exchange API by code, display name and integer type.
 */
namespace CaltaZa.DTO
{
    public class ExchangeApi
    {
        private int _ApiType;
        private string _ApiCode = "";
        private string _ApiName = "";

        public ExchangeApi()
        {
        }
        /// <summary>
        /// The parameterless constructor keeps the empty-string and 0 defaults; this one sets all
        /// three fields, taking the type last.
        /// </summary>
        public ExchangeApi(string apiCode, string apiName, int apitype)
        {
            _ApiCode = apiCode; _ApiName = apiName; _ApiType = apitype;
        }
        public string ApiCode { get => _ApiCode; set => _ApiCode = value; }
        public string ApiName { get => _ApiName; set => _ApiName = value; }
        public int ApiType { get => _ApiType; set => _ApiType = value; }
    }
}
