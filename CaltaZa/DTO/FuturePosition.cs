/*
 * Records one futures position for an account as plain get/set properties with no derived values.
 * Quantities come in three parallel stages, target, hold and close, each holding a price, invest
 * amount, coin amount and size. Open and close fees, total profit, last-change values, indicator
 * linkage and timestamps follow. Nothing here keeps the stages consistent with each other or
 * computes profit from fees, so callers must set every field they rely on.
 */
using System;
using System.Text.Json;

namespace CaltaZa.DTO
{
    public class FuturePosition
    {
        private string _GID = "";
        private string _ApiCode = "";
        private string _ApiName = "";
        private string _AccountGID = "";
        private string _AccountName = "";
        private string _CoinsName = "";
        private string _EqualCoinName = "";
        /// <summary>
        /// OpenType, LeverageType, PositionOrder and IndicatorMatch are ints defaulting to 0, and
        /// the class attaches no meaning to their values.
        /// </summary>
        private int _OpenType = 0;
        private int _LeverageType;
        private string _RuleRecordGID = "";
        private int _PositionOrder;
        private string _InstrumentID = "";
        /// <summary>
        /// Target, hold and close groups are independent decimals that all start at 0; setting
        /// HoldSize, for example, leaves HoldCoinsAmt and HoldInvestAmt unchanged.
        /// </summary>
        private decimal _TargetPrice;
        private decimal _TargetInvestAmt;
        private decimal _TargetCoinsAmt;
        private decimal _TargetSize;
        private decimal _HoldPrice;
        private decimal _HoldInvestAmt;
        private decimal _HoldCoinsAmt;
        private decimal _HoldSize;
        private decimal _ClosePrice;
        private decimal _CloseInvestAmt;
        private decimal _CloseCoinsAmt;
        private decimal _CloseSize;
        /// <summary>
        /// Fees and TotalProfit are stored separately: with OpenTradeFee 1 and CloseTradeFee 1,
        /// TotalProfit still reads whatever was assigned, not a figure net of fees.
        /// </summary>
        private decimal _OpenTradeFee = 0;
        private decimal _CloseTradeFee = 0;
        private decimal _TotalProfit = 0;
        /// <summary>
        /// LastChangeForOpen and LastChangeForClose are plain decimals starting at 0, with no link
        /// to the price fields.
        /// </summary>
        private decimal _LastChangeForOpen = 0;
        private decimal _LastChangeForClose = 0;
        /// <summary>
        /// LastUpdate and CreateTime have no initializer, so they read as DateTime.MinValue until
        /// assigned, unlike ApiAccount.CreateTime.
        /// </summary>
        private DateTime _LastUpdate;
        /// <summary>
        /// IndicatorGID, RuleRecordGID and every other string field here start empty rather than
        /// null.
        /// </summary>
        private string _IndicatorGID = "";
        private int _IndicatorMatch;
        private DateTime _CreateTime;

        public string GID { get => _GID; set => _GID = value; }
        public string ApiCode { get => _ApiCode; set => _ApiCode = value; }
        public string ApiName { get => _ApiName; set => _ApiName = value; }
        public string AccountGID { get => _AccountGID; set => _AccountGID = value; }
        public string AccountName { get => _AccountName; set => _AccountName = value; }
        public string CoinsName { get => _CoinsName; set => _CoinsName = value; }
        public string EqualCoinName { get => _EqualCoinName; set => _EqualCoinName = value; }
        public int OpenType { get => _OpenType; set => _OpenType = value; }
        public int LeverageType { get => _LeverageType; set => _LeverageType = value; }
        public int PositionOrder { get => _PositionOrder; set => _PositionOrder = value; }
        public string RuleRecordGID { get => _RuleRecordGID; set => _RuleRecordGID = value; }
        public decimal TargetPrice { get => _TargetPrice; set => _TargetPrice = value; }
        public decimal TargetInvestAmt { get => _TargetInvestAmt; set => _TargetInvestAmt = value; }
        public decimal TargetCoinsAmt { get => _TargetCoinsAmt; set => _TargetCoinsAmt = value; }
        public decimal TargetSize { get => _TargetSize; set => _TargetSize = value; }
        public decimal HoldPrice { get => _HoldPrice; set => _HoldPrice = value; }
        public decimal HoldInvestAmt { get => _HoldInvestAmt; set => _HoldInvestAmt = value; }
        public decimal HoldCoinsAmt { get => _HoldCoinsAmt; set => _HoldCoinsAmt = value; }
        public decimal HoldSize { get => _HoldSize; set => _HoldSize = value; }
        public decimal ClosePrice { get => _ClosePrice; set => _ClosePrice = value; }
        public decimal CloseInvestAmt { get => _CloseInvestAmt; set => _CloseInvestAmt = value; }
        public decimal CloseCoinsAmt { get => _CloseCoinsAmt; set => _CloseCoinsAmt = value; }
        public decimal CloseSize { get => _CloseSize; set => _CloseSize = value; }
        public decimal OpenTradeFee { get => _OpenTradeFee; set => _OpenTradeFee = value; }
        public decimal CloseTradeFee { get => _CloseTradeFee; set => _CloseTradeFee = value; }
        public decimal TotalProfit { get => _TotalProfit; set => _TotalProfit = value; }
        public decimal LastChangeForOpen { get => _LastChangeForOpen; set => _LastChangeForOpen = value; }
        public decimal LastChangeForClose { get => _LastChangeForClose; set => _LastChangeForClose = value; }
        public string InstrumentID { get => _InstrumentID; set => _InstrumentID = value; }
        public DateTime LastUpdate { get => _LastUpdate; set => _LastUpdate = value; }
        public string IndicatorGID { get => _IndicatorGID; set => _IndicatorGID = value; }
        public int IndicatorMatch { get => _IndicatorMatch; set => _IndicatorMatch = value; }
        public DateTime CreateTime { get => _CreateTime; set => _CreateTime = value; }

    }
}
