/*
 * Positional record carrying story details, an optional cover URL, and a reason string.
 */
namespace GarreLor.Shared.Messaging;

public record OgImageGenerationMessage(
    int StoryId,
    string Title,
    string AuthorName,
    string Language,
    string? CoverUrl,
    string Reason);
