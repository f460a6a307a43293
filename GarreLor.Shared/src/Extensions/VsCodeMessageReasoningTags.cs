namespace GarreLor.Shared.Extensions;

/// <summary>
/// The tag pair that wraps a model's reasoning in a message, e.g. <c>&lt;think&gt;</c> and
/// <c>&lt;/think&gt;</c>; see <see cref="TextExtensions.RemoveThinking(string, VsCodeMessageReasoningTags)"/>.
/// </summary>
public sealed record VsCodeMessageReasoningTags(string StartTag, string EndTag);
