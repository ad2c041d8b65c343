/*
 * Holds the settings and live state of one position-building rule as a mutable bag of properties.
 * These cover identity and account labels, open and close percentage thresholds, reinforcement and
 * resistance lists, pre-order and move-position tracking, and the latest price, position and order
 * snapshot. Every property except HasReinforceTimes is a plain get/set wrapper with no validation,
 * range check or change notification, so any assigned value comes back unchanged.
 * HasReinforceTimes also reads Status, so those two must be read together. A new instance takes
 * the field initialisers shown, such as leverage 10, status name "Unknown", ClosePositionSync 1
 * and empty configuration lists.
 */
namespace CaltaZa.DTO;

/// <summary>
/// 魔改加仓策略
/// </summary>
public class FutureRule
{
    /// <summary>
    /// 规则GID
    /// </summary>
    public string GID { get; set; } = "";

    /// <summary>
    /// 产品类型
    /// </summary>
    public string ProductType { get; set; } = "garrovel_contract";

    /// <summary>
    /// API编码
    /// </summary>
    public string ApiCode { get; set; } = "";

    /// <summary>
    /// API名称
    /// </summary>
    public string ApiName { get; set; } = "";

    /// <summary>
    /// 账户GID
    /// </summary>
    public string AccountGID { get; set; } = "";

    /// <summary>
    /// 账户名称
    /// </summary>
    public string AccountName { get; set; } = "";

    /// <summary>
    /// 币种名称
    /// </summary>
    public string CoinsName { get; set; } = "";

    /// <summary>
    /// 等值币种名称
    /// </summary>
    public string EqualCoinName { get; set; } = "";

    /// <summary>
    /// 开仓方向
    /// </summary>
    private int _OpenType;
    /// <summary>
    /// Stores any int, including negative values, with no range check. OpenDirect further down
    /// carries the same summary text but has its own backing field, so setting one never changes
    /// the other and callers must keep them in step themselves.
    /// </summary>
    public int OpenType
    {
        get => _OpenType;
        set => _OpenType = value;
    }

    /// <summary>
    /// 杠杆倍数
    /// </summary>
    private int _LeverageType = 10;
    /// <summary>
    /// Starts at 10 because its backing field is initialised to 10, while most other numeric fields
    /// here start at the language default of 0. Zero or negative leverage is not rejected by the
    /// setter.
    /// </summary>
    public int LeverageType
    {
        get => _LeverageType;
        set => _LeverageType = value;
    }

    /// <summary>
    /// 时间策略名称
    /// </summary>
    public string TimeTypeName { get; set; } = "";

    /// <summary>
    /// 币种显示名称
    /// </summary>
    public string CoinDisplayName { get; set; } = "";

    /// <summary>
    /// 开仓时间次数限制
    /// </summary>
    private int _OpenTimeLimit;
    /// <summary>
    /// An int count that starts at 0 and accepts any value, negative included; nothing in this
    /// class counts opens against it.
    /// </summary>
    public int OpenTimeLimit
    {
        get => _OpenTimeLimit;
        set => _OpenTimeLimit = value;
    }

    /// <summary>
    /// 开仓价格百分比上限
    /// </summary>
    private decimal _OpenPercentLimit;
    /// <summary>
    /// Decimal keeps base-10 fractions exact, so a value such as 0.1 round-trips without binary
    /// rounding. No bound is applied, and no check links it to OpenPercentBack.
    /// </summary>
    public decimal OpenPercentLimit
    {
        get => _OpenPercentLimit;
        set => _OpenPercentLimit = value;
    }

    /// <summary>
    /// 开仓价格百分比回撤
    /// </summary>
    private decimal _OpenPercentBack;
    public decimal OpenPercentBack
    {
        get => _OpenPercentBack;
        set => _OpenPercentBack = value;
    }

    /// <summary>
    /// 平仓价格百分比上限
    /// </summary>
    private decimal _ClosePercentLimit;
    /// <summary>
    /// Close thresholds mirror the open pair above: a limit and a pull-back, both decimals starting
    /// at 0 and stored without checks against each other.
    /// </summary>
    public decimal ClosePercentLimit
    {
        get => _ClosePercentLimit;
        set => _ClosePercentLimit = value;
    }

