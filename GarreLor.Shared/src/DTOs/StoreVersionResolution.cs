using System.Diagnostics.CodeAnalysis;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Pure store-release version resolution. Single source of truth for precedence, grace
/// arithmetic, and leading-"v" normalization.
///
/// Precedence: operator → probe → CI (within grace: matured CI) → &lt;absent&gt;.
/// </summary>
[SuppressMessage("Maintainability", "CA1515:Consider making public types internal",
    Justification = "Static helper for tests and worker; not part of the mobile DTO surface")]
public static class StoreVersionResolution
{
    /// <summary>
    /// <c>ci-grace</c> ceiling at or above which a configured value is treated as a
    /// misconfiguration rather than a plausible publish-lag window.
    /// </summary>
    public static readonly TimeSpan ImplausibleCiGrace = TimeSpan.FromDays(7);

    public static (string? Version, StoreVersionSource Source) Resolve(
        string? operatorVersion,
        string? probedVersion,
        string? ciVersion,
        DateTime? ciVersionAtUtc = null,
        string? maturedCiVersion = null,
        TimeSpan? ciGrace = null,
        DateTime? nowUtc = null)
    {
        var op = Normalize(operatorVersion);
        if (op is not null)
        {
            return (op, StoreVersionSource.Operator);
        }

        var probe = Normalize(probedVersion);
        if (probe is not null)
        {
            return (probe, StoreVersionSource.Probe);
        }

        var ci = Normalize(ciVersion);
        // Grace only takes effect with a positive window and a known CI stamp; otherwise the
        // latest CI value is returned as-is, so a zero or negative ci-grace disables the matured
        // fallback.
        var graceApplies = ciGrace is { } g && g > TimeSpan.Zero && ciVersionAtUtc.HasValue;

        if (!graceApplies)
        {
            return ci is not null ? (ci, StoreVersionSource.Ci) : (null, StoreVersionSource.None);
        }

        var observedAt = nowUtc ?? DateTime.UtcNow;
        // Grace is measured from the CI stamp: stamped 10:00 with a 6h grace, a 15:59 observation
        // is still within grace and a 16:00 one is past it.
        var withinGrace = observedAt - ciVersionAtUtc!.Value < ciGrace!.Value;

        if (!withinGrace)
        {
            // CI stamp has matured past ci-grace: ship the latest CI value.
            return ci is not null ? (ci, StoreVersionSource.Ci) : (null, StoreVersionSource.None);
        }

        // Within CI grace: skip the latest CI and fall back to the matured CI value.
        var matured = Normalize(maturedCiVersion);
        return matured is not null ? (matured, StoreVersionSource.Ci) : (null, StoreVersionSource.None);
    }

    /// <summary>
    /// Resolve for a store key; probe-only stores ignore the CI signals.
    /// </summary>
    public static (string? Version, StoreVersionSource Source) ResolveForStore(
        string? storeKey,
        string? operatorVersion,
        string? probedVersion,
        string? ciVersion,
        DateTime? ciVersionAtUtc = null,
        string? maturedCiVersion = null,
        TimeSpan? ciGrace = null,
        DateTime? nowUtc = null)
    {
        if (MobileStoreUpdateKeys.IsProbeOnly(storeKey))
        {
            // Probe-only stores drop every CI input but keep ciGrace, so the result depends only
            // on operator and probe values.
            return Resolve(operatorVersion, probedVersion, ciVersion: null, ciVersionAtUtc: null,
                maturedCiVersion: null, ciGrace: ciGrace, nowUtc: nowUtc);
        }

        return Resolve(operatorVersion, probedVersion, ciVersion, ciVersionAtUtc, maturedCiVersion, ciGrace, nowUtc);
    }

