/*
 * Builds the spot template edit page entirely in C# through RenderTreeBuilder, with no Razor
 * markup. BuildRenderTree emits a sticky app bar with Back, Fill and Save buttons, followed by a
 * MudForm whose content is a run of titled sections. Each section builder lays out its inputs
 * through small wrappers around MudGrid and MudItem. Every input is given the current value and a
 * setter lambda, so an edit writes straight into model or into page state such as
 * IsSuperReInforce, and the next render re-evaluates the conditional layouts. Two tables list
 * reinforce and take-profit rows, each with copy, edit and delete buttons. Every helper opens a
 * region, so its frame numbers restart at 0.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using CaltaZa.Components.CustomComponents;
using CaltaZa.DTO;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using static MudBlazor.CategoryTypes;

namespace CaltaZa.Components.Pages.spot
{
    public partial class TemplateSpotOp : ProtectedPageBase
    {
        /// <summary>
        /// MudBlazor icon constants are SVG strings, so these values go straight into the StartIcon
        /// and Icon attributes of the buttons below.
        /// </summary>
        private const string BackIcon = Icons.Material.Filled.ArrowBackIos;
        private const string FillIcon = Icons.Material.Filled.FileCopy;
        private const string SaveIcon = Icons.Material.Filled.Save;
        private const string CopyIcon = Icons.Material.Filled.CopyAll;
        private const string EditIcon = Icons.Material.Outlined.Edit;
        private const string DeleteIcon = Icons.Material.Outlined.Delete;

        /// <summary>
        /// A localized message shared by every required input on the page.
        /// </summary>
        private string RequiredText => L["This_field_is_required"];

        /// <summary>
        /// Overriding BuildRenderTree takes the place of Razor markup. The sequence numbers are
        /// literal constants because Blazor's diff matches frames between renders by sequence;
        /// computed or reordered numbers would make it rebuild or mismatch frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // One div holds both the app bar and the form.
            builder.OpenElement(0, "div");
            builder.OpenComponent<MudAppBar>(1);
            builder.AddAttribute(2, "Elevation", 0);
            builder.AddAttribute(3, "Color", Color.Transparent);
            builder.AddAttribute(4, "Fixed", false);
            // The bar sticks just below the main app bar. The negative top margin cancels the
            // container's vertical padding so no gap shows above it.
            builder.AddAttribute(5, "Style", "position: sticky; top: var(--mud-appbar-height); z-index: 1000; margin-top: calc(-1 * var(--mud-container-spacing-vertical-1, 16px));");
            // The method group must be cast to RenderFragment, because AddAttribute cannot take a
            // method group without a concrete delegate type.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildAppBarContent);
            builder.CloseComponent();
            builder.OpenComponent<MudForm>(7);
            builder.AddAttribute(8, "Model", model);
            builder.AddAttribute(9, "Style", "margin:10px;");
            // Form content is a method rather than an inline lambda, so it reads the current model
            // and page state each time MudForm renders its child content.
            builder.AddAttribute(10, "ChildContent", (RenderFragment)BuildFormContent);
            // The captured MudForm is assigned during rendering. SaveTpl uses this reference to
            // validate.
            builder.AddComponentReferenceCapture(11, value => form = (MudForm)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Lays out, from left to right: the Back button, a spacer, the ActionName title, another
        /// spacer, then Fill and Save. The two spacers share the free space, which keeps the title
        /// between the button groups.
        /// </summary>
        private void BuildAppBarContent(RenderTreeBuilder builder)
        {
            AddBarButton(builder, 0, BackIcon, null, GoBackAsync, L["Back"]);
            builder.OpenComponent<MudSpacer>(1);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(2);
            builder.AddAttribute(3, "Typo", Typo.h6);
            // The inner lambda has its own builder, so its content starts again at sequence 0.
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(b => b.AddContent(0, ActionName)));
            builder.CloseComponent();
            builder.OpenComponent<MudSpacer>(5);
            builder.CloseComponent();
            AddBarButton(builder, 6, FillIcon, Variant.Outlined, SelectTemplate, L["Fill"]);
            // Added as markup, so the entity renders as a non-breaking space and leaves a small
            // gap between Fill and Save rather than showing literally.
            builder.AddMarkupContent(7, "&nbsp;");
            AddBarButton(builder, 8, SaveIcon, Variant.Outlined, SaveTpl, L["Save"]);
        }

        /// <summary>
        /// Section order here is the on-screen order. Sequence numbers stay unique even when the
        /// advanced section (12 and 13) is skipped.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // Each title takes an even sequence and the grid under it the next odd one. Adding a
            // section means giving it a fresh pair of numbers.
            AddSection(builder, 0, "Basic_Settings");
            AddGrid(builder, 1, BuildBasicSettings);
            AddSection(builder, 2, "Entry_Strategy");
            AddGrid(builder, 3, BuildEntryStrategy);
            AddSection(builder, 4, "Close_Strategy");
            AddGrid(builder, 5, BuildCloseStrategy);
            AddSection(builder, 6, "Risk_Control_And_Stop_Loss");
            AddGrid(builder, 7, BuildRiskControl);
            AddSection(builder, 8, "Additional_Settings");
            AddGrid(builder, 9, BuildAdditionalSettings);
            AddSection(builder, 10, "Additional_Entry_Settings");
            AddGrid(builder, 11, BuildAdditionalEntrySettings);
            // The advanced table depends on the page-level IsSuperReInforce, not on
            // model.IsSuperReInforce. Changing the select shows or hides the section without
            // touching the saved field.
            if (IsSuperReInforce == 1)
            {
                AddSection(builder, 12, "Advanced_Entry");
                // Reinforce rows are not striped, while the take-profit table below is.
                AddTable(builder, 13, model.ReinforceConfig, false, BuildReinforceHeader, BuildReinforceRow, BuildReinforceFooter);
            }
            // The take-profit section is rendered in every mode, unlike the advanced reinforce
            // table above it.
            AddSection(builder, 14, "Tiered_TP_Config");
            AddTable(builder, 15, model.ResistanceConfig, true, BuildResistanceHeader, BuildResistanceRow, BuildResistanceFooter);
        }

        /// <summary>
        /// The two text fields are always required by AddTextField. The direction select maps 0 to
        /// long and 1 to short.
        /// </summary>
        private void BuildBasicSettings(RenderTreeBuilder builder)
        {
            AddColumn(builder, 0, b => AddTextField(b, 0, L["Template_Name"], L["Please_enter_template_name"], model.TemplateName, v => model.TemplateName = v));
            AddColumn(builder, 1, b => AddTextField(b, 0, L["Target_Currency"], L["Please_fill_in_the_applicable_currency"], model.CoinsName, v => model.CoinsName = v));
            // Options turns the value/text tuples into MudSelectItem entries. The int values are
            // what get written to model.OpenType.
            AddColumn(builder, 2, b => AddSelect(b, 0, L["Position_Direction"], true, model.OpenType, v => model.OpenType = v,
                Options((0, L["Long"]), (1, L["Short"]))));
        }

        private void BuildEntryStrategy(RenderTreeBuilder builder)
        {
            // The min of 1 with a step of 1 keeps the spin control from going below one second.
            // The helper text is the shared required message.
            AddColumn(builder, 0, b => AddNumericField(b, 0, $"{L["Monitoring_Duration"]}(s)", RequiredText, 1, 1, model.OpenTimeLimit, v => model.OpenTimeLimit = v));
            // A nested grid inside the column, so the one or two selects share that column's
            // width.
            AddColumn(builder, 1, b => AddGrid(b, 0, g =>
            {
                // The indicator select appears only for OpenDirect 2. The method select then
                // halves to width 6 so both fit on one row; otherwise it spans 12.
                AddCell(g, 0, model.OpenDirect == 2 ? 6 : 12, c => AddSelect(c, 0, L["Entry_Method"], true, model.OpenDirect, v => model.OpenDirect = v,
                    Options((0, L["Rebound"]), (1, L["Trend"]), (2, L["Technical_Indicators"]))));
                // IndicatorOptions(false) offers no empty choice, so one of the listed indicators
                // has to be picked.
                if (model.OpenDirect == 2)
                    AddCell(g, 1, 6, c => AddSelect(c, 0, L["Entry_Technical_Indicators"], true, model.IndicatorGID, v => model.IndicatorGID = v, IndicatorOptions(false)));
            }));
            // The m suffixes on min and step make T decimal. The step of 0.0001 lets the spinner
            // move in four-decimal increments of a percent.
            AddPair(builder, 2,
                b => AddNumericField(b, 0, $"{L["Entry_Change"]}(%)", RequiredText, 0m, 0.0001m, model.OpenPercentLimit, v => model.OpenPercentLimit = v),
                b => AddNumericField(b, 0, $"{L["Callback"]}(%)", RequiredText, 0m, 0.0001m, model.OpenPercentBack, v => model.OpenPercentBack = v));
            // A step of 0.00000001 allows amounts down to eight decimal places.
            AddPair(builder, 3,
                b => AddNumericField(b, 0, L["Initial_Entry_Amount"], RequiredText, 0m, 0.00000001m, model.OpenAmt, v => model.OpenAmt = v),
                b => AddNumericField(b, 0, L["Max_Position_Amount"], RequiredText, 0m, 0.00000001m, model.MaxReinforceAmount, v => model.MaxReinforceAmount = v));
            // The AbnormalRange values are minutes: for example, 60 is 1 hour and 2880 is 48
            // hours. 0 disables the check.
            AddPair(builder, 4,
                b => AddSelect(b, 0, L["AbnormalRange"], true, model.AbnormalRange, v => model.AbnormalRange = v,
                    Options((0, L["Disabled"]),
                        (5, L["minute_n", 5]), (10, L["minute_n", 10]), (30, L["minute_n", 30]),
                        (60, L["hour_n", 1]), (120, L["hour_n", 2]), (240, L["hour_n", 4]), (360, L["hour_n", 6]),
                        (480, L["hour_n", 8]), (720, L["hour_n", 12]), (1440, L["hour_n", 24]), (2160, L["hour_n", 36]),
                        (2880, L["hour_n", 48]))),
                b => AddNumericField(b, 0, L["AbnormalAmplitude"], RequiredText, 0m, 0.0001m, model.AbnormalAmplitude, v => model.AbnormalAmplitude = v));
        }

        /// <summary>
        /// Mirrors the entry layout: a method select that may share its row with an indicator
        /// select, followed by the percentage inputs.
        /// </summary>
        private void BuildCloseStrategy(RenderTreeBuilder builder)
        {
            AddColumn(builder, 0, b => AddGrid(b, 0, g =>
            {
                // Exit method 0 uses change only, so the indicator select is hidden and the method
                // select spans the full width of 12.
                AddCell(g, 0, model.CloseOption == 0 ? 12 : 6, c => AddSelect(c, 0, L["Exit_Method"], true, model.CloseOption, v => model.CloseOption = v,
                    Options((0, L["Exit_Only_Change"]), (1, L["Exit_Only_by_Indicator"]), (2, L["Both_Conditions"]), (3, L["Either_Condition"]))));
                // For CloseOption 1, 2 or 3 the indicator select is rendered at width 6, next to
                // the method select.
                if (model.CloseOption != 0)
                    AddCell(g, 1, 6, c => AddSelect(c, 0, L["Exit_Indicators"], true, model.CloseIndicatorGID, v => model.CloseIndicatorGID = v, IndicatorOptions(false)));
            }));
            AddPair(builder, 1,
                b => AddNumericField(b, 0, $"{L["Exit_Change"]}(%)", RequiredText, 0m, 0.0001m, model.ClosePercentLimit, v => model.ClosePercentLimit = v),
                b => AddNumericField(b, 0, $"{L["Callback"]}(%)", RequiredText, 0m, 0.0001m, model.ClosePercentBack, v => model.ClosePercentBack = v));
            // A lone field in its own column, whereas the neighbouring change and callback inputs
            // come as a pair.
            AddColumn(builder, 2, b => AddNumericField(b, 0, $"{L["Min_Exit_Change"]}(%)", RequiredText, 0m, 0.0001m, model.MinClosePercentLimit, v => model.MinClosePercentLimit = v));
            // The global maximum exit change has its own callback value, separate from the one
            // paired with Exit_Change above.
            AddPair(builder, 3,
                b => AddNumericField(b, 0, $"{L["Global_Max_Exit_Change"]}(%)", RequiredText, 0m, 0.0001m, model.MaxClosePercentLimit, v => model.MaxClosePercentLimit = v),
                b => AddNumericField(b, 0, $"{L["Callback"]}(%)", RequiredText, 0m, 0.0001m, model.MaxClosePercentBack, v => model.MaxClosePercentBack = v));
        }

        /// <summary>
        /// Stop-loss settings follow the same method-plus-indicator layout as the exit section,
        /// then list amounts and on/off switches.
        /// </summary>
        private void BuildRiskControl(RenderTreeBuilder builder)
        {
            AddColumn(builder, 0, b => AddGrid(b, 0, g =>
            {
                // Same layout rule as the exit section: the SL indicator select appears for any
                // DropOption other than 0.
                AddCell(g, 0, model.DropOption == 0 ? 12 : 6, c => AddSelect(c, 0, L["SL_Method"], true, model.DropOption, v => model.DropOption = v,
                    Options((0, L["SL_Only_Change"]), (1, L["Indicator_Only_SL"]), (2, L["Both_Conditions"]), (3, L["Either_Condition"]))));
                if (model.DropOption != 0)
                    AddCell(g, 1, 6, c => AddSelect(c, 0, L["SL_Indicator"], true, model.DropIndicatorGID, v => model.DropIndicatorGID = v, IndicatorOptions(false)));
            }));
            AddPair(builder, 1,
                b => AddNumericField(b, 0, $"{L["SL_Change"]}(%)", RequiredText, 0m, 0.0001m, model.DropPercent, v => model.DropPercent = v),
                b => AddNumericField(b, 0, L["SL_Activation_Amount"], RequiredText, 0m, 0.00000001m, model.DropAmt, v => model.DropAmt = v));
            // This field uses its own helper text instead of the shared required message, but
            // AddNumericField still marks it Required.
            AddColumn(builder, 2, b => AddNumericField(b, 0, L["SL_Absolute_Loss"], L["SL_at_Absolute_Loss_Amount"], 0m, 0.00000001m, model.AbsLossDrop, v => model.AbsLossDrop = v));
            AddColumn(builder, 3, b => AddSelect(b, 0, L["Stop_Loop_After_SL"], true, model.StopLoopAfterLoss, v => model.StopLoopAfterLoss = v,
                Options((0, L["Disabled"]), (1, L["Enabled"]))));
            // Integer minutes with a minimum of 0 and a step of 1.
            AddColumn(builder, 4, b => AddNumericField(b, 0, $"{L["Cooling_off_Period_After_SL"]}(min)", L["Unit_min"], 0, 1, model.StopOpenTimeAfterLoss, v => model.StopOpenTimeAfterLoss = v));
            // Passing false for required leaves this select without a required check, unlike the
            // method select above.
            AddColumn(builder, 5, b => AddSelect(b, 0, L["SL_First_Entry_at_Full_Position"], false, model.FullPositionDropFirst, v => model.FullPositionDropFirst = v,
                Options((0, L["Disabled"]), (1, L["Enabled"]))));
        }

        private void BuildAdditionalSettings(RenderTreeBuilder builder)
        {
            // MarketOrderEnabled is a four-way choice here, 0 to 3, not a plain on/off flag.
            AddColumn(builder, 0, b => AddSelect(b, 0, L["Order_Type"], true, model.MarketOrderEnabled, v => model.MarketOrderEnabled = v,
                Options((0, L["Limit_Only"]), (1, L["Market_Only"]), (2, L["Market_Entry"]), (3, L["Market_Exit"]))));
            AddColumn(builder, 1, b => AddSelect(b, 0, L["Stop_After_Loop"], true, model.LoopStop, v => model.LoopStop = v,
                Options((0, L["Disabled"]), (1, L["Enabled"]))));
            AddColumn(builder, 2, b => AddSelect(b, 0, L["Profit_Calc_Logic"], true, model.ProfitSettleType, v => model.ProfitSettleType = v,
                Options((0, L["By_Position_Average_Price"]), (1, L["By_Overall_Average_Price"]))));
            // IndicatorOptions(true) adds the empty-string choice first, so ConstraintIndicatorGID
            // can be left as "" to switch the constraint off. The multiplier steps by 0.01
            // percent.
            AddPair(builder, 3,
                b => AddSelect(b, 0, L["Trend_Constraint"], false, model.ConstraintIndicatorGID, v => model.ConstraintIndicatorGID = v, IndicatorOptions(true)),
                b => AddNumericField(b, 0, $"{L["Trend_Entry_Multiplier"]}(%)", RequiredText, 0m, 0.01m, model.IndicatorFloatRate, v => model.IndicatorFloatRate = v));
            AddColumn(builder, 4, b => AddNumericField(b, 0, $"{L["Position_Timeout"]}(min)", L["Unit_min"], 0, 1, model.HoldTimeLimit, v => model.HoldTimeLimit = v));
            AddColumn(builder, 5, b => AddNumericField(b, 0, L["Timeout_Exit_Amount"], L["Unit_Quote_Currency_Qty"], 0m, 0.00000001m, model.HoldAmtLimit, v => model.HoldAmtLimit = v));
            AddColumn(builder, 6, b => AddSelect(b, 0, L["Timeout_Exit_Options"], false, model.HoldTimeOption, v => model.HoldTimeOption = v,
                Options((0, L["Exit_Regardless_of_PnL"]), (1, L["Only_Profit_Exit"]), (2, L["Only_Loss_Exit"]))));
            AddColumn(builder, 7, b => AddSelect(b, 0, L["Price_Reference"], false, model.LimitDepthOption, v => model.LimitDepthOption = v,
                Options((0, L["Mid_Price"]), (1, L["Opponent_Price"]), (2, L["Owner_Price"]))));
            // The option values are 0 to 4, and the level ranges are passed as format arguments: 0
            // shows level 1 and 4 shows levels 1-5.
            AddColumn(builder, 8, b => AddSelect(b, 0, L["Order_Book_Level"], false, model.LimitPriceOption, v => model.LimitPriceOption = v,
                Options((0, L["Level__Price", "1"]), (1, L["Level__Price", "1-2"]), (2, L["Level__Price", "1-3"]), (3, L["Level__Price", "1-4"]), (4, L["Level__Price", "1-5"]))));
            AddColumn(builder, 9, b => AddSelect(b, 0, L["Maintain_Level"], false, model.CancelExpireKeepDepth, v => model.CancelExpireKeepDepth = v,
                Options((0, L["Disabled"]), (1, L["Enabled"]))));
            // Immediate makes the value update on every keystroke rather than on blur. The helper
            // text is null, so none is shown.
            AddColumn(builder, 10, b => AddNumericField(b, 0, $"{L["Order_Timeout"]}(s)", null, 0, 1, model.CancelExpireLen, v => model.CancelExpireLen = v, immediate: true));
            AddColumn(builder, 11, b => AddNumericField(b, 0, $"{L["Callback_Multiplier"]}(%)", null, 0m, 0.01m, model.AmendPercentBack, v => model.AmendPercentBack = v, immediate: true));
            // The fee items are built from FeeSolutionList at each render, so the choices follow
            // whatever that list holds at the time. Each item's GID is the bound value.
            AddColumn(builder, 12, b => AddSelect(b, 0, L["Fee_Settings"], false, model.FeeSolutionGID, v => model.FeeSolutionGID = v, items =>
            {
                // All items share sequence 0 inside the loop, so the diff matches them by
                // position, as with Options.
                foreach (var item in FeeSolutionList)
                    AddSelectItem(items, 0, item.GID, item.SolutionName);
            }));
        }

        /// <summary>
        /// Fields in this section depend on the page-level IsSuperReInforce, which the first select
        /// writes.
        /// </summary>
        private void BuildAdditionalEntrySettings(RenderTreeBuilder builder)
        {
            // This select binds the page field, not the model. Through the EventCallback the
            // change triggers a re-render that swaps the regular fields below for the advanced
            // table further down the form.
            AddColumn(builder, 0, b => AddSelect(b, 0, L["Additional_Entry_Type"], false, IsSuperReInforce, v => IsSuperReInforce = v,
                Options((0, L["Regular_Entry"]), (1, L["Advanced_Entry"]))));
            // The reference price is shown in both regular and advanced mode.
            AddColumn(builder, 1, b => AddSelect(b, 0, L["Additional_Entry_Reference_Price"], false, model.ReinforceType, v => model.ReinforceType = v,
                Options((0, L["Last_Entry_Price"]), (1, L["Average_Cost"]), (2, L["Initial_Entry_Price"]))));
            // The regular add-position fields appear only in regular mode. In advanced mode the
            // per-row settings in the table take their place.
            if (IsSuperReInforce == 0)
            {
                AddPair(builder, 2,
                    b => AddSelect(b, 0, L["Additional_Entry_Basis"], false, model.ReinforceFeeType, v => model.ReinforceFeeType = v,
                        Options((0, L["Based_on_Initial_Entry_Amount"]), (1, L["Based_on_Total_Position_Value"]))),
                    b => AddNumericField(b, 0, $"{L["Additional_Entry_Multiplier"]}(%)", $"{L["Unit"]}: %", 0m, 0.0001m, model.ReinforceRate, v => model.ReinforceRate = v));
                // No Min is set for the change field, so negative values can be entered here,
                // unlike the neighbouring fields that start at 0.
                AddPair(builder, 3,
                    b => AddNumericField(b, 0, $"{L["Additional_Entry_Change"]}(%)", RequiredText, null, 0.0001m, model.ReinforcePercent, v => model.ReinforcePercent = v),
                    b => AddNumericField(b, 0, $"{L["Callback"]}(%)", RequiredText, 0m, 0.0001m, model.ReinforcePercentBack, v => model.ReinforcePercentBack = v));
            }
        }

        /// <summary>
        /// Three header cells that line up with the three cells of BuildReinforceRow. The last one
        /// is right-aligned to sit over the action buttons.
        /// </summary>
        private void BuildReinforceHeader(RenderTreeBuilder builder)
        {
            AddTableCell<MudTh>(builder, 0, false, b => b.AddContent(0, L["Additional_Entry_Method"]));
            AddTableCell<MudTh>(builder, 1, false, b => b.AddContent(0, $"{L["Multiplier"]}/{L["Change"]}/{L["Callback"]}"));
            AddTableCell<MudTh>(builder, 2, true, b => b.AddContent(0, L["Action"]));
        }

        /// <summary>
        /// RowTemplate calls this once per item. The method group converts to
        /// RenderFragment&lt;ReinforceItemInfo&gt;, and the returned fragment closes over context,
        /// which is that row's item.
        /// </summary>
        private RenderFragment BuildReinforceRow(ReinforceItemInfo context) => builder =>
        {
            AddTableCell<MudTd>(builder, 0, false, b =>
            {
                // The label shows Initial_Amount when ReinforceFeeType is 0; any other value shows
                // Total_Position.
                b.AddContent(0, context.ReinforceFeeType == 0 ? (string)L["Initial_Amount"] : L["Total_Position"]);
                // The non-breaking space keeps the label and "No." together on one line.
                b.AddContent(1, " \u00A0No.");
                // The row number comes from IndexOf on every render. It is the position of the
                // first matching element, plus 1.
                b.AddContent(2, model.ReinforceConfig.IndexOf(context) + 1);
                b.AddMarkupContent(3, "<br>");
                // IndicatorOption values above 2 all fall back to Either_Condition.
                string conditionText = context.IndicatorOption switch
                {
                    0 => L["Additional_Entry_Change"],
                    1 => L["Indicators_Only"],
                    2 => L["Both_Conditions"],
                    _ => L["Either_Condition"]
                };
                b.AddContent(4, conditionText);
            });
            // Shows the three values in header order. A row with rate 100, change 2 and callback
            // 0.5 displays "100/2/0.5", formatted with the current culture by string
            // interpolation.
            AddTableCell<MudTd>(builder, 1, false, b => b.AddContent(0, $"{context.ReinforceRate}/{context.ReinforcePercent}/{context.ReinforcePercentBack}"));
            AddTableCell<MudTd>(builder, 2, true, b =>
            {
                // Each lambda captures context, so clicking acts on this row's item and not on
                // whichever row rendered last.
                AddIconButton(b, 0, CopyIcon, Color.Info, () => CopyReinforceItem(context));
                b.AddMarkupContent(1, "&nbsp;");
                // The edit index is looked up when the button is clicked, so it reflects the list
                // order at that moment.
                AddIconButton(b, 2, EditIcon, Color.Primary, () => EditReinforceItemDialog(model.ReinforceConfig.IndexOf(context), context));
                b.AddMarkupContent(3, "&nbsp;");
                // Delete is coloured Error here, while the take-profit table uses Warning.
                AddIconButton(b, 4, DeleteIcon, Color.Error, () => DeleteReinforceItem(context));
            });
        };

        /// <summary>
        /// The footer goes into the table's PagerContent slot, so these buttons appear below the
        /// rows.
        /// </summary>
        private void BuildReinforceFooter(RenderTreeBuilder builder)
        {
            AddButtonRow(builder, 0, b =>
            {
                // Index -1 with a null item tells the edit dialog to add a new row rather than
                // edit one.
                AddTableButton(b, 0, L["Add"], Color.Primary, () => EditReinforceItemDialog(-1, null));
                // ReinforceCalc is passed as a Func<Task> method group and wrapped by
                // AddTableButton into an EventCallback.
                AddTableButton(b, 1, L["Reinforce_calculate"], Color.Info, ReinforceCalc);
            });
        }

        /// <summary>
        /// Header cells in the same order as the cells in BuildResistanceRow.
        /// </summary>
        private void BuildResistanceHeader(RenderTreeBuilder builder)
        {
            AddTableCell<MudTh>(builder, 0, false, b => b.AddContent(0, L["TP_Method"]));
            AddTableCell<MudTh>(builder, 1, false, b => b.AddContent(0, $"{L["Exit_Position"]}/{L["Callback"]}/{L["Min_Exit_Change_s"]}"));
            AddTableCell<MudTh>(builder, 2, true, b => b.AddContent(0, L["Action"]));
        }

        /// <summary>
        /// Built the same way as BuildReinforceRow, but over ResistanceItemInfo items from
        /// model.ResistanceConfig.
        /// </summary>
        private RenderFragment BuildResistanceRow(ResistanceItemInfo context) => builder =>
        {
            AddTableCell<MudTd>(builder, 0, false, b =>
            {
                // ResistanceType 0 is labelled Total_TP; every other value is labelled Single_TP.
                b.AddContent(0, context.ResistanceType == 0 ? (string)L["Total_TP"] : L["Single_TP"]);
                b.AddContent(1, " \u00A0No.");
                // The row number is the one-based list position, worked out exactly as in the
                // reinforce rows.
                b.AddContent(2, model.ResistanceConfig.IndexOf(context) + 1);
                b.AddMarkupContent(3, "<br>");
                // In take-profit rows, values above 3 all map to Either_Met_and_In_Profit.
                string conditionText = context.IndicatorOption switch
                {
                    0 => L["Exit_Only_Change"],
                    1 => L["Indicators_Only"],
                    2 => L["Both_Conditions"],
                    3 => L["Either_Condition"],
                    _ => L["Either_Met_and_In_Profit"]
                };
                b.AddContent(4, conditionText);
            });
            // Columns are exit position, callback and minimum exit change, joined by slashes to
            // match the header.
            AddTableCell<MudTd>(builder, 1, false, b => b.AddContent(0, $"{context.ResistancePercent}/{context.ResistancePercentBack}/{context.MinResistancePercent}"));
            AddTableCell<MudTd>(builder, 2, true, b =>
            {
                AddIconButton(b, 0, CopyIcon, Color.Info, () => CopyResistanceItem(context));
                b.AddMarkupContent(1, "&nbsp;");
                AddIconButton(b, 2, EditIcon, Color.Primary, () => EditResistanceItemDialog(model.ResistanceConfig.IndexOf(context), context));
                b.AddMarkupContent(3, "&nbsp;");
                AddIconButton(b, 4, DeleteIcon, Color.Warning, () => DeleteResistanceItem(context));
            });
        };

        /// <summary>
        /// Take-profit rows have only an Add button. Unlike reinforce rows, they have no calculate
        /// action.
        /// </summary>
        private void BuildResistanceFooter(RenderTreeBuilder builder)
        {
            // Index -1 with a null item opens the dialog in add mode.
            AddButtonRow(builder, 0, b => AddTableButton(b, 0, L["Add"], Color.Primary, () => EditResistanceItemDialog(-1, null)));
        }

        /// <summary>
        /// Renders a centered FormSection whose Title is looked up from titleKey at render time, so
        /// the heading follows the current culture.
        /// </summary>
        private void AddSection(RenderTreeBuilder builder, int sequence, string titleKey)
        {
            // Each helper opens a region so it can number its own frames from 0. Callers only need
            // distinct sequence numbers among siblings.
            builder.OpenRegion(sequence);
            builder.OpenComponent<FormSection>(0);
            builder.AddAttribute(1, "Title", (string)L[titleKey]);
            builder.AddAttribute(2, "Centered", true);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// A grid wrapper with no spacing options; the content supplies its own items.
        /// </summary>
        private static void AddGrid(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            // MudGrid receives the fragment as its child content. The content is expected to emit
            // MudItem cells.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// A responsive column: full width on xs, half on md, a third on lg and a quarter on xl.
        /// </summary>
        private static void AddColumn(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            // The region lets the MudItem and its attributes use sequences 0 to 5, whatever
            // sequence the caller passes in.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            // Widths are out of 12 grid columns: 12 is full width, 6 half, 4 a third and 3 a
            // quarter.
            builder.AddAttribute(1, "xs", 12);
            builder.AddAttribute(2, "md", 6);
            builder.AddAttribute(3, "lg", 4);
            builder.AddAttribute(4, "xl", 3);
            builder.AddAttribute(5, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Only xs is set, so the given width applies at every screen size. AddPair and the
        /// method/indicator rows rely on this to keep their cells side by side.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, int sequence, int xs, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", xs);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Two half-width cells (6 + 6 = 12) inside one responsive column.
        /// </summary>
        private static void AddPair(RenderTreeBuilder builder, int sequence, RenderFragment left, RenderFragment right)
        {
            // Worked example: at md the column is half the page, so each cell of a pair is a
            // quarter of the page width.
            AddColumn(builder, sequence, b => AddGrid(b, 0, g =>
            {
                AddCell(g, 0, 6, left);
                AddCell(g, 1, 6, right);
            }));
        }

        /// <summary>
        /// Text inputs are always required and use the shared RequiredError message, so MudForm
        /// validation fails while any of them is empty.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string helperText, string value, Action<string> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddAttribute(1, "Label", label);
            builder.AddAttribute(2, "HelperText", helperText);
            builder.AddAttribute(3, "Margin", Margin.Dense);
            builder.AddAttribute(4, "Required", true);
            builder.AddAttribute(5, "RequiredError", RequiredText);
            builder.AddAttribute(6, "Variant", Variant.Outlined);
            builder.AddAttribute(7, "Value", value);
            // The setter runs through an EventCallback whose receiver is this component. When the
            // receiver handles events, as ComponentBase does, the component re-renders after the
            // value is stored.
            builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// A null min leaves Min unset entirely, and a null helperText leaves HelperText unset.
        /// Required is always set for numeric fields.
        /// </summary>
        private void AddNumericField<T>(RenderTreeBuilder builder, int sequence, string label, string? helperText, T? min, T step, T value, Action<T> setValue, bool immediate = false) where T : struct
        {
            // T is a struct, so T? is Nullable<T>. That is what lets callers pass null to mean "no
            // minimum".
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudNumericField<T>>(0);
            builder.AddAttribute(1, "Label", label);
            // Skipping sequence 2 when there is no helper text is allowed, because sequences only
            // need to increase within the region.
            if (helperText != null)
                builder.AddAttribute(2, "HelperText", helperText);
            builder.AddAttribute(3, "Margin", Margin.Dense);
            // Min only limits what the spin control allows. The Range attributes on the model are
            // what MudForm validation checks.
            if (min.HasValue)
                builder.AddAttribute(4, "Min", min.Value);
            builder.AddAttribute(5, "Step", step);
            builder.AddAttribute(6, "Required", true);
            // Without Immediate the value is committed when the field loses focus rather than on
            // each keystroke.
            if (immediate)
                builder.AddAttribute(7, "Immediate", true);
            builder.AddAttribute(8, "Variant", Variant.Outlined);
            builder.AddAttribute(9, "Value", value);
            builder.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// When required is false, neither Required nor RequiredError is added, so the field can be
        /// left at its default value.
        /// </summary>
        private void AddSelect<T>(RenderTreeBuilder builder, int sequence, string label, bool required, T value, Action<T> setValue, RenderFragment items)
        {
            // Generic over the bound type. T is inferred from value and setValue, so the values in
            // the items fragment must be of the same type.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSelect<T>>(0);
            if (required)
            {
                builder.AddAttribute(1, "Required", true);
                builder.AddAttribute(2, "RequiredError", RequiredText);
            }
            builder.AddAttribute(3, "Variant", Variant.Outlined);
            builder.AddAttribute(4, "Margin", Margin.Dense);
            builder.AddAttribute(5, "Label", label);
            builder.AddAttribute(6, "Value", value);
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            // The option list comes in as a fragment, from either Options or IndicatorOptions or
            // an inline loop.
            builder.AddAttribute(8, "ChildContent", items);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each item's text is wrapped in its own small fragment, because MudSelectItem takes its
        /// label as child content.
        /// </summary>
        private static void AddSelectItem<T>(RenderTreeBuilder builder, int sequence, T value, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSelectItem<T>>(0);
            builder.AddAttribute(1, "Value", value);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Every option uses sequence 0 inside the loop. Blazor accepts repeated sequence numbers
        /// from a loop, but it diffs them by position.
        /// </summary>
        private static RenderFragment Options(params (int Value, string Text)[] options) => builder =>
        {
            // Items appear in the order they are given. The first tuple is the first entry in the
            // dropdown.
            foreach (var option in options)
                AddSelectItem(builder, 0, option.Value, option.Text);
        };

        /// <summary>
        /// With withDisabled, an item with value "" comes first and stands for no indicator. This
        /// is used for the constraint indicator, which is allowed to be empty.
        /// </summary>
        private RenderFragment IndicatorOptions(bool withDisabled) => builder =>
        {
            // The optional empty item uses sequence 0 and the loop items use 1, so adding or
            // removing the empty item does not shift how the indicator items are matched.
            if (withDisabled)
                AddSelectItem(builder, 0, "", L["Disabled"]);
            // The indicator items are read from IndicatorList at render time. Each GID is the
            // value written to the bound field.
            foreach (var item in IndicatorList)
                AddSelectItem(builder, 1, item.GID, item.IndicatorName);
        };

        /// <summary>
        /// Wraps MudTable for both editable lists. Items is the live list from model, so after it
        /// changes, the next render shows the new rows.
        /// </summary>
        private void AddTable<TItem>(RenderTreeBuilder builder, int sequence, IEnumerable<TItem> items, bool striped, RenderFragment header, RenderFragment<TItem> row, RenderFragment pager)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTable<TItem>>(0);
            builder.AddAttribute(1, "Items", items);
            builder.AddAttribute(2, "Hover", true);
            builder.AddAttribute(3, "Elevation", 3);
            // Breakpoint.None keeps the normal table layout at every width instead of switching to
            // the stacked small-screen layout.
            builder.AddAttribute(4, "Breakpoint", Breakpoint.None);
            builder.AddAttribute(5, "Dense", true);
            if (striped)
                builder.AddAttribute(6, "Striped", true);
            // Setting RowsPerPage to int.MaxValue puts every row on one page. That lets the pager
            // slot hold the Add/Calculate buttons instead of paging controls.
            builder.AddAttribute(7, "RowsPerPage", int.MaxValue);
            builder.AddAttribute(8, "HeaderContent", header);
            builder.AddAttribute(9, "RowTemplate", row);
            // When the list is empty, a localized "No records" text takes the place of the rows,
            // and the pager-slot buttons still show so a first row can be added.
            builder.AddAttribute(10, "NoRecordsContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudText>(0);
                b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(0, L["No_records"])));
                b.CloseComponent();
            }));
            builder.AddAttribute(11, "PagerContent", pager);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// TCell is MudTh or MudTd. alignRight is used for the action column.
        /// </summary>
        private static void AddTableCell<TCell>(RenderTreeBuilder builder, int sequence, bool alignRight, RenderFragment content) where TCell : IComponent
        {
            // TCell must be an IComponent so it can be opened as a component. Any content goes in
            // as ChildContent.
            builder.OpenRegion(sequence);
            builder.OpenComponent<TCell>(0);
            if (alignRight)
                builder.AddAttribute(1, "Style", "text-align:right");
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private static void AddButtonRow(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            // A horizontal MudStack with FlexEnd justification pushes the buttons to the right
            // edge, and pa-1 adds a small padding.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudStack>(0);
            builder.AddAttribute(1, "Row", true);
            builder.AddAttribute(2, "Justify", Justify.FlexEnd);
            builder.AddAttribute(3, "Class", "pa-1");
            builder.AddAttribute(4, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// A null variant leaves Variant unset, so the back button uses the MudButton default while
        /// Fill and Save are outlined.
        /// </summary>
        private void AddBarButton(RenderTreeBuilder builder, int sequence, string icon, Variant? variant, Func<Task> onClick, string text)
        {
            // OnClick wraps a Func<Task>, so the handler can be async and is awaited by the event
            // system.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "StartIcon", icon);
            if (variant.HasValue)
                builder.AddAttribute(2, "Variant", variant.Value);
            builder.AddAttribute(3, "Color", Color.Inherit);
            // This Create overload takes a handler without arguments and still produces the
            // EventCallback<MouseEventArgs> that MudButton's OnClick expects, so the mouse event
            // args are discarded.
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Table buttons are always small and filled. Only the text, colour and handler change
        /// between uses.
        /// </summary>
        private void AddTableButton(RenderTreeBuilder builder, int sequence, string text, Color color, Func<Task> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "Variant", Variant.Filled);
            builder.AddAttribute(2, "Size", Size.Small);
            builder.AddAttribute(3, "Color", color);
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Icon-only buttons carry no child content. The icon and colour are the only visual
        /// difference between copy, edit and delete.
        /// </summary>
        private void AddIconButton(RenderTreeBuilder builder, int sequence, string icon, Color color, Func<Task> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudIconButton>(0);
            builder.AddAttribute(1, "Variant", Variant.Filled);
            builder.AddAttribute(2, "Icon", icon);
            builder.AddAttribute(3, "Size", Size.Small);
            builder.AddAttribute(4, "Color", color);
            builder.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