    /// <summary>
    /// 平仓价格百分比回撤
    /// </summary>
    private decimal _ClosePercentBack;
    public decimal ClosePercentBack
    {
        get => _ClosePercentBack;
        set => _ClosePercentBack = value;
    }

    /// <summary>
    /// MIN平仓价百分比
    /// </summary>
    private decimal _MinClosePercentLimit;
    /// <summary>
    /// No check ties this to MaxClosePercentLimit, so a minimum larger than the maximum is stored
    /// as given, for example Min 5 and Max 2.
    /// </summary>
    public decimal MinClosePercentLimit
    {
        get => _MinClosePercentLimit;
        set => _MinClosePercentLimit = value;
    }

    /// <summary>
    /// MAX平仓价百分比
    /// </summary>
    private decimal _MaxClosePercentLimit;
    public decimal MaxClosePercentLimit
    {
        get => _MaxClosePercentLimit;
        set => _MaxClosePercentLimit = value;
    }

    /// <summary>
    /// MAX平仓价百分比回撤
    /// </summary>
    private decimal _MaxClosePercentBack;
    /// <summary>
    /// Separate from ClosePercentBack; the two pull-back values are stored independently and
    /// neither is derived from the other.
    /// </summary>
    public decimal MaxClosePercentBack
    {
        get => _MaxClosePercentBack;
        set => _MaxClosePercentBack = value;
    }

    /// <summary>
    /// 开仓数量
    /// </summary>
    private decimal _OpenAmt;
    public decimal OpenAmt
    {
        get => _OpenAmt;
        set => _OpenAmt = value;
    }

    /// <summary>
    /// 开仓价格限制
    /// </summary>
    private string _OpenAmtLimit = "";
    /// <summary>
    /// Held as text rather than a number, so no numeric format is enforced here and any string is
    /// accepted by the setter.
    /// </summary>
    public string OpenAmtLimit
    {
        get => _OpenAmtLimit;
        set => _OpenAmtLimit = value;
    }

    /// <summary>
    /// 状态
    /// </summary>
    private int _Status;
    /// <summary>
    /// HasReinforceTimes reads this field on every get. Lowering Status to 1 or less hides the
    /// stored reinforcement count at once, and raising it above 1 shows that count again, since
    /// changing Status never clears it.
    /// </summary>
    public int Status
    {
        get => _Status;
        set => _Status = value;
    }

    /// <summary>
    /// 状态名称
    /// </summary>
    private string _StatusName = "Unknown";
    /// <summary>
    /// Starts as "Unknown" rather than empty. Nothing here derives it from Status, so the number
    /// and the name only agree if both are assigned together.
    /// </summary>
    public string StatusName
    {
        get => _StatusName;
        set => _StatusName = value;
    }

    /// <summary>
    /// 持仓价格
    /// </summary>
    private decimal _PositionPrice;
    public decimal PositionPrice
    {
        get => _PositionPrice;
        set => _PositionPrice = value;
    }

    /// <summary>
    /// 持仓时间
    /// </summary>
    private DateTime _PositionTime;
    /// <summary>
    /// A DateTime field starts at DateTime.MinValue until assigned, so that value is what an unset
    /// position time reads as.
    /// </summary>
    public DateTime PositionTime
    {
        get => _PositionTime;
        set => _PositionTime = value;
    }

    /// <summary>
    /// 加仓上限金额
    /// </summary>
    private decimal _MaxReinforceAmount;
    /// <summary>
    /// Decimal amount starting at 0 with no lower bound; a negative value is stored as given.
    /// </summary>
    public decimal MaxReinforceAmount
    {
        get => _MaxReinforceAmount;
        set => _MaxReinforceAmount = value;
    }

    /// <summary>
    /// 异常范围
    /// </summary>
    private int _AbnormalRange;
    /// <summary>
    /// The range is an int while the matching AbnormalAmplitude is a decimal, so the two are set
    /// and read with different numeric types.
    /// </summary>
    public int AbnormalRange
    {
        get => _AbnormalRange;
        set => _AbnormalRange = value;
    }

    /// <summary>
    /// 异常幅度
    /// </summary>
    private decimal _AbnormalAmplitude;
    public decimal AbnormalAmplitude
    {
        get => _AbnormalAmplitude;
        set => _AbnormalAmplitude = value;
    }

