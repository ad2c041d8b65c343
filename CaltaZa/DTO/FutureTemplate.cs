/*
 * Holds every setting of one futures trading template as a mutable bag of properties with
 * defaults. The class has no methods and never acts on these values. Most properties store and
 * return their private field unchanged. Five derive or gate what they return: LoopStopName builds
 * a label from LoopStop, CancelExpireLen replaces non-positive values with 10, and IndicatorGID,
 * CloseIndicatorGID and DropIndicatorGID read as empty strings unless OpenDirect, CloseOption or
 * DropOption allows them. So a GID can be stored but not seen, and changing one of those options
 * later makes it appear or vanish. Option codes are plain ints, and no setter checks their range.
 */
using System;
using System.Collections.Generic;

namespace CaltaZa.DTO
{
    public class FutureTemplate
    {
        /// <summary>
        /// Starts as an empty string rather than null, as every string field in this class does, so
        /// a new template reads without null checks until a caller assigns null.
        /// </summary>
        private string _GID = "";
        /// <summary>
        /// 唯一ID
        /// </summary>
        public string GID
        {
            get { return _GID; }
            set { _GID = value; }
        }

        private string _TemplateName = "";
        /// <summary>
        /// 模板名称
        /// </summary>
        public string TemplateName
        {
            get { return _TemplateName; }
            set { _TemplateName = value; }
        }

        private string _CoinsName = "";
        /// <summary>
        /// 币种名称
        /// </summary>
        public string CoinsName
        {
            get { return _CoinsName; }
            set { _CoinsName = value; }
        }

        /// <summary>
        /// Defaults to 0. In Indicator, IndicatorTypeName labels 0 as Buy and every other value as
        /// Sell.
        /// </summary>
        private int _OpenType = 0;
        /// <summary>
        /// 开仓类型等同于IndicatorType
        /// </summary>
        public int OpenType
        {
            get { return _OpenType; }
            set { _OpenType = value; }
        }

        /// <summary>
        /// Starts at 10. It is one of only three numeric fields here with a nonzero default; the
        /// other two are ClosePositionSync and ProfitSettleType, both 1.
        /// OrderRecordInfo.LeverageType starts at 0 instead.
        /// </summary>
        private int _LeverageType = 10;
        /// <summary>
        /// 杠杠倍数
        /// </summary>
        public int LeverageType
        {
            get { return _LeverageType; }
            set { _LeverageType = value; }
        }

        /// <summary>
        /// Unlike HoldTimeLimit, which counts seconds, this counts milliseconds, so 30 seconds is
        /// 30000 here but 30 there. Nothing in this class converts between the two.
        /// </summary>
        private int _OpenTimeLimit = 0;
        /// <summary>
        /// 毫秒，开仓时间限制未成交则撤销。
        /// </summary>
        public int OpenTimeLimit
        {
            get { return _OpenTimeLimit; }
            set { _OpenTimeLimit = value; }
        }

        /// <summary>
        /// Every decimal field in this class starts at 0m, and its setter stores negatives or any
        /// scale unchanged. This class applies no range or scale check to any threshold.
        /// </summary>
        private decimal _OpenPercentLimit = 0.0m;
        /// <summary>
        /// 开盘后达到一定利润则不开，默认为零
        /// </summary>
        public decimal OpenPercentLimit
        {
            get { return _OpenPercentLimit; }
            set { _OpenPercentLimit = value; }
        }

        private decimal _OpenPercentBack = 0.0m;
        /// <summary>
        /// 回头修改，默认0
        /// </summary>
        public decimal OpenPercentBack
        {
            get { return _OpenPercentBack; }
            set { _OpenPercentBack = value; }
        }

        private decimal _ClosePercentLimit = 0.0m;
        /// <summary>
        /// 止盈线，默认不开启，历史买单平均价达到此值则所有仓位平仓。
        /// </summary>
        public decimal ClosePercentLimit
        {
            get { return _ClosePercentLimit; }
            set { _ClosePercentLimit = value; }
        }

