/*
 * Holds the settings of one spot strategy template as mutable properties over private backing
 * fields. Each field starts at zero, an empty string or an empty list, so a new instance has no
 * null strings or lists. Most accessors just store and return. A few derive their result:
 * OpenTypeName and LoopStopName turn a numeric flag into a label, CancelExpireLen substitutes 10
 * for a non-positive value, and IndicatorGID, CloseIndicatorGID and DropIndicatorGID read as blank
 * unless OpenDirect, CloseOption or DropOption enables them. RuleUtils.CopySpotRuleFromTemplate
 * reads these getters, so a SpotRule receives the derived values, not the raw fields.
 */
using CaltaZa.DataProcess;
using System.Text.Json.Serialization;

namespace CaltaZa.DTO
{
    /// <summary>
    /// GID, TemplateName, CoinsName, OpenType, AbnormalRange, AbnormalAmplitude and CreateTime
    /// describe the template itself; the spot copy in RuleUtils does not transfer them to a rule.
    /// </summary>
    public class SpotTemplate
    {
        private string _GID = "";
        private string _TemplateName = "";
        private string _CoinsName = "";
        private int _OpenType = 0;

        public string GID
        {
            get { return _GID; }
            set { _GID = value; }
        }

        public string TemplateName
        {
            get { return _TemplateName; }
            set { _TemplateName = value; }
        }

        public string CoinsName
        {
            get { return _CoinsName; }
            set { _CoinsName = value; }
        }

        public int OpenType
        {
            get { return _OpenType; }
            set { _OpenType = value; }
        }

        /// <summary>
        /// Read-only label derived from _OpenType: 0 gives "开多" (open long), and any other value,
        /// such as 1 or -1, gives "开空" (open short). Having no setter, it is written when the
        /// object is serialized but skipped when JSON is read back.
        /// </summary>
        public string OpenTypeName
        {
            get { if (_OpenType == 0) { return "开多"; }; return "开空"; }
        }

        /// <summary>
        /// The plain numeric settings from here on have no range checks: zero or negative values
        /// are stored and returned unchanged, except where a getter below says otherwise.
        /// </summary>
        private int _OpenTimeLimit = 0;
        public int OpenTimeLimit
        {
            get { return _OpenTimeLimit; }
            set { _OpenTimeLimit = value; }
        }

        private Decimal _OpenPercentLimit = 0M;
        public Decimal OpenPercentLimit
        {
            get { return _OpenPercentLimit; }
            set { _OpenPercentLimit = value; }
        }

        private Decimal _OpenPercentBack = 0M;
        public Decimal OpenPercentBack
        {
            get { return _OpenPercentBack; }
            set { _OpenPercentBack = value; }
        }

        private Decimal _ClosePercentLimit = 0M;
        public Decimal ClosePercentLimit
        {
            get { return _ClosePercentLimit; }
            set { _ClosePercentLimit = value; }
        }

        private Decimal _ClosePercentBack = 0M;
        public Decimal ClosePercentBack
        {
            get { return _ClosePercentBack; }
            set { _ClosePercentBack = value; }
        }
        
        private Decimal _MinClosePercentLimit = 0M;
        public Decimal MinClosePercentLimit { get { return _MinClosePercentLimit;}set { _MinClosePercentLimit = value; } }

        private Decimal _MaxClosePercentLimit = 0M;
        public Decimal MaxClosePercentLimit { get { return _MaxClosePercentLimit; } set { _MaxClosePercentLimit = value; } }

        private Decimal _MaxClosePercentBack = 0M;
        public Decimal MaxClosePercentBack { get { return _MaxClosePercentBack; } set { _MaxClosePercentBack = value; } }

        private Decimal _OpenAmt = 0M;
        public Decimal OpenAmt
        {
            get { return _OpenAmt; }
            set { _OpenAmt = value; }
        }

        private Decimal _MaxReinforceAmount = 0M;
        public Decimal MaxReinforceAmount { get { return _MaxReinforceAmount; } set { _MaxReinforceAmount = value; } }

        private int _AbnormalRange = 0;
        public int AbnormalRange
        {
            get { return _AbnormalRange; }
            set { _AbnormalRange = value; }
        }

