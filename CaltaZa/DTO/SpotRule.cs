/*
 * Holds one spot trading rule: the account and coin it trades; its open, close, reinforce and
 * resistance thresholds; its order and drop options; and the live state written back to it, such
 * as current price, holdings, check points and the last order. Nearly every member is a plain
 * field behind a property. The exceptions are CancelExpireLen, which substitutes 10 for
 * non-positive values, and HasReinforceTimes, whose getter depends on Status. Reinforce and
 * resistance levels are kept as lists of ReinforceItemInfo and ResistanceItemInfo, both created
 * empty.
 */
using System;
using System.Collections.Generic;

namespace CaltaZa.DTO
{
    public class SpotRule
    {
        /// <summary>
        /// The class neither generates nor checks this ID; it stays empty until assigned.
        /// </summary>
        private string _GID = ""; // 唯一ID
        public string GID { get => _GID; set => _GID = value; }

        // 产品类型（garrovel_spot）
        private string _ProductType = "garrovel_spot";
        /// <summary>
        /// This is the only string field with a non-empty default, so new rules carry this product
        /// type without any assignment.
        /// </summary>
        public string ProductType { get => _ProductType; set => _ProductType = value; }

        // 账户API代码
        private string _ApiCode = "";
        public string ApiCode { get => _ApiCode; set => _ApiCode = value; }

        // 账户API名称
        private string _ApiName = "";
        public string ApiName { get => _ApiName; set => _ApiName = value; }

        // 账户GID
        private string _AccountGID = "";
        public string AccountGID { get => _AccountGID; set => _AccountGID = value; }

        // 账户名称
        private string _AccountName = "";
        /// <summary>
        /// Set separately from AccountGID, and nothing here keeps the name in step with the GID;
        /// the same holds for ApiName and ApiCode.
        /// </summary>
        public string AccountName { get => _AccountName; set => _AccountName = value; }

        // 币种名称
        private string _CoinsName = "";
        public string CoinsName { get => _CoinsName; set => _CoinsName = value; }

        // 计价币种名称
        private string _EqualCoinName = "";
        public string EqualCoinName { get => _EqualCoinName; set => _EqualCoinName = value; }

        // 开仓状态(0:开多, 1:补多, 2:开空, 3:补空)
        private int _OpenType = 0;
        /// <summary>
        /// A raw int with no range check, so codes beyond those listed are stored unchanged.
        /// </summary>
        public int OpenType { get => _OpenType; set => _OpenType = value; }

        // 币种展示名称
        private string _CoinDisplayName = "";
        public string CoinDisplayName { get => _CoinDisplayName; set => _CoinDisplayName = value; }

        private int _OpenTimeLimit = 0; // 开仓后每间隔多少时间则按定时限构建平仓
        public int OpenTimeLimit { get => _OpenTimeLimit; set => _OpenTimeLimit = value; }

        private decimal _OpenPercentLimit = 0; // 开仓定时限跌幅比率(跌幅时)
        /// <summary>
        /// Works as a pair with OpenPercentBack, the rebound allowed after this drop; both default
        /// to 0.
        /// </summary>
        public decimal OpenPercentLimit { get => _OpenPercentLimit; set => _OpenPercentLimit = value; }

        private decimal _OpenPercentBack = 0; // 开仓定时限跌幅比率回补幅度(跌幅时)
        public decimal OpenPercentBack { get => _OpenPercentBack; set => _OpenPercentBack = value; }

        private decimal _ClosePercentLimit = 0; // 平仓触发比率（涨幅时触发平仓）(回落时)
        /// <summary>
        /// ClosePercentLimit and ClosePercentBack form the close trigger. The Min and Max fields
        /// below bound the trigger range, but the setters enforce no ordering among them.
        /// </summary>
        public decimal ClosePercentLimit { get => _ClosePercentLimit; set => _ClosePercentLimit = value; }

        private decimal _ClosePercentBack = 0; // 平仓触发比率的回落幅度(回落时)
        public decimal ClosePercentBack { get => _ClosePercentBack; set => _ClosePercentBack = value; }