    /// <summary>
    /// 盈利金额
    /// </summary>
    private decimal _ProfitsAmt;
    public decimal ProfitsAmt
    {
        get => _ProfitsAmt;
        set => _ProfitsAmt = value;
    }

    /// <summary>
    /// 投资金额
    /// </summary>
    private decimal _InvestAmt;
    public decimal InvestAmt
    {
        get => _InvestAmt;
        set => _InvestAmt = value;
    }

    /// <summary>
    /// 币种数量
    /// </summary>
    private decimal _CoinsAmt;
    /// <summary>
    /// Today's and yesterday's coin amounts (YDCoinsAmt) are separate fields; nothing here copies
    /// one into the other.
    /// </summary>
    public decimal CoinsAmt
    {
        get => _CoinsAmt;
        set => _CoinsAmt = value;
    }

    /// <summary>
    /// 昨日币种数量
    /// </summary>
    private decimal _YDCoinsAmt;
    public decimal YDCoinsAmt
    {
        get => _YDCoinsAmt;
        set => _YDCoinsAmt = value;
    }

    /// <summary>
    /// 数量
    /// </summary>
    private decimal _Size;
    public decimal Size
    {
        get => _Size;
        set => _Size = value;
    }

    /// <summary>
    /// 当前币价
    /// </summary>
    private decimal _CurrentPrice;
    /// <summary>
    /// Price and its timestamp (CurrentPriceTime) are set through separate properties, so a reader
    /// can see a new price with an old time if only one was assigned.
    /// </summary>
    public decimal CurrentPrice
    {
        get => _CurrentPrice;
        set => _CurrentPrice = value;
    }

    /// <summary>
    /// 赚钱模式
    /// </summary>
    private int _EarnModel;
    public int EarnModel
    {
        get => _EarnModel;
        set => _EarnModel = value;
    }

    /// <summary>
    /// 最小下单量
    /// </summary>
    private decimal _MinSize;
    public decimal MinSize
    {
        get => _MinSize;
        set => _MinSize = value;
    }

    /// <summary>
    /// 结算币种
    /// </summary>
    private string _SettleCoin = "";
    public string SettleCoin
    {
        get => _SettleCoin;
        set => _SettleCoin = value;
    }

    /// <summary>
    /// 预期止盈百分比
    /// </summary>
    private decimal _PreProfitsPercent;
    /// <summary>
    /// Percent and amount versions of the expected take-profit are stored side by side, and neither
    /// is computed from the other here.
    /// </summary>
    public decimal PreProfitsPercent
    {
        get => _PreProfitsPercent;
        set => _PreProfitsPercent = value;
    }

    /// <summary>
    /// 预期止盈金额
    /// </summary>
    private decimal _PreProfitsAmt;
    public decimal PreProfitsAmt
    {
        get => _PreProfitsAmt;
        set => _PreProfitsAmt = value;
    }

    /// <summary>
    /// 当前价格时间
    /// </summary>
    private DateTime _CurrentPriceTime;
    public DateTime CurrentPriceTime
    {
        get => _CurrentPriceTime;
        set => _CurrentPriceTime = value;
    }

    /// <summary>
    /// 回踩点价格
    /// </summary>
    private decimal _CheckPointPrice;
    /// <summary>
    /// Like CurrentPrice, the check-point price and CheckPointTime are written independently.
    /// </summary>
    public decimal CheckPointPrice
    {
        get => _CheckPointPrice;
        set => _CheckPointPrice = value;
    }

    /// <summary>
    /// 回踩点时间
    /// </summary>
    private DateTime _CheckPointTime;
    public DateTime CheckPointTime
    {
        get => _CheckPointTime;
        set => _CheckPointTime = value;
    }

    /// <summary>
    /// 回撤百分比
    /// </summary>
    private decimal _DropPercent;
    public decimal DropPercent
    {
        get => _DropPercent;
        set => _DropPercent = value;
    }

    /// <summary>
    /// 当前策略记录GID
    /// </summary>
    private string _CurrentRecordGID = "";
    public string CurrentRecordGID
    {
        get => _CurrentRecordGID;
        set => _CurrentRecordGID = value;
    }

