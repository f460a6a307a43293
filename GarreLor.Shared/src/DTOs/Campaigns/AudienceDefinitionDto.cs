using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs.Campaigns;

/// <summary>
/// Audience filter definition for a campaign. Every filter is optional.
///
/// The <c>SourceCampaignId</c> + <c>SourceEngagement</c> pair selects
/// recipients by their engagement with an earlier campaign.
/// </summary>
public sealed record AudienceDefinitionDto
{
    public string? Locale { get; init; }
    public bool? WriterOnly { get; init; }
    public bool? PremiumOnly { get; init; }
    public int? FavoriteCategoryId { get; init; }

    /// <summary>
    /// SignedUpAfter and SignedUpBefore are independent; either may be set alone.
    /// </summary>
    public DateTime? SignedUpAfter { get; init; }

    public DateTime? SignedUpBefore { get; init; }

    public bool? NewsletterOptedIn { get; init; }
    public string? Gender { get; init; }
    public string? MaritalStatus { get; init; }

    public string? Country { get; init; }

    public string? City { get; init; }
    public int? MinAge { get; init; }
    public int? MaxAge { get; init; }
    public int? ProfessionGroupId { get; init; }
    public int? MusicGenreId { get; init; }
    public int? HobbyCategoryId { get; init; }
    public int? MinStoryCount { get; init; }
    public int? MinFollowerCount { get; init; }
    public int? AffinityCategoryId { get; init; }
    public double? MinAffinityScore { get; init; }

    public int? ExcludePromptedWithinDays { get; init; }

    public int? ExcludeAfterIgnoredPrompts { get; init; }

    public int? IgnoredPromptCoolOffDays { get; init; }

    /// <summary>
    /// Defaults to true.
    /// </summary>
    public bool IncludeUsers { get; init; } = true;

    /// <summary>
    /// Default false, so leads are left out unless requested, while IncludeUsers already defaults
    /// to true.
    /// </summary>
    public bool IncludeAllLeads { get; init; }

    /// <summary>
    /// <see langword="null"/> = no category filter.
    /// </summary>
    public int? LeadCategoryId { get; init; }

    /// <summary>
    /// Read together with SourceEngagement; one without the other does not describe an engagement
    /// filter.
    /// </summary>
    public int? SourceCampaignId { get; init; }

    /// <summary>
    /// Serialized as the enum member name rather than its number, so JSON carries and accepts the
    /// name.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public CampaignEngagement? SourceEngagement { get; init; }

    /// <summary>
    /// Each entry is itself a full audience definition, so groups can nest further groups through
    /// their own OrGroups.
    /// </summary>
    public IReadOnlyList<AudienceDefinitionDto>? OrGroups { get; init; }
}
