namespace GarreLor.App.Shared.Services;

/// <summary>
/// A text selection captured in the reader, pending the reader's choice of what
/// to do with it: the paragraph it lies in, its <see cref="Start"/>/<see cref="End"/>
/// offsets and the selected text.
/// </summary>
public sealed record PendingQuote(
    string ParagraphId,
    int Start,
    int End,
    string QuoteText
);
