using CaltaZa.DTO;

namespace CaltaZa.DataProcess
{
    public class RuleUtils
    {
        /// <summary>
        /// Copies template settings onto a futures rule field by field, overwriting all of them;
        /// identity fields such as GID and name are not touched.
        /// </summary>
        public static void CopyFutureRuleFromTemplate(
            FutureRule sri,
            FutureTemplate sti)
        {
            sri.OpenTimeLimit = sti.OpenTimeLimit;
            sri.OpenPercentLimit = sti.OpenPercentLimit;
            sri.OpenPercentBack = sti.OpenPercentBack;

            sri.ClosePercentLimit = sti.ClosePercentLimit;
            sri.ClosePercentBack = sti.ClosePercentBack;

            sri.DropPercent = sti.DropPercent;
            sri.LoopStop = sti.LoopStop;
            sri.ReinforceRate = sti.ReinforceRate;
            sri.ReinforcePercent = sti.ReinforcePercent;
            sri.ReinforcePercentBack = sti.ReinforcePercentBack;
            sri.ReinforceType = sti.ReinforceType;
            sri.ReinforceFeeType = sti.ReinforceFeeType;
            sri.CancelExpireLen = sti.CancelExpireLen;

            // Assigns the same list instance, not a copy, so later edits through either object
            // also show in the other.
            sri.ReinforceConfig = sti.ReinforceConfig;
            sri.AmendPercentBack = sti.AmendPercentBack;

            sri.StopOpen = sti.StopOpen;

            sri.DropAmt = sti.DropAmt;
            sri.OpenDirect = sti.OpenDirect;
            sri.EnablePreOpen = sti.EnablePreOpen;
            sri.PreOpenPriceDiff = sti.PreOpenPriceDiff;
            sri.EnablePreClose = sti.EnablePreClose;
            sri.PreClosePriceDiff = sti.PreClosePriceDiff;
            sri.PreClosePositionAmt = sti.PreClosePositionAmt;
            sri.StopLoopAfterLoss = sti.StopLoopAfterLoss;
            sri.DynamicTimeEnable = sti.DynamicTimeEnable;
            sri.MarketOrderEnabled = sti.MarketOrderEnabled;
            sri.StopOpenTimeAfterLoss = sti.StopOpenTimeAfterLoss;
            sri.IndicatorGID = sti.IndicatorGID;
            // Shared list reference as well; editing the rule's resistance list also changes the
            // template.
            sri.ResistanceConfig = sti.ResistanceConfig;
            sri.ClosePositionSync = sti.ClosePositionSync;

            sri.ProfitSettleType = sti.ProfitSettleType;
            sri.ConstraintIndicatorGID = sti.ConstraintIndicatorGID;
            sri.IndicatorFloatRate = sti.IndicatorFloatRate;
            sri.HoldTimeOption = sti.HoldTimeOption;
            sri.HoldTimeLimit = sti.HoldTimeLimit;
            sri.HoldAmtLimit = sti.HoldAmtLimit;
            sri.LimitDepthOption = sti.LimitDepthOption;
            sri.LimitPriceOption = sti.LimitPriceOption;
            // The template getters apply their option gates, so a rule whose option is not enabled
            // receives "" even when the template stored a GID.
            sri.CloseIndicatorGID = sti.CloseIndicatorGID;
            sri.CloseOption = sti.CloseOption;
            sri.CancelExpireKeepDepth = sti.CancelExpireKeepDepth;
            sri.FeeSolutionGID = sti.FeeSolutionGID;
            sri.DropOption = sti.DropOption;
            sri.DropIndicatorGID = sti.DropIndicatorGID;
            sri.MaxClosePercentLimit = sti.MaxClosePercentLimit;
            sri.MaxClosePercentBack = sti.MaxClosePercentBack;
            sri.FullPositionDropFirst = sti.FullPositionDropFirst;
            sri.MinClosePercentLimit = sti.MinClosePercentLimit;
            sri.FirstPositionDropPercent = sti.FirstPositionDropPercent;

            sri.AbsLossDrop = sti.AbsLossDrop;

            sri.OpenAmt = sti.OpenAmt;
            sri.MaxReinforceAmount = sti.MaxReinforceAmount;
            sri.LeverageType = sti.LeverageType;
            sri.SwitchInstrumentBeforeDelivery = sti.SwitchInstrumentBeforeDelivery;
            sri.SwitchInstrumentType = sti.SwitchInstrumentType;
        }

