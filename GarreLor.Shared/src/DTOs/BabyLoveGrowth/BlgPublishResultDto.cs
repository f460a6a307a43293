namespace GarreLor.Shared.DTOs.BabyLoveGrowth;

/// <summary>What a successful local publish of a BLG article produced.</summary>
public class BlgPublishResultDto
{
    public string? PublishedUrl { get; set; }
    public string? PostnomicPostId { get; set; }
    public string? TranslationSlug { get; set; }
}
