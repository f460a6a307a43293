namespace GarreLor.Ads.Advertica.Web;

using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using GarreLor.Ads.Abstractions;

/// <summary>
/// <see cref="IDisplayAdService"/> for Advertica.
/// </summary>
/// <remarks>
/// <para>Advertica fills a banner slot with the operator's own tag. The tag is resolved per
/// placement from <see cref="IAdverticaRuntimeSource"/>. When no tag resolves, the banner
/// yields no fill and the chain moves on to the next network or fallback.</para>
/// </remarks>
public sealed class AdverticaAdService(
    IAdverticaRuntimeSource runtime,
    ILogger<AdverticaAdService>? logger = null) : IDisplayAdService, IStoryAttributableDisplayAdService
{
    public const string NetworkName = "Advertica";

    /// <summary>
    /// Reserved height for a FLUID unit, which has no fixed pixel height. A safe-high reserve
    /// beats collapsing to 0 and shifting the article when a tall unit paints late.
    /// </summary>
    internal const int FluidReservedHeightPx = 100;

    private readonly IAdverticaRuntimeSource _runtime = runtime;
    /// <summary>
    /// Logging is optional; the null logger lets every call site log without null checks.
    /// </summary>
    private readonly ILogger<AdverticaAdService> _logger = logger ?? NullLogger<AdverticaAdService>.Instance;

    /// <inheritdoc/>
    public string ProviderName => NetworkName;

    /// <inheritdoc/>
    public Task<BannerAd?> GetBannerAsync(AdPlacement placement, AdSize preferredSize, CancellationToken ct = default) =>
        this.GetBannerAsync(placement, preferredSize, storyId: 0, ct);

    /// <summary>
    /// Story-attributed request (<see cref="IStoryAttributableDisplayAdService"/>) for a body
    /// unit — the assigned story rides as <c>data-os-cv="story-{id}"</c> on the slot.
    /// </summary>
    public Task<BannerAd?> GetBannerAsync(
        AdPlacement placement, AdSize preferredSize, int storyId, CancellationToken ct = default)
    {
        // The unit is read by EXACT placement from the runtime source. No tag or a blank
        // snippet yields no fill (null), so another network may serve the slot.
        var declaredString = this._runtime.GetTag(placement);
        // Whitespace-only tags count as missing; emitting an empty slot would block the fallback
        // chain from filling it.
        if (string.IsNullOrWhiteSpace(declaredString))
        {
            // Covers "no row", "blank snippet" and a disabled /management/ads row.
            // LiveSnapshot tells these apart when reading the logs afterwards.
            _logger.LogInformation(
                "Advertica no-fill for banner {Placement}: no tag resolved (no row, blank snippet, or the /management/ads row is disabled). "
                + "liveSnapshot={HasLiveSnapshot}.",
                placement, this._runtime.HasLiveSnapshot);
            // Null rather than an exception is the no-fill signal the chain expects.
            return Task.FromResult<BannerAd?>(null);
        }

        _logger.LogDebug(
            "Advertica banner {Placement}: emitting operator tag ({Length} chars).",
            placement, declaredString.Length);

        // The operator tag rides verbatim (base64-encoded) inside ONE slot div that carries
        // the placement, story attribution and reserved height.
        var html = WrapTag(declaredString, placement, preferredSize, storyId);
        // Html marks the content as prebuilt markup to be inserted as is.
        return Task.FromResult<BannerAd?>(new BannerAd(placement, preferredSize, AdRenderKind.Html, Html: html));
    }

    /// <inheritdoc/>
    public Task<InterstitialAd?> GetInterstitialAsync(
        AdPlacement placement, CancellationToken ct = default)
    {
        // Advertica has no interstitial banner format: an explicit no-fill lets the chain
        // continue to the next network or the fallback.
        _logger.LogDebug(
            "Advertica no-fill for interstitial {Placement}: the network has no interstitial banner format (by design).",
            placement);
        return Task.FromResult<InterstitialAd?>(null);
    }

    /// <summary>
    /// Wraps the operator's verbatim tag in the slot chrome: a div carrying the network name,
    /// the placement, the tag as base64 inside <c>data-os-tag</c>, the story attribution as
    /// <c>data-os-cv</c> when a story is assigned, and a <c>min-height</c> when a height is
    /// reserved.
    /// </summary>
    internal static string WrapTag(string tag, AdPlacement placement, AdSize size, int storyId = 0)
    {
        var sb = new StringBuilder();
        sb.Append("<div class=\"os-advertica-slot\"");
        sb.Append(" data-os-network=\"").Append(NetworkName).Append('"');
        // The placement is written through its ToString form without escaping, so its text must
        // never contain a double quote.
        sb.Append(" data-os-placement=\"").Append(placement).Append('"');
        // Base64 keeps the tag's quotes, angle brackets and non-ASCII text from breaking out of
        // the attribute; UTF-8 first, so a tag "<b>é</b>" encodes its é as two bytes.
        sb.Append(" data-os-tag=\"").Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(tag))).Append('"');
        // Story ids of zero or below mean no assignment, so the attribute is left off rather than
        // written as "story-0".
        if (storyId > 0)
        {
            sb.Append(" data-os-cv=\"story-").Append(storyId).Append('"');
        }

        var reservedHeight = ReservedHeightPx(size);
        // With no reserved height the style attribute is omitted entirely instead of emitting
        // "min-height:0px".
        if (reservedHeight > 0)
        {
            sb.Append(" style=\"min-height:").Append(reservedHeight).Append("px\"");
        }

        sb.Append("></div>");
        return sb.ToString();
    }

    /// <summary>
    /// The pixel height to reserve for a size, or 0 when the tag should decide.
    /// Interstitial sizes reserve nothing, fluid sizes reserve <see cref="FluidReservedHeightPx"/>,
    /// and concrete sizes reserve their own height.
    /// </summary>
    internal static int ReservedHeightPx(AdSize size)
    {
        // Interstitial-format sizes have no column to reserve in the article flow.
        if (size.IsInterstitial)
        {
            return 0;
        }

        // Fluid is checked after interstitial, so a size that is both still reserves 0.
        if (size.IsFluid)
        {
            return FluidReservedHeightPx;
        }

        // A zero or negative height reserves nothing, so the tag sizes the slot itself; a 300x250
        // size yields 250.
        return size.Height > 0 ? size.Height : 0;
    }
}
