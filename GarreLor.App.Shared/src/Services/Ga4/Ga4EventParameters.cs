namespace GarreLor.App.Shared.Services.Ga4;

/// <summary>
/// A sanitized parameter bag plus the keys the guard rejected (so the
/// caller can record a diagnostic per dropped key).
/// </summary>
public readonly record struct Ga4SanitizedParameters(
    IReadOnlyDictionary<string, object?> Parameters,
    IReadOnlyList<string> RejectedKeys);

/// <summary>
/// Parameter sanitization for the GA4 deep tracker.
/// Pure logic with no platform dependency.
/// </summary>
/// <remarks>
/// PII protection, enforced in code rather than by convention:
/// <list type="bullet">
///   <item><description>any key outside the allow-list is dropped and
///     reported as rejected;</description></item>
///   <item><description>string values are trimmed and capped at 100
///     characters (GA4's ceiling) as defense in depth.</description></item>
/// </list>
/// </remarks>
public static class Ga4EventParameters
{
    /// <summary>Allow-listed parameter keys (GA4 names).</summary>
    public static readonly IReadOnlySet<string> Allowed = new HashSet<string>(StringComparer.Ordinal)
    {
        Method,
        ContentType,
        ContentId,
        ItemCategory,
        Language,
        Percent,
        Source,
        Value,
        Currency,
        TransactionId,
        ItemId,
    };

    /// <summary>
    /// These keys are the only ones Sanitize passes through; a name added here must also be added
    /// to Allowed.
    /// </summary>
    public const string Method = "method";
    public const string ContentType = "content_type";
    public const string ContentId = "content_id";
    public const string ItemCategory = "item_category";
    public const string Language = "language";
    public const string Percent = "percent";
    public const string Source = "source";
    public const string Value = "value";
    public const string Currency = "currency";
    public const string TransactionId = "transaction_id";
    public const string ItemId = "item_id";

    /// <summary>GA4 caps a string event parameter at 100 characters.</summary>
    public const int MaxStringValueLength = 100;

    /// <summary>
    /// Sanitizes a parameter bag. Keys not on <see cref="Allowed"/> are
    /// dropped and returned in <see cref="Ga4SanitizedParameters.RejectedKeys"/>;
    /// blank keys, null values and empty strings are dropped silently.
    /// </summary>
    public static Ga4SanitizedParameters Sanitize(
        IReadOnlyDictionary<string, object?>? parameters)
    {
        // Null and empty input both give a fresh, empty, ordinal bag and no rejected keys.
        if (parameters is null || parameters.Count == 0)
        {
            return new Ga4SanitizedParameters(
                new Dictionary<string, object?>(StringComparer.Ordinal),
                Array.Empty<string>());
        }

        var sanitized = new Dictionary<string, object?>(StringComparer.Ordinal);
        var rejected = new List<string>();
        foreach (var pair in parameters)
        {
            var key = pair.Key;
            // Blank keys are dropped silently, not reported, so RejectedKeys never holds an empty
            // name.
            if (string.IsNullOrWhiteSpace(key))
            {
                continue;
            }

            // Key matching is ordinal and case-sensitive, so "Method" is rejected even though
            // "method" is allowed.
            if (!Allowed.Contains(key))
            {
                rejected.Add(key);
                continue;
            }

            var value = pair.Value;
            if (value is null)
            {
                continue;
            }

            if (value is string text)
            {
                var trimmed = text.Trim();
                if (trimmed.Length == 0)
                {
                    continue;
                }

                // Values are trimmed before capping, so a 105-character string with five spaces of
                // padding keeps all 100 characters of content.
                sanitized[key] = trimmed.Length > MaxStringValueLength
                    ? trimmed[..MaxStringValueLength]
                    : trimmed;
                continue;
            }

            // Non-string values such as numbers and decimals pass through unchanged with no length
            // cap.
            sanitized[key] = value;
        }

        return new Ga4SanitizedParameters(sanitized, rejected);
    }

    /// <summary>
    /// Rounds a monetary value to 2 dp for the <c>purchase</c> event
    /// (both platforms send 2 dp).
    /// </summary>
    public static decimal NormalizeValue(decimal value)
    {
        // Midpoints round away from zero, so 4.995 becomes 5.00 and -4.995 becomes -5.00.
        return decimal.Round(value, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>Uppercases a trimmed ISO 4217 currency code.</summary>
    public static string? NormalizeCurrency(string? currency)
    {
        // Only trimmed and uppercased, never checked against ISO 4217, so " usd " becomes "USD".
        return string.IsNullOrWhiteSpace(currency)
            ? null
            : currency.Trim().ToUpperInvariant();
    }
}
