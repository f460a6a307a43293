using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GarreLor.App.Shared.Pages.Auth;

/// <summary>
/// The Register form's fillable fields, snapshotted so a signup that is interrupted does not erase what the
/// reader typed.
///
/// <para>
/// The draft is stored under <see cref="StorageKey"/> and read back with <see cref="Read"/>. The record is an
/// allowlist of the fillable text fields and deliberately has no <c>Password</c> member.
/// </para>
///
/// <para>
/// The <see cref="Identity"/> binding keeps a draft written for one reader from prefilling another: a draft is
/// applied only when the restoring reader's <see cref="Fingerprint">Fingerprint</see> equals the recorded
/// <see cref="Identity"/>; otherwise <see cref="Read"/> reports <see cref="SignupDraftStatus.ForeignIdentity"/>
/// and nothing is handed out.
/// </para>
/// </summary>
/// <remarks>
/// A stored blob whose <see cref="Version"/> (the wire key <c>"v"</c>) differs from <see cref="SchemaVersion"/>
/// is reported as <see cref="SignupDraftStatus.SchemaMismatch"/>, and one that cannot be decoded as
/// <see cref="SignupDraftStatus.Unreadable"/>.
/// </remarks>
internal sealed record SignupDraft
{
    /// <summary>The <c>sessionStorage</c> key the draft lives under.</summary>
    internal const string StorageKey = "os-signup-draft";

    /// <summary>The serialisation shape this code reads and writes; anything else is treated as a mismatch.</summary>
    internal const int SchemaVersion = 1;

    /// <summary>How long a draft survives before <see cref="Read"/> treats it as expired.</summary>
    internal static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(30);

    /// <summary>How far <see cref="SignupDraft.TimestampUnixSeconds"/> may sit ahead of the restoring clock before the draft is refused.</summary>
    private static readonly TimeSpan FutureTolerance = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Web defaults give camelCase and case-insensitive reading, but the JsonPropertyName keys
    /// override naming for every member here.
    /// </summary>
    private static readonly JsonSerializerOptions sJson = new(JsonSerializerDefaults.Web);

    /// <summary>Wire key <c>"v"</c> — the shape version.</summary>
    [JsonPropertyName("v")]
    public required int Version { get; init; }

    /// <summary>Wire key <c>"id"</c> — the <see cref="Fingerprint"/> of the OIDC <c>sub</c>, not the identifier itself.</summary>
    [JsonPropertyName("id")]
    public required string Identity { get; init; }

    /// <summary>Wire key <c>"ts"</c> — when the draft was written, so an aged draft is refused.</summary>
    [JsonPropertyName("ts")]
    public required long TimestampUnixSeconds { get; init; }

    /// <summary>Wire key <c>"first"</c>.</summary>
    [JsonPropertyName("first")]
    public string? FirstName { get; init; }

    /// <summary>Wire key <c>"last"</c>.</summary>
    [JsonPropertyName("last")]
    public string? LastName { get; init; }

    /// <summary>Wire key <c>"email"</c>.</summary>
    [JsonPropertyName("email")]
    public string? Email { get; init; }

    /// <summary>Wire key <c>"birth"</c> — the HTML date input's <c>YYYY-MM-DD</c> form; empty means unset.</summary>
    [JsonPropertyName("birth")]
    public string? BirthDate { get; init; }

    /// <summary>Wire key <c>"terms"</c>.</summary>
    [JsonPropertyName("terms")]
    public bool? AcceptTerms { get; init; }

    /// <summary>Wire key <c>"privacy"</c>.</summary>
    [JsonPropertyName("privacy")]
    public bool? AcceptPrivacy { get; init; }

    /// <summary>Wire key <c>"news"</c>.</summary>
    [JsonPropertyName("news")]
    public bool? SubscribeNewsletter { get; init; }

