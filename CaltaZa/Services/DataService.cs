/*
 * Maps product codes that start with "garrovel_" to localized display names for ten modules.
 * GetModuleList returns every code with its name, and GetModuleName looks up a single code. Both
 * use the same localizer keys, so a new module has to be added in both places.
 */
using CaltaZa.Languages;
using Microsoft.Extensions.Localization;

namespace CaltaZa.Services
{
    public class DataService
    {
        private readonly IStringLocalizer<AppStrings> L;

        public DataService(IStringLocalizer<AppStrings> l)
        {
            L = l;
        }

        /// <summary>
        /// Builds a new dictionary on each call with names resolved in the culture current at that
        /// moment, so calling again after a language change gives names in the new language, and a
        /// caller changing the result does not affect anyone else.
        /// </summary>
        public Dictionary<string, string> GetModuleList()
        {
            return new Dictionary<string, string>{
                        { "garrovel_contract",(L["Crypto_Contract"]).ToString()},
                        { "garrovel_spot", (L["Crypto_Spot"]).ToString()},
                        { "garrovel_spothedging", (L["Crypto_Spot_Hedging"]).ToString()},
                        { "garrovel_spotcontracthedging", (L["Crypto_Spot_Futures_Hedging"]).ToString()},
                        { "garrovel_contracthedging", (L["Crypto_Futures_Hedging"]).ToString()},
                        { "garrovel_triangularhedging", (L["Crypto_Triangular_Hedging"]).ToString()},
                        { "garrovel_ctp",(L["China_Commodities"]).ToString()},
                        { "garrovel_ctphedging",(L["Chinese_Commodity_Calendar_Spreading"]).ToString()},
                        { "garrovel_astock",(L["A_Shares"]).ToString()},
                        { "garrovel_mstock",(L["US_Stocks"]).ToString()},
                    };
        }

        /// <summary>
        /// Checks the prefix first and then compares exact codes, case-sensitively: "garrovel_spot"
        /// returns the Crypto_Spot text, while "garrovel_Spot", "garrovel_other" and "spot" all
        /// return Unknown. A null code throws from StartsWith.
        /// </summary>
        public string GetModuleName(string productCode)
        {
            if (productCode.StartsWith("garrovel_"))
            {
                if (productCode == "garrovel_contract")
                {
                    return (L["Crypto_Contract"]).ToString()!;
                }
                else if (productCode == "garrovel_spot")
                {
                    return (L["Crypto_Spot"]).ToString()!;
                }
                else if (productCode == "garrovel_spothedging")
                {
                    return (L["Crypto_Spot_Hedging"]).ToString()!;
                }
                else if (productCode == "garrovel_spotcontracthedging")
                {
                    return (L["Crypto_Spot_Futures_Hedging"]).ToString()!;
                }
                else if (productCode == "garrovel_contracthedging")
                {
                    return (L["Crypto_Futures_Hedging"]).ToString()!;
                }
                else if (productCode == "garrovel_triangularhedging")
                {
                    return (L["Crypto_Triangular_Hedging"]).ToString()!;
                }
                else if (productCode == "garrovel_ctp")
                {
                    return (L["China_Commodities"]).ToString()!;
                }
                else if (productCode == "garrovel_ctphedging")
                {
                    return (L["Chinese_Commodity_Calendar_Spreading"]).ToString()!;
                }
                else if (productCode == "garrovel_astock")
                {
                    return (L["A_Shares"]).ToString()!;
                }
                else if (productCode == "garrovel_mstock")
                {
                    return (L["US_Stocks"]).ToString()!;
                }
                else
                {
                    return (L["Unknown"]).ToString();
                }
            }
            else
            {
                return (L["Unknown"]).ToString();
            }            
        }
    }
}
