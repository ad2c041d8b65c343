/*
 * Simulates adding to a position in steps. CalcExecute takes a start price, a first amount and a
 * list of step settings passed in as items, and rebuilds ResultItems with one row for the opening
 * buy plus one row for each step it uses. Each row holds the step's entry price and amount, the
 * new average cost, the total money in, and the gap between entry price and average cost as a
 * percent. OpenType chooses whether step prices fall (0) or rise (any other value). ReinforceType
 * chooses what each price offset is measured from, and each step's ReinforceFeeType chooses what
 * its amount scales with.
 */
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace CaltaZa.Components.Dialogs;
public partial class ReinforceCalcDialog
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private ISnackbar snackbar { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    [Parameter]
    public string ActionName { get; set; } = "";

    /// <summary>
    /// 0 runs the falling-price branch, where the gap to the average cost is reported as a loss
    /// when the price sits below it. Any other value runs the mirrored rising-price branch.
    /// </summary>
    [Parameter]
    public int OpenType { get; set; }

    /// <summary>
    /// Steps are read in list order. Each step's index also drives the linear offset when
    /// ReinforceType is 2.
    /// </summary>
    [Parameter]
    public List<ReinforceItemInfo> items { get; set; } = [];

    /// <summary>
    /// Cleared and refilled on every completed run of CalcExecute, so it holds only the latest
    /// run's rows.
    /// </summary>
    List<ReinforceResuls> ResultItems = new();

    protected override async Task OnInitializedAsync()
    {

        base.OnInitialized();
    }

    MudForm form = default!;

    decimal? StartPrice;

    decimal? OpenAmt;

    decimal? MaxInvestAmt;

    /// <summary>
    /// 0 offsets each step from the previous entry price, 1 from the current average cost, and 2
    /// from the start price, scaled by the step's index. With any other value no branch changes the
    /// running state, so each row repeats the previous figures.
    /// </summary>
    int ReinforceType;

    bool IsCalcing = false;

    /// <summary>
    /// Checks the inputs and stops with an error snackbar at the first one that fails. It then
    /// seeds the opening row and walks items, updating the running totals and adding a row after
    /// each step whose percent is positive.
    /// </summary>
    async Task CalcExecute()
    {
        const decimal PercentScale = 100;
        if (IsCalcing)
        {
            snackbar.Add(L["Processing"], Severity.Error);
            return;
        }

        // A missing or zero start price is rejected here, because the start price is the divisor
        // for the opening quantity.
        if ((StartPrice == null) || (StartPrice == 0))
        {
            snackbar.Add("请输入正确的开始价格", Severity.Error);
            return;
        }

        // MaxInvestAmt must be positive to pass this check. The calculation below does not read
        // it.
        if ((MaxInvestAmt == null) || (MaxInvestAmt <= 0))
        {
            snackbar.Add("请输入正确的最大允许持仓总额", Severity.Error);
            return;
        }

        if ((OpenAmt == null) || (OpenAmt <= 0))
        {
            snackbar.Add("请输入正确的首仓金额", Severity.Error);
            return;
        }

        if ((items == null) || (items.Count <= 0))
        {
            snackbar.Add("请先设置好正确的补仓方案", Severity.Error);
            return;
        }

        // Without this clear, a second run would append its rows after the first run's rows.
        ResultItems.Clear();

        // IndexNo -1 marks the opening buy. Its average cost equals the start price, so its gap is
        // 0.
        ResultItems.Add(new ReinforceResuls()
        {
            IndexNo = -1,
            OpenPrice = StartPrice,
            OpenAmt = OpenAmt,
            AvgPrice = StartPrice,
            HoldAmt = OpenAmt,
            LossPercent = 0
        });

        // Running state: totalInvested is the total money in, totalQuantity is the total quantity,
        // entryPrice is the last entry price, and stepAmount is the last step amount.
        var totalInvested = OpenAmt ?? 0;
        // Example: an amount of 1000 at a price of 100 gives 10 units.
        decimal? totalQuantity = ((OpenAmt ?? 0) / (StartPrice ?? 0));
        // Before any step the only buy is the opening one, so the average cost starts at the start
        // price.
        decimal? averageCostOrStepQuantity = StartPrice ?? 0;
        decimal? entryPrice = StartPrice ?? 0;
        var stepAmount = (OpenAmt ?? 0);
        decimal LossPer = 0;

        for (var i = 0; i < items.Count; i++)
        {
            var step = items[i];
            // A step whose percent is zero or below adds no row. Its index is still used up, which
            // shifts the offsets for later steps when ReinforceType is 2.
            if (step.ReinforcePercent > 0)
            {
                if (OpenType == 0)
                {
                    if (ReinforceType == 0)
                    {
                        // ReinforceFeeType 0 sizes the step from the first amount. Example: an
                        // amount of 1000 with a rate of 100 gives 1000. Traced with start price
                        // 100 and percent 10, the price is 90, the quantity is about 11.11, the
                        // total in is 2000 and the average cost is about 94.74.
                        if (step.ReinforceFeeType == 0)
                        {
                            stepAmount = (OpenAmt ?? 0) * (step.ReinforceRate / 100);
                            entryPrice = entryPrice * (1 - (step.ReinforcePercent / 100));

                            // averageCostOrStepQuantity holds the quantity bought at this step only
                            // until the next line but two. It is then reused for the average cost.
                            // With ReinforceType 1 the next step reads the average cost from it, so
                            // the order of these four lines matters.
                            averageCostOrStepQuantity = stepAmount / entryPrice;
                            totalInvested = totalInvested + stepAmount;
                            totalQuantity = totalQuantity + averageCostOrStepQuantity;
                            averageCostOrStepQuantity = totalInvested / totalQuantity;
                        }
                        else
                        {
                            // Any other fee type sizes the step from the money already in.
                            // Example: with 2000 in and a rate of 50, the step amount is 1000, so
                            // amounts compound from step to step.
                            stepAmount = (totalInvested) * (step.ReinforceRate / 100);
                            entryPrice = entryPrice * (1 - (step.ReinforcePercent / 100));

                            averageCostOrStepQuantity = stepAmount / entryPrice;
                            totalInvested = totalInvested + stepAmount;
                            totalQuantity = totalQuantity + averageCostOrStepQuantity;
                            averageCostOrStepQuantity = totalInvested / totalQuantity;
                        }
                    }
                    else if (ReinforceType == 1)
                    {
                        if (step.ReinforceFeeType == 0)
                        {
                            stepAmount = (OpenAmt ?? 0) * (step.ReinforceRate / 100);
                            // The offset is taken from the average cost of the previous step.
                            // Example: an average of about 94.74 with a percent of 10 gives a
                            // price of about 85.26.
                            entryPrice = (averageCostOrStepQuantity ?? 0) * (1 - (step.ReinforcePercent / 100));

                            averageCostOrStepQuantity = stepAmount / entryPrice;
                            totalInvested = totalInvested + stepAmount;
                            totalQuantity = totalQuantity + averageCostOrStepQuantity;
                            averageCostOrStepQuantity = totalInvested / totalQuantity;
                        }
                        else
                        {
                            stepAmount = (totalInvested) * (step.ReinforceRate / 100);
                            entryPrice = (averageCostOrStepQuantity ?? 0) * (1 - (step.ReinforcePercent / 100));

                            averageCostOrStepQuantity = stepAmount / entryPrice;
                            totalInvested = totalInvested + stepAmount;
                            totalQuantity = totalQuantity + averageCostOrStepQuantity;
                            averageCostOrStepQuantity = totalInvested / totalQuantity;
                        }
                    }
                    else if (ReinforceType == 2)
                    {
                        // The offset grows linearly from the start price by (i + 1) times the
                        // percent, and i counts skipped steps too. Once percent × (i + 1) reaches
                        // 100 the price would be zero or below, so the rows end there.
                        if ((step.ReinforcePercent / 100) * (i + 1) >= 1) break;
                        if (step.ReinforceFeeType == 0)
                        {
                            stepAmount = (OpenAmt ?? 0) * (step.ReinforceRate / 100);
                            // Example: a start price of 100, a percent of 10 and i = 2 give an
                            // offset of 0.3, so the price is 70.
                            entryPrice = (StartPrice ?? 0) * (1 - ((step.ReinforcePercent / 100) * (i + 1)));

                            averageCostOrStepQuantity = stepAmount / entryPrice;
                            totalInvested = totalInvested + stepAmount;
                            totalQuantity = totalQuantity + averageCostOrStepQuantity;
                            averageCostOrStepQuantity = totalInvested / totalQuantity;
                        }
                        else
                        {
                            stepAmount = (totalInvested) * (step.ReinforceRate / 100);
                            entryPrice = (StartPrice ?? 0) * (1 - ((step.ReinforcePercent / 100) * (i + 1)));

                            averageCostOrStepQuantity = stepAmount / entryPrice;
                            totalInvested = totalInvested + stepAmount;
                            totalQuantity = totalQuantity + averageCostOrStepQuantity;
                            averageCostOrStepQuantity = totalInvested / totalQuantity;
                        }
                    }

                    // Both values fall back to 0 only when they are null. In the traced example
                    // they are 90 and about 94.74, which gives a gap of -5 percent.
                    var lastPrice = entryPrice ?? 0;
                    var avgPrice = averageCostOrStepQuantity ?? 0;
                    // A negative value means an unrealised loss. The result is multiplied by
                    // PercentScale to turn the fraction into a percent.
                    LossPer = (lastPrice - avgPrice) / avgPrice;

                    // IndexNo is the step's position in items. Skipped steps therefore leave gaps
                    // in the numbering.
                    ResultItems.Add(new ReinforceResuls()
                    {
                        IndexNo = i,
                        OpenPrice = entryPrice,
                        OpenAmt = stepAmount,
                        AvgPrice = averageCostOrStepQuantity,
                        HoldAmt = totalInvested,
                        LossPercent = LossPer * PercentScale
                    });

                }
                else
                {
                    // This branch uses the same sizing and averaging as the falling branch. Only
                    // the direction of the price offset changes.
                    if (ReinforceType == 0)
                    {
                        if (step.ReinforceFeeType == 0)
                        {
                            stepAmount = (OpenAmt ?? 0) * (step.ReinforceRate / 100);
                            // Example: a start price of 100 and a percent of 10 give 110. With an
                            // amount of 1000 the average cost becomes about 104.76, and the row
                            // shows a gap of -5 percent.
                            entryPrice = entryPrice * (1 + (step.ReinforcePercent / 100));

                            averageCostOrStepQuantity = stepAmount / entryPrice;
                            totalInvested = totalInvested + stepAmount;
                            totalQuantity = totalQuantity + averageCostOrStepQuantity;
                            averageCostOrStepQuantity = totalInvested / totalQuantity;
                        }
                        else
                        {
                            stepAmount = totalInvested * (step.ReinforceRate / 100);
                            entryPrice = entryPrice * (1 + (step.ReinforcePercent / 100));

                            averageCostOrStepQuantity = stepAmount / entryPrice;
                            totalInvested = totalInvested + stepAmount;
                            totalQuantity = totalQuantity + averageCostOrStepQuantity;
                            averageCostOrStepQuantity = totalInvested / totalQuantity;
                        }
                    }
                    else if (ReinforceType == 1)
                    {
                        if (step.ReinforceFeeType == 0)
                        {
                            stepAmount = (OpenAmt ?? 0) * (step.ReinforceRate / 100);
                            // The next price is set above the current average cost rather than
                            // above the last entry price.
                            entryPrice = (averageCostOrStepQuantity ?? 0) * (1 + (step.ReinforcePercent / 100));

                            averageCostOrStepQuantity = stepAmount / entryPrice;
                            totalInvested = totalInvested + stepAmount;
                            totalQuantity = totalQuantity + averageCostOrStepQuantity;
                            averageCostOrStepQuantity = totalInvested / totalQuantity;
                        }
                        else
                        {
                            stepAmount = totalInvested * (step.ReinforceRate / 100);
                            entryPrice = (averageCostOrStepQuantity ?? 0) * (1 + (step.ReinforcePercent / 100));

                            averageCostOrStepQuantity = stepAmount / entryPrice;
                            totalInvested = totalInvested + stepAmount;
                            totalQuantity = totalQuantity + averageCostOrStepQuantity;
                            averageCostOrStepQuantity = totalInvested / totalQuantity;
                        }
                    }
                    else if (ReinforceType == 2)
                    {
                        // There is no cap in this branch, because a rising offset cannot drive the
                        // price to zero.
                        if (step.ReinforceFeeType == 0)
                        {
                            stepAmount = (OpenAmt ?? 0) * (step.ReinforceRate / 100);
                            entryPrice = (StartPrice ?? 0) * (1 + ((step.ReinforcePercent / 100) * (i + 1)));

                            averageCostOrStepQuantity = stepAmount / entryPrice;
                            totalInvested = totalInvested + stepAmount;
                            totalQuantity = totalQuantity + averageCostOrStepQuantity;
                            averageCostOrStepQuantity = totalInvested / totalQuantity;
                        }
                        else
                        {
                            stepAmount = totalInvested * (step.ReinforceRate / 100);
                            entryPrice = (StartPrice ?? 0) * (1 + ((step.ReinforcePercent / 100) * (i + 1)));

                            averageCostOrStepQuantity = stepAmount / entryPrice;
                            totalInvested = totalInvested + stepAmount;
                            totalQuantity = totalQuantity + averageCostOrStepQuantity;
                            averageCostOrStepQuantity = totalInvested / totalQuantity;
                        }
                    }

                    var lastPrice = entryPrice ?? 0;
                    var avgPrice = averageCostOrStepQuantity ?? 0;
                    // For a short position the loss is measured against the average cost too. The
                    // sign is flipped so that a price above the average cost gives a negative value.
                    LossPer = (avgPrice - lastPrice) / avgPrice;

                    // This row uses the same fields as the falling branch, so both directions give
                    // one table layout.
                    ResultItems.Add(new ReinforceResuls()
                    {
                        IndexNo = i,
                        OpenPrice = entryPrice,
                        OpenAmt = stepAmount,
                        AvgPrice = averageCostOrStepQuantity,
                        HoldAmt = totalInvested,
                        LossPercent = LossPer * PercentScale
                    });
                }
            }
        }

        // Reached only after the loop ends normally. The early returns above leave the flag as it
        // was.
        IsCalcing = false;
    }

    /// <summary>
    /// Closes through the cascaded dialog instance. No argument is passed, so the computed rows are
    /// not handed back to the caller.
    /// </summary>
    void CloseDialog() => MudDialog.Close();
}
