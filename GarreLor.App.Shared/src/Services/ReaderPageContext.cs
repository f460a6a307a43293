namespace GarreLor.App.Shared.Services;

/// <summary>
/// Identifies the page being shown: its chapter, and where the page starts in the
/// chapter's plaintext and how many characters it spans.
/// </summary>
public sealed record ReaderPageContext(
    int? ChapterId,
    int PageStartOffset,
    int PageLength
);
