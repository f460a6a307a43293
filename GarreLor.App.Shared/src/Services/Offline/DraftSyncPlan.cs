namespace GarreLor.App.Shared.Services.Offline;

using GarreLor.Shared.DTOs;

/// <summary>
/// Immutable description of the server work required to bring a signed-in
/// offline draft mutation back online.
/// </summary>
/// <param name="Kind">Which server write should be replayed.</param>
/// <param name="LocalDraftId">Local sqlite draft id this plan affects.</param>
/// <param name="ServerDraftId">Known server draft id, or null for offline-created drafts.</param>
/// <param name="Title">Draft title for update/create.</param>
/// <param name="Description">Draft description.</param>
/// <param name="CategoryId">Draft category id, or null when the load had no category data.</param>
/// <param name="Language">Draft language.</param>
/// <param name="IsAiGenerated">AI generated flag, or null when not tracked offline.</param>
/// <param name="TagNames">Draft tag names for update/create.</param>
/// <param name="MainCharacterNames">Draft main character names for update/create.</param>
/// <param name="Copyright">Optional copyright text.</param>
/// <param name="Chapters">Chapter mutations to replay in ascending local OrderIndex.</param>
/// <param name="OrderedServerChapterIds">Optional explicit chapter ordering, already resolved through the local-id map.</param>
/// <param name="OfflineCopyTitle">Non-empty for Community offline copies.</param>
/// <param name="MainCharacterDetails">Optional structured authored character details (kind + gender). When present, replay uses these richer DTO details and relaxes the canonical character-count constraint.</param>
/// <param name="Locations">Optional authored locations (name + description). When present, draft update/create payloads include typed locations.</param>
public sealed record DraftSyncPlan(
    DraftSyncKind Kind,
    int LocalDraftId,
    int? ServerDraftId,
    string Title,
    string Description,
    int? CategoryId,
    string Language,
    bool? IsAiGenerated,
    IReadOnlyList<string> TagNames,
    IReadOnlyList<string> MainCharacterNames,
    string Copyright,
    IReadOnlyList<ChapterSyncStep> Chapters,
    IReadOnlyList<int> OrderedServerChapterIds,
    string OfflineCopyTitle,
    IReadOnlyList<MainCharacterInputDto>? MainCharacterDetails = null,
    IReadOnlyList<LocationInputDto>? Locations = null);
