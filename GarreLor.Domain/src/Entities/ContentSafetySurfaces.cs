namespace GarreLor.Domain.Entities;

/// <summary>
/// The surfaces that carry their own Content Safety thresholds, in display order; a threshold row's
/// Surface holds one of these exact values.
/// </summary>
public static class ContentSafetySurfaces
{
    public const string Comment = "Comment";
    public const string Chapter = "Chapter";
    public const string Cover = "Cover";
    public const string ProfileCover = "ProfileCover";
    public const string CoverText = "CoverText";
    public const string WritingPrompt = "WritingPrompt";

    public static readonly IReadOnlyList<string> All = [Comment, Chapter, Cover, ProfileCover, CoverText, WritingPrompt];
}
