/*
 * Builds the rule settings page by hand with RenderTreeBuilder calls rather than markup. The page
 * has a sticky top bar with back, fill and save buttons, then a MudForm bound to model whose
 * content comes from seven section builders called in a fixed order. Each input reads a value from
 * model, or from page fields such as SelectedCoins and IsSuperReInforce, and writes it back
 * through an EventCallback built by Setter, so every edit re-renders the page and conditional
 * fields appear or disappear. Small helpers wrap each MudBlazor component in its own region, so a
 * caller passes one sequence number and the helper's inner numbers restart at 0. IsCreate decides
 * whether the basic settings are editable selects or read-only text.
 */
using CaltaZa.Components.CustomComponents;
using CaltaZa.DTO;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CaltaZa.Components.Pages.spot
{
    public partial class SpotRuleOp : ProtectedPageBase
    {
        /// <summary>
        /// MudBlazor icons are SVG markup strings declared as constants, so these can be const too;
        /// they are passed to buttons as the StartIcon or Icon parameter.
        /// </summary>
        private const string BackIconSvg = Icons.Material.Filled.ArrowBackIos;
        private const string TemplateIconSvg = Icons.Material.Filled.FileCopy;
        private const string SaveIconSvg = Icons.Material.Filled.Save;
        private const string CopyIconSvg = Icons.Material.Filled.CopyAll;
        private const string EditIconSvg = Icons.Material.Outlined.Edit;
        private const string DeleteIconSvg = Icons.Material.Outlined.Delete;

        /// <summary>
        /// Overrides the component's render method directly, so Blazor's diff matches frames by
        /// these sequence numbers; each call site must keep a fixed number across renders, or
        /// inputs are rebuilt and lose focus and state.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<MudAppBar>(1);
            builder.AddComponentParameter(2, "Elevation", 0);
            builder.AddComponentParameter(3, "Color", Color.Transparent);
            builder.AddComponentParameter(4, "Fixed", false);
            // Sticky positioning keeps the bar just under the main app bar while the form scrolls.
            // The z-index keeps it above form fields, and the negative top margin cancels the
            // container's vertical spacing, with 16px used when that CSS variable is missing.
            builder.AddComponentParameter(5, "Style", "position: sticky; top: var(--mud-appbar-height); z-index: 1000; margin-top: calc(-1 * var(--mud-container-spacing-vertical-1, 16px));");
            // The spacers on each side of the title center it between the back button on the left
            // and the fill and save buttons on the right; the gaps in sequence numbers are
            // harmless because BarButton opens its own region.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(bar =>
            {
                BarButton(bar, 7, BackIconSvg, null, GoBackAsync, Loc("Back"));
                bar.OpenComponent<MudSpacer>(14);
                bar.CloseComponent();
                bar.OpenComponent<MudText>(16);
                bar.AddComponentParameter(17, "Typo", Typo.h6);
                bar.AddAttribute(18, "ChildContent", (RenderFragment)(title => title.AddContent(19, ActionName)));
                bar.CloseComponent();
                bar.OpenComponent<MudSpacer>(21);
                bar.CloseComponent();
                // SelectTemplate is wrapped in a lambda so it fits the Func<Task> that BarButton
                // expects, while GoBackAsync and SaveRule are passed as method groups.
                BarButton(bar, 23, TemplateIconSvg, Variant.Outlined, () => SelectTemplate(), Loc("Fill"));
                bar.AddMarkupContent(30, " &nbsp; ");
                BarButton(bar, 31, SaveIconSvg, Variant.Outlined, SaveRule, Loc("Save"));
            }));
            builder.CloseComponent();
            // The form is bound to model and holds every section; MudForm's validation covers the
            // fields marked Required inside it.
            builder.OpenComponent<MudForm>(39);
            builder.AddComponentParameter(40, "Model", model);
            builder.AddComponentParameter(41, "Style", "margin:10px;");
            builder.AddAttribute(42, "ChildContent", (RenderFragment)BuildRuleForm);
            // The form field is assigned only when this frame is rendered, so any code that uses
            // form must run after the first render has completed.
            builder.AddComponentReferenceCapture(1551, value => form = (MudForm)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Section order here is the order on the page. The builders write into one shared builder
        /// one after another, and each uses its own range of sequence numbers (basic settings from
        /// 43, tiered take-profit up to 1544), so no two sections collide in the diff.
        /// </summary>
        private void BuildRuleForm(RenderTreeBuilder b)
        {
            BuildBasicSettings(b);
            BuildEntryStrategy(b);
            BuildCloseStrategy(b);
            BuildRiskControl(b);
            BuildAdditionalSettings(b);
            BuildReinforceSettings(b);
            BuildResistanceSettings(b);
        }

        /// <summary>
        /// Shows either editable selects for exchange, account, quote currency, instruments,
        /// account type and direction, or, after creation, the same facts as read-only labels.
        /// </summary>
        private void BuildBasicSettings(RenderTreeBuilder b)
        {
            Section(b, 43, Loc("Basic_Settings"));
            // Inside this branch IsCreate is true, so every disabled: !IsCreate argument below
            // evaluates to false and the selects stay enabled.
            if (IsCreate)
            {
                Grid(b, 46, g =>
                {
                    FormColumn(g, 48, c => Grid(c, 54, r =>
                    {
                        // Changing the exchange runs a custom async callback instead of Setter,
                        // because OnApiTypeChanged has to run after the assignment.
                        GridCell(r, 56, 6, i => SelectField(i, 59, Loc("Exchange"), model.ApiCode,
                            EventCallback.Factory.Create<string>(this, async value =>
                            {
                                // The assignment comes before the await so that OnApiTypeChanged
                                // already sees the newly chosen ApiCode.
                                model.ApiCode = value;
                                await OnApiTypeChanged();
                            }),
                            o =>
                            {
                                // Every option reuses sequence 69, as Razor-generated loops do,
                                // and Blazor matches repeated sibling frames in order. Option
                                // values are ApiCode and the labels are ApiName.
                                foreach (var item in ApiTypeList)
                                    SelectOption(o, 69, item.ApiCode, item.ApiName);
                            }, required: true, disabled: !IsCreate));
                        // Account options store the account GID as the value and show AccountName.
                        GridCell(r, 74, 6, i => SelectField(i, 77, Loc("Account"), model.AccountGID, Setter<string>(value => model.AccountGID = value),
                            o =>
                            {
                                foreach (var item in ApiAccountList)
                                    SelectOption(o, 87, item.GID, item.AccountName);
                            }, required: true, disabled: !IsCreate));
                    }));
                    FormColumn(g, 92, c => Grid(c, 98, r =>
                    {
                        // As with the exchange, the quote currency is written to model before
                        // OnEqualCoinChanged is awaited, so the handler reads the new value.
                        GridCell(r, 100, 6, i => SelectField(i, 103, Loc("quote_currency"), model.EqualCoinName,
                            EventCallback.Factory.Create<string>(this, async value =>
                            {
                                model.EqualCoinName = value;
                                await OnEqualCoinChanged();
                            }),
                            o =>
                            {
                                foreach (var coin in EqualCoinsList)
                                    SelectOption(o, 113, coin, coin);
                            }, required: true, disabled: !IsCreate));
                        GridCell(r, 118, 6, i =>
                        {
                            // Instrument choice is a multi-select over CoinsList whose selection
                            // lives in the page field SelectedCoins rather than in model.
                            // ToStringFunc returns each item unchanged, so the coin strings are
                            // shown as they are.
                            i.OpenComponent<MudMultiSelectPlus<string>>(121);
                            i.AddComponentParameter(122, "Label", Loc("Instrument"));
                            i.AddComponentParameter(123, "Items", CoinsList);
                            i.AddComponentParameter(124, "Dense", true);
                            i.AddComponentParameter(125, "MultiSelect", true);
                            i.AddComponentParameter(126, "VariantType", Variant.Outlined);
                            i.AddComponentParameter(127, "SearchText", $"{Loc("Search")}...");
                            i.AddComponentParameter(128, "Required", true);
                            i.AddComponentParameter(129, "RequiredError", Loc("This_field_is_required"));
                            i.AddComponentParameter(130, "ToStringFunc", new Func<string, string>(item => item));
                            i.AddComponentParameter(131, "Disabled", !IsCreate);
                            i.AddComponentParameter(132, "SelectedValues", SelectedCoins);
                            // Writing SelectedCoins through Setter makes the page re-render after
                            // every change to the selection.
                            i.AddComponentParameter(133, "SelectedValuesChanged", Setter<IEnumerable<string>>(value => SelectedCoins = value));
                            i.CloseComponent();
                        });
                    }));
                    FormColumn(g, 135, c => Grid(c, 141, r =>
                    {
                        GridCell(r, 143, 6, i => SelectField(i, 146, Loc("account_type"), model.LeverageType, Setter<string>(value => model.LeverageType = value),
                            o =>
                            {
                                foreach (var item in LeverageTypeList)
                                    SelectOption(o, 156, item.Value, item.Name);
                            }, required: true, disabled: !IsCreate));
                        // OpenType is stored as an int: 0 means long and 1 means short, the same
                        // encoding the read-only branch uses.
                        GridCell(r, 161, 6, i => SelectField(i, 164, Loc("Position_Direction"), model.OpenType, Setter<int>(value => model.OpenType = value),
                            o =>
                            {
                                SelectOption(o, 174, 0, Loc("Long"));
                                SelectOption(o, 179, 1, Loc("Short"));
                            }, required: true, disabled: !IsCreate));
                    }));
                });
            }
            else
            {
                // In the read-only branch, model values are shown as text through InfoField, so
                // none of these fields can be changed after creation.
                Grid(b, 183, g =>
                {
                    FormColumn(g, 185, c => Grid(c, 191, r =>
                    {
                        GridCell(r, 193, 6, i => InfoField(i, 196, Loc("Exchange"), t => t.AddContent(0, model.ApiName)));
                        GridCell(r, 211, 6, i => InfoField(i, 214, Loc("Account"), t => t.AddContent(0, model.AccountName)));
                    }));
                    FormColumn(g, 229, c => Grid(c, 235, r =>
                    {
                        GridCell(r, 237, 6, i => InfoField(i, 240, Loc("Instrument"), t =>
                        {
                            // Base and quote names are joined with a hyphen; for example CoinsName
                            // "BTC" and EqualCoinName "USDT" appear as "BTC-USDT".
                            t.AddContent(0, model.CoinsName);
                            t.AddContent(1, "-");
                            t.AddContent(2, model.EqualCoinName);
                        }));
                        // The label here is passed as a literal string rather than through Loc.
                        GridCell(r, 257, 6, i => InfoField(i, 260, "账户类型", t =>
                        {
                            // A null or empty LeverageType counts as spot. A value outside spot,
                            // super-margin and margin renders no text, so the field shows only its
                            // label.
                            if (string.IsNullOrEmpty(model.LeverageType) || model.LeverageType == "spot")
                                t.AddContent(0, Loc("Spot"));
                            else if (model.LeverageType == "super-margin")
                                t.AddContent(1, Loc("Cross_Margin"));
                            else if (model.LeverageType == "margin")
                                t.AddContent(2, Loc("Isolated_Margin"));
                        }));
                    }));
                    // Only 0 shows Long; any other OpenType value shows Short.
                    FormColumn(g, 277, c => InfoField(c, 283, Loc("Position_Direction"), t => t.AddContent(0, model.OpenType == 0 ? Loc("Long") : Loc("Short"))));
                });
            }
        }

        /// <summary>
        /// Entry settings cover the monitoring window, the entry method, the entry change and
        /// callback, the amounts, the price band and the abnormal-move filter.
        /// </summary>
        private void BuildEntryStrategy(RenderTreeBuilder b)
        {
            Section(b, 298, Loc("Entry_Strategy"));
            Grid(b, 302, g =>
            {
                // Monitoring duration is an int field with a minimum of 1 and a step of 1, so the
                // min and step are int literals that match its type.
                FormColumn(g, 304, c => NumberField(c, 310, $"{Loc("Monitoring_Duration")}(s)", Loc("This_field_is_required"), 1, 1, model.OpenTimeLimit, value => model.OpenTimeLimit = value));
                FormColumn(g, 321, c => Grid(c, 327, r =>
                {
                    // The method select fills the whole row (xs 12) unless Technical_Indicators
                    // (2) is chosen. Then it shrinks to 6 so the indicator select fits beside it;
                    // for example, choosing 2 gives two cells of width 6.
                    GridCell(r, 329, model.OpenDirect == 2 ? 6 : 12, i => SelectField(i, 332, Loc("Entry_Method"), model.OpenDirect, Setter<int>(value => model.OpenDirect = value),
                        o =>
                        {
                            SelectOption(o, 341, 0, Loc("Rebound"));
                            SelectOption(o, 346, 1, Loc("Trend"));
                            SelectOption(o, 351, 2, Loc("Technical_Indicators"));
                        }, required: true));
                    // The indicator select is only rendered while OpenDirect is 2. Nothing here
                    // clears IndicatorGID when another method is picked, so a value chosen earlier
                    // stays in model.
                    if (model.OpenDirect == 2)
                    {
                        GridCell(r, 355, 6, i => SelectField(i, 358, Loc("Entry_Technical_Indicators"), model.IndicatorGID, Setter<string>(value => model.IndicatorGID = value), IndicatorOptions(), required: true));
                    }
                }));
                FormColumn(g, 372, c => Grid(c, 378, r =>
                {
                    // Percent fields use a minimum of 0 and a step of 0.0001, so values down to
                    // four decimal places step cleanly.
                    GridCell(r, 380, 6, i => NumberField(i, 383, $"{Loc("Entry_Change")}(%)", Loc("This_field_is_required"), 0m, 0.0001m, model.OpenPercentLimit, value => model.OpenPercentLimit = value));
                    GridCell(r, 394, 6, i => NumberField(i, 397, $"{Loc("Callback")}(%)", Loc("This_field_is_required"), 0m, 0.0001m, model.OpenPercentBack, value => model.OpenPercentBack = value));
                }));
                FormColumn(g, 408, c => Grid(c, 414, r =>
                {
                    // Amount fields step by 0.00000001, eight decimal places, with a minimum of 0.
                    GridCell(r, 416, 6, i => NumberField(i, 419, Loc("Initial_Entry_Amount"), Loc("This_field_is_required"), 0m, 0.00000001m, model.OpenAmt, value => model.OpenAmt = value));
                    GridCell(r, 430, 6, i => NumberField(i, 433, Loc("Max_Position_Amount"), Loc("This_field_is_required"), 0m, 0.00000001m, model.MaxReinforceAmount, value => model.MaxReinforceAmount = value));
                }));
                FormColumn(g, 444, c => Grid(c, 450, r =>
                {
                    // Passing null as step leaves Step unset, so the numeric field uses its own
                    // default step; the minimum is still 0.
                    GridCell(r, 452, 6, i => NumberField(i, 455, "开仓起始价格", Loc("This_field_is_required"), 0m, null, model.OpenStartPrice, value => model.OpenStartPrice = value));
                    GridCell(r, 465, 6, i => NumberField(i, 468, "开仓截止价格", Loc("This_field_is_required"), 0m, null, model.OpenEndPrice, value => model.OpenEndPrice = value));
                }));
                FormColumn(g, 478, c => Grid(c, 484, r =>
                {
                    // AbnormalRange is stored in minutes, and 0 means the filter is disabled.
                    GridCell(r, 486, 6, i => SelectField(i, 489, Loc("AbnormalRange"), model.AbnormalRange, Setter<int>(value => model.AbnormalRange = value),
                        o =>
                        {
                            SelectOption(o, 498, 0, Loc("Disabled"));
                            // Minute choices are stored as they are, so picking 10 stores 10.
                            foreach (var minutes in new[] { 5, 10, 30 })
                                SelectOption(o, 503, minutes, Loc("minute_n", minutes));
                            // Hour choices are converted to minutes before storing; 4 hours stores
                            // 240 and 48 hours stores 2880, and the label is formatted with the
                            // hour count.
                            foreach (var hours in new[] { 1, 2, 4, 6, 8, 12, 24, 36, 48 })
                                SelectOption(o, 518, hours * 60, Loc("hour_n", hours));
                        }, required: true));
                    GridCell(r, 563, 6, i => NumberField(i, 566, Loc("AbnormalAmplitude"), Loc("This_field_is_required"), 0m, 0.0001m, model.AbnormalAmplitude, value => model.AbnormalAmplitude = value));
                }));
            });
        }

        /// <summary>
        /// Close settings cover the exit method with an optional indicator, the exit change and
        /// callback, the minimum exit change, and the global maximum exit change with its callback.
        /// </summary>
        private void BuildCloseStrategy(RenderTreeBuilder b)
        {
            Section(b, 577, Loc("Close_Strategy"));
            Grid(b, 581, g =>
            {
                FormColumn(g, 583, c => Grid(c, 589, r =>
                {
                    // Only option 0, change alone, fills the whole row; options 1 to 3 involve an
                    // indicator, so the cell shrinks to 6 and the indicator select is added beside
                    // it.
                    GridCell(r, 591, model.CloseOption == 0 ? 12 : 6, i => SelectField(i, 594, Loc("Exit_Method"), model.CloseOption, Setter<int>(value => model.CloseOption = value),
                        o =>
                        {
                            SelectOption(o, 603, 0, Loc("Exit_Only_Change"));
                            SelectOption(o, 608, 1, Loc("Exit_Only_by_Indicator"));
                            SelectOption(o, 613, 2, Loc("Both_Conditions"));
                            SelectOption(o, 618, 3, Loc("Either_Condition"));
                        }, required: true));
                    // The exit indicator select appears for any CloseOption other than 0, which
                    // matches the width rule above.
                    if (model.CloseOption != 0)
                    {
                        GridCell(r, 622, 6, i => SelectField(i, 625, Loc("Exit_Indicators"), model.CloseIndicatorGID, Setter<string>(value => model.CloseIndicatorGID = value), IndicatorOptions(), required: true));
                    }
                }));
                FormColumn(g, 639, c => Grid(c, 645, r =>
                {
                    GridCell(r, 647, 6, i => NumberField(i, 650, $"{Loc("Exit_Change")}(%)", Loc("This_field_is_required"), 0m, 0.0001m, model.ClosePercentLimit, value => model.ClosePercentLimit = value));
                    GridCell(r, 661, 6, i => NumberField(i, 664, $"{Loc("Callback")}(%)", Loc("This_field_is_required"), 0m, 0.0001m, model.ClosePercentBack, value => model.ClosePercentBack = value));
                }));
                // Minimum exit change is a single full-column field with the same 0 minimum and
                // 0.0001 step as the other percentages.
                FormColumn(g, 675, c => NumberField(c, 681, $"{Loc("Min_Exit_Change")}(%)", Loc("This_field_is_required"), 0m, 0.0001m, model.MinClosePercentLimit, value => model.MinClosePercentLimit = value));
                FormColumn(g, 692, c => Grid(c, 698, r =>
                {
                    GridCell(r, 700, 6, i => NumberField(i, 703, $"{Loc("Global_Max_Exit_Change")}(%)", Loc("This_field_is_required"), 0m, 0.0001m, model.MaxClosePercentLimit, value => model.MaxClosePercentLimit = value));
                    GridCell(r, 714, 6, i => NumberField(i, 717, $"{Loc("Callback")}(%)", Loc("This_field_is_required"), 0m, 0.0001m, model.MaxClosePercentBack, value => model.MaxClosePercentBack = value));
                }));
            });
        }

        /// <summary>
        /// Stop-loss settings follow the same method-plus-indicator pattern as the close settings,
        /// driven by DropOption, followed by amount limits and on/off switches.
        /// </summary>
        private void BuildRiskControl(RenderTreeBuilder b)
        {
            Section(b, 728, Loc("Risk_Control_And_Stop_Loss"));
            Grid(b, 732, g =>
            {
                FormColumn(g, 734, c => Grid(c, 740, r =>
                {
                    // As with CloseOption, DropOption 0 keeps the select at full width and any
                    // other value makes room for the stop-loss indicator.
                    GridCell(r, 742, model.DropOption == 0 ? 12 : 6, i => SelectField(i, 745, Loc("SL_Method"), model.DropOption, Setter<int>(value => model.DropOption = value),
                        o =>
                        {
                            SelectOption(o, 754, 0, Loc("SL_Only_Change"));
                            SelectOption(o, 759, 1, Loc("Indicator_Only_SL"));
                            SelectOption(o, 764, 2, Loc("Both_Conditions"));
                            SelectOption(o, 769, 3, Loc("Either_Condition"));
                        }, required: true));
                    if (model.DropOption != 0)
                    {
                        GridCell(r, 773, 6, i => SelectField(i, 776, Loc("SL_Indicator"), model.DropIndicatorGID, Setter<string>(value => model.DropIndicatorGID = value), IndicatorOptions(), required: true));
                    }
                }));
                FormColumn(g, 790, c => Grid(c, 796, r =>
                {
                    GridCell(r, 798, 6, i => NumberField(i, 801, $"{Loc("SL_Change")}(%)", Loc("This_field_is_required"), 0m, 0.0001m, model.DropPercent, value => model.DropPercent = value));
                    GridCell(r, 812, 6, i => NumberField(i, 815, Loc("SL_Activation_Amount"), Loc("This_field_is_required"), 0m, 0.00000001m, model.DropAmt, value => model.DropAmt = value));
                }));
                // This field shows a specific helper text instead of the generic required message
                // used by its neighbours.
                FormColumn(g, 826, c => NumberField(c, 832, Loc("SL_Absolute_Loss"), Loc("SL_at_Absolute_Loss_Amount"), 0m, 0.00000001m, model.AbsLossDrop, value => model.AbsLossDrop = value));
                FormColumn(g, 843, c => SelectField(c, 849, Loc("Stop_Loop_After_SL"), model.StopLoopAfterLoss, Setter<int>(value => model.StopLoopAfterLoss = value), SwitchOptions(), required: true));
                // Cooling-off is an int minute count with a minimum of 0 and a step of 1, so int
                // literals are passed to match its type.
                FormColumn(g, 868, c => NumberField(c, 874, $"{Loc("Cooling_off_Period_After_SL")}(min)", Loc("Unit_min"), 0, 1, model.StopOpenTimeAfterLoss, value => model.StopOpenTimeAfterLoss = value));
                // Unlike the switch just above, this select is not marked required, so the form
                // accepts it without a value.
                FormColumn(g, 885, c => SelectField(c, 891, Loc("SL_First_Entry_at_Full_Position"), model.FullPositionDropFirst, Setter<int>(value => model.FullPositionDropFirst = value), SwitchOptions()));
            });
        }

        /// <summary>
        /// Additional settings cover order type, looping, profit calculation, trend constraint,
        /// position timeout, limit-order pricing, order timeout and fee scheme.
        /// </summary>
        private void BuildAdditionalSettings(RenderTreeBuilder b)
        {
            Section(b, 908, Loc("Additional_Settings"));
            Grid(b, 912, g =>
            {
                // MarketOrderEnabled is an int with four values from 0 to 3 (limit only, market
                // only, market entry, market exit), not a simple boolean.
                FormColumn(g, 914, c => SelectField(c, 920, Loc("Order_Type"), model.MarketOrderEnabled, Setter<int>(value => model.MarketOrderEnabled = value),
                    o =>
                    {
                        SelectOption(o, 929, 0, Loc("Limit_Only"));
                        SelectOption(o, 934, 1, Loc("Market_Only"));
                        SelectOption(o, 939, 2, Loc("Market_Entry"));
                        SelectOption(o, 944, 3, Loc("Market_Exit"));
                    }, required: true));
                FormColumn(g, 949, c => SelectField(c, 955, Loc("Stop_After_Loop"), model.LoopStop, Setter<int>(value => model.LoopStop = value), SwitchOptions(), required: true));
                FormColumn(g, 974, c => SelectField(c, 980, Loc("Profit_Calc_Logic"), model.ProfitSettleType, Setter<int>(value => model.ProfitSettleType = value),
                    o =>
                    {
                        SelectOption(o, 989, 0, Loc("By_Position_Average_Price"));
                        SelectOption(o, 994, 1, Loc("By_Overall_Average_Price"));
                    }, required: true));
                FormColumn(g, 999, c => Grid(c, 1005, r =>
                {
                    // The trend constraint select is not required, and its options are built
                    // inline rather than through IndicatorOptions so that an extra first option
                    // can be added.
                    GridCell(r, 1007, 6, i => SelectField(i, 1010, Loc("Trend_Constraint"), model.ConstraintIndicatorGID, Setter<string>(value => model.ConstraintIndicatorGID = value),
                        o =>
                        {
                            // The first option maps an empty GID to the Disabled label; the
                            // remaining options are the entries of IndicatorList.
                            SelectOption(o, 1017, "", Loc("Disabled"));
                            foreach (var item in IndicatorList)
                                SelectOption(o, 1021, item.GID, item.IndicatorName);
                        }));
                    // The multiplier is a percent with a step of 0.01, which is coarser than the
                    // 0.0001 step of the other percentages.
                    GridCell(r, 1026, 6, i => NumberField(i, 1029, $"{Loc("Trend_Entry_Multiplier")}(%)", Loc("This_field_is_required"), 0m, 0.01m, model.IndicatorFloatRate, value => model.IndicatorFloatRate = value));
                }));
                FormColumn(g, 1040, c => NumberField(c, 1046, $"{Loc("Position_Timeout")}(min)", Loc("Unit_min"), 0, 1, model.HoldTimeLimit, value => model.HoldTimeLimit = value));
                FormColumn(g, 1057, c => NumberField(c, 1063, Loc("Timeout_Exit_Amount"), Loc("Unit_Quote_Currency_Qty"), 0m, 0.00000001m, model.HoldAmtLimit, value => model.HoldAmtLimit = value));
                FormColumn(g, 1074, c => SelectField(c, 1080, Loc("Timeout_Exit_Options"), model.HoldTimeOption, Setter<int>(value => model.HoldTimeOption = value),
                    o =>
                    {
                        SelectOption(o, 1087, 0, Loc("Exit_Regardless_of_PnL"));
                        SelectOption(o, 1092, 1, Loc("Only_Profit_Exit"));
                        SelectOption(o, 1097, 2, Loc("Only_Loss_Exit"));
                    }));
                FormColumn(g, 1102, c => SelectField(c, 1108, Loc("Price_Reference"), model.LimitDepthOption, Setter<int>(value => model.LimitDepthOption = value),
                    o =>
                    {
                        SelectOption(o, 1115, 0, Loc("Mid_Price"));
                        SelectOption(o, 1120, 1, Loc("Opponent_Price"));
                        SelectOption(o, 1125, 2, Loc("Owner_Price"));
                    }));
                FormColumn(g, 1130, c => SelectField(c, 1136, Loc("Order_Book_Level"), model.LimitPriceOption, Setter<int>(value => model.LimitPriceOption = value),
                    o =>
                    {
                        // The stored value is the array index, not the text: index 0 is level "1"
                        // and index 2 is "1-3". The text is only used to format the Level__Price
                        // label.
                        var levels = new[] { "1", "1-2", "1-3", "1-4", "1-5" };
                        for (var level = 0; level < levels.Length; level++)
                            SelectOption(o, 1143, level, Loc("Level__Price", levels[level]));
                    }));
                FormColumn(g, 1168, c => SelectField(c, 1174, Loc("Maintain_Level"), model.CancelExpireKeepDepth, Setter<int>(value => model.CancelExpireKeepDepth = value), SwitchOptions()));
                // Order timeout has no helper text, and Immediate makes the value update as the
                // user types instead of when the field loses focus.
                FormColumn(g, 1191, c => NumberField(c, 1197, $"{Loc("Order_Timeout")}(s)", null, 0, 1, model.CancelExpireLen, value => model.CancelExpireLen = value, immediate: true));
                FormColumn(g, 1208, c => NumberField(c, 1214, $"{Loc("Callback_Multiplier")}(%)", null, 0m, 0.01m, model.AmendPercentBack, value => model.AmendPercentBack = value, immediate: true));
                // Fee options store each scheme's GID and show SolutionName.
                FormColumn(g, 1225, c => SelectField(c, 1231, Loc("Fee_Settings"), model.FeeSolutionGID, Setter<string>(value => model.FeeSolutionGID = value),
                    o =>
                    {
                        foreach (var item in FeeSolutionList)
                            SelectOption(o, 1238, item.GID, item.SolutionName);
                    }));
            });
        }

        /// <summary>
        /// The entry type, held in the page field IsSuperReInforce, decides which fields appear: 0
        /// shows the regular multiplier and change fields, and 1 shows a table of per-step entries.
        /// Any other value shows neither.
        /// </summary>
        private void BuildReinforceSettings(RenderTreeBuilder b)
        {
            Section(b, 1243, Loc("Additional_Entry_Settings"));
            Grid(b, 1247, g =>
            {
                // IsSuperReInforce is bound through Setter, so switching the type re-renders the
                // page and swaps the fields below at once.
                FormColumn(g, 1249, c => SelectField(c, 1255, Loc("Additional_Entry_Type"), IsSuperReInforce, Setter<int>(value => IsSuperReInforce = value),
                    o =>
                    {
                        SelectOption(o, 1262, 0, Loc("Regular_Entry"));
                        SelectOption(o, 1267, 1, Loc("Advanced_Entry"));
                    }));
                FormColumn(g, 1272, c => SelectField(c, 1278, Loc("Additional_Entry_Reference_Price"), model.ReinforceType, Setter<int>(value => model.ReinforceType = value),
                    o =>
                    {
                        SelectOption(o, 1285, 0, Loc("Last_Entry_Price"));
                        SelectOption(o, 1290, 1, Loc("Average_Cost"));
                        SelectOption(o, 1295, 2, Loc("Initial_Entry_Price"));
                    }));
                // Regular entry fields live inside the same grid as the two selects above, so they
                // only exist while the type is 0.
                if (IsSuperReInforce == 0)
                {
                    FormColumn(g, 1299, c => Grid(c, 1305, r =>
                    {
                        GridCell(r, 1307, 6, i => SelectField(i, 1310, Loc("Additional_Entry_Basis"), model.ReinforceFeeType, Setter<int>(value => model.ReinforceFeeType = value),
                            o =>
                            {
                                SelectOption(o, 1317, 0, Loc("Based_on_Initial_Entry_Amount"));
                                SelectOption(o, 1322, 1, Loc("Based_on_Total_Position_Value"));
                            }));
                        GridCell(r, 1327, 6, i => NumberField(i, 1330, $"{Loc("Additional_Entry_Multiplier")}(%)", $"{Loc("Unit")}: %", 0m, 0.0001m, model.ReinforceRate, value => model.ReinforceRate = value));
                    }));
                    FormColumn(g, 1341, c => Grid(c, 1347, r =>
                    {
                        // Passing null as min sets no lower bound, so the entry change may be
                        // negative, unlike every other percent field on the page.
                        GridCell(r, 1349, 6, i => NumberField(i, 1352, $"{Loc("Additional_Entry_Change")}(%)", Loc("This_field_is_required"), null, 0.0001m, model.ReinforcePercent, value => model.ReinforcePercent = value));
                        GridCell(r, 1362, 6, i => NumberField(i, 1365, $"{Loc("Callback")}(%)", Loc("This_field_is_required"), 0m, 0.0001m, model.ReinforcePercentBack, value => model.ReinforcePercentBack = value));
                    }));
                }
            });
            // The advanced table is placed after the grid, under its own section heading, and is
            // only built while IsSuperReInforce is 1.
            if (IsSuperReInforce == 1)
            {
                Section(b, 1375, Loc("Advanced_Entry"));
                b.OpenComponent<MudTable<ReinforceItemInfo>>(1379);
                b.AddComponentParameter(1380, "Items", model.ReinforceConfig);
                b.AddComponentParameter(1381, "Hover", true);
                b.AddComponentParameter(1382, "Elevation", 3);
                b.AddComponentParameter(1383, "Breakpoint", Breakpoint.None);
                b.AddComponentParameter(1384, "Dense", true);
                // With RowsPerPage set to int.MaxValue, every item in ReinforceConfig fits on one
                // page, so the pager area holds only the buttons.
                b.AddComponentParameter(1385, "RowsPerPage", int.MaxValue);
                b.AddComponentParameter(1386, "HeaderContent", (RenderFragment)(h =>
                {
                    HeaderCell(h, 1387, null, t => t.AddContent(0, Loc("Additional_Entry_Method")));
                    HeaderCell(h, 1391, null, t => t.AddContent(0, $"{Loc("Multiplier")}/{Loc("Change")}/{Loc("Callback")}"));
                    HeaderCell(h, 1395, "text-align:right", t => t.AddContent(0, Loc("Action")));
                }));
                // For each item, context is the ReinforceItemInfo and row is the builder; the
                // sequence numbers inside start again at 0 because each fragment has its own frame
                // scope.
                b.AddComponentParameter(1399, "RowTemplate", (RenderFragment<ReinforceItemInfo>)(context => row =>
                {
                    row.OpenComponent<MudTd>(0);
                    row.AddAttribute(1, "ChildContent", (RenderFragment)(cell =>
                    {
                        // ReinforceFeeType 0 shows the initial-amount basis, and any other value
                        // shows the total-position basis.
                        cell.AddContent(2, context.ReinforceFeeType == 0 ? Loc("Initial_Amount") : Loc("Total_Position"));
                        cell.AddContent(3, " \u00A0No.");
                        // The displayed number is the item's position in ReinforceConfig plus one,
                        // so the first item shows No.1 and the numbering follows the list order.
                        cell.AddContent(4, model.ReinforceConfig.IndexOf(context) + 1);
                        cell.AddMarkupContent(5, "<br>");
                        // Values 0, 1 and 2 have their own labels, while 3 and any higher value
                        // fall to the default either-condition label.
                        cell.AddContent(6, context.IndicatorOption switch
                        {
                            0 => Loc("Additional_Entry_Change"),
                            1 => Loc("Indicators_Only"),
                            2 => Loc("Both_Conditions"),
                            _ => Loc("Either_Condition")
                        });
                    }));
                    row.CloseComponent();
                    row.OpenComponent<MudTd>(7);
                    // The three numbers are joined with slashes in the header's order; for example
                    // rate 100, change 2 and callback 0.5 show as "100/2/0.5".
                    row.AddAttribute(8, "ChildContent", (RenderFragment)(cell => cell.AddContent(9, $"{context.ReinforceRate}/{context.ReinforcePercent}/{context.ReinforcePercentBack}")));
                    row.CloseComponent();
                    row.OpenComponent<MudTd>(10);
                    row.AddComponentParameter(11, "Style", "text-align:right");
                    row.AddAttribute(12, "ChildContent", (RenderFragment)(cell =>
                    {
                        IconAction(cell, 13, CopyIconSvg, Color.Info, () => CopyReinforceItem(context));
                        cell.AddMarkupContent(14, " &nbsp; ");
                        // Edit passes the item's current index as found by IndexOf, together with
                        // the item itself, so the dialog knows which slot to replace.
                        IconAction(cell, 15, EditIconSvg, Color.Primary, () => EditReinforceItemDialog(model.ReinforceConfig.IndexOf(context), context));
                        cell.AddMarkupContent(16, " &nbsp; ");
                        IconAction(cell, 17, DeleteIconSvg, Color.Error, () => DeleteReinforceItem(context));
                    }));
                    row.CloseComponent();
                }));
                b.AddComponentParameter(1439, "NoRecordsContent", NoRecordsContent());
                b.AddComponentParameter(1443, "PagerContent", (RenderFragment)(p => TableButtons(p, 1444, s =>
                {
                    // Add passes index -1 and a null item; this is how the dialog is told to
                    // create a new entry instead of editing an existing one.
                    TableButton(s, 1449, Color.Primary, () => EditReinforceItemDialog(-1, null), Loc("Add"));
                    TableButton(s, 1457, Color.Info, () => ReinforceCalc(), Loc("Reinforce_calculate"));
                })));
                b.CloseComponent();
            }
        }

        /// <summary>
        /// Tiered take-profit rules are always shown as a table over model.ResistanceConfig, with
        /// copy, edit, delete and add actions that mirror the advanced entry table.
        /// </summary>
        private void BuildResistanceSettings(RenderTreeBuilder b)
        {
            Section(b, 1464, Loc("Tiered_TP_Config"));
            b.OpenComponent<MudTable<ResistanceItemInfo>>(1468);
            b.AddComponentParameter(1469, "Items", model.ResistanceConfig);
            b.AddComponentParameter(1470, "Hover", true);
            b.AddComponentParameter(1471, "Elevation", 3);
            b.AddComponentParameter(1472, "Breakpoint", Breakpoint.None);
            b.AddComponentParameter(1473, "Dense", true);
            b.AddComponentParameter(1474, "Striped", true);
            b.AddComponentParameter(1475, "RowsPerPage", int.MaxValue);
            b.AddComponentParameter(1476, "HeaderContent", (RenderFragment)(h =>
            {
                HeaderCell(h, 1477, null, t => t.AddContent(0, Loc("TP_Method")));
                HeaderCell(h, 1481, null, t =>
                {
                    t.AddContent(0, Loc("Exit_Position"));
                    t.AddContent(1, "/");
                    t.AddContent(2, Loc("Callback"));
                    t.AddContent(3, "/");
                    t.AddContent(4, Loc("Min_Exit_Change_s"));
                });
                HeaderCell(h, 1489, "text-align:right", t => t.AddContent(0, Loc("Action")));
            }));
            b.AddComponentParameter(1493, "RowTemplate", (RenderFragment<ResistanceItemInfo>)(context => row =>
            {
                row.OpenComponent<MudTd>(0);
                row.AddAttribute(1, "ChildContent", (RenderFragment)(cell =>
                {
                    // ResistanceType 0 shows total take-profit, and any other value shows single
                    // take-profit.
                    cell.AddContent(2, context.ResistanceType == 0 ? Loc("Total_TP") : Loc("Single_TP"));
                    cell.AddContent(3, " \u00A0No.");
                    cell.AddContent(4, model.ResistanceConfig.IndexOf(context) + 1);
                    cell.AddMarkupContent(5, "<br>");
                    // Values 0 to 3 are named explicitly here; 4 and above show the
                    // either-met-and-in-profit label, so this table has one more mode than the
                    // entry table.
                    cell.AddContent(6, context.IndicatorOption switch
                    {
                        0 => Loc("Exit_Only_Change"),
                        1 => Loc("Indicators_Only"),
                        2 => Loc("Both_Conditions"),
                        3 => Loc("Either_Condition"),
                        _ => Loc("Either_Met_and_In_Profit")
                    });
                }));
                row.CloseComponent();
                row.OpenComponent<MudTd>(7);
                // The cell shows exit position, callback and minimum exit change joined with
                // slashes, in the same order as the header.
                row.AddAttribute(8, "ChildContent", (RenderFragment)(cell => cell.AddContent(9, $"{context.ResistancePercent}/{context.ResistancePercentBack}/{context.MinResistancePercent}")));
                row.CloseComponent();
                row.OpenComponent<MudTd>(10);
                row.AddComponentParameter(11, "Style", "text-align:right");
                row.AddAttribute(12, "ChildContent", (RenderFragment)(cell =>
                {
                    IconAction(cell, 13, CopyIconSvg, Color.Info, () => CopyResistanceItem(context));
                    cell.AddMarkupContent(14, " &nbsp; ");
                    // Like the entry table, edit passes the current list index found by IndexOf,
                    // while Add below passes -1 and null.
                    IconAction(cell, 15, EditIconSvg, Color.Primary, () => EditResistanceItemDialog(model.ResistanceConfig.IndexOf(context), context));
                    cell.AddMarkupContent(16, " &nbsp; ");
                    IconAction(cell, 17, DeleteIconSvg, Color.Warning, () => DeleteResistanceItem(context));
                }));
                row.CloseComponent();
            }));
            b.AddComponentParameter(1534, "NoRecordsContent", NoRecordsContent());
            b.AddComponentParameter(1538, "PagerContent", (RenderFragment)(p => TableButtons(p, 1539, s =>
            {
                TableButton(s, 1544, Color.Primary, () => EditResistanceItemDialog(-1, null), Loc("Add"));
            })));
            b.CloseComponent();
        }

        /// <summary>
        /// Looks the text up in L by its plain string key.
        /// </summary>
        private string Loc(string key) => L[key];

        /// <summary>
        /// The overload with arguments formats the localized string through the localizer's
        /// indexer; for example Loc("minute_n", 5) fills the number into the minute_n text. A call
        /// with a key alone resolves to the overload above.
        /// </summary>
        private string Loc(string key, params object[] arguments) => L[key, arguments];

        /// <summary>
        /// An EventCallback created with this as its receiver makes Blazor re-render this component
        /// after the assignment runs, which is how conditional fields react to changes at once.
        /// </summary>
        private EventCallback<T> Setter<T>(Action<T> assign) => EventCallback.Factory.Create(this, assign);

        /// <summary>
        /// Returns a new fragment on every call, and it reads IndicatorList only when rendered, so
        /// the entry, exit and stop-loss selects always list the current indicators.
        /// </summary>
        private RenderFragment IndicatorOptions() => o =>
        {
            foreach (var item in IndicatorList)
                SelectOption(o, 0, item.GID, item.IndicatorName);
        };

        /// <summary>
        /// Shared options for on/off selects: 0 is Disabled and 1 is Enabled.
        /// </summary>
        private RenderFragment SwitchOptions() => o =>
        {
            SelectOption(o, 0, 0, Loc("Disabled"));
            SelectOption(o, 1, 1, Loc("Enabled"));
        };

        /// <summary>
        /// Passed to both tables as NoRecordsContent, which the table shows when its item list is
        /// empty.
        /// </summary>
        private RenderFragment NoRecordsContent() => b =>
        {
            b.OpenComponent<MudText>(0);
            b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, Loc("No_records"))));
            b.CloseComponent();
        };

        /// <summary>
        /// Wraps a top-bar button in a region at seq, so the numbers 0 to 6 inside cannot clash
        /// with the caller's own sequence numbers.
        /// </summary>
        private void BarButton(RenderTreeBuilder b, int seq, string icon, Variant? variant, Func<Task> onClick, string text)
        {
            b.OpenRegion(seq);
            b.OpenComponent<MudButton>(0);
            b.AddComponentParameter(1, "StartIcon", icon);
            // When variant is null the parameter is left out and MudButton keeps its default look,
            // as the back button does.
            if (variant.HasValue)
                b.AddComponentParameter(2, "Variant", variant.Value);
            b.AddComponentParameter(3, "Color", Color.Inherit);
            // The EventCallback awaits the Func<Task> and then re-renders this component; the
            // click arguments are ignored.
            b.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            b.AddAttribute(5, "ChildContent", (RenderFragment)(c => c.AddContent(6, text)));
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Adds a centered FormSection heading with only a title; the fields of the section are
        /// rendered after it as siblings, not inside it.
        /// </summary>
        private static void Section(RenderTreeBuilder b, int seq, string title)
        {
            b.OpenRegion(seq);
            b.OpenComponent<FormSection>(0);
            b.AddComponentParameter(1, "Title", title);
            b.AddComponentParameter(2, "Centered", true);
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Wraps content in a MudGrid inside its own region, so nested grids can reuse inner
        /// sequence numbers.
        /// </summary>
        private static void Grid(RenderTreeBuilder b, int seq, RenderFragment content)
        {
            b.OpenRegion(seq);
            b.OpenComponent<MudGrid>(0);
            b.AddAttribute(1, "ChildContent", content);
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Standard form column: a 12-unit grid gives one column on extra-small screens, two at md
        /// (12/6), three at lg (12/4) and four at xl (12/3).
        /// </summary>
        private static void FormColumn(RenderTreeBuilder b, int seq, RenderFragment content)
        {
            b.OpenRegion(seq);
            b.OpenComponent<MudItem>(0);
            b.AddComponentParameter(1, "xs", 12);
            b.AddComponentParameter(2, "md", 6);
            b.AddComponentParameter(3, "lg", 4);
            b.AddComponentParameter(4, "xl", 3);
            b.AddAttribute(5, "ChildContent", content);
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Unlike FormColumn, only xs is set, so the width holds at every screen size; two cells of
        /// 6 always sit side by side within their column.
        /// </summary>
        private static void GridCell(RenderTreeBuilder b, int seq, int xs, RenderFragment content)
        {
            b.OpenRegion(seq);
            b.OpenComponent<MudItem>(0);
            b.AddComponentParameter(1, "xs", xs);
            b.AddAttribute(2, "ChildContent", content);
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Read-only field: a small secondary caption stacked over the value in body text, used
        /// instead of inputs once the rule exists.
        /// </summary>
        private static void InfoField(RenderTreeBuilder b, int seq, string label, RenderFragment value)
        {
            b.OpenRegion(seq);
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "d-flex flex-column");
            b.OpenComponent<MudText>(2);
            b.AddComponentParameter(3, "Typo", Typo.caption);
            b.AddComponentParameter(4, "Color", Color.Secondary);
            b.AddComponentParameter(5, "Class", "mb-1");
            b.AddAttribute(6, "ChildContent", (RenderFragment)(t => t.AddContent(7, label)));
            b.CloseComponent();
            b.OpenComponent<MudText>(8);
            b.AddComponentParameter(9, "Typo", Typo.body1);
            b.AddComponentParameter(10, "Style", "font-weight: 500; letter-spacing: 0.5px;");
            b.AddAttribute(11, "ChildContent", value);
            b.CloseComponent();
            b.CloseElement();
            b.CloseRegion();
        }

        /// <summary>
        /// Generic select bound to a value of type T. Options come in as a fragment of SelectOption
        /// items whose values must also be of type T, or they will not match the current value.
        /// </summary>
        private void SelectField<T>(RenderTreeBuilder b, int seq, string label, T value, EventCallback<T> valueChanged, RenderFragment options, bool required = false, bool? disabled = null)
        {
            b.OpenRegion(seq);
            b.OpenComponent<MudSelect<T>>(0);
            // Required is added only when requested, together with the localized RequiredError;
            // otherwise the select is optional for form validation.
            if (required)
            {
                b.AddComponentParameter(1, "Required", true);
                b.AddComponentParameter(2, "RequiredError", Loc("This_field_is_required"));
            }
            b.AddComponentParameter(3, "Variant", Variant.Outlined);
            b.AddComponentParameter(4, "Margin", Margin.Dense);
            b.AddComponentParameter(5, "Label", label);
            // A null disabled leaves out the Disabled parameter, so the select keeps MudSelect's
            // default state.
            if (disabled.HasValue)
                b.AddComponentParameter(6, "Disabled", disabled.Value);
            b.AddComponentParameter(7, "Value", value);
            b.AddComponentParameter(8, "ValueChanged", valueChanged);
            b.AddAttribute(9, "ChildContent", options);
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Static because it needs no localization: callers pass text that is already localized.
        /// Each item shows text and carries value as its selection value.
        /// </summary>
        private static void SelectOption<T>(RenderTreeBuilder b, int seq, T value, string text)
        {
            b.OpenRegion(seq);
            b.OpenComponent<MudSelectItem<T>>(0);
            b.AddComponentParameter(1, "Value", value);
            b.AddAttribute(2, "ChildContent", (RenderFragment)(c => c.AddContent(3, text)));
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// The min and step values are boxed as object and passed as the Min and Step parameters,
        /// so they must have the field's type T. Int fields get int literals and decimal fields get
        /// decimals such as 0m, or assigning the parameter fails when it renders.
        /// </summary>
        private void NumberField<T>(RenderTreeBuilder b, int seq, string label, string helperText, object min, object step, T value, Action<T> assign, bool immediate = false)
        {
            b.OpenRegion(seq);
            b.OpenComponent<MudNumericField<T>>(0);
            b.AddComponentParameter(1, "Label", label);
            // Null helperText, min or step leave the matching parameter out, so the component
            // defaults apply; a null min therefore means no lower bound.
            if (helperText != null)
                b.AddComponentParameter(2, "HelperText", helperText);
            b.AddComponentParameter(3, "Margin", Margin.Dense);
            if (min != null)
                b.AddComponentParameter(4, "Min", min);
            if (step != null)
                b.AddComponentParameter(5, "Step", step);
            if (immediate)
                b.AddComponentParameter(6, "Immediate", true);
            // Spin buttons are hidden, so values are typed rather than stepped with arrows.
            b.AddComponentParameter(7, "HideSpinButtons", true);
            b.AddComponentParameter(8, "Variant", Variant.Outlined);
            b.AddComponentParameter(9, "Value", value);
            // T is inferred from assign, so the value callback has the same type as Value.
            b.AddComponentParameter(10, "ValueChanged", Setter(assign));
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// A null style leaves the Style parameter out; the action column passes text-align:right
        /// so its header lines up with the right-aligned buttons in each row.
        /// </summary>
        private static void HeaderCell(RenderTreeBuilder b, int seq, string style, RenderFragment content)
        {
            b.OpenRegion(seq);
            b.OpenComponent<MudTh>(0);
            if (style != null)
                b.AddComponentParameter(1, "Style", style);
            b.AddAttribute(2, "ChildContent", content);
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Small filled icon button for row actions; like BarButton, the click is wrapped in an
        /// EventCallback on this component, so the page re-renders when the action's task finishes.
        /// </summary>
        private void IconAction(RenderTreeBuilder b, int seq, string icon, Color color, Func<Task> onClick)
        {
            b.OpenRegion(seq);
            b.OpenComponent<MudIconButton>(0);
            b.AddComponentParameter(1, "Variant", Variant.Filled);
            b.AddComponentParameter(2, "Icon", icon);
            b.AddComponentParameter(3, "Size", Size.Small);
            b.AddComponentParameter(4, "Color", color);
            b.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Lays out the table footer buttons in a row pushed to the right edge, with light padding.
        /// </summary>
        private static void TableButtons(RenderTreeBuilder b, int seq, RenderFragment buttons)
        {
            b.OpenRegion(seq);
            b.OpenComponent<MudStack>(0);
            b.AddComponentParameter(1, "Row", true);
            b.AddComponentParameter(2, "Justify", Justify.FlexEnd);
            b.AddComponentParameter(3, "Class", "pa-1");
            b.AddAttribute(4, "ChildContent", buttons);
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Filled small button used in table footers; text is shown as its content, and the click
        /// re-renders this component once onClick completes.
        /// </summary>
        private void TableButton(RenderTreeBuilder b, int seq, Color color, Func<Task> onClick, string text)
        {
            b.OpenRegion(seq);
            b.OpenComponent<MudButton>(0);
            b.AddComponentParameter(1, "Variant", Variant.Filled);
            b.AddComponentParameter(2, "Size", Size.Small);
            b.AddComponentParameter(3, "Color", color);
            b.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            b.AddAttribute(5, "ChildContent", (RenderFragment)(c => c.AddContent(6, text)));
            b.CloseComponent();
            b.CloseRegion();
        }
    }
}
