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

    [Parameter]
    public int OpenType { get; set; }

    [Parameter]
    public List<ReinforceItemInfo> items { get; set; } = [];

    /// <summary>
    /// Rows bound to the result table. The first row is the initial entry, then one row per counted
    /// add-on step.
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

    int ReinforceType;

    bool IsCalcing = false;

    async Task CalcExecute()
    {
        // Scale factor from a fraction to a percent for LossPercent.
        int hjz = 100;
        if (IsCalcing)
        {
            snackbar.Add(L["Processing"], Severity.Error);
            return;
        }

        if ((StartPrice == null) || (StartPrice == 0))
        {
            snackbar.Add("请输入正确的开始价格", Severity.Error);
            return;
        }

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

        // A recalculation replaces the whole table rather than appending to it.
        ResultItems.Clear();

        // IndexNo -1 makes the initial entry display as No.0, and the steps display from No.1. The
        // loss is zero because the price equals the average cost.
        ResultItems.Add(new ReinforceResuls()
        {
            IndexNo = -1,
            OpenPrice = StartPrice,
            OpenAmt = OpenAmt,
            AvgPrice = StartPrice,
            HoldAmt = OpenAmt,
            LossPercent = 0
        });

        // Running state: leijiinamt is the total money in, leijipchis is the total quantity,
        // ickpyin is the last entry price, and ickpiamt is the last step amount.
        var leijiinamt = OpenAmt ?? 0;
        // Initial quantity is the first amount divided by the start price. StartPrice was checked
        // as non-zero above.
        decimal? leijipchis = ((OpenAmt ?? 0) / (StartPrice ?? 0));
        decimal? ickpije = StartPrice ?? 0;
        decimal? ickpyin = StartPrice ?? 0;
        var ickpiamt = (OpenAmt ?? 0);
        decimal LossPer = 0;

        for (var i = 0; i < items.Count; i++)
        {
            var imitem = items[i];
            // Steps with a percent of zero or less add no row and change no running value, but
            // they still advance i.
            if (imitem.ReinforcePercent > 0)
            {
                if (OpenType == 0)
                {
                    if (ReinforceType == 0)
                    {
                        if (imitem.ReinforceFeeType == 0)
                        {
                            // Fixed-size step: every add-on is a share of the first amount, so
                            // ReinforceRate 50 with a first amount of 1000 always adds 500.
                            ickpiamt = (OpenAmt ?? 0) * (imitem.ReinforceRate / 100);
                            ickpyin = ickpyin * (1 - (imitem.ReinforcePercent / 100));

                            // ickpije holds the quantity bought at this step only until the next
                            // line but two. It is then reused for the average cost. With
                            // ReinforceType 1 the next step reads the average cost from it, so the
                            // order of these four lines matters.
                            ickpije = ickpiamt / ickpyin;
                            leijiinamt = leijiinamt + ickpiamt;
                            leijipchis = leijipchis + ickpije;
                            // Average cost is total money in divided by total quantity. Example:
                            // start 100 with 1000 gives 10 units. A step at 10% down with rate 100
                            // buys 1000 at 90, which is 11.11 units. That makes 2000 / 21.11 =
                            // 94.74.
                            ickpije = leijiinamt / leijipchis;
                        }
                        else
                        {
                            // Compounding step: the add-on is a share of the running total, which
                            // already includes the steps before it.
                            ickpiamt = (leijiinamt) * (imitem.ReinforceRate / 100);
                            ickpyin = ickpyin * (1 - (imitem.ReinforcePercent / 100));

                            ickpije = ickpiamt / ickpyin;
                            leijiinamt = leijiinamt + ickpiamt;
                            leijipchis = leijipchis + ickpije;
                            ickpije = leijiinamt / leijipchis;
                        }
                    }
                    else if (ReinforceType == 1)
                    {
                        if (imitem.ReinforceFeeType == 0)
                        {
                            ickpiamt = (OpenAmt ?? 0) * (imitem.ReinforceRate / 100);
                            // The reference is the average cost after the previous step, not the
                            // previous entry price.
                            ickpyin = (ickpije ?? 0) * (1 - (imitem.ReinforcePercent / 100));

                            ickpije = ickpiamt / ickpyin;
                            leijiinamt = leijiinamt + ickpiamt;
                            leijipchis = leijipchis + ickpije;
                            ickpije = leijiinamt / leijipchis;
                        }
                        else
                        {
                            ickpiamt = (leijiinamt) * (imitem.ReinforceRate / 100);
                            ickpyin = (ickpije ?? 0) * (1 - (imitem.ReinforcePercent / 100));

                            ickpije = ickpiamt / ickpyin;
                            leijiinamt = leijiinamt + ickpiamt;
                            leijipchis = leijipchis + ickpije;
                            ickpije = leijiinamt / leijipchis;
                        }
                    }
                    else if (ReinforceType == 2)
                    {
                        // The offset grows linearly from the start price by (i + 1) times the
                        // percent, and i counts skipped steps too. Once percent × (i + 1) reaches
                        // 100 the price would be zero or below, so the rows end there.
                        if ((imitem.ReinforcePercent / 100) * (i + 1) >= 1) break;
                        if (imitem.ReinforceFeeType == 0)
                        {
                            ickpiamt = (OpenAmt ?? 0) * (imitem.ReinforceRate / 100);
                            ickpyin = (StartPrice ?? 0) * (1 - ((imitem.ReinforcePercent / 100) * (i + 1)));

                            ickpije = ickpiamt / ickpyin;
                            leijiinamt = leijiinamt + ickpiamt;
                            leijipchis = leijipchis + ickpije;
                            ickpije = leijiinamt / leijipchis;
                        }
                        else
                        {
                            ickpiamt = (leijiinamt) * (imitem.ReinforceRate / 100);
                            ickpyin = (StartPrice ?? 0) * (1 - ((imitem.ReinforcePercent / 100) * (i + 1)));

                            ickpije = ickpiamt / ickpyin;
                            leijiinamt = leijiinamt + ickpiamt;
                            leijipchis = leijipchis + ickpije;
                            ickpije = leijiinamt / leijipchis;
                        }
                    }

                    // For a long position the loss is measured against the average cost. In the
                    // example, (90 − 94.74) / 94.74 gives −5%.
                    var lastPrice = ickpyin ?? 0;
                    var avgPrice = ickpije ?? 0;
                    // A negative value means an unrealised loss. The result is multiplied by hjz
                    // to turn the fraction into a percent.
                    LossPer = (lastPrice - avgPrice) / avgPrice;

                    ResultItems.Add(new ReinforceResuls()
                    {
                        IndexNo = i,
                        OpenPrice = ickpyin,
                        OpenAmt = ickpiamt,
                        AvgPrice = ickpije,
                        HoldAmt = leijiinamt,
                        LossPercent = LossPer * hjz
                    });

                }
                else
                {
                    if (ReinforceType == 0)
                    {
                        if (imitem.ReinforceFeeType == 0)
                        {
                            ickpiamt = (OpenAmt ?? 0) * (imitem.ReinforceRate / 100);
                            // For a short position, add-ons are placed above the reference price,
                            // mirroring the long branch.
                            ickpyin = ickpyin * (1 + (imitem.ReinforcePercent / 100));

                            ickpije = ickpiamt / ickpyin;
                            leijiinamt = leijiinamt + ickpiamt;
                            leijipchis = leijipchis + ickpije;
                            ickpije = leijiinamt / leijipchis;
                        }
                        else
                        {
                            ickpiamt = leijiinamt * (imitem.ReinforceRate / 100);
                            ickpyin = ickpyin * (1 + (imitem.ReinforcePercent / 100));

                            ickpije = ickpiamt / ickpyin;
                            leijiinamt = leijiinamt + ickpiamt;
                            leijipchis = leijipchis + ickpije;
                            ickpije = leijiinamt / leijipchis;
                        }
                    }
                    else if (ReinforceType == 1)
                    {
                        if (imitem.ReinforceFeeType == 0)
                        {
                            ickpiamt = (OpenAmt ?? 0) * (imitem.ReinforceRate / 100);
                            ickpyin = (ickpije ?? 0) * (1 + (imitem.ReinforcePercent / 100));

                            ickpije = ickpiamt / ickpyin;
                            leijiinamt = leijiinamt + ickpiamt;
                            leijipchis = leijipchis + ickpije;
                            ickpije = leijiinamt / leijipchis;
                        }
                        else
                        {
                            ickpiamt = leijiinamt * (imitem.ReinforceRate / 100);
                            ickpyin = (ickpije ?? 0) * (1 + (imitem.ReinforcePercent / 100));

                            ickpije = ickpiamt / ickpyin;
                            leijiinamt = leijiinamt + ickpiamt;
                            leijipchis = leijipchis + ickpije;
                            ickpije = leijiinamt / leijipchis;
                        }
                    }
                    else if (ReinforceType == 2)
                    {
                        if (imitem.ReinforceFeeType == 0)
                        {
                            ickpiamt = (OpenAmt ?? 0) * (imitem.ReinforceRate / 100);
                            ickpyin = (StartPrice ?? 0) * (1 + ((imitem.ReinforcePercent / 100) * (i + 1)));

                            ickpije = ickpiamt / ickpyin;
                            leijiinamt = leijiinamt + ickpiamt;
                            leijipchis = leijipchis + ickpije;
                            ickpije = leijiinamt / leijipchis;
                        }
                        else
                        {
                            ickpiamt = leijiinamt * (imitem.ReinforceRate / 100);
                            ickpyin = (StartPrice ?? 0) * (1 + ((imitem.ReinforcePercent / 100) * (i + 1)));

                            ickpije = ickpiamt / ickpyin;
                            leijiinamt = leijiinamt + ickpiamt;
                            leijipchis = leijipchis + ickpije;
                            ickpije = leijiinamt / leijipchis;
                        }
                    }

                    var lastPrice = ickpyin ?? 0;
                    var avgPrice = ickpije ?? 0;
                    // For a short position the loss is measured against the average cost too. The
                    // sign is flipped so that a price above the average cost gives a negative value.
                    LossPer = (avgPrice - lastPrice) / avgPrice;

                    ResultItems.Add(new ReinforceResuls()
                    {
                        IndexNo = i,
                        OpenPrice = ickpyin,
                        OpenAmt = ickpiamt,
                        AvgPrice = ickpije,
                        HoldAmt = leijiinamt,
                        LossPercent = LossPer * hjz
                    });
                }
            }
        }

        IsCalcing = false;
    }

    void CloseDialog() => MudDialog.Close();
}