        private decimal _ClosePercentBack = 0.0m;
        /// <summary>
        ///回头修改，止盈线触发后，所有历史买单平均价以此为base继续下跌百分之此值时则止盈所有仓位
        /// </summary>
        public decimal ClosePercentBack
        {
            get { return _ClosePercentBack; }
            set { _ClosePercentBack = value; }
        }

        /// <summary>
        /// MinClosePercentLimit, MaxClosePercentLimit and MaxClosePercentBack are independent
        /// fields. No property derives one from another or checks that the Min value is below the
        /// Max value.
        /// </summary>
        private decimal _MinClosePercentLimit = 0.0m;
        /// <summary>
        /// 保险止盈动态线,默认不开启
        /// </summary>
        public decimal MinClosePercentLimit
        {
            get { return _MinClosePercentLimit; }
            set { _MinClosePercentLimit = value; }
        }

        private decimal _MaxClosePercentLimit = 0.0m;
        /// <summary>
        /// 保险止盈动态线触发后的最大收益
        /// </summary>
        public decimal MaxClosePercentLimit
        {
            get { return _MaxClosePercentLimit; }
            set { _MaxClosePercentLimit = value; }
        }

        private decimal _MaxClosePercentBack = 0.0m;
        /// <summary>
        /// 保险止盈动态线，当利润超过此值时止盈，不等第一次触发单
        /// </summary>
        public decimal MaxClosePercentBack
        {
            get { return _MaxClosePercentBack; }
            set { _MaxClosePercentBack = value; }
        }

        private decimal _OpenAmt = 0.0m;
        /// <summary>
        /// 单次开仓金额大小
        /// </summary>
        public decimal OpenAmt
        {
            get { return _OpenAmt; }
            set { _OpenAmt = value; }
        }

        /// <summary>
        /// Expressed as a ratio to OpenAmt. For example, with OpenAmt 100 and up to 500 of total
        /// reinforcement allowed, this would be 5.
        /// </summary>
        private decimal _MaxReinforceAmount = 0.0m;
        /// <summary>
        /// 最大补仓倍数，补仓总金额/单次开仓金额
        /// </summary>
        public decimal MaxReinforceAmount
        {
            get { return _MaxReinforceAmount; }
            set { _MaxReinforceAmount = value; }
        }

        /// <summary>
        /// The setter does not enforce the below-10 bound its summary gives, so 10, 50 or a
        /// negative value is stored as is.
        /// </summary>
        private int _AbnormalRange = 0;
        /// <summary>
        /// 异动取多少支K线中（小于10）
        /// </summary>
        public int AbnormalRange
        {
            get { return _AbnormalRange; }
            set { _AbnormalRange = value; }
        }

        private decimal _AbnormalAmplitude = 0.0m;
        /// <summary>
        /// 异动跌幅超过多少百分比则暂停开仓
        /// </summary>
        public decimal AbnormalAmplitude
        {
            get { return _AbnormalAmplitude; }
            set { _AbnormalAmplitude = value; }
        }

        private decimal _DropPercent = 0.0m;
        /// <summary>
        /// 查询缩量配置比率大小，取5微秒数据中跌幅(最小价／最大价)，如果最小包含在最大的前面则在阴线上，反之在阳线上。注：主力K线选择600秒
        /// </summary>
        public decimal DropPercent
        {
            get { return _DropPercent; }
            set { _DropPercent = value; }
        }

