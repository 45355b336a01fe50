using LUX.Core;
using Xunit;

namespace Scientific.Tests.Lux;

public class UpdateVersionTests
{
    [Theory]
    [InlineData("2.13.0-rc1", true, "2.13.0")]
    [InlineData("2.13.0+abc", true, "2.13.0")]
    [InlineData("1.4", true, "1.4")]
    [InlineData("latest", false, null)]
    [InlineData(null, false, null)]
    public void TryParseVersionStripsSuffixes(string? raw, bool ok, string? expected)
    {
        Assert.Equal(ok, UpdateCheckService.TryParseVersion(raw!, out var version));
        if (ok)
            Assert.Equal(new Version(expected!), version);
    }

    [Theory]
    [InlineData("2.13.0", "2.13.0.0", 0)]
    [InlineData("2.13", "2.13.0.1", -1)]
    public void CompareTreatsUnsetSegmentsAsZero(string a, string b, int sign)
    {
        Assert.Equal(sign, Math.Sign(UpdateCheckService.Compare(new Version(a), new Version(b))));
    }
}
