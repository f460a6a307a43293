using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreLor.Domain.Campaigns;

/// <summary>
/// The system's OWN endpoints, as absolute-path prefixes: click-tracking,
/// pixel-open and the one-click unsubscribe.
/// Detection is BY PATH, deliberately scheme- and host-agnostic.
/// </summary>
public static class CampaignTrackingPaths
{
    /// <summary>
    /// Each prefix ends in '/', so "/api/campaigns/track/clicker" does not count as the click
    /// endpoint.
    /// </summary>
    public const string ClickPath = "/api/campaigns/track/click/";
    public const string OpenPath = "/api/campaigns/track/open/";
    public const string UnsubscribePath = "/api/campaigns/unsubscribe/";

    public static readonly IReadOnlyList<string> All = new[]
    {
        ClickPath,
        OpenPath,
        UnsubscribePath,
    };

    /// <summary>True when the url is one of the system's own absolute endpoints
    /// (<see cref="All"/> prefixes, case-insensitive, http/https, any
    /// host). Relative or foreign urls are false.</summary>
    public static bool IsOwn(string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return false;
        // Absolute only: relative paths are foreign by construction. Requiring a
        // parseable http/https URI also refuses "javascript:…" and "data:…" outright.
        if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri)) return false;
        // Absolute file: or ftp: URIs parse but are refused here, keeping the check to web links.
        if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) return false;
        // AbsolutePath excludes host, query and fragment, so any host with the same path matches.
        var path = uri.AbsolutePath;
        // The comparison ignores case, so "/API/Campaigns/Unsubscribe/x" counts as own.
        return All.Any(p => path.StartsWith(p, StringComparison.OrdinalIgnoreCase));
    }
}
