/*
 * Pins how DraftSyncPlanner decides between creating, updating, rebaselining or reporting a
 * conflict for an offline story draft. It also covers how local chapter records become ordered
 * server steps. Story builds a server-shaped detail DTO in which only the title, UpdatedAt and
 * chapters vary. Local wraps such a DTO as a dirty local draft stamped with the fixed Baseline.
 */
using System.Text.Json;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;

namespace GarreLor.Tests.AppShared;

public sealed class DraftSyncPlannerTests
{
    private static readonly DateTimeOffset Baseline = new(2026, 3, 1, 12, 0, 0, TimeSpan.Zero);

    private static StoryDetailDto Story(string title, DateTime? updatedAt, params ChapterDto[] chapters) =>
        new(10, title, "slug", "Ann", 1, "", "desc", "Fantasy", 0, 0, 0, chapters.Length, DateTime.UnixEpoch, false, "en", chapters)
        {
            UpdatedAt = updatedAt,
        };

    private static LocalDraftRecord Local(int? serverId, StoryDetailDto payload) =>
        new(-1, serverId, JsonSerializer.Serialize(payload), DraftSyncState.DirtyLocal, Baseline, Baseline);

    /// <summary>
    /// The server's UpdatedAt is Baseline plus the given hours: -1 means untouched since the last
    /// sync and 1 means changed since. A draft without a server id is always created. When the
    /// server changed but already has the local title, the planner rebaselines instead of raising a
    /// conflict.
    /// </summary>
    [Theory]
    [InlineData(null, "Local", "Local", 0, DraftSyncKind.CreateOnServer)]      // never pushed
    [InlineData(10, "Local", "Server", -1, DraftSyncKind.PushUpdate)]         // server untouched since the baseline
    [InlineData(10, "Local", "Local", 1, DraftSyncKind.Rebaseline)]           // server moved, but already holds our values
    [InlineData(10, "Local", "Server", 1, DraftSyncKind.Conflict)]            // both sides changed
    public void Plans_create_update_rebaseline_or_conflict(int? serverId, string localTitle, string serverTitle, int serverHoursAfterBaseline, DraftSyncKind expected)
    {
        var server = Story(serverTitle, Baseline.UtcDateTime.AddHours(serverHoursAfterBaseline));
        var plan = DraftSyncPlanner.Plan(Local(serverId, Story(localTitle, null)), [], server, Baseline);

        Assert.Equal(expected, plan.Kind);
        // Only a conflict proposes a copy title, the local title followed by " (offline copy)".
        // Every other kind leaves it empty.
        Assert.Equal(expected == DraftSyncKind.Conflict ? "Local (offline copy)" : "", plan.OfflineCopyTitle);
    }

    [Fact]
    public void Chapters_become_create_update_delete_steps_and_keep_the_local_order()
    {
        // Live chapters are ordered by their sixth value, so 0, 1, 2 yields chapters 5, 2, 1, and
        // deletions follow them. A deleted chapter with a server id becomes a Delete. A deleted
        // chapter that was never pushed produces no step, and a live one without a server id
        // becomes a Create.
        var chapters = new List<LocalDraftChapterRecord>
        {
            new(-1, 1, 501, "One", "<p>1</p>", 2, Deleted: false),
            new(-1, 2, null, "New", "<p>2</p>", 1, Deleted: false),
            new(-1, 3, 502, "Gone", "", 3, Deleted: true),
            new(-1, 4, null, "Never pushed", "", 4, Deleted: true),
            new(-1, 5, 503, "Zero", "<p>0</p>", 0, Deleted: false),
        };
        var plan = DraftSyncPlanner.Plan(Local(10, Story("T", null)), chapters, Story("T", null), Baseline);

        Assert.Equal(
            new[] { (ChapterSyncAction.Update, 5), (ChapterSyncAction.Create, 2), (ChapterSyncAction.Update, 1), (ChapterSyncAction.Delete, 3) },
            plan.Chapters.Select(s => (s.Action, s.LocalChapterId)));
        // Only live chapters that already have a server id are listed, in the same order, so the
        // new chapter 2 is absent.
        Assert.Equal(new[] { 503, 501 }, plan.OrderedServerChapterIds);
        // A title that already ends with the suffix is returned unchanged, not suffixed twice.
        Assert.Equal("T (offline copy)", DraftSyncPlanner.DeriveOfflineCopyTitle("T (offline copy)"));
    }
}