    /// <summary>
    /// 循环停止
    /// </summary>
    private int _LoopStop;
    /// <summary>
    /// Plain int flag storage with no restriction to 0 or 1; any int is kept.
    /// </summary>
    public int LoopStop
    {
        get => _LoopStop;
        set => _LoopStop = value;
    }

    /// <summary>
    /// 加仓比
    /// </summary>
    private decimal _ReinforceRate;
    public decimal ReinforceRate
    {
        get => _ReinforceRate;
        set => _ReinforceRate = value;
    }

    /// <summary>
    /// 加仓百分比
    /// </summary>
    private decimal _ReinforcePercent;
    public decimal ReinforcePercent
    {
        get => _ReinforcePercent;
        set => _ReinforcePercent = value;
    }

    /// <summary>
    /// 加仓百分比回撤
    /// </summary>
    private decimal _ReinforcePercentBack;
    public decimal ReinforcePercentBack
    {
        get => _ReinforcePercentBack;
        set => _ReinforcePercentBack = value;
    }

    /// <summary>
    /// 加仓类型
    /// </summary>
    private int _ReinforceType;
    public int ReinforceType
    {
        get => _ReinforceType;
        set => _ReinforceType = value;
    }

    /// <summary>
    /// 加仓手续费类型
    /// </summary>
    private int _ReinforceFeeType;
    /// <summary>
    /// Both reinforce type codes are unchecked ints, so an unknown code is stored as readily as a
    /// known one.
    /// </summary>
    public int ReinforceFeeType
    {
        get => _ReinforceFeeType;
        set => _ReinforceFeeType = value;
    }

    /// <summary>
    /// 加仓配置列表
    /// </summary>
    private List<ReinforceItemInfo> _ReinforceConfig = [];
    /// <summary>
    /// Starts as an empty list from the collection expression, so a new instance can be enumerated
    /// without a null check. The setter stores the caller's list reference, so later changes to
    /// that list show through here. Non-nullable reference types only give compile-time warnings,
    /// so a null assigned here is still stored.
    /// </summary>
    public List<ReinforceItemInfo> ReinforceConfig
    {
        get => _ReinforceConfig;
        set => _ReinforceConfig = value;
    }

    /// <summary>
    /// 阻尼配置列表
    /// </summary>
    private List<ResistanceItemInfo> _ResistanceConfig = [];
    /// <summary>
    /// Same storage rules as ReinforceConfig: empty list at construction, the caller's reference
    /// kept on set, and null not blocked at run time.
    /// </summary>
    public List<ResistanceItemInfo> ResistanceConfig
    {
        get => _ResistanceConfig;
        set => _ResistanceConfig = value;
    }

    /// <summary>
    /// 魔改回撤百分比
    /// </summary>
    private decimal _AmendPercentBack;
    public decimal AmendPercentBack
    {
        get => _AmendPercentBack;
        set => _AmendPercentBack = value;
    }

    /// <summary>
    /// 开仓扰动额
    /// </summary>
    private decimal _LastChangeForOpen;
    /// <summary>
    /// The open and close amounts, plus MaxLastChangeForClose below, are not clamped against each
    /// other. A close amount above the stored maximum is kept as given.
    /// </summary>
    public decimal LastChangeForOpen
    {
        get => _LastChangeForOpen;
        set => _LastChangeForOpen = value;
    }

    /// <summary>
    /// 平仓扰动额
    /// </summary>
    private decimal _LastChangeForClose;
    public decimal LastChangeForClose
    {
        get => _LastChangeForClose;
        set => _LastChangeForClose = value;
    }

    /// <summary>
    /// 平仓扰动上限额
    /// </summary>
    private decimal _MaxLastChangeForClose;
    public decimal MaxLastChangeForClose
    {
        get => _MaxLastChangeForClose;
        set => _MaxLastChangeForClose = value;
    }

    /// <summary>
    /// 订单取消过期长度
    /// </summary>
    private int _CancelExpireLen;
    /// <summary>
    /// An int length with no unit fixed by this class; it starts at 0 and accepts negative values.
    /// </summary>
    public int CancelExpireLen
    {
        get => _CancelExpireLen;
        set => _CancelExpireLen = value;
    }

    /// <summary>
    /// 最后一次状态日志
    /// </summary>
    private string _LastMessage = "";
    public string LastMessage
    {
        get => _LastMessage;
        set => _LastMessage = value;
    }