        /// <summary>
        /// Defaults to 0, which LoopStopName reports as the unlimited-loop label.
        /// </summary>
        private int _LoopStop = 0;
        /// <summary>
        /// 循环后停止，默认无限循环
        /// </summary>
        public int LoopStop
        {
            get { return _LoopStop; }
            set { _LoopStop = value; }
        }
        /// <summary>
        /// Has no setter, so it cannot be assigned. It is recomputed from _LoopStop on every read,
        /// so it always matches the current LoopStop.
        /// </summary>
        public string LoopStopName
        {
            get
            {
                // Tests only for equality with 0, so LoopStop 1, 5 and -1 all give the
                // stop-after-loop label.
                if (_LoopStop == 0)
                    return "无限循环";
                else
                    return "循环后停止";
            }
        }

        /// <summary>
        /// ReinforceRate, ReinforcePercent and ReinforcePercentBack are single values alongside
        /// ReinforceConfig, whose entries, per its summary, carry the same three quantities by
        /// reinforce count. This class does not choose between them.
        /// </summary>
        private decimal _ReinforceRate = 0.0m;
        /// <summary>
        /// 补仓倍数
        /// </summary>
        public decimal ReinforceRate
        {
            get { return _ReinforceRate; }
            set { _ReinforceRate = value; }
        }

        private decimal _ReinforcePercent = 0.0m;
        /// <summary>
        /// 补仓线
        /// </summary>
        public decimal ReinforcePercent
        {
            get { return _ReinforcePercent; }
            set { _ReinforcePercent = value; }
        }

        private decimal _ReinforcePercentBack = 0.0m;
        /// <summary>
        /// 补仓线触发后，继续下跌的百分比开关。
        /// </summary>
        public decimal ReinforcePercentBack
        {
            get { return _ReinforcePercentBack; }
            set { _ReinforcePercentBack = value; }
        }

        private int _ReinforceType = 0;
        /// <summary>
        /// 破线类型：限价单、市开仓、指标开仓
        /// </summary>
        public int ReinforceType
        {
            get { return _ReinforceType; }
            set { _ReinforceType = value; }
        }

        private int _ReinforceFeeType = 0;
        /// <summary>
        /// 补仓类型: 回吐型，不回吐类型（收益除补仓价）
        /// </summary>
        public int ReinforceFeeType
        {
            get { return _ReinforceFeeType; }
            set { _ReinforceFeeType = value; }
        }

        /// <summary>
        /// Each template starts with its own new empty list, so templates never share one. The
        /// getter returns that same instance, so adding to it changes the template, and the setter
        /// accepts null, after which reads return null.
        /// </summary>
        private List<ReinforceItemInfo> _ReinforceConfig = new List<ReinforceItemInfo>();
        /// <summary>
        /// 补仓配置，当补仓到一定次数后，补仓金额倍数，补仓百分比，继续下跌百分比开关
        /// </summary>
        public List<ReinforceItemInfo> ReinforceConfig
        {
            get { return _ReinforceConfig; }
            set { _ReinforceConfig = value; }
        }

        /// <summary>
        /// Follows the same ownership rules as ReinforceConfig: a fresh list per template, returned
        /// by reference, and replaceable with null.
        /// </summary>
        private List<ResistanceItemInfo> _ResistanceConfig = new List<ResistanceItemInfo>();
        /// <summary>
        /// 压制配置表，当补仓到一定次数后，压制金额倍数，压制百分比，继续下跌百分比开关
        /// </summary>
        public List<ResistanceItemInfo> ResistanceConfig
        {
            get { return _ResistanceConfig; }
            set { _ResistanceConfig = value; }
        }

        private decimal _AmendPercentBack = 0.0m;
        /// <summary>
        /// 订单修订重试百分比，默认不开启修订
        /// </summary>
        public decimal AmendPercentBack
        {
            get { return _AmendPercentBack; }
            set { _AmendPercentBack = value; }
        }

        /// <summary>
        /// Stores whatever is assigned; only the getter applies the fallback.
        /// </summary>
        private int _CancelExpireLen = 0;
        /// <summary>
        /// 毫秒，未设置时为10
        /// </summary>
        public int CancelExpireLen
        {
            // Any stored value of 0 or less reads back as 10. For example, setting -5 or 0 reads
            // 10, while setting 250 reads 250, so a caller cannot read back 0 to learn that
            // nothing was set.
            get { if (_CancelExpireLen <= 0) return 10; else return _CancelExpireLen; }
            set { _CancelExpireLen = value; }
        }

