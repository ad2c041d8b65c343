/*
 * Groups a login account and a device ID with the list of per-product SoftAuthItem grants; the
 * parameterless constructor leaves both strings empty and the list empty.
 */
using System.Collections.Generic;

namespace CaltaZa.DTO
{
    /// <summary>
    /// 软件授权
    /// </summary>
    public class SoftAuth
    {
        private string _DeviceID = "";
        private string _LoginAccount = "";

        private List<SoftAuthItem> _AuthList = new List<SoftAuthItem>();

        public SoftAuth() { }

        public SoftAuth(string tmpLoginAccount, string tmpDeviceID, List<SoftAuthItem> tmpAuthList)
        {
            _LoginAccount = tmpLoginAccount;
            _DeviceID = tmpDeviceID;
            // Stores the caller's list reference rather than a copy, so later changes to that list
            // show up in AuthList, and a null argument leaves AuthList null.
            _AuthList = tmpAuthList;
        }

        /// <summary>
        /// 设备ID
        /// </summary>
        public string DeviceID { get => _DeviceID; set => _DeviceID = value; }

        /// <summary>
        /// 登录账号
        /// </summary>
        public string LoginAccount { get => _LoginAccount; set => _LoginAccount = value; }

        /// <summary>
        /// 授权列表
        /// </summary>
        public List<SoftAuthItem> AuthList { get => _AuthList; set => _AuthList = value; }
    }
}