    /// <summary>
    /// The storage-binding fingerprint for an OIDC <c>sub</c>: the first 16 hex digits of its SHA-256, or
    /// <c>"anonymous"</c> when there is no <c>sub</c>.
    /// </summary>
    internal static string Fingerprint(string sub)
    {
        // Null, empty and whitespace subs all map to the same "anonymous" value, so any two
        // signed-out readers share drafts.
        if (string.IsNullOrWhiteSpace(sub))
        {
            return "anonymous";
        }

        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(sub));
        // 16 hex digits are 64 bits of the hash; for example a 32-byte digest yields 64 hex
        // characters of which the first 16 are kept.
        return Convert.ToHexStringLower(hash)[..16];
    }

    /// <summary>Compact JSON for <see cref="StorageKey"/>.</summary>
    internal string Serialize() => JsonSerializer.Serialize(this, sJson);

    /// <summary>
    /// Decodes <paramref name="json"/> and decides whether it may be applied to the restoring page.
    ///
    /// <para>
    /// Only <see cref="SignupDraftStatus.Restored"/> hands out a draft. An empty input yields
    /// <see cref="SignupDraftStatus.None"/>; undecodable JSON yields <see cref="SignupDraftStatus.Unreadable"/>;
    /// a different version yields <see cref="SignupDraftStatus.SchemaMismatch"/>; a draft of another reader yields
    /// <see cref="SignupDraftStatus.ForeignIdentity"/>; and a draft older than <see cref="Lifetime"/> or too far in
    /// the future yields <see cref="SignupDraftStatus.Expired"/>.
    /// </para>
    /// </summary>
    internal static SignupDraftReadResult Read(string? json, string sub, DateTimeOffset now)
    {
        // Whitespace-only storage counts as nothing stored, not as unreadable.
        if (string.IsNullOrWhiteSpace(json))
        {
            return new SignupDraftReadResult(SignupDraftStatus.None, null, TimeSpan.Zero);
        }

        SignupDraft? draft;
        try
        {
            draft = JsonSerializer.Deserialize<SignupDraft>(json, sJson);
        }
        catch (JsonException)
        {
            // Stored content is not trusted: report it as unreadable rather than crash the form.
            return new SignupDraftReadResult(SignupDraftStatus.Unreadable, null, TimeSpan.Zero);
        }

        // The literal JSON "null" deserialises to null without throwing, hence this separate
        // Unreadable path.
        if (draft is null)
        {
            return new SignupDraftReadResult(SignupDraftStatus.Unreadable, null, TimeSpan.Zero);
        }

        // The version is checked before identity, so an old-shape draft reports SchemaMismatch
        // even for another reader.
        if (draft.Version != SchemaVersion)
        {
            return new SignupDraftReadResult(SignupDraftStatus.SchemaMismatch, null, TimeSpan.Zero);
        }

        // Ordinal comparison of fingerprints; the sub itself is never stored, only its
        // fingerprint.
        if (!string.Equals(draft.Identity, Fingerprint(sub), StringComparison.Ordinal))
        {
            return new SignupDraftReadResult(SignupDraftStatus.ForeignIdentity, null, TimeSpan.Zero);
        }

        // Age is negative when the timestamp is ahead of now; for example ts 240 seconds ahead
        // gives age −4 min, still inside the 5-minute tolerance.
        var age = now - DateTimeOffset.FromUnixTimeSeconds(draft.TimestampUnixSeconds);
        // Accepted range is −5 min through +30 min inclusive; 30 min 1 s old or 5 min 1 s ahead is
        // Expired.
        if (age > Lifetime || age < -FutureTolerance)
        {
            // The age is still returned on expiry so a caller can tell stale from future-dated.
            return new SignupDraftReadResult(SignupDraftStatus.Expired, null, age);
        }

        return new SignupDraftReadResult(SignupDraftStatus.Restored, draft, age);
    }

    /// <summary>
    /// Decodes the draft's wire <see cref="BirthDate"/> text into a date without ever faulting: a stale or
    /// tampered value degrades to "unset". There is no range check.
    /// </summary>
    /// <returns>
    /// <see langword="true"/> when <see cref="BirthDate"/> was empty or a <c>yyyy-MM-dd</c> calendar date;
    /// <see langword="false"/> when it is absent or present and not one.
    /// </returns>
    internal bool TryReadBirthDate(out DateOnly? value)
    {
        value = null;

        // Absent differs from empty: null returns false, "" returns true with a null value.
        if (BirthDate is null)
        {
            return false;
        }

        if (BirthDate.Length == 0)
        {
            return true;
        }

        // Exact invariant format rejects "2024-2-5" and any time part; "2024-02-30" also fails as
        // no such date.
        if (DateOnly.TryParseExact(BirthDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
        {
            value = parsed;
            return true;
        }

        return false;
    }
}
