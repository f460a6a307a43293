using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// The cause of the last failed cold-cache fetch: either a caught exception (transport, parse or a
/// faulted refresh) or a response whose body was unusable.
/// </summary>
/// <remarks>
/// <para>
/// <b>Diagnostic only.</b> It explains why a cache stayed cold. It is not a signal that product
/// logic acts on.
/// </para>
/// <para>
/// <b>Privacy.</b> It never carries a URI, a token, a header or a body. It holds only the exception's type
/// name, a masked-and-capped message, and (for the HTTP case) the status code.
/// </para>
/// </remarks>
public sealed record ColdCacheFailure(string ExceptionType, string Detail, int? StatusCode, DateTimeOffset At)
{
    /// <summary>
    /// The longest sanitized message kept. A remote caller's message travels through logs and a QA
    /// panel, so anything longer is cut and ends in an ellipsis.
    /// </summary>
    public const int MaxDetailLength = 160;

    /// <summary>
    /// Rendered by <see cref="Describe"/> in place of a <b>null</b> failure. Every log line then states
    /// that no diagnosis was recorded instead of leaving the field blank.
    /// </summary>
    public const string NoneRecorded = "none recorded — the cache completed its fetch without raising an error and still had no live snapshot";

    /// <summary>
    /// Builds the diagnostic for a caught exception.
    /// </summary>
    /// <remarks>
    /// The outer exception's type name is followed by the innermost one (capped walk) when they differ.
    /// This way a wrapped cause is not hidden behind its wrapper. The detail is the outer exception's sanitized
    /// message. The status is the first HTTP status found on the chain.
    /// </remarks>
    public static ColdCacheFailure FromException(Exception ex, DateTimeOffset at, bool timedOut = false)
    {
        // A null exception is rejected here so every caller gets an ArgumentNullException instead
        // of a NullReferenceException deeper in the chain walk.
        ArgumentNullException.ThrowIfNull(ex);
        var outerName = ex.GetType().Name;
        var leaf = Innermost(ex);
        var leafName = leaf.GetType().Name;
        // Ordinal comparison of type names: when the innermost exception has the same type name as
        // the outer one, only one name is shown, so "IOException → IOException" never appears.
        var type = string.Equals(outerName, leafName, StringComparison.Ordinal) ? outerName : $"{outerName} → {leafName}";
        var detail = Sanitize(ex.Message);
        // The timeout prefix is added after sanitizing, so it is never masked or counted against
        // the cap by the regex pass; it can push the final detail past MaxDetailLength.
        if (timedOut) detail = $"the cache's own ApiTimeout elapsed; {detail}";
        return new(type, detail, StatusOf(ex), at);
    }

    /// <summary>
    /// The section endpoint answered with a body the client treated as unusable (the typed response
    /// was <c>null</c>), so the previous (cold) snapshot was kept.
    /// </summary>
    public static ColdCacheFailure FromNullResponse(string endpoint, DateTimeOffset at) => new(
        ExceptionType: "NullResponse",
        Detail: $"{Sanitize(endpoint)} returned a null body; the previous (cold) snapshot was kept",
        StatusCode: null,
        At: at);

    /// <summary>A compact one-liner for logs and the QA panel: `ExceptionType (HTTP 503): Detail`.</summary>
    public override string ToString() => StatusCode is { } status
        ? $"{ExceptionType} (HTTP {status}): {Detail}"
        : $"{ExceptionType}: {Detail}";

    /// <summary>
    /// The null-safe rendering of <paramref name="failure"/> for a log line or a panel. It returns
    /// <paramref name="failure"/>'s <see cref="ToString"/> when one was recorded, or
    /// <see cref="NoneRecorded"/> when there was nothing to report.
    /// </summary>
    public static string Describe(ColdCacheFailure? failure) => failure?.ToString() ?? NoneRecorded;

    /// <summary>The innermost exception, with the walk bounded in depth.</summary>
    static Exception Innermost(Exception ex)
    {
        var current = ex;
        // The depth counter is bumped only when an inner exception exists, so at most 8 steps are
        // taken; a ninth-level cause is reported as the eighth, which still guards against a
        // cyclic or very deep chain.
        for (var depth = 0; current.InnerException is { } inner && depth++ < 8; current = inner) { }
        return current;
    }

    /// <summary>The first HTTP status found on the chain; <c>null</c> for a non-HTTP failure.</summary>
    static int? StatusOf(Exception ex)
    {
        // This walk is unbounded, unlike Innermost, and stops at the first HttpRequestException
        // that carries a status; one without a status is passed over.
        for (var current = ex; current is not null; current = current.InnerException)
        {
            if (current is HttpRequestException { StatusCode: { } status }) return (int)status;
        }
        return null;
    }

    /// <summary>
    /// Reduces an exception message to something safe to log. A URI is never kept, a long
    /// credential-shaped run is never kept, and the result is hard-capped.
    /// </summary>
    internal static string Sanitize(string? message)
    {
        if (string.IsNullOrWhiteSpace(message)) return "(no message)";

        // URIs are replaced first, so a long token inside a query string is removed with its URI
        // and never reaches the opaque-run check.
        var result = s_uri.Replace(message, "<uri>");
        // A 32+ character run is kept only when the whole run is letters joined by underscores,
        // e.g. "ads_runtime_config_section_unavailable"; any digit or hyphen in it means it is
        // redacted.
        result = s_opaque.Replace(result, match => s_resourceKey.IsMatch(match.Value) ? match.Value : "<redacted>");
        // Whitespace is collapsed after the replacements, so the cap below measures the text as it
        // will be logged.
        result = s_whitespace.Replace(result, " ").Trim();

        // A message made only of whitespace is caught by the first check; this one covers the
        // remaining case where trimming still leaves nothing.
        if (result.Length == 0) return "(no message)";
        // The cap keeps 160 characters plus the ellipsis, so a 200-character result becomes 161
        // characters.
        return result.Length <= MaxDetailLength ? result : $"{result[..MaxDetailLength]}…";
    }

    /// A whole URI: scheme, host, optional port, path and query.
    static readonly Regex s_uri = new(@"[A-Za-z][A-Za-z0-9+.\-]*://\S*", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// A long unbroken run of URL-safe characters. Over-masking a stray value is the cheap error here,
    /// because leaking a bearer token is not.
    static readonly Regex s_opaque = new(@"[A-Za-z0-9_\-]{32,}", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// The <c>word_word</c> resource-key shape, which is kept rather than redacted.
    static readonly Regex s_resourceKey = new(@"^[A-Za-z]+(?:_[A-Za-z]+)+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    static readonly Regex s_whitespace = new(@"\s+", RegexOptions.Compiled | RegexOptions.CultureInvariant);
}
