using GarreLor.Shared.Content;

namespace GarreLor.App.Shared.Components;

/// <summary>A chapter handed to the reader: optional backend id, title and body
/// content.</summary>
public sealed record ReaderChapter(int? ChapterId, string Title, string Content);

/// <summary>Text the reader selected on the current page, with its page-local start and end
/// offsets.</summary>
public sealed record SelectedTextInfo(string Text, int PageStart, int PageEnd);

/// <summary>
/// Reader ornamentation: ids for the frame, chapter header, corners and
/// dedication motif, the dedication text, an optional skin id, and the
/// dedication's font family, size, colour variable and render mode.
/// </summary>
public sealed record ReaderOrnamentation(
    string FrameId,
    string HeaderId,
    string CornerId,
    string DedicationMotifId,
    string DedicationText,
    string? SkinId = null,
    string DedicationFontFamily = "'Fraunces', Fraunces-fallback, Georgia, serif",
    string DedicationSizeRem = "1.1rem",
    string DedicationColorVar = "var(--os-primary)",
    DedicationRenderMode DedicationMode = DedicationRenderMode.Footer);