    /// <summary>
    /// Classify why <see cref="ResolveForStore"/> returned no version; probe-only stores ignore the CI signals.
    /// </summary>
    public static UnresolvedStoreVersionReason ClassifyUnresolvedForStore(
        string? storeKey,
        string? operatorVersion,
        string? probedVersion,
        string? ciVersion,
        DateTime? ciVersionAtUtc,
        string? maturedCiVersion,
        TimeSpan? ciGrace,
        DateTime? nowUtc = null)
    {
        if (MobileStoreUpdateKeys.IsProbeOnly(storeKey))
        {
            // Mirrors ResolveForStore's probe-only branch so the classification sees the same
            // inputs the resolver saw.
            return ClassifyUnresolved(operatorVersion, probedVersion, ciVersion: null, ciVersionAtUtc: null,
                maturedCiVersion: null, ciGrace: ciGrace, nowUtc: nowUtc);
        }

        return ClassifyUnresolved(operatorVersion, probedVersion, ciVersion, ciVersionAtUtc, maturedCiVersion, ciGrace, nowUtc);
    }

    /// <summary>
    /// Classify why <see cref="Resolve"/> returned <c>null</c> (must match the resolved predicate).
    /// </summary>
    public static UnresolvedStoreVersionReason ClassifyUnresolved(
        string? operatorVersion,
        string? probedVersion,
        string? ciVersion,
        DateTime? ciVersionAtUtc,
        string? maturedCiVersion,
        TimeSpan? ciGrace,
        DateTime? nowUtc = null)
    {
        // Re-runs Resolve rather than re-deriving its predicate, so Resolved is returned exactly
        // when Resolve found a version.
        var (version, source) = Resolve(
            operatorVersion, probedVersion, ciVersion, ciVersionAtUtc, maturedCiVersion, ciGrace, nowUtc);
        if (source != StoreVersionSource.None)
        {
            return UnresolvedStoreVersionReason.Resolved;
        }

        var ci = Normalize(ciVersion);
        // NoData requires every input to be blank after normalization, including the matured CI
        // value.
        if (Normalize(operatorVersion) is null && Normalize(probedVersion) is null && ci is null &&
            Normalize(maturedCiVersion) is null)
        {
            return UnresolvedStoreVersionReason.NoData;
        }

        // Misconfigured ci-grace: reported before the grace-window branch below.
        if (ciGrace is { } clampGrace && clampGrace >= ImplausibleCiGrace)
        {
            return UnresolvedStoreVersionReason.ImplausibleCiGrace;
        }

        var operativeAt = CiVersionOperativeAtUtc(ciVersionAtUtc, ciGrace);

        // WithinCiGrace needs a latest CI value and an operative time; a matured value with no
        // latest CI ends as Unexplained.
        if (ci is not null && operativeAt is { } operative)
        {
            var effectiveNow = nowUtc ?? DateTime.UtcNow;
            // Uses the same "now" default as Resolve, so the two agree when nowUtc is omitted.
            if (effectiveNow < operative)
            {
                return UnresolvedStoreVersionReason.WithinCiGrace;
            }

            return UnresolvedStoreVersionReason.Unexplained;
        }

        return UnresolvedStoreVersionReason.Unexplained;
    }

    public static string? Normalize(string? version)
    {
        if (string.IsNullOrWhiteSpace(version))
        {
            return null;
        }

        var trimmed = version.Trim();
        // Strips one leading "v" or "V" only when a digit follows: "v1.2" becomes "1.2", while "v"
        // or "vNext" stay unchanged.
        if (trimmed.Length >= 2 && (trimmed[0] == 'v' || trimmed[0] == 'V') && char.IsDigit(trimmed[1]))
        {
            return trimmed[1..];
        }

        return trimmed;
    }

    /// <summary>
    /// Returns when a CI stamp matures: stamp plus grace, or null when either is missing or grace
    /// is not positive.
    /// </summary>
    public static DateTime? CiVersionOperativeAtUtc(DateTime? ciVersionAtUtc, TimeSpan? ciGrace)
    {
        if (ciVersionAtUtc is not { } at || ciGrace is not { } g || g <= TimeSpan.Zero)
        {
            return null;
        }

        return at + g;
    }
}
