/*
 * Copies strategy settings from a template onto a rule, one property assignment at a time, in a
 * futures variant and a spot variant. Each method overwrites only the properties it names and
 * leaves every other member of the rule as it was. Neither method returns anything, validates
 * values or checks for null, so a null rule or template throws NullReferenceException at the first
 * assignment. Values are read through the template's getters, so any substitution a getter makes,
 * such as SpotTemplate's CancelExpireLen fallback, is what the rule stores.
 */
using CaltaZa.DTO;

namespace CaltaZa.DataProcess
{
    public class RuleUtils
    {
        /// <summary>
        /// Besides the settings it shares with the spot variant, this copies futures-only settings:
        /// StopOpen, the pre-open and pre-close settings, ClosePositionSync,
        /// FirstPositionDropPercent, LeverageType and the two instrument-switch settings. It does
        /// not copy AutoBackupTime, which the spot variant does.
        /// </summary>
        public static void CopyFutureRuleFromTemplate(
            FutureRule rule,
            FutureTemplate template)
        {
            rule.OpenTimeLimit = template.OpenTimeLimit;
            rule.OpenPercentLimit = template.OpenPercentLimit;
            rule.OpenPercentBack = template.OpenPercentBack;

            rule.ClosePercentLimit = template.ClosePercentLimit;
            rule.ClosePercentBack = template.ClosePercentBack;

            rule.DropPercent = template.DropPercent;
            rule.LoopStop = template.LoopStop;
            rule.ReinforceRate = template.ReinforceRate;
            rule.ReinforcePercent = template.ReinforcePercent;
            rule.ReinforcePercentBack = template.ReinforcePercentBack;
            rule.ReinforceType = template.ReinforceType;
            rule.ReinforceFeeType = template.ReinforceFeeType;
            rule.CancelExpireLen = template.CancelExpireLen;

            // The list reference read from the template is assigned as-is; no new list is built
            // here.
            rule.ReinforceConfig = template.ReinforceConfig;
            rule.AmendPercentBack = template.AmendPercentBack;

            rule.StopOpen = template.StopOpen;

            rule.DropAmt = template.DropAmt;
            rule.OpenDirect = template.OpenDirect;
            rule.EnablePreOpen = template.EnablePreOpen;
            rule.PreOpenPriceDiff = template.PreOpenPriceDiff;
            rule.EnablePreClose = template.EnablePreClose;
            rule.PreClosePriceDiff = template.PreClosePriceDiff;
            rule.PreClosePositionAmt = template.PreClosePositionAmt;
            rule.StopLoopAfterLoss = template.StopLoopAfterLoss;
            rule.DynamicTimeEnable = template.DynamicTimeEnable;
            rule.MarketOrderEnabled = template.MarketOrderEnabled;
            rule.StopOpenTimeAfterLoss = template.StopOpenTimeAfterLoss;
            rule.IndicatorGID = template.IndicatorGID;
            rule.ResistanceConfig = template.ResistanceConfig;
            rule.ClosePositionSync = template.ClosePositionSync;

            rule.ProfitSettleType = template.ProfitSettleType;
            rule.ConstraintIndicatorGID = template.ConstraintIndicatorGID;
            rule.IndicatorFloatRate = template.IndicatorFloatRate;
            rule.HoldTimeOption = template.HoldTimeOption;
            rule.HoldTimeLimit = template.HoldTimeLimit;
            rule.HoldAmtLimit = template.HoldAmtLimit;
            rule.LimitDepthOption = template.LimitDepthOption;
            rule.LimitPriceOption = template.LimitPriceOption;
            rule.CloseIndicatorGID = template.CloseIndicatorGID;
            rule.CloseOption = template.CloseOption;
            rule.CancelExpireKeepDepth = template.CancelExpireKeepDepth;
            rule.FeeSolutionGID = template.FeeSolutionGID;
            rule.DropOption = template.DropOption;
            rule.DropIndicatorGID = template.DropIndicatorGID;
            rule.MaxClosePercentLimit = template.MaxClosePercentLimit;
            rule.MaxClosePercentBack = template.MaxClosePercentBack;
            rule.FullPositionDropFirst = template.FullPositionDropFirst;
            rule.MinClosePercentLimit = template.MinClosePercentLimit;
            rule.FirstPositionDropPercent = template.FirstPositionDropPercent;

            rule.AbsLossDrop = template.AbsLossDrop;

            rule.OpenAmt = template.OpenAmt;
            rule.MaxReinforceAmount = template.MaxReinforceAmount;
            rule.LeverageType = template.LeverageType;
            rule.SwitchInstrumentBeforeDelivery = template.SwitchInstrumentBeforeDelivery;
            rule.SwitchInstrumentType = template.SwitchInstrumentType;
        }

