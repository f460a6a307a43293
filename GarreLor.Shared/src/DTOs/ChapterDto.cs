namespace GarreLor.Shared.DTOs;

public record ChapterDto(
    int Id,
    int StoryId,
    string Title,
    string Content,
    int OrderIndex,
    int WordCount)
{
    /// <summary>
    /// Init-only, so the value is fixed once the record is built.
    /// </summary>
    public bool IsReportDisabled { get; init; }

    /// <summary>
    /// Defaults to true, so a chapter built without setting it counts as released.
    /// </summary>
    public bool IsReleased { get; init; } = true;

    public DateTime? PublishedAt { get; init; }

    /// <summary>
    /// SHA-256 of the chapter body the server actually returned.
    ///
    /// Lets a tailing client (ChapterSyncEngine) key its local copy by chapter Id and
    /// short-circuit the body download: if this matches the hash it already holds, the
    /// chapter is unchanged and <see cref="Content"/> can come back empty.
    /// </summary>
    public string? ContentHash { get; init; }
}
