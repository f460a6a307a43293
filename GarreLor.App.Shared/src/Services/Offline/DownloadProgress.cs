namespace GarreLor.App.Shared.Services.Offline;

/// <summary>Chapter download progress (whole chapters downloaded, total).</summary>
/// <param name="ChaptersDone">Chapters fetched so far.</param>
/// <param name="ChaptersTotal">Total chapters in the story.</param>
public readonly record struct DownloadProgress(int ChaptersDone, int ChaptersTotal);

/// <summary>
/// Per-request options for an offline download.
/// </summary>
/// <param name="AllowMeteredNetwork">Whether the download may proceed on a metered connection.</param>
public readonly record struct DownloadOptions(bool AllowMeteredNetwork);