        private Decimal _AbnormalAmplitude = 0M;
        public Decimal AbnormalAmplitude
        {
            get { return _AbnormalAmplitude; }
            set { _AbnormalAmplitude = value; }
        }

        private Decimal _DropPercent = 0M;
        public Decimal DropPercent
        {
            get { return _DropPercent; }
            set { _DropPercent = value; }
        }

        private int _LoopStop = 0;
        public int LoopStop
        {
            get { return _LoopStop; }
            set { _LoopStop = value; }
        }

        /// <summary>
        /// Read-only label derived from _LoopStop: 0 reads as "无限循环" (infinite loop), and any other
        /// value reads as "循环后停止" (stop after looping).
        /// </summary>
        public string LoopStopName
        {
            get { if (_LoopStop == 0) { return "无限循环"; } return "循环后停止"; }
        }

        private Decimal _ReinforceRate = 0M;
        public Decimal ReinforceRate
        {
            get { return _ReinforceRate; }
            set { _ReinforceRate = value; }
        }

        private Decimal _ReinforcePercent = 0M;
        public Decimal ReinforcePercent
        {
            get { return _ReinforcePercent; }
            set { _ReinforcePercent = value; }
        }

        private Decimal _ReinforcePercentBack = 0M;
        public Decimal ReinforcePercentBack
        {
            get { return _ReinforcePercentBack; }
            set { _ReinforcePercentBack = value; }
        }

        private int _ReinforceType = 0;
        public int ReinforceType
        {
            get { return _ReinforceType; }
            set { _ReinforceType = value; }
        }

        private int _ReinforceFeeType = 0;
        public int ReinforceFeeType { get { return _ReinforceFeeType; }set { _ReinforceFeeType = value; } }

        /// <summary>
        /// Starts as an empty list, so readers can enumerate it without a null check. The setter
        /// replaces the list object rather than copying its items, and RuleUtils passes this
        /// getter's reference to the rule without building a new list.
        /// </summary>
        private List<ReinforceItemInfo> _ReinforceConfig = new List<ReinforceItemInfo>();
        public List<ReinforceItemInfo> ReinforceConfig
        {
            get { return _ReinforceConfig; }
            set { _ReinforceConfig = value; }
        }

        /// <summary>
        /// Same pattern as ReinforceConfig: empty by default and replaced wholesale by the setter.
        /// </summary>
        private List<ResistanceItemInfo> _ResistanceConfig = new List<ResistanceItemInfo>();
        public List<ResistanceItemInfo> ResistanceConfig
        {
            get { return _ResistanceConfig; }
            set { _ResistanceConfig = value; }
        }

        private Decimal _AmendPercentBack = 0M;
        public Decimal AmendPercentBack
        {
            get { return _AmendPercentBack; }
            set { _AmendPercentBack = value; }
        }

        private int _CancelExpireLen = 0;
        public int CancelExpireLen
        {
            // A stored value of zero or less, including the default 0, reads back as 10: set -3
            // and the getter gives 10; set 25 and it gives 25. Because the getter substitutes, a
            // serialized template or a copied rule carries 10 rather than the stored 0.
            get { if (_CancelExpireLen <= 0) { return 10; } return _CancelExpireLen; }
            set { _CancelExpireLen = value; }
        }

        private Decimal _DropAmt = 0M;
        public Decimal DropAmt
        {
            get { return _DropAmt; }
            set { _DropAmt = value; }
        }

        /// <summary>
        /// _OpenDirect also gates IndicatorGID: below 2, the indicator ID is hidden.
        /// </summary>
        private int _OpenDirect = 0;
        public int OpenDirect
        {
            get { return _OpenDirect; }
            set { _OpenDirect = value; }
        }

        private string _IndicatorGID = "";
        public string IndicatorGID
        {
            // Returns the stored ID only when OpenDirect is 2 or more. With OpenDirect 0 or 1 and
            // a stored ID "abc", the getter yields "" while the field still holds "abc". The check
            // reads _OpenDirect on every call, so raising OpenDirect later exposes the stored ID
            // again.
            get { if (_OpenDirect < 2) { return ""; } return _IndicatorGID; }
            set { _IndicatorGID = value; }
        }

        private int _StopLoopAfterLoss = 0;
        public int StopLoopAfterLoss { get { return _StopLoopAfterLoss; } set { _StopLoopAfterLoss = value; } }

