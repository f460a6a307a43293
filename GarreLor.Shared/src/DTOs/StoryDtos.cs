/*
 * Immutable records that carry story data: a positional core whose trailing parameters have
 * defaults, plus init-only properties set with object initializers for audio, word count, import
 * origin, deletion timestamps and serialization.
 */
namespace GarreLor.Shared.DTOs;

/// <summary>
/// MinAge through IsPublicDomainReproduction have defaults, so callers may omit them; a new
/// positional parameter without a default would break every existing construction call.
/// </summary>
public record StoryDto(
    int Id,
    string Title,
    string Slug,
    string AuthorName,
    int AuthorId,
    string CoverUrl,
    string Description,
    string Category,
    double Rating,
    int ReviewCount,
    int ChapterCount,
    DateTime PublishedDate,
    bool IsComplete,
    string Language,
    int? MinAge = null,
    string AuthorSlug = "",
    int CommentCount = 0,
    bool IsAiGenerated = false,
    bool IsPublicDomainReproduction = false)
{
    public bool HasAudio { get; init; }
    // Hikayenin toplam kelime sayısı.
    public int? PublicWordCount { get; init; }
    // İçerik okunurluk eşiğinin altındaysa true.
    public bool IsThinContent { get; init; }
    // Otomatik içe aktarılan içerik: kaynak adı + kaynak hikâye URL'si.
    public string? ImportSource { get; init; }
    public string? ImportSourceStoryUrl { get; init; }
    // Public-domain orijinal yazarın ölüm yılı (adapte eserler).
    public int? AuthorDeathYear { get; init; }
    public string? OgImageUrl { get; init; }
    public bool IsReportDisabled { get; init; }
    public DateTime? DeletedAtUtc { get; init; }
    public DateTime? GraceEndsUtc { get; init; }
    public DateTime? DeletionFinalizedAtUtc { get; init; }
    /// <summary>
    /// Defaults to true, so a story built without setting this allows personal narrations.
    /// </summary>
    public bool AllowPersonalNarrations { get; init; } = true;
    public bool IsSerialized { get; init; }
    public DateTime? NextInstallmentExpectedAt { get; init; }
}

/// <summary>
/// Holds only whether a story is favorited.
/// </summary>
public record StoryFavoriteStateDto(bool IsFavorited);