        /// <summary>
        /// Transfers every settable SpotTemplate property except GID, TemplateName, CoinsName,
        /// OpenType, AbnormalRange, AbnormalAmplitude and CreateTime, which keep the rule's
        /// existing values.
        /// </summary>
        public static void CopySpotRuleFromTemplate(
            SpotRule rule,
            SpotTemplate template)
        {
            rule.OpenTimeLimit = template.OpenTimeLimit;
            rule.OpenPercentLimit = template.OpenPercentLimit;
            rule.OpenPercentBack = template.OpenPercentBack;

            rule.ClosePercentLimit = template.ClosePercentLimit;
            rule.ClosePercentBack = template.ClosePercentBack;

            rule.DropPercent = template.DropPercent;
            rule.LoopStop = template.LoopStop;
            rule.ReinforceRate = template.ReinforceRate;
            rule.ReinforcePercent = template.ReinforcePercent;
            rule.ReinforcePercentBack = template.ReinforcePercentBack;
            rule.ReinforceType = template.ReinforceType;
            rule.ReinforceFeeType = template.ReinforceFeeType;
            // ReinforceConfig and ResistanceConfig pass the template's own list objects; no new
            // list is built here.
            rule.ReinforceConfig = template.ReinforceConfig;
            rule.ResistanceConfig = template.ResistanceConfig;
            // Reads through the getter, so a template whose stored CancelExpireLen is 0 gives the
            // rule 10.
            rule.CancelExpireLen = template.CancelExpireLen;

            rule.AmendPercentBack = template.AmendPercentBack;

            rule.DropAmt = template.DropAmt;
            rule.OpenDirect = template.OpenDirect;
            rule.StopLoopAfterLoss = template.StopLoopAfterLoss;
            rule.DynamicTimeEnable = template.DynamicTimeEnable;
            rule.MarketOrderEnabled = template.MarketOrderEnabled;
            rule.StopOpenTimeAfterLoss = template.StopOpenTimeAfterLoss;
            // Reads as "" unless the template's OpenDirect is 2 or more, so OpenDirect 1 with a
            // stored ID sends "". The getter checks the template's own field, so copying
            // OpenDirect first has no bearing on the result.
            rule.IndicatorGID = template.IndicatorGID;

            rule.ProfitSettleType = template.ProfitSettleType;
            rule.ConstraintIndicatorGID = template.ConstraintIndicatorGID;
            rule.IndicatorFloatRate = template.IndicatorFloatRate;
            rule.HoldTimeOption = template.HoldTimeOption;
            rule.HoldTimeLimit = template.HoldTimeLimit;
            rule.HoldAmtLimit = template.HoldAmtLimit;
            rule.LimitDepthOption = template.LimitDepthOption;
            rule.LimitPriceOption = template.LimitPriceOption;
            // Blank unless the template's CloseOption is positive; DropIndicatorGID below is gated
            // the same way by DropOption.
            rule.CloseIndicatorGID = template.CloseIndicatorGID;
            rule.CloseOption = template.CloseOption;
            rule.CancelExpireKeepDepth = template.CancelExpireKeepDepth;
            rule.FeeSolutionGID = template.FeeSolutionGID;
            rule.DropOption = template.DropOption;
            rule.DropIndicatorGID = template.DropIndicatorGID;
            rule.MaxClosePercentLimit = template.MaxClosePercentLimit;
            rule.MaxClosePercentBack = template.MaxClosePercentBack;
            rule.FullPositionDropFirst = template.FullPositionDropFirst;
            rule.MinClosePercentLimit = template.MinClosePercentLimit;

            rule.AutoBackupTime = template.AutoBackupTime;
            rule.AbsLossDrop = template.AbsLossDrop;

            rule.OpenAmt = template.OpenAmt;
            rule.MaxReinforceAmount = template.MaxReinforceAmount;
        }
    }
}