    /// <summary>
    /// 交易对
    /// </summary>
    private string _InstrumentID = "";
    public string InstrumentID
    {
        get => _InstrumentID;
        set => _InstrumentID = value;
    }

    /// <summary>
    /// 已加仓次数 (状态不大于1时为-1)
    /// </summary>
    private int _HasReinforceTimes;
    /// <summary>
    /// Get and set are not symmetric here: the getter masks the stored count with -1 whenever
    /// Status is 0, 1 or negative, and returns the stored count only when Status is 2 or more.
    /// </summary>
    public int HasReinforceTimes
    {
        // Example: with HasReinforceTimes set to 3 and Status 1, this returns -1; after Status is
        // set to 2 it returns 3. A caller that needs the raw count while Status is low cannot get
        // it through this property.
        get => _Status <= 1 ? -1 : _HasReinforceTimes;
        // Writes the field even while the getter is masking it, so a count assigned at Status 1
        // becomes visible later without being written again.
        set => _HasReinforceTimes = value;
    }

    /// <summary>
    /// 停止开仓
    /// </summary>
    private int _StopOpen;
    public int StopOpen
    {
        get => _StopOpen;
        set => _StopOpen = value;
    }

    /// <summary>
    /// 交割前切换合约
    /// </summary>
    private int _SwitchInstrumentBeforeDelivery;
    public int SwitchInstrumentBeforeDelivery
    {
        get => _SwitchInstrumentBeforeDelivery;
        set => _SwitchInstrumentBeforeDelivery = value;
    }

    /// <summary>
    /// 换期类型
    /// </summary>
    private int _SwitchInstrumentType;
    public int SwitchInstrumentType
    {
        get => _SwitchInstrumentType;
        set => _SwitchInstrumentType = value;
    }

    /// <summary>
    /// 标记移仓
    /// </summary>
    private int _MarkToMovePosition;
    /// <summary>
    /// The move-position group (this flag, target code, moved amounts and record GID) is stored
    /// field by field, with no check that the group is consistent.
    /// </summary>
    public int MarkToMovePosition
    {
        get => _MarkToMovePosition;
        set => _MarkToMovePosition = value;
    }

    /// <summary>
    /// 移仓目标合约代码
    /// </summary>
    private string _MoveTargetInstrumentCode = "";
    public string MoveTargetInstrumentCode
    {
        get => _MoveTargetInstrumentCode;
        set => _MoveTargetInstrumentCode = value;
    }

    /// <summary>
    /// 已平数量
    /// </summary>
    private decimal _MovedCloseAmt;
    /// <summary>
    /// Closed and opened move amounts are independent decimals; nothing requires MovedOpenAmt to
    /// match MovedCloseAmt.
    /// </summary>
    public decimal MovedCloseAmt
    {
        get => _MovedCloseAmt;
        set => _MovedCloseAmt = value;
    }

    /// <summary>
    /// 已开数量
    /// </summary>
    private decimal _MovedOpenAmt;
    public decimal MovedOpenAmt
    {
        get => _MovedOpenAmt;
        set => _MovedOpenAmt = value;
    }

    /// <summary>
    /// 移仓记录GID
    /// </summary>
    private string _MovePositionRecordGID = "";
    public string MovePositionRecordGID
    {
        get => _MovePositionRecordGID;
        set => _MovePositionRecordGID = value;
    }

    /// <summary>
    /// 回撤额度
    /// </summary>
    private decimal _DropAmt;
    public decimal DropAmt
    {
        get => _DropAmt;
        set => _DropAmt = value;
    }

    /// <summary>
    /// 开仓方向
    /// </summary>
    private int _OpenDirect;
    /// <summary>
    /// Shares the summary text of OpenType but keeps its own value, so the two can disagree.
    /// </summary>
    public int OpenDirect
    {
        get => _OpenDirect;
        set => _OpenDirect = value;
    }

    /// <summary>
    /// 指标GID
    /// </summary>
    private string _IndicatorGID = "";
    public string IndicatorGID
    {
        get => _IndicatorGID;
        set => _IndicatorGID = value;
    }

    /// <summary>
    /// 抢单开仓
    /// </summary>
    private int _EnablePreOpen;
    /// <summary>
    /// The open-side and close-side pre-order switches, EnablePreOpen and EnablePreClose, are
    /// separate ints with no mutual exclusion.
    /// </summary>
    public int EnablePreOpen
    {
        get => _EnablePreOpen;
        set => _EnablePreOpen = value;
    }