        // 最低平仓触发比率（防止平仓范围往下）(回落时)
        private decimal _MinClosePercentLimit = 0;
        public decimal MinClosePercentLimit { get => _MinClosePercentLimit; set => _MinClosePercentLimit = value; }

        // 最高平仓触发比率（防止平仓范围往上）(回落时)
        private decimal _MaxClosePercentLimit = 0;
        public decimal MaxClosePercentLimit { get => _MaxClosePercentLimit; set => _MaxClosePercentLimit = value; }

        // 最高平仓触发回补比率（防止平仓范围往上回补的幅度）(回落时)
        private decimal _MaxClosePercentBack = 0;
        public decimal MaxClosePercentBack { get => _MaxClosePercentBack; set => _MaxClosePercentBack = value; }

        // 开仓计价币买入数（注：当设置为0时将以平仓目标价计算平多单币数（此项一般适用于手动开仓））
        private decimal _OpenAmt = 0;
        public decimal OpenAmt { get => _OpenAmt; set => _OpenAmt = value; }

        // 开仓价金额限制
        private string _OpenAmtLimit = "";
        /// <summary>
        /// Kept as a string, unlike the numeric OpenAmt, and not parsed anywhere in this class.
        /// </summary>
        public string OpenAmtLimit { get => _OpenAmtLimit; set => _OpenAmtLimit = value; }

        // 状态 (0禁用，1启用，2暂停，3错误)
        private int _Status = 0;
        /// <summary>
        /// Read by the HasReinforceTimes getter, so changing Status alters what that property
        /// returns; StatusName is not updated along with it.
        /// </summary>
        public int Status { get => _Status; set => _Status = value; }

        // 状态名称
        private string _StatusName = "Unknown";
        /// <summary>
        /// Defaults to Unknown and is set independently of Status.
        /// </summary>
        public string StatusName { get => _StatusName; set => _StatusName = value; }

        // 获取持仓时的价格
        private decimal _PositionPrice = 0;
        public decimal PositionPrice { get => _PositionPrice; set => _PositionPrice = value; }

        // 开始持仓时间
        private DateTime _PositionTime = DateTime.MinValue;
        public DateTime PositionTime { get => _PositionTime; set => _PositionTime = value; }

        // 最大补仓次数（即最大补仓一次后就替换为该币种最下方的币种）
        private decimal _MaxReinforceAmount = 0;
        public decimal MaxReinforceAmount { get => _MaxReinforceAmount; set => _MaxReinforceAmount = value; }

        // 是否忽略引起异常持仓波动的币种（0不忽略，大于0时忽略引起异常持仓波动的币种且持续时间数)
        private int _AbnormalRange = 0;
        /// <summary>
        /// Zero disables the feature, and any positive value serves as both the switch and the
        /// duration; AbnormalAmplitude below sets the size of change it applies to.
        /// </summary>
        public int AbnormalRange { get => _AbnormalRange; set => _AbnormalRange = value; }

        // 币种忽略异常变化的幅度区间（200%~3000%，高此值的变化引起异常持仓波动则被忽略）
        private decimal _AbnormalAmplitude = 0;
        /// <summary>
        /// The stated 200% to 3000% band is not enforced by the setter; any decimal is stored.
        /// </summary>
        public decimal AbnormalAmplitude { get => _AbnormalAmplitude; set => _AbnormalAmplitude = value; }

        //当前该币种的盈利金额 
        private decimal _ProfitsAmt = 0;
        public decimal ProfitsAmt { get => _ProfitsAmt; set => _ProfitsAmt = value; }

        // 当前投资额（若为0则为没有持仓）
        private decimal _InvestAmt = 0;
        /// <summary>
        /// Zero here stands for no position, which makes this field the holding indicator alongside
        /// CoinsAmt.
        /// </summary>
        public decimal InvestAmt { get => _InvestAmt; set => _InvestAmt = value; }

        // 当前持有币数(计价币多为负数)
        private decimal _CoinsAmt = 0;
        public decimal CoinsAmt { get => _CoinsAmt; set => _CoinsAmt = value; }

