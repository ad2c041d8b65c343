
/*
 * Carries one coin balance for an account, with free, locked, borrowed and interest amounts. Two
 * read-only properties are derived on every read: Net combines the four amounts, and HashKey joins
 * account GID, account type and borrow type into one string key.
 */
namespace CaltaZa.DTO
{
    public class CoinAsset
    {
        private string _ApiCode = "";
        private string _ApiName = "";
        private string _AccountGID = "";
        private string _AccountName = "";
        private string _AccountType = "";
        private int _BorrowType = 0;
        private string _CoinName = "";
        private string _SymbolName = "";
        private decimal _Free = 0;
        private decimal _Locked = 0;
        private decimal _Interest = 0;
        private decimal _Borrowed = 0;
        private bool _Disabled = false;
        private long _UpdateTime = 0;

        public string ApiCode { get => _ApiCode; set => _ApiCode = value; }
        public string ApiName { get => _ApiName; set => _ApiName = value; }
        public string AccountGID { get => _AccountGID; set => _AccountGID = value; }
        public string AccountName { get => _AccountName; set => _AccountName = value; }
        public string AccountType { get => _AccountType; set => _AccountType = value; }
        public int BorrowType { get => _BorrowType; set => _BorrowType = value; }
        public string CoinName { get => _CoinName; set => _CoinName = value; }
        public string SymbolName
        {
            // A null assigned through the setter reads back as an empty string.
            get
            {
                if (_SymbolName == null)
                    return "";
                return _SymbolName;
            }
            set => _SymbolName = value;
        }
        public decimal Free { get => _Free; set => _Free = value; }
        public decimal Locked { get => _Locked; set => _Locked = value; }
        public decimal Interest { get => _Interest; set => _Interest = value; }
        public decimal Borrowed { get => _Borrowed; set => _Borrowed = value; }
        /// <summary>
        /// Computed on every read and never stored: Free 10, Locked 2, Borrowed 5 and Interest 0.5
        /// give 6.5, and the result goes negative once debt plus interest exceeds holdings.
        /// </summary>
        public decimal Net
        { 
            get
            {
                return _Free + _Locked - _Borrowed - _Interest;
            }
        }
        public bool Disabled { get => _Disabled; set => _Disabled = value; }
        public long UpdateTime { get => _UpdateTime; set => _UpdateTime = value; }
        public string HashKey
        {
            // Returns "" if either GID or type is null; otherwise "g1", "t" and BorrowType 2 give
            // "g1_t_2", and the empty defaults give "__0".
            get
            {
                if(_AccountGID != null && _AccountType != null)
                {
                     return _AccountGID + "_" + _AccountType + "_" + _BorrowType.ToString();
                }
                return "";
            }
        }
    }
}