        private int _DynamicTimeEnable = 0;
        public int DynamicTimeEnable { get { return _DynamicTimeEnable; }set { _DynamicTimeEnable = value; } }

        private int _MarketOrderEnabled = 0;
        public int MarketOrderEnabled { get { return _MarketOrderEnabled;}set { _MarketOrderEnabled = value; }}

        private int _StopOpenTimeAfterLoss = 0;
        public int StopOpenTimeAfterLoss { get { return _StopOpenTimeAfterLoss; } set { _StopOpenTimeAfterLoss = value; } }

        private int _ProfitSettleType = 0;
        public int ProfitSettleType { get { return _ProfitSettleType; } set { _ProfitSettleType = value; } }

        private string _ConstraintIndicatorGID = "";
        /// <summary>
        /// Unlike IndicatorGID, CloseIndicatorGID and DropIndicatorGID, this ID and FeeSolutionGID
        /// are returned as stored, with no option check.
        /// </summary>
        public string ConstraintIndicatorGID { get { return _ConstraintIndicatorGID; } set { _ConstraintIndicatorGID = value; } }

        private Decimal _IndicatorFloatRate = 0M;
        public Decimal IndicatorFloatRate { get { return _IndicatorFloatRate; } set { _IndicatorFloatRate = value; } }

        private int _HoldTimeOption = 0;
        public int HoldTimeOption { get { return _HoldTimeOption; } set { _HoldTimeOption = value; } }

        private int _HoldTimeLimit = 0;
        public int HoldTimeLimit { get { return _HoldTimeLimit; } set { _HoldTimeLimit = value; } }

        private Decimal _HoldAmtLimit = 0M;
        public Decimal HoldAmtLimit { get { return _HoldAmtLimit; } set { _HoldAmtLimit = value; } }

        private int _LimitDepthOption = 0;
        public int LimitDepthOption { get { return _LimitDepthOption; } set { _LimitDepthOption = value; } }

        private int _LimitPriceOption = 0;
        public int LimitPriceOption { get { return _LimitPriceOption; } set { _LimitPriceOption = value; } }

        private String _CloseIndicatorGID = "";
        /// <summary>
        /// Blank unless CloseOption is positive: CloseOption 0 gives "" and CloseOption 1 gives the
        /// stored ID. The getter refers to _CloseOption, declared just below, which C# allows
        /// whatever the field order.
        /// </summary>
        public string CloseIndicatorGID { get { if (_CloseOption <= 0) { return ""; } return _CloseIndicatorGID; } set { _CloseIndicatorGID = value; } }

        private int _CloseOption = 0;
        public int CloseOption { get { return _CloseOption; } set { _CloseOption = value; } }

        private int _CancelExpireKeepDepth = 0;
        public int CancelExpireKeepDepth { get { return _CancelExpireKeepDepth; } set { _CancelExpireKeepDepth = value; } }

        private string _FeeSolutionGID = "";
        public string FeeSolutionGID { get { return _FeeSolutionGID; } set { _FeeSolutionGID = value; } }

        private string _DropIndicatorGID = "";
        /// <summary>
        /// Same gating as CloseIndicatorGID, driven by DropOption: a zero or negative DropOption
        /// hides the stored ID.
        /// </summary>
        public string DropIndicatorGID { get { if (_DropOption <= 0) { return ""; } return _DropIndicatorGID; } set { _DropIndicatorGID = value; } }

        private int _DropOption = 0;
        public int DropOption { get { return _DropOption; }set { _DropOption = value; } }

        private int _FullPositionDropFirst = 0;
        public int FullPositionDropFirst { get { return _FullPositionDropFirst;}set { _FullPositionDropFirst = value; }}

        private int _AutoBackupTime = 0;
        public int AutoBackupTime { get { return _AutoBackupTime; } set { _AutoBackupTime = value; } }

        private Decimal _AbsLossDrop = 0M;
        public Decimal AbsLossDrop { get { return _AbsLossDrop; }set { _AbsLossDrop = value; } }

        /// <summary>
        /// Has no initialiser, so it stays default(DateTime), that is DateTime.MinValue, until set.
        /// </summary>
        private DateTime _CreateTime;
        public DateTime CreateTime { get { return _CreateTime; }set { _CreateTime = value; } }
    }
}