        private int _StopOpen = 0;
        /// <summary>
        /// 停止开仓
        /// </summary>
        public int StopOpen
        {
            get { return _StopOpen; }
            set { _StopOpen = value; }
        }

        /// <summary>
        /// The setter stores any int, not only the 0 and 1 described in the summary.
        /// </summary>
        private int _SwitchInstrumentBeforeDelivery = 0;
        /// <summary>
        /// 期货切换合约，设置为1则会检测交割时间，如果离交割时间过近，则切币。0为禁用开启则是交割前半小时。
        /// </summary>
        public int SwitchInstrumentBeforeDelivery
        {
            get { return _SwitchInstrumentBeforeDelivery; }
            set { _SwitchInstrumentBeforeDelivery = value; }
        }

        private int _SwitchInstrumentType = 0;
        /// <summary>
        /// 废弃
        /// </summary>
        public int SwitchInstrumentType
        {
            get { return _SwitchInstrumentType; }
            set { _SwitchInstrumentType = value; }
        }

        private decimal _DropAmt = 0.0m;
        /// <summary>
        /// 缩量配置数值大小
        /// </summary>
        public decimal DropAmt
        {
            get { return _DropAmt; }
            set { _DropAmt = value; }
        }

        /// <summary>
        /// Defaults to 0. This value gates what the IndicatorGID getter below returns.
        /// </summary>
        private int _OpenDirect = 0;
        /// <summary>
        /// 开仓方向；0-使用主K方向；1-跟随指标方向｜指标指数值大于1则为多单；2-强制开多；3-强制开空；
        /// </summary>
        public int OpenDirect
        {
            get { return _OpenDirect; }
            set { _OpenDirect = value; }
        }

        private string _IndicatorGID = "";
        /// <summary>
        /// 开多空指标唯一ID
        /// </summary>
        public string IndicatorGID
        {
            // Returns an empty string while OpenDirect is 0 or 1, and the stored GID only when
            // OpenDirect is 2 or higher. The setter always stores, so with OpenDirect 0 a saved
            // GID is kept but hidden, and changing OpenDirect to 3 makes it visible again.
            get { if (_OpenDirect < 2) return ""; else return _IndicatorGID; }
            set { _IndicatorGID = value; }
        }

        /// <summary>
        /// EnablePreOpen pairs with PreOpenPriceDiff, and EnablePreClose pairs with
        /// PreClosePriceDiff and PreClosePositionAmt. Unlike the indicator GIDs, these flags gate
        /// no getter, so the diffs and amount are returned even while their flag is 0.
        /// </summary>
        private int _EnablePreOpen = 0;
        /// <summary>
        /// 是否开启预开仓
        /// </summary>
        public int EnablePreOpen
        {
            get { return _EnablePreOpen; }
            set { _EnablePreOpen = value; }
        }

        private decimal _PreOpenPriceDiff = 0.0m;
        /// <summary>
        /// 预开仓价差
        /// </summary>
        public decimal PreOpenPriceDiff
        {
            get { return _PreOpenPriceDiff; }
            set { _PreOpenPriceDiff = value; }
        }

        private int _EnablePreClose = 0;
        /// <summary>
        /// 是否开启预平仓
        /// </summary>
        public int EnablePreClose
        {
            get { return _EnablePreClose; }
            set { _EnablePreClose = value; }
        }

        private decimal _PreClosePriceDiff = 0.0m;
        /// <summary>
        /// 预平仓价差
        /// </summary>
        public decimal PreClosePriceDiff
        {
            get { return _PreClosePriceDiff; }
            set { _PreClosePriceDiff = value; }
        }

