using CaltaZa.DataProcess;
using CaltaZa.DTO;

namespace CaltaZa.Tests;

/// <summary>
/// Spot trading: the rule list and its actions, the rule editor, positions, templates, and the
/// rules they rest on.
/// </summary>
public class SpotTests
{
    [Fact]
    public void CopySpotRuleFromTemplate_CopiesTradeParameters_KeepsTheRulesOwn()
    {
        var rows = new List<ReinforceItemInfo> { new() };
        var template = new SpotTemplate
        {
            GID = "tpl", CoinsName = "ETH", OpenType = 1, OpenAmt = 5, MaxReinforceAmount = 50,
            OpenDirect = 1, IndicatorGID = "ind", CloseOption = 1, CloseIndicatorGID = "close",
            CancelExpireLen = 0, ReinforceConfig = rows
        };
        var rule = new SpotRule { GID = "rule", CoinsName = "BTC", OpenType = 0, IndicatorGID = "old" };

        RuleUtils.CopySpotRuleFromTemplate(rule, template);

        Assert.Equal(("rule", "BTC", 0), (rule.GID, rule.CoinsName, rule.OpenType));
        Assert.Equal((5m, 50m, 1), (rule.OpenAmt, rule.MaxReinforceAmount, rule.OpenDirect));
        // The template's getters decide: no entry indicator below OpenDirect 2, 10 for an unset timeout.
        Assert.Equal(("", "close", 10), (rule.IndicatorGID, rule.CloseIndicatorGID, rule.CancelExpireLen));
        Assert.Same(rows, rule.ReinforceConfig);
    }
}
