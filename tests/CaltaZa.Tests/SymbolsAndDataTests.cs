using Bunit;
using CaltaZa.DataProcess;
using CaltaZa.DTO;

namespace CaltaZa.Tests;

/// <summary>
/// Symbol lists and imports, assets, orders and reports, through the pages and the server stand-in.
/// </summary>
public class SymbolsAndDataTests
{
    [Theory]
    [InlineData(0, 2, "买入", "全部完成")]
    [InlineData(3, 3, "平仓", "撤消订单")]
    [InlineData(5, 0, "利息", "待确定")]
    [InlineData(6, 4, "未知", "未知")]
    public void OrderRecord_NamesItsTypeAndStatus(int recordType, int status, string typeName, string statusName)
    {
        var order = new OrderRecordInfo { RecordType = recordType, Status = status };

        Assert.Equal(typeName, order.RecordTypeName);
        Assert.Equal(statusName, order.StatusName);
    }

    [Fact]
    public void OrderRecord_RoundsProfitAndShowsCreateTimeInLocalBaseOffset()
    {
        var order = new OrderRecordInfo { ProfitsAmt = 1.23456789m, ProfitsPercent = -0.123456m, CreateTime = 1704067200 };

        Assert.Equal(1.234568m, order.ProfitsAmt);
        Assert.Equal(-0.1235m, order.ProfitsPercent);
        Assert.Equal(new DateTime(2024, 1, 1).AddSeconds(TimeZoneInfo.Local.BaseUtcOffset.TotalSeconds), order.DisplayCreateTime);
    }
}
