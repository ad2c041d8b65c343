/*
 * Holds one set of API account details: codes, names, key, secret, passphrase, three extended
 * attribute strings and a creation time. Every string field starts empty rather than null. All
 * properties pass values straight through except AccountName, which rewrites its value on read.
 */
using System;
using System.Text.Json.Serialization;

namespace CaltaZa.DTO
{
    public class ApiAccount
    {
        private string _GID = "";
        private string _ApiCode = "";
        private string _ApiName = "";
        private string _AccountName = "";
        private string _ApiKey = "";
        private string _ApiSecret = "";
        private string _Passphrase = "";
        private string _ExtendedAttr = "";
        private string _ExtendedAttr2 = "";
        private string _InnerExtendedAttr = "";
        /// <summary>
        /// Stamped with local DateTime.Now when the object is constructed; any later assignment to
        /// CreateTime, by a caller or a deserializer, overwrites it.
        /// </summary>
        private DateTime _CreateTime = DateTime.Now;

        public string GID { get => _GID; set => _GID = value; }  
        public string ApiCode { get => _ApiCode; set => _ApiCode = value; }
        public string ApiName { get => _ApiName; set => _ApiName = value; }
        public string AccountName
        {
            // A null field reads back as an empty string; otherwise each of | , / - _ becomes *,
            // so "a-b_c" reads as "a*b*c". The stored field keeps the original text.
            get 
            {
                if (_AccountName == null)
                    return "";
                return _AccountName.Replace("|", "*").Replace(",", "*").Replace("/", "*").Replace("-", "*").Replace("_", "*");
            }
            set => _AccountName = value; 
        }
        public string ApiKey { get => _ApiKey; set => _ApiKey = value; }
        public string ApiSecret { get => _ApiSecret; set => _ApiSecret = value; }
        public string Passphrase { get => _Passphrase; set => _Passphrase = value; }
        public string ExtendedAttr { get => _ExtendedAttr; set => _ExtendedAttr = value; }  
        public string ExtendedAttr2 { get => _ExtendedAttr2; set => _ExtendedAttr2 = value; }        
        public string InnerExtendedAttr { get => _InnerExtendedAttr; set => _InnerExtendedAttr = value; }
        public DateTime CreateTime { get => _CreateTime; set => _CreateTime = value; }          

    }
}
