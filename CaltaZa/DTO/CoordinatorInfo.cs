/*
 * Holds the settings and status of one coordinator as plain get/set properties with no logic. The
 * fields fall into groups by prefix: an open-amount switch flag; indicator-based switching with a
 * template, a market data code and key/value config; hold-amount and index switching, each with a
 * type and a RangeInfo array; and profit-based closing with base assets and earn and loss
 * percentages. Last message, update time and status follow.
 */
using System;

namespace CaltaZa.DTO
{
    public class CoordinatorInfo
    {
        private string _GID = "";
        private string _CoordinatorType = "";
        private string _CoordinatorName = "";
        /// <summary>
        /// Enable flags are ints rather than bools, each defaulting to 0, and nothing here
        /// restricts their values.
        /// </summary>
        private int _EnableSwitchOpenAmt = 0;

        private int _EnableByIndicator = 0;
        private string _IndicatorSwitchDefaultTemplate = "";
        private string _IndicatorSwitchMarketDataCode = "";
        /// <summary>
        /// Config arrays start as Array.Empty with length 0, so they stay non-null until a setter
        /// assigns null.
        /// </summary>
        private StrKeyValueInfo[] _ByIndicatorSwitchConfig = Array.Empty<StrKeyValueInfo>();

        private int _EnableHoldAmtSwitch = 0;
        /// <summary>
        /// Fields without initializers take type defaults: 0 for int and decimal, and
        /// DateTime.MinValue for UpdateTime.
        /// </summary>
        private int _HoldAmtSwitchType;
        private RangeInfo[] _HoldAmtSwitchConfig = Array.Empty<RangeInfo>();
        private int _EnableIndexSwitch;
        private int _IndexType;
        private int _IndexKline;
        private RangeInfo[] _IndexSwitchConfig = Array.Empty<RangeInfo>();

        private int _EnableByProfitClose;
        private int _CalcProfitType;
        /// <summary>
        /// Profit fields are stored as given with no range or sign checks, so a percentage entered
        /// as 5 and one entered as 0.05 are kept exactly as written.
        /// </summary>
        private decimal _ByProfitBaseAssets;
        private decimal _ByProfitEarnClearPercent;
        private decimal _ByProfitEarnClearBack;
        private decimal _ByProfitLossClearPercent;
        private decimal _MaxProfitPercent;
        /// <summary>
        /// LastMessage starts empty, not null.
        /// </summary>
        private string _LastMessage = "";
        /// <summary>
        /// Unlike ApiAccount.CreateTime, this is not stamped on construction.
        /// </summary>
        private DateTime _UpdateTime;
        private int _Status;

        public string GID { get => _GID; set => _GID = value; }
        public string CoordinatorType { get => _CoordinatorType; set => _CoordinatorType = value; }
        public string CoordinatorName { get => _CoordinatorName; set => _CoordinatorName = value; }
        public int EnableSwitchOpenAmt { get => _EnableSwitchOpenAmt; set => _EnableSwitchOpenAmt = value; }

        public int EnableByIndicator { get => _EnableByIndicator; set => _EnableByIndicator = value; }
        public string IndicatorSwitchDefaultTemplate { get => _IndicatorSwitchDefaultTemplate; set => _IndicatorSwitchDefaultTemplate = value; }
        public string IndicatorSwitchMarketDataCode { get => _IndicatorSwitchMarketDataCode; set => _IndicatorSwitchMarketDataCode = value; }
        public StrKeyValueInfo[] ByIndicatorSwitchConfig { get => _ByIndicatorSwitchConfig; set => _ByIndicatorSwitchConfig = value; }


        public int EnableHoldAmtSwitch { get => _EnableHoldAmtSwitch; set => _EnableHoldAmtSwitch = value; }
        public int HoldAmtSwitchType { get => _HoldAmtSwitchType; set => _HoldAmtSwitchType = value; }
        public RangeInfo[] HoldAmtSwitchConfig { get => _HoldAmtSwitchConfig; set => _HoldAmtSwitchConfig = value; }
        public int EnableIndexSwitch { get => _EnableIndexSwitch; set => _EnableIndexSwitch = value; }
        public int IndexType { get => _IndexType; set => _IndexType = value; }
        public int IndexKline { get => _IndexKline; set => _IndexKline = value; }
        public RangeInfo[] IndexSwitchConfig{ get => _IndexSwitchConfig; set => _IndexSwitchConfig = value; }

        public int EnableByProfitClose { get => _EnableByProfitClose; set => _EnableByProfitClose = value; }
        public int CalcProfitType { get => _CalcProfitType; set => _CalcProfitType = value; }
        public decimal ByProfitBaseAssets { get => _ByProfitBaseAssets; set => _ByProfitBaseAssets = value; }
        public decimal ByProfitEarnClearPercent { get => _ByProfitEarnClearPercent; set => _ByProfitEarnClearPercent = value; }
        public decimal ByProfitEarnClearBack { get => _ByProfitEarnClearBack; set => _ByProfitEarnClearBack = value; }
        public decimal ByProfitLossClearPercent { get => _ByProfitLossClearPercent; set => _ByProfitLossClearPercent = value; }
        public decimal MaxProfitPercent { get => _MaxProfitPercent; set => _MaxProfitPercent = value; }
        public string LastMessage { get => _LastMessage; set => _LastMessage = value; }
        public DateTime UpdateTime { get => _UpdateTime; set => _UpdateTime = value; }
        public int Status { get => _Status; set => _Status = value; }
    }
}
