/*
 * Holds the timing limits and the force-dismiss flag used by the interstitial guard, and builds
 * them in layers. The record's defaults come first. Then a bundled ceiling string replaces the
 * default ceiling if it parses. Runtime values then override both. Every configured ceiling is
 * clamped to 30 seconds through 10 minutes.
 */
using System;
using System.Globalization;

namespace GarreLor.Ads.Google.Mobile;

public sealed record InterstitialGuardOptions
{
    /// <summary>
    /// The value stored under this key is expected as seconds in text form, as parsed by
    /// FromConfiguredCeiling.
    /// </summary>
    public const string CeilingConfigKey = "Ads:Google:Mobile:InterstitialPostImpressionCeilingSeconds";
    public static readonly TimeSpan DefaultPostImpressionCeiling = TimeSpan.FromSeconds(75);
    public static readonly TimeSpan MinimumPostImpressionCeiling = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan MaximumPostImpressionCeiling = TimeSpan.FromMinutes(10);
    public TimeSpan PreImpressionTimeout { get; init; } = TimeSpan.FromSeconds(20);
    public TimeSpan StillPresentedReportAfter { get; init; } = TimeSpan.FromSeconds(45);
    public TimeSpan PostImpressionCeiling { get; init; } = DefaultPostImpressionCeiling;
    public TimeSpan ResumeDismissMinimumSinceImpression { get; init; } = TimeSpan.FromSeconds(30);
    public TimeSpan ResumeReportWindow { get; init; } = TimeSpan.FromMinutes(2);
    public bool ForceDismissAfterImpression { get; init; } = true;

    // Invalid or non-finite values keep the default ceiling.
    public static InterstitialGuardOptions FromConfiguredCeiling(string? seconds)
    {
        var options = new InterstitialGuardOptions();
        // NumberStyles.Float accepts exponents and a decimal point, so "1e4" parses and clamps to
        // 600 s. A null input fails the parse. Text such as "Infinity" can parse, which the NaN
        // and Infinity checks then reject.
        if (!double.TryParse(seconds, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)
            || double.IsNaN(parsed)
            || double.IsInfinity(parsed))
        {
            return options;
        }

        // "90" gives 90 s, and "5" is raised to 30 s.
        return options with { PostImpressionCeiling = ClampCeiling(parsed) };
    }

    public static InterstitialGuardOptions Resolve(
        bool? runtimeDismissEnabled,
        int? runtimeCeilingSeconds,
        string? bundledCeilingSeconds)
    {
        // Runtime values are applied after the bundled one, so a runtime ceiling always wins.
        var options = FromConfiguredCeiling(bundledCeilingSeconds);
        if (runtimeCeilingSeconds is { } remote)
        {
            // A runtime ceiling of 0 becomes 30 s, and 900 becomes 600 s.
            options = options with { PostImpressionCeiling = ClampCeiling(remote) };
        }

        if (runtimeDismissEnabled is { } dismiss)
        {
            // A runtime value can turn off force-dismiss, which is on by default.
            options = options with { ForceDismissAfterImpression = dismiss };
        }

        return options;
    }

    private static TimeSpan ClampCeiling(double seconds) =>
        TimeSpan.FromSeconds(Math.Clamp(
            seconds,
            MinimumPostImpressionCeiling.TotalSeconds,
            MaximumPostImpressionCeiling.TotalSeconds));
}