    /// <summary>
    /// 开仓扰动额
    /// </summary>
    private decimal _PreOpenPriceDiff;
    /// <summary>
    /// Shares its summary with LastChangeForOpen but is a separate field, so assigning one leaves
    /// the other unchanged.
    /// </summary>
    public decimal PreOpenPriceDiff
    {
        get => _PreOpenPriceDiff;
        set => _PreOpenPriceDiff = value;
    }

    /// <summary>
    /// 抢单平仓
    /// </summary>
    private int _EnablePreClose;
    public int EnablePreClose
    {
        get => _EnablePreClose;
        set => _EnablePreClose = value;
    }

    /// <summary>
    /// 平仓扰动额
    /// </summary>
    private decimal _PreClosePriceDiff;
    public decimal PreClosePriceDiff
    {
        get => _PreClosePriceDiff;
        set => _PreClosePriceDiff = value;
    }

    /// <summary>
    /// 开仓预挂单信息
    /// </summary>
    public FuturePreOrderInfo? _PreOpenInfo;
    /// <summary>
    /// The backing field _PreOpenInfo is declared public, so code can read or write it directly or
    /// through this property; both reach the same storage. It starts as null, so readers must check
    /// before use.
    /// </summary>
    public FuturePreOrderInfo? PreOpenInfo
    {
        get => _PreOpenInfo;
        set => _PreOpenInfo = value;
    }

    /// <summary>
    /// 抢单平仓持仓数量
    /// </summary>
    private decimal _PreClosePositionAmt;
    public decimal PreClosePositionAmt
    {
        get => _PreClosePositionAmt;
        set => _PreClosePositionAmt = value;
    }

    /// <summary>
    /// 抢单平仓预挂单信息
    /// </summary>
    private FuturePreOrderInfo? _PreCloseInfo;
    /// <summary>
    /// Nullable and null until assigned, like PreOpenInfo, but its backing field is private, so
    /// this property is the only way in.
    /// </summary>
    public FuturePreOrderInfo? PreCloseInfo
    {
        get => _PreCloseInfo;
        set => _PreCloseInfo = value;
    }

    /// <summary>
    /// 禁止开仓截止时间
    /// </summary>
    private DateTime _ForbiddenEndTime;
    /// <summary>
    /// Starts at DateTime.MinValue, so an unset end time sorts before any real moment.
    /// </summary>
    public DateTime ForbiddenEndTime
    {
        get => _ForbiddenEndTime;
        set => _ForbiddenEndTime = value;
    }

    /// <summary>
    /// 亏损后停止策略
    /// </summary>
    private int _StopLoopAfterLoss;
    public int StopLoopAfterLoss
    {
        get => _StopLoopAfterLoss;
        set => _StopLoopAfterLoss = value;
    }

    /// <summary>
    /// 动态时长启用
    /// </summary>
    private int _DynamicTimeEnable;
    public int DynamicTimeEnable
    {
        get => _DynamicTimeEnable;
        set => _DynamicTimeEnable = value;
    }

    /// <summary>
    /// 吃单开启
    /// </summary>
    private int _MarketOrderEnabled;
    public int MarketOrderEnabled
    {
        get => _MarketOrderEnabled;
        set => _MarketOrderEnabled = value;
    }

    /// <summary>
    /// 亏损后停止加仓时间
    /// </summary>
    private int _StopOpenTimeAfterLoss;
    public int StopOpenTimeAfterLoss
    {
        get => _StopOpenTimeAfterLoss;
        set => _StopOpenTimeAfterLoss = value;
    }

    /// <summary>
    /// 平仓时持仓同步 (默认1)
    /// </summary>
    private int _ClosePositionSync = 1;
    /// <summary>
    /// Initialised to 1, unlike the other int switches here, which start at 0.
    /// </summary>
    public int ClosePositionSync
    {
        get => _ClosePositionSync;
        set => _ClosePositionSync = value;
    }

