using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreLor.Domain.ShortLinks;

/// <summary>
/// Singleton-codes that may never be allocated to a short link — they already mean something at
/// the app's root, so letting a share row claim one would silently shadow a real route or file.
/// </summary>
public static class ShortLinkReservedCodes
{
    /// <summary>Matched case-insensitively.</summary>
    public static readonly IReadOnlyCollection<string> All =
    [
        // Ad-network verification files.
        "ads.txt",
        "app-ads.txt",

        // Well-known root files.
        "sw.js",
        "sitemap.xml",
        "robots.txt",
        "llms.txt",
        "manifest.json",
        "favicon.ico",

        // Top-level path segments of the web app itself.
        "api",
        "admin",
        "management",
        "developer",
        "go",
        "static",
        "media",
        "health",
        "ping",
    ];

    /// <summary>
    /// Comparison is ordinal-ignore-case on untrimmed input — these aren't natural-language
    /// strings.
    /// </summary>
    public static bool IsReserved(string code)
        => !string.IsNullOrEmpty(code)
           && All.Contains(code, StringComparer.OrdinalIgnoreCase);
}
