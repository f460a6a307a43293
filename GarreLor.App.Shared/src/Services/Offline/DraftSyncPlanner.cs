using System.Text.Json;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Content;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Classifies a single offline draft against its last-seen server copy and produces the plan the
/// engine will carry out.
///
/// <para><b>Why we compare <i>values</i> on an overlapping edit, not just timestamps.</b> A server
/// copy updated after the baseline is necessary but not sufficient for a conflict. If the server
/// already holds exactly what we'd push, the sync is folded into <c>Rebaseline</c> instead of
/// producing an offline copy.</para>
///
/// <para><b>What it does <i>not</i> check.</b> Visibility is never pushed — the plan always
/// carries an empty value — so it is not compared either.</para>
/// </summary>
public static class DraftSyncPlanner
{
    /// <summary>Label the conflicted copy derives from the local title.</summary>
    public const string OfflineCopySuffix = " (offline copy)";

    /// <summary>
    /// Builds the plan for one draft. No server id means create; a server copy updated after the
    /// baseline means conflict or rebaseline; anything else, including a null baseline or no server
    /// timestamp, is a plain update.
    /// </summary>
    public static DraftSyncPlan Plan(
        LocalDraftRecord local,
        IReadOnlyList<LocalDraftChapterRecord> localChapters,
        StoryDetailDto serverDraft,
        DateTimeOffset? baselineUtc)
    {
        // The stored payload is the source of every pushed field, so a payload that deserializes
        // to null stops the draft here rather than pushing empty metadata.
        var payload = JsonSerializer.Deserialize<StoryDetailDto>(local.PayloadJson)
            ?? throw new InvalidOperationException($"Local draft {local.LocalId} has an unreadable payload.");

        if (local.ServerId is null)
            return Build(DraftSyncKind.CreateOnServer, local, payload, localChapters);

        // Both sides must be known to call it a change: a missing baseline or missing server
        // timestamp counts as unchanged and falls through to PushUpdate.
        var serverChanged = serverDraft is { UpdatedAt: { } updatedAt } && baselineUtc.HasValue
            && AsUtc(updatedAt) > baselineUtc.Value.UtcDateTime;

        if (serverChanged)
        {
            var candidate = Build(DraftSyncKind.Conflict, local, payload, localChapters);
            // serverDraft is non-null here because serverChanged already matched it against a
            // pattern.
            return MatchesServer(candidate, serverDraft!)
                ? candidate with { Kind = DraftSyncKind.Rebaseline }
                : candidate with { OfflineCopyTitle = DeriveOfflineCopyTitle(payload.Title) };
        }

        return Build(DraftSyncKind.PushUpdate, local, payload, localChapters);
    }

    /// <summary>
    /// Convergence test: would pushing this plan leave the server exactly where it is now?
    /// Compares only what the plan <i>carries</i>. A plan that still has to create or delete a
    /// chapter can never already be there, so it fails the check.
    /// </summary>
    public static bool MatchesServer(DraftSyncPlan plan, StoryDetailDto server)
    {
        if (!Eq(plan.Title, server.Title) || !Eq(plan.Description, server.Description))
            return false;

        // A server CategoryId of 0 stands for "no category", mirroring how Build maps the payload,
        // so 0 on the server matches a null plan value.
        if (plan.CategoryId != (server.CategoryId != 0 ? server.CategoryId : (int?)null))
            return false;

        if (!Eq(plan.Language, server.Language))
            return false;

        if (plan.IsAiGenerated != server.IsAiGenerated)
            return false;

        if (!Eq(plan.Copyright, server.Copyright))
            return false;

        // Tags compare as an ordinal set: order and duplicates are ignored, but case is not.
        var planTags = plan.TagNames.ToHashSet(StringComparer.Ordinal);
        if (!planTags.SetEquals((server.Tags ?? Array.Empty<TagDto>()).Select(t => t.Name)))
            return false;

        // Characters and locations compare in order with nulls read as empty, so a reordering on
        // the server counts as a difference.
        var planCharacters = (plan.MainCharacterDetails ?? Array.Empty<MainCharacterInputDto>())
            .Select(c => (c.Name ?? string.Empty, c.Description ?? string.Empty, c.EstimatedAge));
        var serverCharacters = (server.MainCharacters ?? Array.Empty<MainCharacterDto>())
            .Select(c => (c.Name ?? string.Empty, c.Description ?? string.Empty, c.EstimatedAge));
        if (!planCharacters.SequenceEqual(serverCharacters))
            return false;

        var planLocations = (plan.Locations ?? Array.Empty<LocationInputDto>())
            .Select(l => (l.Name ?? string.Empty, l.Description ?? string.Empty));
        var serverLocations = (server.Locations ?? Array.Empty<LocationDto>())
            .Select(l => (l.Name ?? string.Empty, l.Description ?? string.Empty));
        if (!planLocations.SequenceEqual(serverLocations))
            return false;

        // A chapter still queued for create or delete means the server differs.
        if (plan.Chapters.Any(c => c.Action != ChapterSyncAction.Update))
            return false;

        // Chapters are paired by OrderIndex after sorting; a different server id at the same
        // position fails even if the text matches.
        var planChapters = plan.Chapters.OrderBy(c => c.OrderIndex).ToList();
        var serverChapters = (server.Chapters ?? Array.Empty<ChapterDto>()).OrderBy(c => c.OrderIndex).ToList();
        if (planChapters.Count != serverChapters.Count)
            return false;

        for (int i = 0; i < planChapters.Count; i++)
        {
            if (planChapters[i].ServerChapterId != serverChapters[i].Id)
                return false;
            if (!Eq(planChapters[i].Title, serverChapters[i].Title))
                return false;
            // Normalize on both sides — the server round-trips rich text through its own sanitizer.
            if (!ChapterHtmlSanitizer.SameAsSaved(planChapters[i].ContentHtml, serverChapters[i].Content))
                return false;
        }

        return true;
    }

