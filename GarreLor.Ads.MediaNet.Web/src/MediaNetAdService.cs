/*
 * Turns a configured Media.net tag id into an HTML banner snippet. GetBannerAsync reads options
 * captured at construction and returns null when no customer id is set or no tag id matches the
 * placement's string form. Otherwise BuildMediaNetSnippet produces a div and a script that queues
 * a loadTag call. Tasks complete immediately, and the cancellation token is never read.
 * Interstitials are never offered.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Options;

using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.MediaNet.Web;

/// <summary>
/// Renders Media.net placements.
/// This implementation uses the Media.net JavaScript library pattern (`loadTag`).
/// </summary>
/// <remarks>
/// Configuration:
/// <code>
/// "Ads": {
///   "MediaNet": {
///     "Web": {
///       "CustomerId": "abc123",
///       "VersionId": "3121199",
///       "TagIds": { "BelowPlayer": "XXXXXX" }
///     }
///   }
/// }
/// </code>
/// </remarks>
public sealed class MediaNetAdService : IDisplayAdService
{
    public const string NetworkName = "MediaNet";

    private readonly MediaNetOptions _options;

    public MediaNetAdService(IOptions<MediaNetOptions> options)
    {
        // Options are read once here, so each instance keeps the values it saw when it was
        // created.
        _options = options.Value;
    }

    public string ProviderName => "Media.net";

    public Task<BannerAd?> GetBannerAsync(AdPlacement placement, AdSize preferredSize, CancellationToken ct = default)
    {
        // Without a customer id, no placement gets an ad, even when tag ids are configured.
        if (string.IsNullOrWhiteSpace(_options.CustomerId))
        {
            return Task.FromResult<BannerAd?>(null);
        }

        // Look up the tag id for this placement.
        var tagId = FindValueIgnoreCase(_options.TagIds, placement.ToString());
        if (string.IsNullOrWhiteSpace(tagId))
        {
            return Task.FromResult<BannerAd?>(null);
        }

        var snippet = BuildMediaNetSnippet(tagId, preferredSize, placement, _options.TestMode);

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
        => Task.FromResult<InterstitialAd?>(null);

    /// <summary>
    /// Scans every entry and returns the first key that matches ordinally, ignoring case, so the
    /// match does not depend on the dictionary's own comparer; returns null when none matches.
    /// </summary>
    private static string? FindValueIgnoreCase(IReadOnlyDictionary<string, string> dict, string key)
    {
        foreach (var kv in dict)
        {
            if (string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase))
            {
                return kv.Value;
            }
        }

        return null;
    }

    private static string BuildMediaNetSnippet(string tagId, AdSize size, AdPlacement placement, bool testMode)
    {
        // Lower-cased, so placement BelowPlayer with tag 123 gives mn-belowplayer-123.
        var containerId = $"mn-{placement}-{tagId}".ToLowerInvariant();
        // Fluid, interstitial or non-positive sizes fall back to 300x250; a 728 by 90 size gives
        // 728x90, formatted with the invariant culture.
        var sizeStr = size.IsFluid
            ? "300x250"
            : size.IsInterstitial || size.Width <= 0 || size.Height <= 0
                ? "300x250"
                : string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}x{1}", size.Width, size.Height);

        var sb = new System.Text.StringBuilder();

        // Media.net loader-style container and script.
        sb.Append("<div id=\"").Append(containerId).Append("\"");
        sb.Append(" data-os-network=\"").Append(NetworkName).Append('"');
        sb.Append(" data-os-placement=\"").Append(placement).Append('"');
        if (testMode)
        {
            sb.Append(" data-os-test=\"on\"");
        }

        sb.Append("></div>");
        sb.Append("<script>try{");
        // The handle and queue are created only if absent, so the pushed callback waits until
        // whatever drains the queue runs it; the try/catch keeps a script error from reaching the
        // page.
        sb.Append("window._mNHandle=window._mNHandle||{};");
        sb.Append("window._mNHandle.queue=window._mNHandle.queue||[];");
        sb.Append("window._mNHandle.queue.push(function(){");
        sb.Append("window._mNDetails.loadTag(\"");
        sb.Append(containerId);
        sb.Append("\",\"");
        sb.Append(sizeStr);
        sb.Append("\",\"");
        sb.Append(tagId);
        sb.Append("\");});}catch(e){}</script>");

        return sb.ToString();
    }
}
