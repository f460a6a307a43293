using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.House.Web;

/// <summary>
/// Records house impressions — which placement showed which creative. OPTIONAL:
/// a host without a sink registered still serves house ads — the service
/// resolves this optional dependency to null and skips recording.
///
/// <para><paramref name="language"/> is the reader's resolved language — the
/// <i>request's</i> language, not the served creative's: a
/// language-neutral creative may be served to a reader of any language.</para>
/// </summary>
public interface IHouseAdImpressionSink
{
    /// <summary>
    /// Called once per served banner, before the markup is built; never called on a no-fill.
    /// </summary>
    void RecordImpression(int houseAdId, AdPlacement placement, string? language);
}
