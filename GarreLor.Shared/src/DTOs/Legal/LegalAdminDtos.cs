using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs.Legal;

/// <summary>
/// Request payload for upserting one section-scoped legal document override.
/// </summary>
public class UpsertLegalDocumentSectionOverrideRequest
{
    /// <summary>
    /// Stable German section key, for example <c>einleitung</c>.
    /// </summary>
    public string? SectionKeyDe { get; set; }

    /// <summary>
    /// Stable English section key, for example <c>introduction</c>.
    /// </summary>
    public string? SectionKeyEn { get; set; }

    /// <summary>
    /// True when this request targets a bilingual section block.
    /// </summary>
    [JsonIgnore]
    public bool IsSectionScoped => !string.IsNullOrWhiteSpace(SectionKeyDe) || !string.IsNullOrWhiteSpace(SectionKeyEn);

    /// <summary>
    /// True when both German and English stable section keys are present.
    /// </summary>
    [JsonIgnore]
    public bool HasSectionKeyPair => !string.IsNullOrWhiteSpace(SectionKeyDe) && !string.IsNullOrWhiteSpace(SectionKeyEn);

    /// <summary>
    /// Source German policy-section markdown body to save as an override.
    /// </summary>
    public string BodyMarkdownDe { get; set; } = string.Empty;

    /// <summary>
    /// Source English policy-section markdown body to save as an override.
    /// </summary>
    public string BodyMarkdownEn { get; set; } = string.Empty;
}

/// <summary>
/// Error is a machine-readable code; the optional fields name the policy group, section key and
/// language involved, and AvailableHeadings lists the headings that could be chosen instead.
/// </summary>
public sealed record LegalAdminErrorDto(
    string Error,
    string? PolicyGroup = null,
    string? SectionKey = null,
    string? Language = null,
    IReadOnlyList<string>? AvailableHeadings = null);

/// <summary>
/// Outcome of an admin write: success is decided only by Error being null, so a success with a null
/// Value is still a success, and a failure always carries a null or default Value.
/// </summary>
public sealed record LegalAdminWriteResult<T>(T? Value, LegalAdminErrorDto? Error)
{
    /// <summary>
    /// Derived from Error alone, so Ok with a default value still counts as success.
    /// </summary>
    public bool IsSuccess => Error is null;

    /// <summary>
    /// Never sets Error, so the result always reports success.
    /// </summary>
    public static LegalAdminWriteResult<T> Ok(T value) => new(value, null);

    /// <summary>
    /// Value is left at default, which for a value type is its zero value rather than null, so
    /// callers must check IsSuccess before reading Value.
    /// </summary>
    public static LegalAdminWriteResult<T> Failed(LegalAdminErrorDto error) => new(default, error);

    /// <summary>
    /// Used when the call itself failed and no structured error came back; the fixed code
    /// "request_failed" sets no policy group, section or language.
    /// </summary>
    public static LegalAdminWriteResult<T> RequestFailed()
        => new(default, new LegalAdminErrorDto("request_failed"));
}

/// <summary>
/// Request payload for bilingual legal draft save.
/// </summary>
public class UpsertLegalDocumentDraftRequest
{
    /// <summary>
    /// German title.
    /// </summary>
    public string DraftTitleDe { get; set; } = string.Empty;

    /// <summary>
    /// German markdown body.
    /// </summary>
    public string DraftBodyMarkdownDe { get; set; } = string.Empty;

    /// <summary>
    /// English title.
    /// </summary>
    public string DraftTitleEn { get; set; } = string.Empty;

    /// <summary>
    /// English markdown body from translation or human review.
    /// </summary>
    public string DraftBodyMarkdownEn { get; set; } = string.Empty;

    /// <summary>
    /// True when the English draft content was machine translated.
    /// </summary>
    public bool DraftEnglishIsMachineTranslated { get; set; }
}

/// <summary>
/// Request payload for legal translation (German → English).
/// </summary>
public class TranslateLegalRequest
{
    /// <summary>
    /// German title to translate.
    /// </summary>
    public string TitleDe { get; set; } = string.Empty;

    /// <summary>
    /// German markdown body to translate.
    /// </summary>
    public string BodyMarkdownDe { get; set; } = string.Empty;
}

/// <summary>
/// Response from legal translation API.
/// </summary>
/// <param name="TitleEn">Translated English title.</param>
/// <param name="BodyMarkdownEn">Translated English markdown body.</param>
public record TranslateLegalResponse(
    string TitleEn,
    string BodyMarkdownEn
);

/// <summary>
/// Public legal document DTO for authenticated and anonymous consumers.
/// </summary>
/// <param name="Slug">Document slug.</param>
/// <param name="Title">Locale-resolved document title.</param>
/// <param name="BodyHtml">Markdown-rendered locale body as sanitized HTML.</param>
/// <param name="VersionNumber">Approved snapshot version number.</param>
/// <param name="ApprovedAtUtc">Approved snapshot timestamp in UTC.</param>
public record LegalDocumentPublicDto(
    string Slug,
    string Title,
    string BodyHtml,
    int VersionNumber,
    DateTime ApprovedAtUtc
);

/// <summary>
/// Response for active-draft translation availability checks.
/// </summary>
/// <param name="Available">True when an active draft had title or body translated.</param>
public record TranslationAvailabilityDto(
    bool Available
);