    /// <summary>
    /// 最后一次重写持仓本地时间
    /// </summary>
    private long _LastRewritePositionTime;
    /// <summary>
    /// Kept as a long rather than a DateTime, so it can only be compared with values in the same
    /// encoding; it starts at 0.
    /// </summary>
    public long LastRewritePositionTime
    {
        get => _LastRewritePositionTime;
        set => _LastRewritePositionTime = value;
    }

    /// <summary>
    /// 盈利结算模式
    /// </summary>
    private int _ProfitSettleType;
    public int ProfitSettleType
    {
        get => _ProfitSettleType;
        set => _ProfitSettleType = value;
    }

    /// <summary>
    /// 限制指标GID
    /// </summary>
    private string _ConstraintIndicatorGID = "";
    public string ConstraintIndicatorGID
    {
        get => _ConstraintIndicatorGID;
        set => _ConstraintIndicatorGID = value;
    }

    /// <summary>
    /// 指标浮动比
    /// </summary>
    private decimal _IndicatorFloatRate;
    /// <summary>
    /// Decimal ratio starting at 0 with no bounds; negative ratios are accepted.
    /// </summary>
    public decimal IndicatorFloatRate
    {
        get => _IndicatorFloatRate;
        set => _IndicatorFloatRate = value;
    }

    /// <summary>
    /// 标记指标回撤
    /// </summary>
    private int _MarkToDrop;
    /// <summary>
    /// MarkToDrop and MarkToDropOrderType are set separately; the order type is stored even when
    /// the mark is 0.
    /// </summary>
    public int MarkToDrop
    {
        get => _MarkToDrop;
        set => _MarkToDrop = value;
    }
    /// <summary>
    /// 标记回撤下单类型
    /// </summary>
    private int _MarkToDropOrderType;
    public int MarkToDropOrderType
    {
        get => _MarkToDropOrderType;
        set => _MarkToDropOrderType = value;
    }

    /// <summary>
    /// 持仓时长选项
    /// </summary>
    private int _HoldTimeOption;
    public int HoldTimeOption
    {
        get => _HoldTimeOption;
        set => _HoldTimeOption = value;
    }

    /// <summary>
    /// 持仓时间限制
    /// </summary>
    private int _HoldTimeLimit;
    /// <summary>
    /// Time and amount hold limits (HoldTimeLimit and HoldAmtLimit) are independent of
    /// HoldTimeOption; each is stored whatever the option value.
    /// </summary>
    public int HoldTimeLimit
    {
        get => _HoldTimeLimit;
        set => _HoldTimeLimit = value;
    }

    /// <summary>
    /// 持仓金额限制
    /// </summary>
    private decimal _HoldAmtLimit;
    public decimal HoldAmtLimit
    {
        get => _HoldAmtLimit;
        set => _HoldAmtLimit = value;
    }

    /// <summary>
    /// 盘口限价选项
    /// </summary>
    private int _LimitDepthOption;
    public int LimitDepthOption
    {
        get => _LimitDepthOption;
        set => _LimitDepthOption = value;
    }

    /// <summary>
    /// 限价选项
    /// </summary>
    private int _LimitPriceOption;
    public int LimitPriceOption
    {
        get => _LimitPriceOption;
        set => _LimitPriceOption = value;
    }

    /// <summary>
    /// 平仓指标GID
    /// </summary>
    private string _CloseIndicatorGID = "";
    public string CloseIndicatorGID
    {
        get => _CloseIndicatorGID;
        set => _CloseIndicatorGID = value;
    }

    /// <summary>
    /// 平仓选项
    /// </summary>
    private int _CloseOption;
    public int CloseOption
    {
        get => _CloseOption;
        set => _CloseOption = value;
    }

    /// <summary>
    /// 取消过期预留档口
    /// </summary>
    private int _CancelExpireKeepDepth;
    /// <summary>
    /// An int depth starting at 0; no link to CancelExpireLen is enforced.
    /// </summary>
    public int CancelExpireKeepDepth
    {
        get => _CancelExpireKeepDepth;
        set => _CancelExpireKeepDepth = value;
    }

    /// <summary>
    /// 开仓起始价
    /// </summary>
    private decimal _OpenStartPrice;
    /// <summary>
    /// No ordering check between start and end price, so a start of 100 with an end of 90 is stored
    /// as given.
    /// </summary>
    public decimal OpenStartPrice
    {
        get => _OpenStartPrice;
        set => _OpenStartPrice = value;
    }

