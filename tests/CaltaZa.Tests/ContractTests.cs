using CaltaZa.DataProcess;
using CaltaZa.DTO;

namespace CaltaZa.Tests;

public class ContractTests
{
    [Theory]
    [InlineData(2, 1, 1, "ind-open", "ind-close", "ind-drop")]
    [InlineData(0, 0, 0, "", "", "")]
    public void CopyFutureRuleFromTemplate_CopiesSettingsAndKeepsIdentity(int openDirect, int closeOption, int dropOption, string open, string close, string drop)
    {
        var tpl = new FutureTemplate
        {
            GID = "tpl", TemplateName = "T", CoinsName = "BTC", OpenType = 1, LeverageType = 20,
            OpenAmt = 2m, MaxReinforceAmount = 8m, ReinforceRate = 1.5m, CancelExpireLen = 0,
            OpenDirect = openDirect, IndicatorGID = "ind-open",
            CloseOption = closeOption, CloseIndicatorGID = "ind-close",
            DropOption = dropOption, DropIndicatorGID = "ind-drop",
            SwitchInstrumentType = 3,
            ReinforceConfig = [new ReinforceItemInfo { ReinforceRate = 2m }],
        };
        var rule = new FutureRule { GID = "r1", ApiCode = "okx", CoinsName = "ETH", OpenType = 0, LeverageType = 5, SwitchInstrumentType = 1 };

        RuleUtils.CopyFutureRuleFromTemplate(rule, tpl);

        Assert.Equal((2m, 8m, 1.5m, 10), (rule.OpenAmt, rule.MaxReinforceAmount, rule.ReinforceRate, rule.CancelExpireLen));
        Assert.Equal((open, close, drop), (rule.IndicatorGID, rule.CloseIndicatorGID, rule.DropIndicatorGID));
        Assert.Same(tpl.ReinforceConfig, rule.ReinforceConfig);
        Assert.Equal(("r1", "okx", "ETH", 0, 5, 1), (rule.GID, rule.ApiCode, rule.CoinsName, rule.OpenType, rule.LeverageType, rule.SwitchInstrumentType));
    }
}
