/*
 * Describes one proxy entry: an identifier, a display name, a host, a port and optional
 * credentials. All are plain stored values, with no validation or connection logic here.
 */
namespace CaltaZa.DTO
{
    public class HttpProxy
    {
        private string _GID = "";
        /// <summary>
        /// 唯一ID
        /// </summary>
        public string GID
        {
            get { return _GID; }
            set { _GID = value; }
        }

        private string _ProxyName = "";
        /// <summary>
        /// 代理名称
        /// </summary>
        public string ProxyName
        {
            get { return _ProxyName; }
            set { _ProxyName = value; }
        }

        private string _ProxyIP = "";
        public string ProxyIP
        {
            get { return _ProxyIP; }
            set { _ProxyIP = value; }
        }

        /// <summary>
        /// Defaults to 1080 rather than 0. The setter accepts any int, including values outside the
        /// TCP port range of 0 to 65535.
        /// </summary>
        private int _ProxyPort = 1080;
        public int ProxyPort
        {
            get { return _ProxyPort; }
            set { _ProxyPort = value; }
        }

        /// <summary>
        /// Both credentials start empty and are stored as given. Nothing here checks that a user is
        /// set together with a password.
        /// </summary>
        private string _ProxyUser = "";
        public string ProxyUser
        {
            get { return _ProxyUser; }
            set { _ProxyUser = value; }
        }

        private string _ProxyPass = "";
        public string ProxyPass
        {
            get { return _ProxyPass; }
            set { _ProxyPass = value; }
        }
    }
}
