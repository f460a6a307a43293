/*
 * Immutable positional records carrying story data and generation settings as messages. Records
 * compare by value, and the optional parameters let callers set only what they need.
 */
namespace GarreLor.Shared.Messaging;

/// <summary>
/// Only StoryId through Refinement must be passed. UseDescription defaults to true, and every other
/// flag defaults to false.
/// </summary>
public record CoverGenerationMessage(
    int StoryId,
    int Round,
    string Title,
    string Description,
    string Language,
    string Tone,
    string Refinement,
    bool UseCategoryContext = false,
    string? CustomText = null,
    IReadOnlyList<string>? CategoryPath = null,
    string? CategoryRootSlug = null,
    IReadOnlyList<string>? CategoryPathSlugs = null,
    string? CategoryStyleDescriptor = null,
    bool UseDescription = true,
    bool Transparent = false,
    bool ComposeFullCover = false,
    bool IsAutomatic = false,
    string? AuthorDisplayName = null,
    string? NegativeSpaceHint = null,
    string? StorySlug = null);

public record DescriptionGenerationMessage(int StoryId, string Tone);
