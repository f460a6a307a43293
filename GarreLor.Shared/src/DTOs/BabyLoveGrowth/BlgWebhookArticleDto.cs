using System.Text.Json;
using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs.BabyLoveGrowth;

/// <summary>
/// The article created/updated webhook payload. LanguageCode and PublicUrl may be
/// absent or null on older payloads.
/// </summary>
public class BlgWebhookArticleDto
{
    /// <summary>
    /// Numeric id from the writing service; keyed as ExternalId elsewhere in these shapes.
    /// </summary>
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("title")] public string? Title { get; set; }
    [JsonPropertyName("slug")] public string? Slug { get; set; }
    [JsonPropertyName("metaDescription")] public string? MetaDescription { get; set; }
    /// <summary>
    /// Property names mix camelCase and snake_case as the sender does; each JsonPropertyName must
    /// match the payload exactly or the field silently stays null.
    /// </summary>
    [JsonPropertyName("content_html")] public string? ContentHtml { get; set; }
    [JsonPropertyName("content_markdown")] public string? ContentMarkdown { get; set; }
    [JsonPropertyName("heroImageUrl")] public string? HeroImageUrl { get; set; }
    /// <summary>
    /// Kept as raw JsonElement so structured data passes through without a fixed schema; null when
    /// the field is absent or JSON null.
    /// </summary>
    [JsonPropertyName("jsonLd")] public JsonElement? JsonLd { get; set; }
    [JsonPropertyName("faqJsonLd")] public JsonElement? FaqJsonLd { get; set; }
    /// <summary>Null on older payloads.</summary>
    [JsonPropertyName("languageCode")] public string? LanguageCode { get; set; }
    /// <summary>Null on older payloads.</summary>
    [JsonPropertyName("publicUrl")] public string? PublicUrl { get; set; }
    /// <summary>Nullable: older senders don't include it.</summary>
    [JsonPropertyName("createdAt")]
    public DateTime? CreatedAt { get; set; }
}
