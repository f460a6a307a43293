/*
 * Turns an ad placement into AdSense markup: an `<ins class="adsbygoogle">` element followed by a
 * small inline script, returned as an HTML banner or interstitial ad. Both getters follow the same
 * path. They check the publisher id, ask the runtime source for the placement's slot id, read the
 * test-mode flag, then build the snippet. A blank publisher id or slot id gives a null ad
 * (no-fill) after an information log. No real async work happens, so every result is an
 * already-completed task.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using GarreLor.Ads.Abstractions;
using System.Text;

namespace GarreLor.Ads.Google.Web;

public sealed class GoogleAdSenseAdService : IDisplayAdService
{
    /// <summary>The network name placed on the rendered element so impressions can be
    /// attributed to this network.</summary>
    public const string NetworkName = "Google";

    private readonly GoogleAdSenseOptions _options;
    private readonly IAdSenseRuntimeSource _runtime;
    private readonly ILogger<GoogleAdSenseAdService> _logger;

    public GoogleAdSenseAdService(
        IOptions<GoogleAdSenseOptions> options,
        IAdSenseRuntimeSource runtime,
        ILogger<GoogleAdSenseAdService>? logger = null)
    {
        // The options value is read once here, so this instance keeps the PublisherId it was built
        // with; slot ids and the test-mode override come from the runtime source on each call.
        _options = options.Value;
        _runtime = runtime;
        // The logger is optional; without one, log calls go to the null logger and are discarded.
        _logger = logger ?? NullLogger<GoogleAdSenseAdService>.Instance;
    }

    public string ProviderName => "Google AdSense";

    // Resolved per call against the runtime source, not frozen at DI registration: a runtime
    // override wins, otherwise the configured option applies.
    private bool TestMode => _runtime.TestModeOverride ?? _options.TestMode;

    public Task<BannerAd?> GetBannerAsync(AdPlacement placement, AdSize preferredSize, CancellationToken ct = default)
    {
        // A whitespace-only PublisherId counts as unset. This check runs first, so the runtime
        // source is never asked for a slot when there is no publisher.
        if (string.IsNullOrWhiteSpace(_options.PublisherId))
        {
            _logger.LogInformation(
                "AdSense no-fill for banner {Placement}: PublisherId is not configured (Ads:Google:Web:PublisherId). No AdSense loads until it is set.",
                placement);
            return Task.FromResult<BannerAd?>(null);
        }

        string? slotId = _runtime.GetSlotId(placement);
        // A null, empty or whitespace slot id from the runtime source all mean no-fill for this
        // placement.
        if (string.IsNullOrWhiteSpace(slotId))
        {
            _logger.LogInformation(
                "AdSense no-fill for banner {Placement}: no slot id resolved (unminted, or the /management/ads row is disabled/blank). No ad renders here.",
                placement);
            return Task.FromResult<BannerAd?>(null);
        }

        // Debug level: this runs on every page render. testMode=true means
        // data-adtest=on, which serves no counted impressions.
        var derived = TestMode;
        _logger.LogDebug(
            "AdSense banner {Placement}: emitting slot {SlotId} (testMode={TestMode}). testMode=true means data-adtest=on → NO counted impressions/revenue.",
            placement, slotId, derived);

        // The null-forgiving operators hold because both values were checked non-blank above.
        var snippet = BuildAdSenseSnippet(_options.PublisherId!, slotId!, preferredSize, placement, derived);

        // The ad is self-rendering HTML, so there is no image or click URL; the caller's preferred
        // size is passed through unchanged.
        var ad = new BannerAd(
            Placement: placement,
            Size: preferredSize,
            Kind: AdRenderKind.Html,
            ImageUrl: null,
            ClickUrl: null,
            Html: snippet);

        return Task.FromResult<BannerAd?>(ad);
    }

    public Task<InterstitialAd?> GetInterstitialAsync(AdPlacement placement, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(_options.PublisherId))
        {
            _logger.LogInformation(
                "AdSense no-fill for interstitial {Placement}: PublisherId is not configured (Ads:Google:Web:PublisherId).",
                placement);
            return Task.FromResult<InterstitialAd?>(null);
        }

        string? slotId = _runtime.GetSlotId(placement);
        if (string.IsNullOrWhiteSpace(slotId))
        {
            _logger.LogInformation(
                "AdSense no-fill for interstitial {Placement}: no slot id resolved (unminted, or the /management/ads row is disabled/blank).",
                placement);
            return Task.FromResult<InterstitialAd?>(null);
        }

        // Debug-level + testMode surfacing — see the banner method above.
        var derived = TestMode;
        _logger.LogDebug(
            "AdSense interstitial {Placement}: emitting slot {SlotId} (testMode={TestMode}).",
            placement, slotId, derived);

        // Interstitials ignore any caller size and always build with AdSize.Interstitial.
        var snippet = BuildAdSenseSnippet(_options.PublisherId!, slotId!, AdSize.Interstitial, placement, derived);

        // The skip delay is fixed at 5 seconds regardless of placement or configuration.
        var ad = new InterstitialAd(
            Placement: placement,
            Kind: AdRenderKind.Html,
            ImageUrl: null,
            ClickUrl: null,
            Html: snippet,
            SkipAfterSeconds: 5);

        return Task.FromResult<InterstitialAd?>(ad);
    }

    private static string BuildAdSenseSnippet(
        string publisherId,
        string slotId,
        AdSize size,
        AdPlacement placement,
        bool testMode)
    {
        var sb = new StringBuilder();

        sb.Append("<ins class=\"adsbygoogle\" style=\"display:");

        // This branch chooses between fixed and responsive layout. A fixed 300×250 size gives
        // `display:inline-block;width:300px;height:250px`. A fluid or interstitial size, or any
        // width or height of zero or less, gives `display:block` with auto format and full-width
        // responsive instead.
        if (size.IsFluid || size.IsInterstitial || size.Width <= 0 || size.Height <= 0)
        {
            sb.Append("block\"");
            sb.Append(" data-ad-format=\"auto\"");
            sb.Append(" data-full-width-responsive=\"true\"");
        }
        else
        {
            sb.Append($"inline-block;width:{size.Width}px;height:{size.Height}px\"");
        }

        // The publisher id becomes data-ad-client and the slot id becomes data-ad-slot, inserted
        // as given.
        sb.Append($" data-ad-client=\"{publisherId}\"");
        sb.Append($" data-ad-slot=\"{slotId}\"");

        // The impression tracker keys off these attributes.
        sb.Append($" data-os-network=\"{NetworkName}\"");
        // Placement enum name, e.g. "ReaderInterstitial"; the impression callback parses it back with
        // Enum.TryParse, so names must stay in sync.
        sb.Append($" data-os-placement=\"{placement}\"");

        if (testMode)
        {
            sb.Append(" data-adtest=\"on\"");
        }

        // The `</ins>` must come directly before the script, because the script finds its slot
        // through `document.currentScript.previousElementSibling`.
        sb.Append("></ins>");

        // Hand the slot to the page helper when present; otherwise push it to adsbygoogle
        // only when it has a visible width.
        sb.Append("<script>(function(){var s=document.currentScript.previousElementSibling;")
          .Append("if(window.garreLorAdSense){window.garreLorAdSense.safePush(s);}")
          .Append("else if(s&&s.getBoundingClientRect().width>0){(adsbygoogle = window.adsbygoogle || []).push({});}")
          .Append("}());</script>");

        return sb.ToString();
    }
}