    /// <summary>
    /// 开仓终止价
    /// </summary>
    private decimal _OpenEndPrice;
    public decimal OpenEndPrice
    {
        get => _OpenEndPrice;
        set => _OpenEndPrice = value;
    }

    /// <summary>
    /// Auto-property with an initializer instead of an explicit backing field, but it gets and sets
    /// the same way as its neighbours.
    /// </summary>
    public string FeeSolutionGID { get; set; } = "";

    /// <summary>
    /// 回撤指标GID
    /// </summary>
    private string _DropIndicatorGID = "";
    public string DropIndicatorGID
    {
        get => _DropIndicatorGID;
        set => _DropIndicatorGID = value;
    }

    /// <summary>
    /// 回撤选项
    /// </summary>
    private int _DropOption;
    public int DropOption
    {
        get => _DropOption;
        set => _DropOption = value;
    }

    /// <summary>
    /// 满仓止损回撤优先
    /// </summary>
    private int _FullPositionDropFirst;
    /// <summary>
    /// Two priority flags, FullPositionDropFirst and MarkToDropFirst, can both be nonzero at once;
    /// this class does not choose between them.
    /// </summary>
    public int FullPositionDropFirst
    {
        get => _FullPositionDropFirst;
        set => _FullPositionDropFirst = value;
    }

    /// <summary>
    /// 持续点位回撤优先
    /// </summary>
    private int _MarkToDropFirst;
    public int MarkToDropFirst
    {
        get => _MarkToDropFirst;
        set => _MarkToDropFirst = value;
    }

    /// <summary>
    /// 回撤首仓GID
    /// </summary>
    private string _FirstToDropPositionGID = "";
    public string FirstToDropPositionGID
    {
        get => _FirstToDropPositionGID;
        set => _FirstToDropPositionGID = value;
    }

    /// <summary>
    /// 显示标签
    /// </summary>
    private string _SortName = "";
    public string SortName
    {
        get => _SortName;
        set => _SortName = value;
    }

    /// <summary>
    /// 首仓回撤百分比
    /// </summary>
    private decimal _FirstPositionDropPercent;
    /// <summary>
    /// Decimal percent starting at 0 and stored without bounds, alongside the amount-based
    /// AbsLossDrop below.
    /// </summary>
    public decimal FirstPositionDropPercent
    {
        get => _FirstPositionDropPercent;
        set => _FirstPositionDropPercent = value;
    }

    /// <summary>
    /// 绝对亏损回撤金额
    /// </summary>
    private decimal _AbsLossDrop;
    public decimal AbsLossDrop
    {
        get => _AbsLossDrop;
        set => _AbsLossDrop = value;
    }

    /// <summary>
    /// 最后一次订单
    /// </summary>
    private OrderRecordInfo? _LastOrder;
    /// <summary>
    /// Nullable reference that stays null until an order record is assigned; readers must check
    /// before use.
    /// </summary>
    public OrderRecordInfo? LastOrder
    {
        get => _LastOrder;
        set => _LastOrder = value;
    }

    /// <summary>
    /// 是否暂停
    /// </summary>
    private int _Suspended;
    /// <summary>
    /// Stored as an int, not a bool, so values other than 0 and 1 are kept as given.
    /// </summary>
    public int Suspended
    {
        get => _Suspended;
        set => _Suspended = value;
    }

    /// <summary>
    /// 协调者GID
    /// </summary>
    private string _CoordinatorGID = "";
    /// <summary>
    /// Coordinator GID and name are separate strings, so renaming one does not update the other.
    /// </summary>
    public string CoordinatorGID
    {
        get => _CoordinatorGID;
        set => _CoordinatorGID = value;
    }

    /// <summary>
    /// 协调者名称
    /// </summary>
    private string _CoordinatorName = "";
    public string CoordinatorName
    {
        get => _CoordinatorName;
        set => _CoordinatorName = value;
    }

    /// <summary>
    /// 创建时间
    /// </summary>
    private DateTime _CreateTime;
    /// <summary>
    /// Starts at DateTime.MinValue; nothing here stamps the time on construction, so it must be
    /// assigned explicitly.
    /// </summary>
    public DateTime CreateTime
    {
        get => _CreateTime;
        set => _CreateTime = value;
    }
}