        /// <summary>
        /// Copies spot template settings onto a rule field by field; GID, TemplateName, CoinsName,
        /// OpenType and CreateTime are not copied.
        /// </summary>
        public static void CopySpotRuleFromTemplate(
            SpotRule sri,
            SpotTemplate sti)
        {
            sri.OpenTimeLimit = sti.OpenTimeLimit;
            sri.OpenPercentLimit = sti.OpenPercentLimit;
            sri.OpenPercentBack = sti.OpenPercentBack;

            sri.ClosePercentLimit = sti.ClosePercentLimit;
            sri.ClosePercentBack = sti.ClosePercentBack;

            sri.DropPercent = sti.DropPercent;
            sri.LoopStop = sti.LoopStop;
            sri.ReinforceRate = sti.ReinforceRate;
            sri.ReinforcePercent = sti.ReinforcePercent;
            sri.ReinforcePercentBack = sti.ReinforcePercentBack;
            sri.ReinforceType = sti.ReinforceType;
            sri.ReinforceFeeType = sti.ReinforceFeeType;
            // ReinforceConfig and ResistanceConfig are shared list references, not copies;
            // changing a list on the rule also changes the template.
            sri.ReinforceConfig = sti.ReinforceConfig;
            sri.ResistanceConfig = sti.ResistanceConfig;
            // Reads the template getter, so an unset or non-positive length reaches the rule as
            // 10.
            sri.CancelExpireLen = sti.CancelExpireLen;

            sri.AmendPercentBack = sti.AmendPercentBack;

            sri.DropAmt = sti.DropAmt;
            sri.OpenDirect = sti.OpenDirect;
            sri.StopLoopAfterLoss = sti.StopLoopAfterLoss;
            sri.DynamicTimeEnable = sti.DynamicTimeEnable;
            sri.MarketOrderEnabled = sti.MarketOrderEnabled;
            sri.StopOpenTimeAfterLoss = sti.StopOpenTimeAfterLoss;
            // IndicatorGID arrives as "" when the template's OpenDirect is below 2, whatever GID
            // was stored.
            sri.IndicatorGID = sti.IndicatorGID;

            sri.ProfitSettleType = sti.ProfitSettleType;
            sri.ConstraintIndicatorGID = sti.ConstraintIndicatorGID;
            sri.IndicatorFloatRate = sti.IndicatorFloatRate;
            sri.HoldTimeOption = sti.HoldTimeOption;
            sri.HoldTimeLimit = sti.HoldTimeLimit;
            sri.HoldAmtLimit = sti.HoldAmtLimit;
            sri.LimitDepthOption = sti.LimitDepthOption;
            sri.LimitPriceOption = sti.LimitPriceOption;
            // CloseIndicatorGID arrives as "" unless CloseOption is above zero.
            sri.CloseIndicatorGID = sti.CloseIndicatorGID;
            sri.CloseOption = sti.CloseOption;
            sri.CancelExpireKeepDepth = sti.CancelExpireKeepDepth;
            sri.FeeSolutionGID = sti.FeeSolutionGID;
            sri.DropOption = sti.DropOption;
            // DropIndicatorGID arrives as "" unless DropOption is above zero.
            sri.DropIndicatorGID = sti.DropIndicatorGID;
            sri.MaxClosePercentLimit = sti.MaxClosePercentLimit;
            sri.MaxClosePercentBack = sti.MaxClosePercentBack;
            sri.FullPositionDropFirst = sti.FullPositionDropFirst;
            sri.MinClosePercentLimit = sti.MinClosePercentLimit;

            sri.AutoBackupTime = sti.AutoBackupTime;
            sri.AbsLossDrop = sti.AbsLossDrop;

            sri.OpenAmt = sti.OpenAmt;
            sri.MaxReinforceAmount = sti.MaxReinforceAmount;
        }
    }
}
