namespace GarreLor.Ads.Abstractions;

/// <summary>
/// Counts forward page turns against the interstitial cadence, so every <see cref="AdPlacement.ReaderInterstitial"/> re-trigger is paced consistently no matter which reader control the reader used.
/// </summary>
/// <remarks>
/// <para>
/// The count starts at 1 and returns to 0 when an interstitial is displayed, so the very first interstitial can come one turn sooner than the ones after it.
/// </para>
/// </remarks>
public sealed class ReaderInterstitialCadence
{
    /// <summary>Page turns recorded since the last displayed interstitial — see the class remarks for the starting value.</summary>
    public int PagesSinceLastInterstitial { get; private set; } = 1;

    /// <summary>
    /// Records one forward page turn and reports whether this is the one that fires <see cref="AdPlacement.ReaderInterstitial"/>: it fires once the count reaches <paramref name="pagesBetween"/>.
    ///
    /// Non-positive <paramref name="pagesBetween"/> disables the ad outright rather than firing on every turn.
    /// Records the turn even while disabled, so a later re-enable paces from the true count.
    /// </summary>
    public bool RecordForwardTurn(int pagesBetween)
    {
        // The increment happens before the disabled check, so a page turn is counted even when the
        // ad cannot fire.
        PagesSinceLastInterstitial++;
        // For example, with pagesBetween = 3 the first ad fires on turn 2 (count 1→2→3). After the
        // reset to 0, each later ad needs three turns.
        if (pagesBetween <= 0 || PagesSinceLastInterstitial < pagesBetween)
        {
            // The check is "less than", so a count that grew past pagesBetween while the ad was
            // disabled fires on the next turn after re-enabling.
            return false;
        }

        // Reset only when the ad fires.
        PagesSinceLastInterstitial = 0;
        return true;
    }
}