    /// <summary>Conflicted-copy title: keeps the local title and repeated conflicts dedupe.</summary>
    public static string DeriveOfflineCopyTitle(string title)
    {
        // Blank titles become "Untitled"; a title that already ends with the suffix keeps it, so
        // "A (offline copy)" does not grow to "A (offline copy) (offline copy)".
        var trimmed = string.IsNullOrWhiteSpace(title) ? "Untitled" : title.Trim();
        return trimmed.EndsWith(OfflineCopySuffix, StringComparison.Ordinal)
            ? trimmed
            : trimmed + OfflineCopySuffix;
    }

    private static DraftSyncPlan Build(
        DraftSyncKind kind,
        LocalDraftRecord local,
        StoryDetailDto payload,
        IReadOnlyList<LocalDraftChapterRecord> chapters)
    {
        var steps = new List<ChapterSyncStep>();

        foreach (var chapter in chapters.OrderBy(c => c.OrderIndex))
        {
            // Never pushed and already deleted: nothing to create, nothing to remove.
            if (chapter.Deleted && chapter.ServerChapterId is null) continue;

            var action = chapter.Deleted
                ? ChapterSyncAction.Delete
                : (chapter.ServerChapterId is null ? ChapterSyncAction.Create : ChapterSyncAction.Update);

            steps.Add(new ChapterSyncStep(action, chapter.LocalChapterId, chapter.ServerChapterId,
                chapter.Title, chapter.ContentHtml, chapter.OrderIndex));
        }

        // Server chapters to keep, in local order; any server chapter not listed here is one the
        // local draft no longer has.
        var keepServerIds = chapters
            .Where(c => !c.Deleted && c.ServerChapterId is not null)
            .OrderBy(c => c.OrderIndex)
            .Select(c => c.ServerChapterId!.Value)
            .ToList();

        return new DraftSyncPlan(
            Kind: kind,
            LocalDraftId: local.LocalId,
            ServerDraftId: local.ServerId,
            Title: payload.Title,
            Description: payload.Description,
            CategoryId: payload.CategoryId != 0 ? payload.CategoryId : null,
            Language: payload.Language,
            IsAiGenerated: payload.IsAiGenerated,
            TagNames: payload.Tags.Select(t => t.Name).ToList(),
            MainCharacterNames: payload.MainCharacters.Select(m => m.Name).ToList(),
            Copyright: payload.Copyright,
            Chapters: steps,
            OrderedServerChapterIds: keepServerIds,
            OfflineCopyTitle: string.Empty,
            // Full metadata so the update can carry name AND description.
            MainCharacterDetails: payload.MainCharacters
                .Select(m => new MainCharacterInputDto(m.Name, m.Description, m.EstimatedAge)).ToList(),
            Locations: payload.Locations
                .Select(l => new LocationInputDto(l.Name, l.Description)).ToList());
    }

    /// <summary>
    /// Unspecified kinds are taken as already UTC rather than converted, so a server time without a
    /// kind is compared as-is against the baseline.
    /// </summary>
    private static DateTime AsUtc(DateTime value) => value.Kind switch
    {
        DateTimeKind.Utc => value,
        DateTimeKind.Local => value.ToUniversalTime(),
        _ => DateTime.SpecifyKind(value, DateTimeKind.Utc),
    };

    /// <summary>
    /// Null and empty strings are treated as equal; everything else compares ordinally, case
    /// included.
    /// </summary>
    internal static bool Eq(string? a, string? b) =>
        string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.Ordinal);
}