        // 实时价格
        private decimal _CurrentPrice = 0;
        public decimal CurrentPrice { get => _CurrentPrice; set => _CurrentPrice = value; }

        // 上次记录的涨幅百分比(持仓获利文本信息解析值)
        private decimal _PreProfitsPercent = 0;
        /// <summary>
        /// Both Pre fields come from parsed position profit text and are stored as given; nothing
        /// here recomputes them from CurrentPrice.
        /// </summary>
        public decimal PreProfitsPercent { get => _PreProfitsPercent; set => _PreProfitsPercent = value; }

        // 上次记录的涨幅金额(持仓获利文本信息解析值)
        private decimal _PreProfitsAmt = 0;
        public decimal PreProfitsAmt { get => _PreProfitsAmt; set => _PreProfitsAmt = value; }

        // 价格变化监测时间（用于价格变化时触发）
        private DateTime _CurrentPriceTime = DateTime.MinValue;
        /// <summary>
        /// Stays at DateTime.MinValue until the first price update is stamped.
        /// </summary>
        public DateTime CurrentPriceTime { get => _CurrentPriceTime; set => _CurrentPriceTime = value; }

        // 监测点数值（该值为价格上涨或下跌的价格值做为判定价格是否上涨和下跌的依据值）
        private decimal _CheckPointPrice = 0;
        /// <summary>
        /// Starts at 0, with CheckPointTime at DateTime.MinValue, so a new rule has no check point
        /// until both are assigned.
        /// </summary>
        public decimal CheckPointPrice { get => _CheckPointPrice; set => _CheckPointPrice = value; }

        // 监测点数值时间（用于监测点在一定时间内没有触发开仓则重新定义，避免因为价格变化过快导致的误判）
        private DateTime _CheckPointTime = DateTime.MinValue;
        public DateTime CheckPointTime { get => _CheckPointTime; set => _CheckPointTime = value; }

        // 是否忽略分线价格
        private decimal _DropPercent = 0;
        public decimal DropPercent { get => _DropPercent; set => _DropPercent = value; }

        // 当前匹配的价格指标雷达的主键代号
        private string _CurrentRecordGID = "";
        public string CurrentRecordGID { get => _CurrentRecordGID; set => _CurrentRecordGID = value; }

        // 策略循环终止状态(0=循环继续,9=循环终止)
        private int _LoopStop = 0;
        /// <summary>
        /// Any int is stored; only 0 and 9 have listed meanings.
        /// </summary>
        public int LoopStop { get => _LoopStop; set => _LoopStop = value; }

        // 补仓比率（补仓金额增加的比率，2倍则为200%，1则为100%）
        private decimal _ReinforceRate = 0;
        /// <summary>
        /// These scalar reinforce settings share names with ReinforceItemInfo fields; each
        /// per-level entry in ReinforceConfig carries its own values.
        /// </summary>
        public decimal ReinforceRate { get => _ReinforceRate; set => _ReinforceRate = value; }

        // 补仓下跌比率（如补仓一次后再补仓触发点在当前补仓幅度后多少）
        private decimal _ReinforcePercent = 0;
        public decimal ReinforcePercent { get => _ReinforcePercent; set => _ReinforcePercent = value; }

        // 补仓下跌回补比率（如补仓一次则补仓回补比率归零）
        private decimal _ReinforcePercentBack = 0;
        public decimal ReinforcePercentBack { get => _ReinforcePercentBack; set => _ReinforcePercentBack = value; }

        // 历此补仓类型（0原比率，1阶梯式）
        private int _ReinforceType = 0;
        /// <summary>
        /// A raw int; 0 and 1 are the listed types, and other values are stored unchanged.
        /// </summary>
        public int ReinforceType { get => _ReinforceType; set => _ReinforceType = value; }

        // 补仓入场手续费计算方式（0按开仓价计算，1按实时价计算）
        private int _ReinforceFeeType = 0;
        public int ReinforceFeeType { get => _ReinforceFeeType; set => _ReinforceFeeType = value; }

