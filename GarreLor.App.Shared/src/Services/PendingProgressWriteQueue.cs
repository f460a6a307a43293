/*
 * Implements the progress outbox over one localStorage key that holds a JSON list. Every mutation
 * goes through UpdateAsync, which loads the list, applies the change and writes it back while
 * holding a one-slot semaphore, so two concurrent enqueues cannot overwrite each other's edits.
 * RemoveSettledAsync matches entries by record value equality, and since each enqueue refreshes
 * EnqueuedAt, a newer entry no longer equals the copy a drain sent.
 */
using System.Text.Json;
using Microsoft.JSInterop;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Keeps the pending progress writes in the web view's localStorage, one entry per story: a
/// reading report keeps the story's queued listening fields and a listening report keeps its
/// queued reading fields, so a drain sends the latest of both.
/// </summary>
public sealed class PendingProgressWriteQueue : IPendingProgressWriteQueue
{
    /// <summary>
    /// All entries share this one key, and the whole list is rewritten on each change.
    /// </summary>
    private const string StorageKey = "garrelor.pendingProgress";
    /// <summary>
    /// Web defaults use camelCase names and case-insensitive reading, for both the write and
    /// LoadAsync's parse.
    /// </summary>
    private static readonly JsonSerializerOptions s_jsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IJSRuntime _js;
    private readonly TimeProvider _clock;
    /// <summary>
    /// Admits one caller at a time, so each load, change and save cycle finishes before the next
    /// one loads.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public PendingProgressWriteQueue(IJSRuntime js, TimeProvider? clock = null)
    {
        _js = js;
        // Defaults to the system clock; another TimeProvider can be passed to control EnqueuedAt.
        _clock = clock ?? TimeProvider.System;
    }

    public Task EnqueueAsync(int storyId, int percent, bool isCompleted, int? page = null, int? chapterId = null, int? characterOffset = null) =>
        UpdateAsync(entries =>
        {
            var now = _clock.GetUtcNow().UtcDateTime;
            // A reading report replaces only the reading fields and the stamp, and the with
            // expression keeps the listening fields. For example, an entry with
            // AudioPercentComplete 40 followed by EnqueueAsync(7, 55, false) gives PercentComplete
            // 55 and still AudioPercentComplete 40.
            var existing = entries.FirstOrDefault(e => e.StoryId == storyId);
            var next = existing is null
                ? new PendingProgressWrite(storyId, percent, isCompleted, page, now, chapterId, characterOffset)
                : existing with { PercentComplete = percent, IsCompleted = isCompleted, Page = page, EnqueuedAt = now, ChapterId = chapterId, CharacterOffset = characterOffset };
            // Removing and then adding moves the story's entry to the end and keeps one entry per
            // story.
            Replace(entries, existing, next);
        });

    public Task EnqueueListeningAsync(int storyId, int audioPercent, bool isAudioCompleted, int? chapterId = null, double? positionSeconds = null) =>
        UpdateAsync(entries =>
        {
            // A fresh stamp plus the new values makes this entry differ from any copy held by a
            // drain snapshot, unless nothing changed.
            var now = _clock.GetUtcNow().UtcDateTime;
            var existing = entries.FirstOrDefault(e => e.StoryId == storyId);
            // A listening-only entry carries no reading position of its own: 0 percent, not completed.
            var next = (existing ?? new PendingProgressWrite(storyId, 0, false, null, now)) with
            {
                EnqueuedAt = now,
                AudioPercentComplete = audioPercent,
                IsAudioCompleted = isAudioCompleted,
                ListeningChapterId = chapterId,
                ListeningPositionSeconds = positionSeconds,
            };
            Replace(entries, existing, next);
        });

    public async Task<IReadOnlyList<PendingProgressWrite>> SnapshotAsync()
    {
        // Waiting on the gate orders this read after any update already in progress.
        await _gate.WaitAsync();
        try { return await LoadAsync(); }
        finally { _gate.Release(); }
    }

    /// <summary>Removes exactly the settled entries; an entry replaced since the snapshot stays queued.</summary>
    public Task RemoveSettledAsync(IReadOnlyCollection<PendingProgressWrite> settled) =>
        UpdateAsync(entries => entries.RemoveAll(settled.Contains));

    /// <summary>
    /// The count comes from a full load and parse, not from a stored number.
    /// </summary>
    public async Task<int> CountAsync() => (await SnapshotAsync()).Count;

    /// <summary>
    /// Clearing stores an empty JSON array rather than removing the key; LoadAsync reads both as an
    /// empty queue.
    /// </summary>
    public Task ClearAsync() => UpdateAsync(entries => entries.Clear());

    private static void Replace(List<PendingProgressWrite> entries, PendingProgressWrite? existing, PendingProgressWrite next)
    {
        // Remove uses record equality, and existing came from this same list, so it is found.
        if (existing is not null) entries.Remove(existing);
        entries.Add(next);
    }

    private async Task UpdateAsync(Action<List<PendingProgressWrite>> change)
    {
        await _gate.WaitAsync();
        try
        {
            var entries = await LoadAsync();
            // The change runs on the freshly loaded list, so it sees every write made earlier
            // through this gate.
            change(entries);
            // The list is saved even when the change did nothing. If serializing or the JS call
            // throws, finally still releases the gate and the stored list stays as it was.
            await _js.InvokeVoidAsync("localStorage.setItem", StorageKey, JsonSerializer.Serialize(entries, s_jsonOptions));
        }
        finally { _gate.Release(); }
    }

    private async Task<List<PendingProgressWrite>> LoadAsync()
    {
        // A missing key comes back as null through JS interop.
        var raw = await _js.InvokeAsync<string?>("localStorage.getItem", StorageKey);
        // Null, empty or whitespace text means an empty queue.
        if (string.IsNullOrWhiteSpace(raw)) return [];
        // A stored JSON null yields an empty list, while malformed JSON throws to whichever caller
        // loaded it.
        return JsonSerializer.Deserialize<List<PendingProgressWrite>>(raw, s_jsonOptions) ?? [];
    }
}
