/*
 * Checks that CheckIsUrlFormat accepts a whole URL but rejects whitespace or text that only
 * contains an address.
 */
using Xunit;

public class UtilityTests
{
    [Fact]
    public void AUrlIsTheWholeTextNotADottedWordInIt()
    {
        Assert.True(Utility.CheckIsUrlFormat("http://www.example.com/levels?id=1"));
        Assert.False(Utility.CheckIsUrlFormat("see www.example.com for more"));
        Assert.False(Utility.CheckIsUrlFormat("  "));
    }
}