        // 补仓列表信息
        private List<ReinforceItemInfo> _ReinforceConfig = new List<ReinforceItemInfo>();
        /// <summary>
        /// Created empty rather than null, so Count and foreach work on a new rule; the setter
        /// still accepts null.
        /// </summary>
        public List<ReinforceItemInfo> ReinforceConfig { get => _ReinforceConfig; set => _ReinforceConfig = value; }

        // 阻力列表信息
        private List<ResistanceItemInfo> _ResistanceConfig = new List<ResistanceItemInfo>();
        /// <summary>
        /// Same pattern as ReinforceConfig: a new empty list per instance, replaceable through the
        /// setter.
        /// </summary>
        public List<ResistanceItemInfo> ResistanceConfig { get => _ResistanceConfig; set => _ResistanceConfig = value; }

        // 修改百分比回调的最大回调幅度值（小于推高后价格回落平仓比率幅度）
        private decimal _AmendPercentBack = 0;
        /// <summary>
        /// Nothing here keeps this below the close rebound ratio its comment refers to; the value
        /// is stored as given.
        /// </summary>
        public decimal AmendPercentBack { get => _AmendPercentBack; set => _AmendPercentBack = value; }

        // 开仓操作的上次价格
        private decimal _LastChangeForOpen = 0;
        public decimal LastChangeForOpen { get => _LastChangeForOpen; set => _LastChangeForOpen = value; }

        // 平仓操作的上次价格
        private decimal _LastChangeForClose = 0;
        public decimal LastChangeForClose { get => _LastChangeForClose; set => _LastChangeForClose = value; }

        // 曾经到达过的最大的平仓比例
        private decimal _MaxLastChangeForClose = 0;
        /// <summary>
        /// Holds the highest close ratio reached. The class does not raise it when
        /// LastChangeForClose is set, so whoever updates one has to update the other.
        /// </summary>
        public decimal MaxLastChangeForClose { get => _MaxLastChangeForClose; set => _MaxLastChangeForClose = value; }

        // 委托时长（超过这分钟后未成交则取消委托挂单）
        private int _CancelExpireLen = 0;
        /// <summary>
        /// Non-positive values read back as 10: set 0 or -5 and the getter returns 10, set 15 and
        /// it returns 15. The field keeps the raw value, so reading and writing back through the
        /// property turns 0 into 10.
        /// </summary>
        public int CancelExpireLen { get => _CancelExpireLen <= 0 ? 10 : _CancelExpireLen; set => _CancelExpireLen = value; }

        // 通用文本消息
        private string _LastMessage = "";
        public string LastMessage { get => _LastMessage; set => _LastMessage = value; }

        // 共有补仓次数(状态不大于1时为-1)
        private int _HasReinforceTimes = 0;
        /// <summary>
        /// The setter always stores the value, but the getter returns it only while Status is 2 or
        /// higher; with Status 0 or 1 it reads -1. For example, set 3 while Status is 1 and read
        /// -1, then change Status to 2 and read 3. Copying a rule through its properties while
        /// Status is 0 or 1 therefore carries -1.
        /// </summary>
        public int HasReinforceTimes { get => (_Status > 1 ? _HasReinforceTimes : -1); set => _HasReinforceTimes = value; }

        // 价格差值
        private decimal _DropAmt = 0;
        public decimal DropAmt { get => _DropAmt; set => _DropAmt = value; }

        // 开仓方向
        private int _OpenDirect = 0;
        public int OpenDirect { get => _OpenDirect; set => _OpenDirect = value; }

        // 策略指标GID
        private string _IndicatorGID = "";
        public string IndicatorGID { get => _IndicatorGID; set => _IndicatorGID = value; }

        // 禁止开仓时间
        private DateTime _ForbiddenEndTime = DateTime.MinValue;
        /// <summary>
        /// DateTime.MinValue is earlier than any real time, so a new rule holds a ban end that is
        /// already in the past.
        /// </summary>
        public DateTime ForbiddenEndTime { get => _ForbiddenEndTime; set => _ForbiddenEndTime = value; }

