namespace GarreLor.App.Shared.Services;

/// <summary>
/// An instruction to light up a quoted passage in the reader column, given as
/// start and end offsets local to the current page.
/// </summary>
public sealed record QuoteHighlightRequest(
    int PageLocalStart,
    int PageLocalEnd
);
