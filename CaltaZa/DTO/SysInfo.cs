/*
 * Gathers reported system status: profit entries, a simulation flag, hardware usage, a server
 * version code, update and restart flags, and a client update URL. Profits starts as an empty
 * array and Usage as a fresh object, so readers can use both without a null check unless a setter
 * assigns null.
 */
using CaltaZa.DataProcess;

namespace CaltaZa.DTO
{
    public class SysInfo
    {
        private ProfitInfo[] _Profits = [];
        public ProfitInfo[] Profits
        {
            get { return _Profits; }
            set { _Profits = value; }
        }

        private bool _IsSimulated = false;
        public bool IsSimulated
        {
            get { return _IsSimulated; }
            set { _IsSimulated = value; }
        }

        private HardWareUsageInfo _Usage = new HardWareUsageInfo();
        public HardWareUsageInfo Usage
        {
            get { return _Usage; }
            set { _Usage = value; }
        }

        /// <summary>
        /// Starts at a fixed code that the setter replaces.
        /// </summary>
        private int _ServerVersionCode = 20260002;
        public int ServerVersionCode
        {
            get { return _ServerVersionCode; }
            set { _ServerVersionCode = value; }
        }

        private bool _ServerHasNewVersion = false;
        public bool ServerHasNewVersion
        {
            get { return _ServerHasNewVersion; }
            set { _ServerHasNewVersion = value; }
        }

        private bool _ClientHasNewVersion = false;
        public bool ClientHasNewVersion
        {
            get { return _ClientHasNewVersion; }
            set { _ClientHasNewVersion = value; }
        }

        private string _ClientUpdateURL = "";
        public string ClientUpdateURL
        {
            get { return _ClientUpdateURL; }
            set { _ClientUpdateURL = value; }
        }

        private bool _ServerNeedRestart = false;
        public bool ServerNeedRestart
        {
            get { return _ServerNeedRestart; }
            set { _ServerNeedRestart = value; }
        }
    }
}
