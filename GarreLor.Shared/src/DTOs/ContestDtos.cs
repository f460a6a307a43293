namespace GarreLor.Shared.DTOs;

/// <summary>
/// One juror seated for a season. Used by the admin SPA. <see cref="PhotoBlobName"/>
/// is the blob key; the caller (backend service) resolves it to a URL at the endpoint
/// boundary so the SPA doesn't have to track blob-storage concerns.
/// </summary>
public sealed record ContestJuryMemberAdminDto(
    int Id,
    int DisplayOrder,
    string Name,
    string BioEn,
    string BioDe,
    string? PhotoBlobName,
    IReadOnlyList<JurySocialLinkDto> SocialLinks);

/// <summary>
/// Create/update body for a season. StartsAt and EndsAt bound the entry window; JudgingEndsAt is
/// optional and may be null when no judging end is set.
/// </summary>
public sealed record SaveContestRequest(
    int Year,
    string Slug,
    string TitleEn,
    string TitleDe,
    string SubtitleEn,
    string SubtitleDe,
    string BodyMarkdownEn,
    string BodyMarkdownDe,
    DateTime StartsAt,
    DateTime EndsAt,
    DateTime? JudgingEndsAt,
    string TagSlug,
    WinningCriterionCode WinningCriterion,
    bool IsPublished,
    bool IsSample);

/// <summary>
/// Request body for creating or updating a jury member. Social links are sanitised
/// server-side to the <see cref="JurySocialPlatforms"/> whitelist before save so the
/// admin can't smuggle in arbitrary URL clickables (e.g. javascript:).
/// </summary>
public sealed record SaveContestJuryMemberRequest(
    int DisplayOrder,
    string Name,
    string BioEn,
    string BioDe,
    IReadOnlyList<JurySocialLinkDto> SocialLinks);

/// <summary>
/// Publish body; SendPushNotification picks whether publishing also sends a push notice.
/// </summary>
public sealed record PublishContestRequest(bool SendPushNotification);

/// <summary>
/// Metadata for what an uploaded image was stored as. The admin SPA stores
/// <see cref="BlobName"/> on the contest row (e.g. <c>HeroImageBlobName</c>)
/// and optionally uses <see cref="Url"/> for immediate preview.
/// </summary>
public sealed record ContestImageUploadResult(string BlobName, string Url);

/// <summary>
/// Slug vocabulary for image kinds the contest endpoints accept. Kept here so the
/// WASM admin SPA can construct URLs / compare against constants without a second
/// client-side string literal.
/// </summary>
public static class ContestImageKinds
{
    /// <summary>
    /// Route slugs: changing a value changes the URL the SPA builds and breaks matching against
    /// stored tokens.
    /// </summary>
    public const string Hero = "hero";
    public const string Og = "og";
    public const string Thumbnail = "thumbnail";

    /// <summary>
    /// Shared mutable array: an element can still be reassigned at runtime, which would change what
    /// IsValid accepts for every caller.
    /// </summary>
    public static readonly string[] All = [Hero, Og, Thumbnail];

    /// <summary>
    /// Matching is exact and case-sensitive through Array.IndexOf, so "Hero" or " hero" is
    /// rejected; null is rejected before the lookup.
    /// </summary>
    public static bool IsValid(string? token) => token is not null && Array.IndexOf(All, token) >= 0;
}