        // 亏损后停止策略循环(0不停止，1亏损时停止且亏损归零，2亏损时停止且亏损递减)
        private int _StopLoopAfterLoss = 0;
        /// <summary>
        /// A raw int code stored unchanged; StopOpenTimeAfterLoss below is a separate setting.
        /// </summary>
        public int StopLoopAfterLoss { get => _StopLoopAfterLoss; set => _StopLoopAfterLoss = value; }

        // 动态时间周期开关
        private int _DynamicTimeEnable = 0;
        public int DynamicTimeEnable { get => _DynamicTimeEnable; set => _DynamicTimeEnable = value; }

        // 是否允许市价委托
        private int _MarketOrderEnabled = 0;
        public int MarketOrderEnabled { get => _MarketOrderEnabled; set => _MarketOrderEnabled = value; }

        // 亏损后停止开仓时间
        private int _StopOpenTimeAfterLoss = 0;
        public int StopOpenTimeAfterLoss { get => _StopOpenTimeAfterLoss; set => _StopOpenTimeAfterLoss = value; }

        // 盈利结算方式
        private int _ProfitSettleType = 0;
        public int ProfitSettleType { get => _ProfitSettleType; set => _ProfitSettleType = value; }

        // 上述指标GID
        private string _ConstraintIndicatorGID = "";
        /// <summary>
        /// One of several indicator references on a rule, alongside IndicatorGID, CloseIndicatorGID
        /// and DropIndicatorGID; each is a separate string, empty by default.
        /// </summary>
        public string ConstraintIndicatorGID { get => _ConstraintIndicatorGID; set => _ConstraintIndicatorGID = value; }

        // 指标覆盖最大偏离率
        private decimal _IndicatorFloatRate = 0;
        public decimal IndicatorFloatRate { get => _IndicatorFloatRate; set => _IndicatorFloatRate = value; }

        // 是否加入至掉线监测（为0不加入，为1则加入）
        private int _MarkToDrop = 0;
        public int MarkToDrop { get => _MarkToDrop; set => _MarkToDrop = value; }

        // 持有时间限制选项
        private int _HoldTimeOption = 0;
        public int HoldTimeOption { get => _HoldTimeOption; set => _HoldTimeOption = value; }

        // 持有时间限制选项(值为时间的分钟数)
        private int _HoldTimeLimit = 0;
        /// <summary>
        /// Read together with HoldTimeOption above; the class sets neither one from the other.
        /// </summary>
        public int HoldTimeLimit { get => _HoldTimeLimit; set => _HoldTimeLimit = value; }

        // 持币金额限制
        private decimal _HoldAmtLimit = 0;
        public decimal HoldAmtLimit { get => _HoldAmtLimit; set => _HoldAmtLimit = value; }

        // 限价委托时挂深度选项
        private int _LimitDepthOption = 0;
        /// <summary>
        /// LimitDepthOption and LimitPriceOption are raw int selectors for limit orders; no codes
        /// are defined in this class.
        /// </summary>
        public int LimitDepthOption { get => _LimitDepthOption; set => _LimitDepthOption = value; }

        // 限价委托依据的参考时间
        private int _LimitPriceOption = 0;
        public int LimitPriceOption { get => _LimitPriceOption; set => _LimitPriceOption = value; }

        // 上述指标的GID
        private string _CloseIndicatorGID = "";
        public string CloseIndicatorGID { get => _CloseIndicatorGID; set => _CloseIndicatorGID = value; }

        // 平仓方式
        private int _CloseOption = 0;
        /// <summary>
        /// An int selector with no codes defined here, read alongside CloseIndicatorGID above.
        /// </summary>
        public int CloseOption { get => _CloseOption; set => _CloseOption = value; }

        // 杠杆方式
        private string _LeverageType = "";
        /// <summary>
        /// LeverageType is text, not a code, so its values are not constrained here.
        /// </summary>
        public string LeverageType { get => _LeverageType; set => _LeverageType = value; }

        // 取消委托后是否保留原深度（1是，0否）
        private int _CancelExpireKeepDepth = 0;
        /// <summary>
        /// Companion to CancelExpireLen, whose expiry triggers the cancellation this flag refers
        /// to.
        /// </summary>
        public int CancelExpireKeepDepth { get => _CancelExpireKeepDepth; set => _CancelExpireKeepDepth = value; }