        private decimal _PreClosePositionAmt = 0.0m;
        /// <summary>
        /// 预平仓仓位金额
        /// </summary>
        public decimal PreClosePositionAmt
        {
            get { return _PreClosePositionAmt; }
            set { _PreClosePositionAmt = value; }
        }

        private int _StopLoopAfterLoss = 0;
        /// <summary>
        /// 亏损后停止循环
        /// </summary>
        public int StopLoopAfterLoss
        {
            get { return _StopLoopAfterLoss; }
            set { _StopLoopAfterLoss = value; }
        }

        private int _DynamicTimeEnable = 0;
        /// <summary>
        /// 是否开启动态时间
        /// </summary>
        public int DynamicTimeEnable
        {
            get { return _DynamicTimeEnable; }
            set { _DynamicTimeEnable = value; }
        }

        private int _MarketOrderEnabled = 0;
        /// <summary>
        /// 是否启用市价单
        /// </summary>
        public int MarketOrderEnabled
        {
            get { return _MarketOrderEnabled; }
            set { _MarketOrderEnabled = value; }
        }

        private int _StopOpenTimeAfterLoss = 0;
        /// <summary>
        /// 亏损后停止开仓的时间
        /// </summary>
        public int StopOpenTimeAfterLoss
        {
            get { return _StopOpenTimeAfterLoss; }
            set { _StopOpenTimeAfterLoss = value; }
        }

        /// <summary>
        /// Defaults to 1, so a new template has this enabled without being set.
        /// </summary>
        private int _ClosePositionSync = 1;
        /// <summary>
        /// 异常平仓时是否同步下单平掉其它仓位
        /// </summary>
        public int ClosePositionSync
        {
            get { return _ClosePositionSync; }
            set { _ClosePositionSync = value; }
        }

        /// <summary>
        /// Also defaults to 1 rather than 0.
        /// </summary>
        private int _ProfitSettleType = 1;
        /// <summary>
        /// 获利后是否直接划转到资金账户
        /// </summary>
        public int ProfitSettleType
        {
            get { return _ProfitSettleType; }
            set { _ProfitSettleType = value; }
        }

        /// <summary>
        /// Unlike the other three indicator GIDs, this one has no gating getter and is always
        /// returned as stored.
        /// </summary>
        private string _ConstraintIndicatorGID = "";
        /// <summary>
        /// 开仓前对行情的约束指标GID
        /// </summary>
        public string ConstraintIndicatorGID
        {
            get { return _ConstraintIndicatorGID; }
            set { _ConstraintIndicatorGID = value; }
        }

        private decimal _IndicatorFloatRate = 0m;
        /// <summary>
        /// 指数浮动率
        /// </summary>
        public decimal IndicatorFloatRate
        {
            get { return _IndicatorFloatRate; }
            set { _IndicatorFloatRate = value; }
        }

        private int _HoldTimeOption = 0;
        /// <summary>
        /// 持仓时间配置，0-关闭，1-停止开仓，2-不成交则撤单；
        /// </summary>
        public int HoldTimeOption
        {
            get { return _HoldTimeOption; }
            set { _HoldTimeOption = value; }
        }

        private int _HoldTimeLimit = 0;
        /// <summary>
        /// 持仓时间限制（文本），单位秒
        /// </summary>
        public int HoldTimeLimit
        {
            get { return _HoldTimeLimit; }
            set { _HoldTimeLimit = value; }
        }

        private decimal _HoldAmtLimit = 0m;
        /// <summary>
        /// 持仓限制金额，默认关闭，下单时判断总价
        /// </summary>
        public decimal HoldAmtLimit
        {
            get { return _HoldAmtLimit; }
            set { _HoldAmtLimit = value; }
        }

