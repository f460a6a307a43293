namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// One chapter mutation replayed against an existing server draft after the parent
/// draft has resolved its server id.
/// </summary>
/// <param name="Action">Whether to create, update, or soft-delete the chapter.</param>
/// <param name="LocalChapterId">Local sqlite chapter id.</param>
/// <param name="ServerChapterId">Known server chapter id, or null for offline-created chapters.</param>
/// <param name="Title">Chapter title to create/update.</param>
/// <param name="ContentHtml">Chapter Quill HTML to create/update.</param>
/// <param name="OrderIndex">Local OrderIndex; preserved as local IndexBefore on create.</param>
public sealed record ChapterSyncStep(
    ChapterSyncAction Action,
    int LocalChapterId,
    int? ServerChapterId,
    string Title,
    string ContentHtml,
    int OrderIndex);
