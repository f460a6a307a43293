using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Vast.Audio;

/// <summary>
/// VAST audio <see cref="IAudioAdService"/>: fetches the operator's (or request's) VAST audio
/// tag, walks its wrapper chain (bounded) down to the single chosen audio MediaFile (an MP3
/// by default), and emits an <see cref="AudioAd"/> carrying the impression URLs for the
/// tracker. Advertising consent gates the request altogether, and the consent signal
/// expands <c>[gdpr_consent]</c> into the VAST tag URL.
/// </summary>
public sealed class VastAudioAdService : IAudioAdService
{
    /// <summary>
    /// Regex matching the container-expanded <c>${GDPR_CONSENT}</c> / indexed
    /// <c>${GDPR_CONSENT_n}</c> consent macro, case-insensitively. Defined once at static
    /// init so request-scoped substitution does no regex compilation.
    /// </summary>
    private static readonly Regex s_gdprConsentMacro =
        new(@"\$\{GDPR_CONSENT(_\d+)?\}", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>Defensive cap on VAST wrapper chain depth.</summary>
    private const int MaxWrapperDepth = 2;

    private readonly HttpClient _http;
    private readonly VastAudioOptions _options;
    private readonly IVastAudioRuntimeSource _runtime;
    private readonly ILogger<VastAudioAdService> _logger;

    public VastAudioAdService(
        HttpClient http,
        IOptions<VastAudioOptions> options,
        IVastAudioRuntimeSource runtime,
        ILogger<VastAudioAdService> logger)
    {
        _http = http;
        _options = options.Value;
        _runtime = runtime;
        _logger = logger;
        // A zero or negative value keeps the HttpClient's own default timeout rather than applying
        // no timeout.
        if (_options.TimeoutSeconds > 0)
        {
            _http.Timeout = TimeSpan.FromSeconds(_options.TimeoutSeconds);
        }
    }

    /// <inheritdoc />
    public string ProviderName => "VAST Audio";

    /// <inheritdoc />
    public async Task<AudioAd?> GetAudioAdAsync(AdPlacement placement, CancellationToken ct = default)
    {
        VastConsentSignal? consent = _runtime.GetConsent();
        // A null signal does not block the request; only an explicit false suppresses it.
        if (consent is not null && !consent.HasAdvertisingConsent)
        {
            _logger.LogDebug(
                "VAST audio request for {Placement} suppressed — no advertisement consent.", placement);
            return null;
        }

        string? url = _runtime.GetAudioTagUrl();
        // A non-blank URL from the runtime source wins; a blank or whitespace one falls back to
        // the configured tag.
        if (string.IsNullOrWhiteSpace(url))
        {
            url = _options.AudioTagUrl;
        }

        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        // Macros are filled on every call, so the timestamp and random tokens differ between
        // requests.
        string tagUrl = ExpandMacros(url.Trim(), consent);

        try
        {
            // The first fetch uses one level of depth, so with a cap of 2 only one wrapper is
            // followed; a wrapper that points to another wrapper reaches depth 0 and yields no ad.
            VastMedia? media = await ResolveMediaAsync(tagUrl, MaxWrapperDepth, ct);
            if (media is null)
            {
                return null;
            }

            return new AudioAd(
                placement,
                media.MediaFileUrl,
                CompanionImageUrl: null,
                ClickUrl: media.ClickThroughUrl ?? _options.FallbackClickUrl,
                AltText: "Advertisement",
                ImpressionUrls: media.ImpressionUrls,
                Network: VastAudioImpressionTracker.NetworkName);
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (Exception ex)
        {
            // HTTP errors, malformed XML and similar failures all end as "no ad" so playback can
            // go on.
            _logger.LogWarning(ex, "VAST audio fetch failed for {Placement}", placement);
            return null;
        }
    }

    /// <summary>
    /// Fetches a VAST document and resolves it to a media pick. An InLine document yields its
    /// best audio MediaFile directly; a Wrapper document is followed into the wrapped tag
    /// (bounded by <paramref name="remainingDepth"/>) and impression URLs from both the
    /// wrapper chain and the terminal InLine are combined.
    /// </summary>
    private async Task<VastMedia?> ResolveMediaAsync(string url, int remainingDepth, CancellationToken ct)
    {
        if (remainingDepth <= 0)
        {
            return null;
        }

        string body = await _http.GetStringAsync(url, ct);
        XDocument doc = XDocument.Parse(body);
        // Matching on LocalName ignores XML namespaces. Only the first Ad is used, and any other
        // ads in a pod are ignored.
        XElement? vast = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "Ad");
        if (vast is null)
        {
            return null;
        }

        // When an Ad holds both elements, InLine wins and the wrapper is not followed.
        XElement? inLine = vast.Descendants().FirstOrDefault(e => e.Name.LocalName == "InLine");
        if (inLine is not null)
        {
            return ExtractMedia(inLine);
        }

        XElement? wrapper = vast.Descendants().FirstOrDefault(e => e.Name.LocalName == "Wrapper");
        if (wrapper is not null)
        {
            string? wrappedUrl = wrapper.Descendants()
                .FirstOrDefault(e => e.Name.LocalName == "VASTAdTagURI")?.Value?.Trim();
            if (!string.IsNullOrEmpty(wrappedUrl))
            {
                VastMedia? inner = await ResolveMediaAsync(wrappedUrl, remainingDepth - 1, ct);
                if (inner is null)
                {
                    return null;
                }

                // Wrapper impressions come first, then the inner ones, and ordinal de-duplication
                // drops a URL repeated across the chain.
                string[] impressions = ExtractImpressionUrls(wrapper)
                    .Concat(inner.ImpressionUrls)
                    .Distinct(StringComparer.Ordinal)
                    .ToArray();
                return inner with { ImpressionUrls = impressions };
            }
        }

        return null;
    }

    /// <summary>Picks the MediaFile to serve and pairs it with click-through + impressions.</summary>
    private VastMedia? ExtractMedia(XElement inline)
    {
        var candidates = inline.Descendants()
            .Where(e => e.Name.LocalName == "MediaFile")
            .Select(m => new
            {
                Url = m.Value?.Trim() ?? string.Empty,
                Type = (string?)m.Attribute("type") ?? string.Empty,
                Bitrate = int.TryParse((string?)m.Attribute("bitrate"), out int b) ? b : 0
            })
            .Where(m => !string.IsNullOrEmpty(m.Url))
            .ToList();

        if (candidates.Count == 0)
        {
            return null;
        }

        // Example: given audio/mpeg at 128 and audio/ogg at 256, the 128 MP3 is chosen; with no
        // audio/mpeg file, the 256 OGG is chosen.
        var chosen = candidates
            .Where(m => string.Equals(m.Type, _options.PreferredMimeType, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(m => m.Bitrate)
            .FirstOrDefault()
            ?? candidates.OrderByDescending(m => m.Bitrate).First();

        // Takes the first ClickThrough anywhere under the InLine, whichever creative it belongs
        // to.
        string? clickThrough = inline.Descendants()
            .FirstOrDefault(e => e.Name.LocalName == "ClickThrough")?.Value?.Trim();

        return new VastMedia(
            MediaFileUrl: chosen.Url,
            ClickThroughUrl: string.IsNullOrEmpty(clickThrough) ? null : clickThrough,
            ImpressionUrls: ExtractImpressionUrls(inline));
    }

    /// <summary>Collects <c>&lt;Impression&gt;</c> URLs under <paramref name="scope"/>, de-duplicated.</summary>
    private static string[] ExtractImpressionUrls(XElement scope)
    {
        return scope.Descendants()
            .Where(e => e.Name.LocalName == "Impression")
            .Select(e => e.Value?.Trim() ?? string.Empty)
            .Where(u => !string.IsNullOrEmpty(u))
            .Distinct(StringComparer.Ordinal)
            .ToArray();
    }

    /// <summary>
    /// Expands runtime macros from the request-scoped consent signal into the VAST tag URL.
    /// Uses the supplied signal only — never falls back to a static flag or a service lookup.
    /// Tokens with no runtime value (<c>[random]</c>, <c>[referrer_url]</c>, <c>[contentfeed]</c>,
    /// <c>[story_name]</c>) are left in place.
    /// </summary>
    /// <param name="url">The (whitespace-trimmed) VAST tag URL.</param>
    /// <param name="consent">Request-scoped consent signal, or <c>null</c> when not captured.</param>
    internal static string ExpandMacros(string url, VastConsentSignal? consent)
    {
        // A null signal expands [gdpr] to 0 and the consent macros to an empty string.
        bool gdprApplies = consent?.GdprApplies ?? false;
        string? consentString = consent?.TcString;

        // The consent string is URI-escaped before insertion to stay valid in a query string.
        string encodedConsent = string.IsNullOrWhiteSpace(consentString)
            ? string.Empty
            : Uri.EscapeDataString(consentString.Trim());

        // The timestamp, correlator and cachebuster tokens match case-sensitively, while the
        // consent tokens ignore case.
        string expanded = url
            .Replace("[timestamp]", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString())
            .Replace("[correlator]", Random.Shared.NextInt64().ToString())
            .Replace("[cachebuster]", Random.Shared.Next().ToString())
            .Replace("[gdpr_consent]", encodedConsent, StringComparison.OrdinalIgnoreCase)
            .Replace("[gdpr]", gdprApplies ? "1" : "0", StringComparison.OrdinalIgnoreCase);

        // `${GDPR_CONSENT}` and indexed `${GDPR_CONSENT_0}`, `${GDPR_CONSENT_1}`, ... all get
        // the same escaped consent string as the bracketed form above.
        expanded = s_gdprConsentMacro.Replace(expanded, encodedConsent);
        expanded = expanded.Replace("${GDPR}", gdprApplies ? "1" : "0", StringComparison.OrdinalIgnoreCase);

        return expanded;
    }

    private sealed record VastMedia(
        string MediaFileUrl,
        string? ClickThroughUrl,
        System.Collections.Generic.IReadOnlyList<string> ImpressionUrls);
}