        private int _LimitDepthOption = 0;
        /// <summary>
        /// 淘汰类型，0-关闭，1-限制仓位上限，2-按交易数量9-限制深度上限，3-多空挤压，4-按成本区间
        /// </summary>
        public int LimitDepthOption
        {
            get { return _LimitDepthOption; }
            set { _LimitDepthOption = value; }
        }

        private int _LimitPriceOption = 0;
        /// <summary>
        /// 指定吨位编号
        /// </summary>
        public int LimitPriceOption
        {
            get { return _LimitPriceOption; }
            set { _LimitPriceOption = value; }
        }

        /// <summary>
        /// Declared before _CloseOption, which its getter reads. Field order does not matter here,
        /// because all field initializers run when the object is built, before any getter can run.
        /// </summary>
        private string _CloseIndicatorGID = "";
        /// <summary>
        /// 平多平空指标唯一ID
        /// </summary>
        public string CloseIndicatorGID
        {
            // Hides the stored GID when CloseOption is 0 or any negative value. The threshold
            // differs from IndicatorGID's, which hides below 2, so CloseOption 1 already exposes
            // this GID.
            get { if (_CloseOption <= 0) return ""; else return _CloseIndicatorGID; }
            set { _CloseIndicatorGID = value; }
        }

        private int _CloseOption = 0;
        /// <summary>
        /// 平仓类型，0-关闭，1-指数止盈,2-指数变向止盈，3-指数止损
        /// </summary>
        public int CloseOption
        {
            get { return _CloseOption; }
            set { _CloseOption = value; }
        }

        private int _CancelExpireKeepDepth = 0;
        /// <summary>
        /// 撤单后是否保留吨位
        /// </summary>
        public int CancelExpireKeepDepth
        {
            get { return _CancelExpireKeepDepth; }
            set { _CancelExpireKeepDepth = value; }
        }

        private string _FeeSolutionGID = "";
        /// <summary>
        /// 下单手续费方案GID
        /// </summary>
        public string FeeSolutionGID
        {
            get { return _FeeSolutionGID; }
            set { _FeeSolutionGID = value; }
        }

        private string _DropIndicatorGID = "";
        /// <summary>
        /// 异常缩量指标GID
        /// </summary>
        public string DropIndicatorGID
        {
            // Uses the same rule as CloseIndicatorGID but keyed on DropOption: DropOption 0
            // returns an empty string, and any positive DropOption returns the stored GID.
            get { if (_DropOption <= 0) return ""; else return _DropIndicatorGID; }
            set { _DropIndicatorGID = value; }
        }

        private int _DropOption = 0;
        /// <summary>
        /// 异常缩量选项，0-不处理，1-停止开仓，2-新开仓，3-全平仓,4-先平25%仓位，仓位间隔1分钟，
        /// </summary>
        public int DropOption
        {
            get { return _DropOption; }
            set { _DropOption = value; }
        }

        private int _FullPositionDropFirst = 0;
        /// <summary>
        /// 是否全仓，但是有余盈利的先触发
        /// </summary>
        public int FullPositionDropFirst
        {
            get { return _FullPositionDropFirst; }
            set { _FullPositionDropFirst = value; }
        }

        private decimal _FirstPositionDropPercent = 0m;
        /// <summary>
        /// 分批止损比率
        /// </summary>
        public decimal FirstPositionDropPercent
        {
            get { return _FirstPositionDropPercent; }
            set { _FirstPositionDropPercent = value; }
        }

        private decimal _AbsLossDrop = 0m;
        /// <summary>
        /// 绝对亏损
        /// </summary>
        public decimal AbsLossDrop
        {
            get { return _AbsLossDrop; }
            set { _AbsLossDrop = value; }
        }

        /// <summary>
        /// Stays at default(DateTime), which is DateTime.MinValue, until assigned. OrderRecordInfo,
        /// by contrast, stores its creation time as a long.
        /// </summary>
        private DateTime _CreateTime;
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime
        {
            get { return _CreateTime; }
            set { _CreateTime = value; }
        }
    }
}
