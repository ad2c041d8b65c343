/*
 * Fixed-value checks for the utility helpers: MD5 hex output, Unix-second conversion both ways,
 * two rounding modes and lenient integer parsing.
 */
using CaltaZa.DataProcess;
using CaltaZa.Extensions;

namespace CaltaZa.Tests;

/// <summary>
/// The rules the request signature, the dashboard and the DTOs rest on.
/// </summary>
public class UtilsTests
{
    [Fact]
    public void ComputeMD5_GivesLowercaseHexOfUtf8Bytes()
    {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utils.ComputeMD5("abc"));
    }

    [Fact]
    public void UnixTime_RoundTripsInBothCallForms()
    {
        var time = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // 1704067200 seconds is 2024-01-01 00:00 UTC, and the long form converts back as a static
        // call or as an extension.
        Assert.Equal(1704067200, Utils.Unix_TimeStamp(time));
        Assert.Equal(time, Utils.From_UnixTime(1704067200L));
        Assert.Equal(time.AddSeconds(30), 1704067230L.From_UnixTime());
    }

    [Theory]
    [InlineData(12.3456, 2, 12.35, 12.34)]
    [InlineData(2.5, 0, 3, 2)]
    [InlineData(-1.239, 2, -1.24, -1.23)]
    public void RoundDecimal_RoundsHalfAwayFromZero_AndDropCuts(decimal value, int decimals, decimal rounded, decimal dropped)
    {
        // RoundDecimal rounds half away from zero (2.5 to 3), while RoundDecimalDrop cuts toward
        // zero (-1.239 to -1.23).
        Assert.Equal(rounded, Utils.RoundDecimal(value, decimals));
        Assert.Equal(dropped, Utils.RoundDecimalDrop(value, decimals));
    }

    [Theory]
    [InlineData("401", 401)]
    [InlineData("", 0)]
    [InlineData("5xx", 0)]
    public void GetInt_ReadsWholeNumbersElseZero(string text, int expected)
    {
        // Any text that is not a whole number, even an empty one, reads as 0.
        Assert.Equal(expected, text.GetInt());
    }
}