        // 开仓阶段价格区间范围的首值（为0则不启用）
        private decimal _OpenStartPrice = 0;
        /// <summary>
        /// Forms a price window with OpenEndPrice; nothing here keeps the start below the end.
        /// </summary>
        public decimal OpenStartPrice { get => _OpenStartPrice; set => _OpenStartPrice = value; }

        // 开仓阶段价格区间范围的尾值
        private decimal _OpenEndPrice = 0;
        public decimal OpenEndPrice { get => _OpenEndPrice; set => _OpenEndPrice = value; }

        // 所选择的返佣方案GID
        private string _FeeSolutionGID = "";
        public string FeeSolutionGID { get => _FeeSolutionGID; set => _FeeSolutionGID = value; }

        // 拖分线指标GID
        private string _DropIndicatorGID = "";
        public string DropIndicatorGID { get => _DropIndicatorGID; set => _DropIndicatorGID = value; }

        // 拖分线类型
        private int _DropOption = 0;
        public int DropOption { get => _DropOption; set => _DropOption = value; }

        // 是否满仓排序优先掉线
        private int _FullPositionDropFirst = 0;
        /// <summary>
        /// FullPositionDropFirst, MarkToDropFirst and MarkToDrop are separate int switches; none is
        /// derived from another.
        /// </summary>
        public int FullPositionDropFirst { get => _FullPositionDropFirst; set => _FullPositionDropFirst = value; }

        // 是否标记掉单优先掉线功能
        private int _MarkToDropFirst = 0;
        public int MarkToDropFirst { get => _MarkToDropFirst; set => _MarkToDropFirst = value; }

        // 标记掉单优先掉线的持仓GID
        private string _FirstToDropPositionGID = "";
        /// <summary>
        /// Used with MarkToDropFirst above; the GID is stored even when that flag is 0.
        /// </summary>
        public string FirstToDropPositionGID { get => _FirstToDropPositionGID; set => _FirstToDropPositionGID = value; }

        // 排序名称（数字则序号靠前，字母表尾则序号靠前）
        private string _SortName = "";
        /// <summary>
        /// Stored as plain text; the class holds the sort key but applies no sorting itself.
        /// </summary>
        public string SortName { get => _SortName; set => _SortName = value; }

        // 自动备份时长
        private int _AutoBackupTime = 0;
        public int AutoBackupTime { get => _AutoBackupTime; set => _AutoBackupTime = value; }

        // 仅判别分线的绝对下跌差幅(为0则不启用)
        private decimal _AbsLossDrop = 0;
        public decimal AbsLossDrop { get => _AbsLossDrop; set => _AbsLossDrop = value; }

        // 最后委托的委托记录对象
        private OrderRecordInfo? _LastOrder = null;
        /// <summary>
        /// Null until an order is recorded; the nullable type means readers have to check it before
        /// use.
        /// </summary>
        public OrderRecordInfo? LastOrder { get => _LastOrder; set => _LastOrder = value; }

        // 是否挂起（0为正常运行，1为临时挂起）
        private int _Suspended = 0;
        /// <summary>
        /// Independent of Status: a rule can be enabled and suspended at once, since neither field
        /// is derived from the other.
        /// </summary>
        public int Suspended { get => _Suspended; set => _Suspended = value; }

        // 协调员GID（买币员）
        private string _CoordinatorGID = "";
        public string CoordinatorGID { get => _CoordinatorGID; set => _CoordinatorGID = value; }

        // 协调员名称
        private string _CoordinatorName = "";
        public string CoordinatorName { get => _CoordinatorName; set => _CoordinatorName = value; }

        // 创建时间
        private DateTime _CreateTime = DateTime.MinValue;
        /// <summary>
        /// DateTime.MinValue until assigned, like the other time fields here.
        /// </summary>
        public DateTime CreateTime { get => _CreateTime; set => _CreateTime = value; }
    }
}
