/*
 * Widget language code plus its key-to-text label map.
 */
namespace GarreLor.App.Shared.Services.Assistant;

public sealed record AssistantWidgetUiOptions
{
    public required string Language { get; init; }

    public required Dictionary<string, string> TextContents { get; init; }
}
