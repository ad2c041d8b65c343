/*
 * Builds the template editing page's whole UI in code with RenderTreeBuilder: a sticky toolbar
 * above a MudForm bound to `model`, whose body is a fixed series of titled sections, each a
 * MudGrid of input cells, followed by tables for the reinforce and resistance rows. Small helpers
 * wrap one MudBlazor component each inside its own render region, so every helper can number its
 * frames from 0 wherever it is called. Inputs read their value from `model` (or
 * `IsSuperReInforce`) and write back through setter lambdas wrapped in EventCallbacks created on
 * this component, so each edit re-renders the page. Conditional fields are therefore re-evaluated
 * after every change. Buttons invoke handlers such as SaveTpl, SelectTemplate and the item
 * dialogs.
 */
#pragma warning disable CS8618, CS8600, CS8602, CS8604

using CaltaZa.Components.CustomComponents;
using CaltaZa.DTO;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace CaltaZa.Components.Pages.contract
{
    public partial class TemplateFutureOp : ProtectedPageBase
    {
        /// <summary>
        /// MudBlazor icon constants hold SVG path strings; they are passed as the StartIcon or Icon
        /// parameter of the buttons below.
        /// </summary>
        private const string BackIcon = Icons.Material.Filled.ArrowBackIos;
        private const string FillIcon = Icons.Material.Filled.FileCopy;
        private const string SaveIcon = Icons.Material.Filled.Save;
        private const string CopyIcon = Icons.Material.Filled.CopyAll;
        private const string EditIcon = Icons.Material.Outlined.Edit;
        private const string DeleteIcon = Icons.Material.Outlined.Delete;

        /// <summary>
        /// Leverage choices offered in the Applicable_Leverage select, in this order; each value
        /// becomes an int option labeled with an X prefix, e.g. 20 is shown as "X20" and stored as
        /// 20.
        /// </summary>
        private static readonly int[] Leverages = { 1, 2, 3, 4, 5, 10, 20, 30, 40, 50, 100 };

        /// <summary>
        /// Sequence numbers here are literals and rise through the method; Blazor's diff matches
        /// frames by them between renders, so they must stay fixed per call site rather than be
        /// computed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<MudAppBar>(1);
            builder.AddComponentParameter(2, "Elevation", 0);
            builder.AddComponentParameter(3, "Color", Color.Transparent);
            builder.AddComponentParameter(4, "Fixed", false);
            // Sticky positioning at the app bar height keeps the toolbar pinned under the main app
            // bar while the form scrolls; the negative top margin cancels the container's vertical
            // spacing (16px if the variable is unset) so the bar sits flush.
            builder.AddComponentParameter(5, "Style", "position: sticky; top: var(--mud-appbar-height); z-index: 1000; margin-top: calc(-1 * var(--mud-container-spacing-vertical-1, 16px));");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildToolbar);
            builder.CloseComponent();
            builder.OpenComponent<MudForm>(7);
            // MudForm runs the Required rules of the fields nested inside it; `model` is the same
            // object every field reads and writes.
            builder.AddComponentParameter(8, "Model", model);
            builder.AddComponentParameter(9, "Style", "margin:10px;");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)BuildFormContent);
            // The captured reference is assigned only once the form has rendered, so `form` is
            // still unset while the first render is being built and can be used only after it.
            builder.AddComponentReferenceCapture(11, value => form = (MudForm)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Back button sits at the left, the ActionName title is centered between two spacers, and
        /// Fill and Save sit at the right.
        /// </summary>
        private void BuildToolbar(RenderTreeBuilder builder)
        {
            // Passing null as the variant omits the parameter, so the Back button keeps
            // MudButton's default look while Fill and Save are outlined.
            ToolbarButton(builder, 0, BackIcon, null, () => GoBackAsync(), L["Back"]);
            builder.OpenComponent<MudSpacer>(1);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(2);
            builder.AddComponentParameter(3, "Typo", Typo.h6);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(b => b.AddContent(0, ActionName)));
            builder.CloseComponent();
            builder.OpenComponent<MudSpacer>(5);
            builder.CloseComponent();
            ToolbarButton(builder, 6, FillIcon, Variant.Outlined, () => SelectTemplate(), L["Fill"]);
            // A non-breaking space in markup keeps a small gap between the two outlined buttons.
            builder.AddMarkupContent(7, " &nbsp; ");
            // SaveTpl is passed as a method group, so it must match Func<Task>, like the wrapped
            // lambdas beside it.
            ToolbarButton(builder, 8, SaveIcon, Variant.Outlined, SaveTpl, L["Save"]);
        }

        /// <summary>
        /// Section titles take even sequence numbers and their grids the following odd ones; the
        /// advanced-entry pair (14, 15) keeps its numbers even when it is skipped, so the frames
        /// after it still diff correctly.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            Section(builder, 0, L["Basic_Settings"]);
            Grid(builder, 1, BuildBasicSettings);
            Section(builder, 2, L["Entry_Strategy"]);
            Grid(builder, 3, BuildEntryStrategy);
            Section(builder, 4, L["Close_Strategy"]);
            Grid(builder, 5, BuildCloseStrategy);
            Section(builder, 6, L["Risk_Control_And_Stop_Loss"]);
            Grid(builder, 7, BuildRiskControl);
            Section(builder, 8, L["Additional_Settings"]);
            Grid(builder, 9, BuildAdditionalSettings);
            Section(builder, 10, L["Delivery_Settings"]);
            Grid(builder, 11, BuildDeliverySettings);
            Section(builder, 12, L["Additional_Entry_Settings"]);
            Grid(builder, 13, BuildAdditionalEntrySettings);
            // The Additional_Entry_Type select offers only 0 and 1, so either this table (1) or
            // the regular reinforce fields in BuildAdditionalEntrySettings (0) are shown.
            if (IsSuperReInforce == 1)
            {
                Section(builder, 14, L["Advanced_Entry"]);
                BuildReinforceTable(builder, 15);
            }
            Section(builder, 16, L["Tiered_TP_Config"]);
            BuildResistanceTable(builder, 17);
        }

        private void BuildBasicSettings(RenderTreeBuilder builder)
        {
            Cell(builder, 0, b => TextField(b, 0, L["Template_Name"], L["Please_enter_template_name"], model.TemplateName, v => model.TemplateName = v));
            Cell(builder, 1, b => TextField(b, 0, L["Target_Currency"], L["Please_fill_in_the_applicable_currency"], model.CoinsName, v => model.CoinsName = v));
            // Pair places both selects side by side inside one responsive cell, each taking half
            // its width.
            Pair(builder, 2,
                b => SelectField(b, 0, L["Position_Direction"], true, model.OpenType, v => model.OpenType = v, o =>
                {
                    Option(o, 0, 0, L["Long"]);
                    Option(o, 1, 1, L["Short"]);
                }),
                b => SelectField(b, 0, L["Applicable_Leverage"], true, model.LeverageType, v => model.LeverageType = v, o =>
                {
                    foreach (var leverage in Leverages)
                    {
                        // Every option produced by the loop shares sequence 0, as Razor loops do;
                        // the diff matches them by position.
                        Option(o, 0, leverage, "X" + leverage);
                    }
                }));
        }

        private void BuildEntryStrategy(RenderTreeBuilder builder)
        {
            // T is inferred as int from the step and value, so the boxed minimum 1 is also an int
            // and the field accepts whole seconds from 1 upward.
            Cell(builder, 0, b => NumberField(b, 0, $"{L["Monitoring_Duration"]}(s)", L["This_field_is_required"], 1, null, 1, false, model.OpenTimeLimit, v => model.OpenTimeLimit = v));
            // The indicator select is added only when OpenDirect is 2 (Technical_Indicators);
            // choosing that option re-renders the page and the indicator field then appears beside
            // the method select.
            ChoiceWithIndicator(builder, 1, model.OpenDirect == 2,
                b => SelectField(b, 0, L["Entry_Method"], true, model.OpenDirect, v => model.OpenDirect = v, o =>
                {
                    Option(o, 0, 0, L["Rebound"]);
                    Option(o, 1, 1, L["Trend"]);
                    Option(o, 2, 2, L["Technical_Indicators"]);
                }),
                L["Entry_Technical_Indicators"], model.IndicatorGID, v => model.IndicatorGID = v);
            // A step of 0.0001m lets percentages be entered to four decimal places, with 0 as the
            // lowest value.
            Pair(builder, 2,
                b => NumberField(b, 0, $"{L["Entry_Change"]}(%)", L["This_field_is_required"], 0m, null, 0.0001m, false, model.OpenPercentLimit, v => model.OpenPercentLimit = v),
                b => NumberField(b, 0, $"{L["Callback"]}(%)", L["This_field_is_required"], 0m, null, 0.0001m, false, model.OpenPercentBack, v => model.OpenPercentBack = v));
            // Amount fields use an eight-decimal step, e.g. 0.00000001 is the smallest increment
            // above 0.
            Pair(builder, 3,
                b => NumberField(b, 0, L["Initial_Entry_Amount"], L["This_field_is_required"], 0m, null, 0.00000001m, false, model.OpenAmt, v => model.OpenAmt = v),
                b => NumberField(b, 0, L["Max_Position_Amount"], L["This_field_is_required"], 0m, null, 0.00000001m, false, model.MaxReinforceAmount, v => model.MaxReinforceAmount = v));
            // AbnormalRange values are minutes, and only the labels switch to hours: 60 is shown
            // as 1 hour and 2880 as 48 hours, while 0 is the Disabled choice.
            Pair(builder, 4,
                b => SelectField(b, 0, L["AbnormalRange"], true, model.AbnormalRange, v => model.AbnormalRange = v, o =>
                {
                    Option(o, 0, 0, L["Disabled"]);
                    // The localizer formats its argument into the label, so "minute_n" with 5
                    // yields the localized text for five minutes.
                    Option(o, 1, 5, L["minute_n", 5]);
                    Option(o, 2, 10, L["minute_n", 10]);
                    Option(o, 3, 30, L["minute_n", 30]);
                    Option(o, 4, 60, L["hour_n", 1]);
                    Option(o, 5, 120, L["hour_n", 2]);
                    Option(o, 6, 240, L["hour_n", 4]);
                    Option(o, 7, 360, L["hour_n", 6]);
                    Option(o, 8, 480, L["hour_n", 8]);
                    Option(o, 9, 720, L["hour_n", 12]);
                    Option(o, 10, 1440, L["hour_n", 24]);
                    Option(o, 11, 2160, L["hour_n", 36]);
                    Option(o, 12, 2880, L["hour_n", 48]);
                }),
                b => NumberField(b, 0, L["AbnormalAmplitude"], L["This_field_is_required"], 0m, null, 0.0001m, false, model.AbnormalAmplitude, v => model.AbnormalAmplitude = v));
        }

        private void BuildCloseStrategy(RenderTreeBuilder builder)
        {
            // Only CloseOption 0 (exit by change alone) hides the indicator select; options 1 to 3
            // all involve an indicator and show it.
            ChoiceWithIndicator(builder, 0, model.CloseOption != 0,
                b => SelectField(b, 0, L["Exit_Method"], true, model.CloseOption, v => model.CloseOption = v, o =>
                {
                    Option(o, 0, 0, L["Exit_Only_Change"]);
                    Option(o, 1, 1, L["Exit_Only_by_Indicator"]);
                    Option(o, 2, 2, L["Both_Conditions"]);
                    Option(o, 3, 3, L["Either_Condition"]);
                }),
                L["Exit_Indicators"], model.CloseIndicatorGID, v => model.CloseIndicatorGID = v);
            Pair(builder, 1,
                b => NumberField(b, 0, $"{L["Exit_Change"]}(%)", L["This_field_is_required"], 0m, null, 0.0001m, false, model.ClosePercentLimit, v => model.ClosePercentLimit = v),
                b => NumberField(b, 0, $"{L["Callback"]}(%)", L["This_field_is_required"], 0m, null, 0.0001m, false, model.ClosePercentBack, v => model.ClosePercentBack = v));
            // Cell gives this single field its own responsive slot, while the Pair calls around it
            // share one slot between two fields.
            Cell(builder, 2, b => NumberField(b, 0, $"{L["Min_Exit_Change"]}(%)", L["This_field_is_required"], 0m, null, 0.0001m, false, model.MinClosePercentLimit, v => model.MinClosePercentLimit = v));
            Pair(builder, 3,
                b => NumberField(b, 0, $"{L["Global_Max_Exit_Change"]}(%)", L["This_field_is_required"], 0m, null, 0.0001m, false, model.MaxClosePercentLimit, v => model.MaxClosePercentLimit = v),
                b => NumberField(b, 0, $"{L["Callback"]}(%)", L["This_field_is_required"], 0m, null, 0.0001m, false, model.MaxClosePercentBack, v => model.MaxClosePercentBack = v));
        }

        private void BuildRiskControl(RenderTreeBuilder builder)
        {
            // Same reveal rule as the exit method: DropOption 0 hides the stop-loss indicator
            // select and options 1 to 3 show it.
            ChoiceWithIndicator(builder, 0, model.DropOption != 0,
                b => SelectField(b, 0, L["SL_Method"], true, model.DropOption, v => model.DropOption = v, o =>
                {
                    Option(o, 0, 0, L["SL_Only_Change"]);
                    Option(o, 1, 1, L["Indicator_Only_SL"]);
                    Option(o, 2, 2, L["Both_Conditions"]);
                    Option(o, 3, 3, L["Either_Condition"]);
                }),
                L["SL_Indicator"], model.DropIndicatorGID, v => model.DropIndicatorGID = v);
            Pair(builder, 1,
                b => NumberField(b, 0, $"{L["SL_Change"]}(%)", L["This_field_is_required"], 0m, null, 0.0001m, false, model.DropPercent, v => model.DropPercent = v),
                b => NumberField(b, 0, L["SL_Activation_Amount"], L["This_field_is_required"], 0m, null, 0.00000001m, false, model.DropAmt, v => model.DropAmt = v));
            Cell(builder, 2, b => NumberField(b, 0, L["SL_Absolute_Loss"], L["SL_at_Absolute_Loss_Amount"], 0m, null, 0.00000001m, false, model.AbsLossDrop, v => model.AbsLossDrop = v));
            // DisabledEnabledOptions maps 0 to Disabled and 1 to Enabled, so this field stores an
            // int flag.
            Cell(builder, 3, b => SelectField(b, 0, L["Stop_Loop_After_SL"], true, model.StopLoopAfterLoss, v => model.StopLoopAfterLoss = v, DisabledEnabledOptions));
            // An int field in minutes with 0 as the minimum and no maximum.
            Cell(builder, 4, b => NumberField(b, 0, $"{L["Cooling_off_Period_After_SL"]}(min)", L["Unit_min"], 0, null, 1, false, model.StopOpenTimeAfterLoss, v => model.StopOpenTimeAfterLoss = v));
            Pair(builder, 5,
                b => SelectField(b, 0, L["SL_First_Entry_at_Full_Position"], false, model.FullPositionDropFirst, v => model.FullPositionDropFirst = v, DisabledEnabledOptions),
                b => NumberField(b, 0, $"{L["First_Entry_SL_Change"]}(%)", $"{L["Unit"]}: %", 0m, null, 0.0001m, false, model.FirstPositionDropPercent, v => model.FirstPositionDropPercent = v));
        }

        private void BuildAdditionalSettings(RenderTreeBuilder builder)
        {
            // MarketOrderEnabled holds four modes (0 to 3), not a boolean, despite its name.
            Cell(builder, 0, b => SelectField(b, 0, L["Order_Type"], true, model.MarketOrderEnabled, v => model.MarketOrderEnabled = v, o =>
            {
                Option(o, 0, 0, L["Limit_Only"]);
                Option(o, 1, 1, L["Market_Only"]);
                Option(o, 2, 2, L["Market_Entry"]);
                Option(o, 3, 3, L["Market_Exit"]);
            }));
            Cell(builder, 1, b => SelectField(b, 0, L["Stop_After_Loop"], true, model.LoopStop, v => model.LoopStop = v, DisabledEnabledOptions));
            // The mapping here is reversed compared with DisabledEnabledOptions: 0 means Enabled
            // and 1 means Disabled, so the shared helper cannot be used for this field.
            Cell(builder, 2, b => SelectField(b, 0, L["Position_Sync"], true, model.ClosePositionSync, v => model.ClosePositionSync = v, o =>
            {
                Option(o, 0, 0, L["Enabled"]);
                Option(o, 1, 1, L["Disabled"]);
            }));
            Cell(builder, 3, b => SelectField(b, 0, L["Profit_Calc_Logic"], true, model.ProfitSettleType, v => model.ProfitSettleType = v, o =>
            {
                Option(o, 0, 0, L["By_Position_Average_Price"]);
                Option(o, 1, 1, L["By_Overall_Average_Price"]);
            }));
            Pair(builder, 4,
                b => SelectField(b, 0, L["Trend_Constraint"], false, model.ConstraintIndicatorGID, v => model.ConstraintIndicatorGID = v, o =>
                {
                    Option(o, 0, "", L["Disabled"]);
                    foreach (var item in IndicatorList)
                    {
                        // Every indicator option uses the same sequence inside the loop; the
                        // option's value is the indicator's GID and its text is the indicator
                        // name.
                        Option(o, 1, item.GID, item.IndicatorName);
                    }
                }),
                b => NumberField(b, 0, $"{L["Trend_Entry_Multiplier"]}(%)", L["This_field_is_required"], 0m, null, 0.01m, false, model.IndicatorFloatRate, v => model.IndicatorFloatRate = v));
            // Timeout length is entered in whole minutes from 0 upward.
            Cell(builder, 5, b => NumberField(b, 0, $"{L["Position_Timeout"]}(min)", L["Unit_min"], 0, null, 1, false, model.HoldTimeLimit, v => model.HoldTimeLimit = v));
            Cell(builder, 6, b => NumberField(b, 0, L["Timeout_Exit_Amount"], L["Unit_Quote_Currency_Qty"], 0m, null, 0.00000001m, false, model.HoldAmtLimit, v => model.HoldAmtLimit = v));
            Cell(builder, 7, b => SelectField(b, 0, L["Timeout_Exit_Options"], false, model.HoldTimeOption, v => model.HoldTimeOption = v, o =>
            {
                Option(o, 0, 0, L["Exit_Regardless_of_PnL"]);
                Option(o, 1, 1, L["Only_Profit_Exit"]);
                Option(o, 2, 2, L["Only_Loss_Exit"]);
            }));
            Cell(builder, 8, b => SelectField(b, 0, L["Price_Reference"], false, model.LimitDepthOption, v => model.LimitDepthOption = v, o =>
            {
                Option(o, 0, 0, L["Mid_Price"]);
                Option(o, 1, 1, L["Opponent_Price"]);
                Option(o, 2, 2, L["Owner_Price"]);
            }));
            Cell(builder, 9, b => SelectField(b, 0, L["Order_Book_Level"], false, model.LimitPriceOption, v => model.LimitPriceOption = v, o =>
            {
                Option(o, 0, 0, L["Level__Price", "1"]);
                Option(o, 1, 1, L["Level__Price", "1-2"]);
                Option(o, 2, 2, L["Level__Price", "1-3"]);
                Option(o, 3, 3, L["Level__Price", "1-4"]);
                Option(o, 4, 4, L["Level__Price", "1-5"]);
            }));
            Cell(builder, 10, b => SelectField(b, 0, L["Maintain_Level"], false, model.CancelExpireKeepDepth, v => model.CancelExpireKeepDepth = v, DisabledEnabledOptions));
            // Spin buttons are hidden and no helper text is given, so NumberField adds neither
            // parameter.
            Cell(builder, 11, b => NumberField(b, 0, $"{L["Order_Timeout"]}(s)", null, 0, null, 1, true, model.CancelExpireLen, v => model.CancelExpireLen = v));
            Cell(builder, 12, b => NumberField(b, 0, $"{L["Callback_Multiplier"]}(%)", null, 0m, null, 0.01m, true, model.AmendPercentBack, v => model.AmendPercentBack = v));
            // Options come only from FeeSolutionList, with no blank entry; if the list is empty,
            // the select has nothing to choose.
            Cell(builder, 13, b => SelectField(b, 0, L["Fee_Settings"], false, model.FeeSolutionGID, v => model.FeeSolutionGID = v, o =>
            {
                // Each fee solution becomes one option, with its GID as the value and SolutionName
                // as the text.
                foreach (var item in FeeSolutionList)
                {
                    Option(o, 0, item.GID, item.SolutionName);
                }
            }));
        }

        private void BuildDeliverySettings(RenderTreeBuilder builder)
        {
            // The only field with an upper bound: the rollover lead time is limited to 0 to 365
            // days.
            Cell(builder, 0, b => NumberField(b, 0, $"{L["Roll_Over_N_Days_Before_Delivery"]}(day)", null, 0, 365, 1, true, model.SwitchInstrumentBeforeDelivery, v => model.SwitchInstrumentBeforeDelivery = v));
            // Option 0 picks the minimum-spread contract; options 1 to 7 are generated by the
            // loop, e.g. period 3 stores 3 with the "n period" label formatted for 3.
            Cell(builder, 1, b => SelectField(b, 0, L["Rollover_Target"], false, model.SwitchInstrumentType, v => model.SwitchInstrumentType = v, o =>
            {
                Option(o, 0, 0, L["Minimum_Spread_Contract"]);
                for (int period = 1; period <= 7; period++)
                {
                    Option(o, 1, period, L["Current_Position_n_Period", period]);
                }
            }));
            // Minutes before settlement when new entries stop, 0 or more, with the spin buttons
            // hidden.
            Cell(builder, 2, b => NumberField(b, 0, $"{L["Stop_Entry_Before_Settlement"]}(min)", null, 0, null, 1, true, model.StopOpen, v => model.StopOpen = v));
        }

        private void BuildAdditionalEntrySettings(RenderTreeBuilder builder)
        {
            // IsSuperReInforce is a page member rather than a model field; changing it re-renders
            // the page, which switches between the regular fields below and the advanced reinforce
            // table.
            Cell(builder, 0, b => SelectField(b, 0, L["Additional_Entry_Type"], false, IsSuperReInforce, v => IsSuperReInforce = v, o =>
            {
                Option(o, 0, 0, L["Regular_Entry"]);
                Option(o, 1, 1, L["Advanced_Entry"]);
            }));
            // The reference price choice is shown for both entry types, because it sits outside
            // the IsSuperReInforce branch.
            Cell(builder, 1, b => SelectField(b, 0, L["Additional_Entry_Reference_Price"], false, model.ReinforceType, v => model.ReinforceType = v, o =>
            {
                Option(o, 0, 0, L["Last_Entry_Price"]);
                Option(o, 1, 1, L["Average_Cost"]);
                Option(o, 2, 2, L["Initial_Entry_Price"]);
            }));
            // Regular reinforce parameters are rendered only for type 0; in advanced mode the
            // per-row values in ReinforceConfig are used instead.
            if (IsSuperReInforce == 0)
            {
                Pair(builder, 2,
                    b => SelectField(b, 0, L["Additional_Entry_Basis"], false, model.ReinforceFeeType, v => model.ReinforceFeeType = v, o =>
                    {
                        Option(o, 0, 0, L["Based_on_Initial_Entry_Amount"]);
                        Option(o, 1, 1, L["Based_on_Total_Position_Value"]);
                    }),
                    b => NumberField(b, 0, $"{L["Additional_Entry_Multiplier"]}(%)", $"{L["Unit"]}: %", 0m, null, 0.0001m, false, model.ReinforceRate, v => model.ReinforceRate = v));
                Pair(builder, 3,
                    b => NumberField(b, 0, $"{L["Additional_Entry_Change"]}(%)", L["This_field_is_required"], null, null, 0.0001m, false, model.ReinforcePercent, v => model.ReinforcePercent = v),
                    b => NumberField(b, 0, $"{L["Callback"]}(%)", L["This_field_is_required"], 0m, null, 0.0001m, false, model.ReinforcePercentBack, v => model.ReinforcePercentBack = v));
            }
        }

        /// <summary>
        /// The table is opened inside its own region at the caller's sequence, so its internal
        /// numbering restarts at 0 independently of BuildFormContent.
        /// </summary>
        private void BuildReinforceTable(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTable<ReinforceItemInfo>>(0);
            // The table reads model.ReinforceConfig directly; rows added, copied or removed in
            // that list appear on the next render.
            builder.AddComponentParameter(1, "Items", model.ReinforceConfig);
            builder.AddComponentParameter(2, "Hover", true);
            builder.AddComponentParameter(3, "Elevation", 3);
            builder.AddComponentParameter(4, "Breakpoint", Breakpoint.None);
            builder.AddComponentParameter(5, "Dense", true);
            // int.MaxValue rows per page shows every row on one page, so PagerContent is free to
            // hold the action buttons instead of paging controls.
            builder.AddComponentParameter(6, "RowsPerPage", int.MaxValue);
            builder.AddComponentParameter(7, "HeaderContent", (RenderFragment)(b =>
            {
                HeaderCell(b, 0, L["Additional_Entry_Method"], null);
                HeaderCell(b, 1, $"{L["Multiplier"]}/{L["Change"]}/{L["Callback"]}", null);
                HeaderCell(b, 2, L["Action"], "text-align:right");
            }));
            // RowTemplate is a fragment factory: for each row item, here called context, it
            // returns the fragment that renders that row.
            builder.AddComponentParameter(8, "RowTemplate", (RenderFragment<ReinforceItemInfo>)(context => b =>
            {
                TableCell(b, 0, null, c =>
                {
                    // ReinforceFeeType 0 is labeled as based on the initial amount; any other
                    // value is labeled as total position.
                    c.AddContent(0, (string)(context.ReinforceFeeType == 0 ? L["Initial_Amount"] : L["Total_Position"]));
                    c.AddContent(1, " \u00A0No.");
                    // The row number is the item's list position plus one, e.g. the third item
                    // shows "No.3"; IndexOf returns the first equal item, so two equal items would
                    // show the same number.
                    c.AddContent(2, model.ReinforceConfig.IndexOf(context) + 1);
                    c.AddMarkupContent(3, "<br>");
                    // IndicatorOption 0 to 2 have their own labels, and every other value falls
                    // through to Either_Condition.
                    c.AddContent(4, (string)(context.IndicatorOption switch
                    {
                        0 => L["Additional_Entry_Change"],
                        1 => L["Indicators_Only"],
                        2 => L["Both_Conditions"],
                        _ => L["Either_Condition"]
                    }));
                });
                // The three values are joined with slashes, e.g. rate 50, change 2 and callback
                // 0.5 display as "50/2/0.5".
                TableCell(b, 1, null, c => c.AddContent(0, $"{context.ReinforceRate}/{context.ReinforcePercent}/{context.ReinforcePercentBack}"));
                TableCell(b, 2, "text-align:right", c =>
                {
                    IconButton(c, 0, CopyIcon, Color.Info, () => CopyReinforceItem(context));
                    c.AddMarkupContent(1, " &nbsp; ");
                    // Edit passes the row's current list position along with the item itself.
                    IconButton(c, 2, EditIcon, Color.Primary, () => EditReinforceItemDialog(model.ReinforceConfig.IndexOf(context), context));
                    c.AddMarkupContent(3, " &nbsp; ");
                    IconButton(c, 4, DeleteIcon, Color.Error, () => DeleteReinforceItem(context));
                });
            }));
            builder.AddComponentParameter(9, "NoRecordsContent", (RenderFragment)NoRecords);
            builder.AddComponentParameter(10, "PagerContent", (RenderFragment)(b => ButtonRow(b, 0, r =>
            {
                // Add reuses the edit dialog with index -1 and no item, unlike a row's Edit
                // button, which passes an existing position and its item.
                TableButton(r, 0, Color.Primary, () => EditReinforceItemDialog(-1, null), L["Add"]);
                // The calculation button exists only on the reinforce table; the resistance table
                // has Add alone.
                TableButton(r, 1, Color.Info, () => ReinforceCalc(), L["Reinforce_calculate"]);
            })));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Uses the same layout as the reinforce table with striped rows added, so its parameter
        /// numbers run one higher from Striped onward.
        /// </summary>
        private void BuildResistanceTable(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTable<ResistanceItemInfo>>(0);
            builder.AddComponentParameter(1, "Items", model.ResistanceConfig);
            builder.AddComponentParameter(2, "Hover", true);
            builder.AddComponentParameter(3, "Elevation", 3);
            builder.AddComponentParameter(4, "Breakpoint", Breakpoint.None);
            builder.AddComponentParameter(5, "Dense", true);
            builder.AddComponentParameter(6, "Striped", true);
            builder.AddComponentParameter(7, "RowsPerPage", int.MaxValue);
            builder.AddComponentParameter(8, "HeaderContent", (RenderFragment)(b =>
            {
                HeaderCell(b, 0, L["TP_Method"], null);
                HeaderCell(b, 1, $"{L["Exit_Position"]}/{L["Callback"]}/{L["Min_Exit_Change_s"]}", null);
                HeaderCell(b, 2, L["Action"], "text-align:right");
            }));
            builder.AddComponentParameter(9, "RowTemplate", (RenderFragment<ResistanceItemInfo>)(context => b =>
            {
                TableCell(b, 0, null, c =>
                {
                    // ResistanceType 0 is shown as total take-profit; any other value as single
                    // take-profit.
                    c.AddContent(0, (string)(context.ResistanceType == 0 ? L["Total_TP"] : L["Single_TP"]));
                    c.AddContent(1, " \u00A0No.");
                    c.AddContent(2, model.ResistanceConfig.IndexOf(context) + 1);
                    c.AddMarkupContent(3, "<br>");
                    // Five labels here: 0 to 3 are named explicitly, and any other value shows
                    // Either_Met_and_In_Profit.
                    c.AddContent(4, (string)(context.IndicatorOption switch
                    {
                        0 => L["Exit_Only_Change"],
                        1 => L["Indicators_Only"],
                        2 => L["Both_Conditions"],
                        3 => L["Either_Condition"],
                        _ => L["Either_Met_and_In_Profit"]
                    }));
                });
                // Shows exit position, callback and minimum exit change, joined with slashes in
                // that order.
                TableCell(b, 1, null, c => c.AddContent(0, $"{context.ResistancePercent}/{context.ResistancePercentBack}/{context.MinResistancePercent}"));
                TableCell(b, 2, "text-align:right", c =>
                {
                    IconButton(c, 0, CopyIcon, Color.Info, () => CopyResistanceItem(context));
                    c.AddMarkupContent(1, " &nbsp; ");
                    IconButton(c, 2, EditIcon, Color.Primary, () => EditResistanceItemDialog(model.ResistanceConfig.IndexOf(context), context));
                    c.AddMarkupContent(3, " &nbsp; ");
                    // Delete on this table uses the Warning color, while the reinforce table uses
                    // Error.
                    IconButton(c, 4, DeleteIcon, Color.Warning, () => DeleteResistanceItem(context));
                });
            }));
            builder.AddComponentParameter(10, "NoRecordsContent", (RenderFragment)NoRecords);
            builder.AddComponentParameter(11, "PagerContent", (RenderFragment)(b => ButtonRow(b, 0, r =>
            {
                TableButton(r, 0, Color.Primary, () => EditResistanceItemDialog(-1, null), L["Add"]);
            })));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each helper opens a region so its frames can be numbered from 0 without clashing with
        /// the caller's numbers. The variant is added only when given, so the component default
        /// applies otherwise. Creating the callback with this as receiver makes the page re-render
        /// once the returned task completes.
        /// </summary>
        private void ToolbarButton(RenderTreeBuilder builder, int sequence, string icon, Variant? variant, Func<Task> onClick, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "StartIcon", icon);
            if (variant.HasValue)
            {
                builder.AddComponentParameter(2, "Variant", variant.Value);
            }
            builder.AddComponentParameter(3, "Color", Color.Inherit);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// FormSection is rendered with only a title and centering and has no child content, so it
        /// acts as a heading between the grids.
        /// </summary>
        private static void Section(RenderTreeBuilder builder, int sequence, string title)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<FormSection>(0);
            builder.AddComponentParameter(1, "Title", title);
            builder.AddComponentParameter(2, "Centered", true);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps the given fragment as a MudGrid's child content; the fragment is expected to emit
        /// MudItem cells.
        /// </summary>
        private static void Grid(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Responsive widths on a 12-column grid: full width on xs, two per row on md (6), three on
        /// lg (4) and four on xl (3).
        /// </summary>
        private static void Cell(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddComponentParameter(2, "md", 6);
            builder.AddComponentParameter(3, "lg", 4);
            builder.AddComponentParameter(4, "xl", 3);
            builder.AddAttribute(5, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Only xs is set, and MudBlazor's larger breakpoints inherit it, so xs 6 means half width
        /// at every screen size.
        /// </summary>
        private static void HalfCell(RenderTreeBuilder builder, int sequence, int xs, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", xs);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Nests a second grid inside one Cell, so the two fields share the space of a single
        /// responsive cell at half width each.
        /// </summary>
        private static void Pair(RenderTreeBuilder builder, int sequence, RenderFragment left, RenderFragment right)
        {
            Cell(builder, sequence, b => Grid(b, 0, g =>
            {
                HalfCell(g, 0, 6, left);
                HalfCell(g, 1, 6, right);
            }));
        }

        /// <summary>
        /// With no indicator the choice takes the full inner row (xs 12); with one, the choice and
        /// the indicator select take half each (6 and 6).
        /// </summary>
        private void ChoiceWithIndicator(RenderTreeBuilder builder, int sequence, bool showIndicator, RenderFragment choice, string indicatorLabel, string indicatorValue, Action<string> setter)
        {
            Cell(builder, sequence, b => Grid(b, 0, g =>
            {
                HalfCell(g, 0, showIndicator ? 6 : 12, choice);
                if (showIndicator)
                {
                    // The indicator select is required and string-typed, and lists the GIDs from
                    // IndicatorList.
                    HalfCell(g, 1, 6, c => SelectField(c, 0, indicatorLabel, true, indicatorValue, setter, IndicatorOptions));
                }
            }));
        }

        /// <summary>
        /// One option per indicator, all at sequence 0 inside the loop; an empty IndicatorList
        /// leaves the select with no choices.
        /// </summary>
        private void IndicatorOptions(RenderTreeBuilder builder)
        {
            foreach (var item in IndicatorList)
            {
                Option(builder, 0, item.GID, item.IndicatorName);
            }
        }

        /// <summary>
        /// Shared by several int flags: 0 means Disabled and 1 means Enabled.
        /// </summary>
        private void DisabledEnabledOptions(RenderTreeBuilder builder)
        {
            Option(builder, 0, 0, L["Disabled"]);
            Option(builder, 1, 1, L["Enabled"]);
        }

        /// <summary>
        /// Every text field is required and shows the localized required message; the helper text
        /// is always passed, even when null.
        /// </summary>
        private void TextField(RenderTreeBuilder builder, int sequence, string label, string helperText, string value, Action<string> setter)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddComponentParameter(1, "Label", label);
            builder.AddComponentParameter(2, "HelperText", helperText);
            builder.AddComponentParameter(3, "Margin", Margin.Dense);
            builder.AddComponentParameter(4, "Required", true);
            builder.AddComponentParameter(5, "RequiredError", (string)L["This_field_is_required"]);
            builder.AddComponentParameter(6, "Variant", Variant.Outlined);
            builder.AddComponentParameter(7, "Value", value);
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Min and max are taken as object so they can be left out when null, letting the component
        /// defaults apply. When given, they must be boxed as the same T as the field: 0m for
        /// decimal fields and 0 for int fields. Blazor assigns the boxed value to the T-typed
        /// parameter and fails on a mismatch.
        /// </summary>
        private void NumberField<T>(RenderTreeBuilder builder, int sequence, string label, string? helperText, object? min, object? max, T step, bool hideSpinButtons, T value, Action<T> setter)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudNumericField<T>>(0);
            builder.AddComponentParameter(1, "Label", label);
            if (helperText != null)
            {
                builder.AddComponentParameter(2, "HelperText", helperText);
            }
            builder.AddComponentParameter(3, "Margin", Margin.Dense);
            if (min != null)
            {
                builder.AddComponentParameter(4, "Min", min);
            }
            if (max != null)
            {
                builder.AddComponentParameter(5, "Max", max);
            }
            // Step is typed T, so it also fixes the inferred T together with the value and setter.
            builder.AddComponentParameter(6, "Step", step);
            // Every numeric field is marked required, but no RequiredError text is set, unlike
            // TextField and SelectField.
            builder.AddComponentParameter(7, "Required", true);
            if (hideSpinButtons)
            {
                builder.AddComponentParameter(8, "HideSpinButtons", true);
            }
            builder.AddComponentParameter(9, "Variant", Variant.Outlined);
            builder.AddComponentParameter(10, "Value", value);
            builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<T>(this, setter));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Option&lt;T&gt; infers its type from the literal value passed, e.g. Option(o, 0, 0, ...)
        /// yields an int item. The options fragment therefore has to use values of the same T as
        /// this select for the items to match the bound value.
        /// </summary>
        private void SelectField<T>(RenderTreeBuilder builder, int sequence, string label, bool required, T value, Action<T> setter, RenderFragment options)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSelect<T>>(0);
            // Required and its localized error are added only together, so an optional select
            // carries neither.
            if (required)
            {
                builder.AddComponentParameter(1, "Required", true);
                builder.AddComponentParameter(2, "RequiredError", (string)L["This_field_is_required"]);
            }
            builder.AddComponentParameter(3, "Variant", Variant.Outlined);
            builder.AddComponentParameter(4, "Margin", Margin.Dense);
            builder.AddComponentParameter(5, "Label", label);
            builder.AddComponentParameter(6, "Value", value);
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<T>(this, setter));
            builder.AddComponentParameter(8, "ChildContent", options);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each option opens its own region, which lets callers and loops number options freely,
        /// such as repeating 0 inside a loop.
        /// </summary>
        private static void Option<T>(RenderTreeBuilder builder, int sequence, T value, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSelectItem<T>>(0);
            builder.AddComponentParameter(1, "Value", value);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Style is added only when given; the Action header passes right alignment to match its
        /// cells.
        /// </summary>
        private static void HeaderCell(RenderTreeBuilder builder, int sequence, string text, string? style)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTh>(0);
            if (style != null)
            {
                builder.AddComponentParameter(1, "Style", style);
            }
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a table cell with optional inline style around arbitrary content, mirroring
        /// HeaderCell for body rows.
        /// </summary>
        private static void TableCell(RenderTreeBuilder builder, int sequence, string? style, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTd>(0);
            if (style != null)
            {
                builder.AddComponentParameter(1, "Style", style);
            }
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Small filled icon button; the click handler is bound to this page, so the table
        /// re-renders after copy, edit or delete completes.
        /// </summary>
        private void IconButton(RenderTreeBuilder builder, int sequence, string icon, Color color, Func<Task> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudIconButton>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Filled);
            builder.AddComponentParameter(2, "Icon", icon);
            builder.AddComponentParameter(3, "Size", Size.Small);
            builder.AddComponentParameter(4, "Color", color);
            builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Lays out its buttons in a row aligned to the right edge, with MudBlazor's pa-1 padding
        /// class.
        /// </summary>
        private static void ButtonRow(RenderTreeBuilder builder, int sequence, RenderFragment buttons)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Row", true);
            builder.AddComponentParameter(2, "Justify", Justify.FlexEnd);
            builder.AddComponentParameter(3, "Class", "pa-1");
            builder.AddAttribute(4, "ChildContent", buttons);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Filled small button with a text label, used in the table footers for Add and the
        /// calculation.
        /// </summary>
        private void TableButton(RenderTreeBuilder builder, int sequence, Color color, Func<Task> onClick, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Filled);
            builder.AddComponentParameter(2, "Size", Size.Small);
            builder.AddComponentParameter(3, "Color", color);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Rendered as a table's NoRecordsContent fragment, which has its own frame sequence, so it
        /// needs no region and numbers from 0 directly.
        /// </summary>
        private void NoRecords(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)L["No_records"])));
            builder.CloseComponent();
        }
    }
}
