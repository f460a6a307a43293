using System.Security.Cryptography;
using System.Text;

namespace GarreLor.App.Shared.Services.Iap;

/// <summary>
/// Salted, non-reversible correlation for IAP telemetry identifiers.
/// </summary>
/// <remarks>
/// A user id, transaction id or purchase token must never leave the device;
/// the only cross-check a field report needs is "is this other report about
/// the same purchase?". <c>Correlate</c> answers that without handing the raw
/// value over: it returns a short, stable, salted digest, so two reports can
/// be matched while no value can be recovered from a report.
///
/// This is <b>correlation, not anonymisation</b> — the salt lives only in
/// memory and is never persisted, so a digest taken in one process run cannot
/// be re-derived in another.
/// </remarks>
public static class IapTelemetryRedaction
{
    /// <summary>
    /// Hex characters kept per correlated value. Twelve hex characters is
    /// 48 bits — far more than enough to tell two purchases apart in a
    /// session's worth of reports, and far less than enough to be searchable
    /// against anything outside the device.
    /// </summary>
    public const int CorrelationLength = 12;

    /// <summary>
    /// Process-lifetime salt. Generated once, never written anywhere, so
    /// digests are session-scoped by construction.
    /// </summary>
    private static readonly byte[] s_salt = RandomNumberGenerator.GetBytes(32);

    /// <summary>
    /// Correlates one identifier without exposing it. Empty or whitespace
    /// input returns <c>null</c> rather than hashing the empty string, which
    /// would correlate every missing id as if they were the same purchase.
    /// </summary>
    public static string? Correlate(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // The buffer is salt followed by the UTF-8 bytes of the value, so the same value always
        // hashes the same within one process run.
        var bytes = new byte[s_salt.Length + Encoding.UTF8.GetByteCount(value)];
        s_salt.CopyTo(bytes, 0);
        Encoding.UTF8.GetBytes(value, 0, value.Length, bytes, s_salt.Length);

        // SHA-256 gives 32 bytes, 64 lower-case hex characters; only the first twelve are kept, so
        // any two values share a prefix with odds of about one in 2^48.
        var hash = SHA256.HashData(bytes);
        // Lower-case hex keeps the digest stable for exact string comparison across reports.
        return Convert.ToHexStringLower(hash)[..CorrelationLength];
    }

    /// <summary>A fresh random id tying one purchase's phases together.</summary>
    public static string NewCorrelationId() =>
        Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(CorrelationLength / 2));
}
