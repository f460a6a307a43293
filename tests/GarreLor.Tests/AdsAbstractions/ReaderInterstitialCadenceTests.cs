using GarreLor.Ads.Abstractions;

namespace GarreLor.Tests.AdsAbstractions;

public class ReaderInterstitialCadenceTests
{
    // One char a forward turn: 'x' = the interstitial fires, '.' = it does not.
    [Theory]
    [InlineData(3, ".x..x..")]   // the first ad comes one turn sooner: the count starts at 1
    [InlineData(0, "......")]    // non-positive disables the ad outright
    [InlineData(-1, "......")]
    public void Fires_every_pagesBetween_turns_after_a_head_start(int pagesBetween, string expected)
    {
        var cadence = new ReaderInterstitialCadence();

        var actual = string.Concat(expected.Select(_ => cadence.RecordForwardTurn(pagesBetween) ? 'x' : '.'));

        Assert.Equal(expected, actual);
    }

    [Fact]
    public void Turns_made_while_disabled_still_count_so_reenabling_fires_on_the_next_turn()
    {
        var cadence = new ReaderInterstitialCadence();
        for (var i = 0; i < 5; i++) Assert.False(cadence.RecordForwardTurn(0));

        Assert.Equal(6, cadence.PagesSinceLastInterstitial);
        Assert.True(cadence.RecordForwardTurn(3));
        Assert.Equal(0, cadence.PagesSinceLastInterstitial);
    }
}
