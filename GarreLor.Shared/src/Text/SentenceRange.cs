namespace GarreLor.Shared.Text;

/// <summary>A sentence plus its [Start,End) offsets within a paragraph's inline text.</summary>
public readonly record struct SentenceRange(string Text, int Start, int End);
