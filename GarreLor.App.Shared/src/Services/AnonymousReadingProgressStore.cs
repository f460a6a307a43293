using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.Offline.Abstractions;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Keeps anonymous reading and listening progress in browser localStorage through JS interop
/// ("load", "save", "clear").
/// </summary>
public sealed class AnonymousReadingProgressStore : IAnonymousReadingProgressStore
{
    private const string LoadFunction = "garreLorAnonProgress.load";
    private const string SaveFunction = "garreLorAnonProgress.save";
    private const string ClearFunction = "garreLorAnonProgress.clear";

    private static readonly IReadOnlyDictionary<int, AnonymousReadingProgressEntry> EmptyMap =
        new Dictionary<int, AnonymousReadingProgressEntry>();

    private static readonly JsonSerializerOptions s_jsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IJSRuntime _js;
    private readonly ILogger<AnonymousReadingProgressStore> _logger;
    private readonly IClientTelemetry _telemetry;

    public AnonymousReadingProgressStore(
        IJSRuntime js,
        ILogger<AnonymousReadingProgressStore> logger,
        IClientTelemetry telemetry)
    {
        _js = js;
        _logger = logger;
        _telemetry = telemetry;
    }

    public async Task<IReadOnlyDictionary<int, AnonymousReadingProgressEntry>> GetAllAsync()
    {
        var raw = await SafeLoadAsync().ConfigureAwait(true);
        if (string.IsNullOrWhiteSpace(raw))
        {
            return EmptyMap;
        }

        try
        {
            var persisted = JsonSerializer.Deserialize<Dictionary<string, PersistedEntry>>(raw, s_jsonOptions);
            if (persisted is null || persisted.Count == 0)
            {
                return EmptyMap;
            }

            var map = new Dictionary<int, AnonymousReadingProgressEntry>(persisted.Count);
            foreach (var (key, value) in persisted)
            {
                // Keys are story ids written as strings because JSON object keys must be strings;
                // a key that is not an integer is skipped rather than failing the whole load.
                if (!int.TryParse(key, out var storyId))
                {
                    continue;
                }

                // Clamping guards against hand-edited or stale storage, e.g. 140 becomes 100 and
                // -5 becomes 0.
                var pct = Math.Clamp(value.PercentComplete, 0, 100);
                var completed = value.IsCompleted;
                // A missing timestamp (default DateTime) is replaced by the current UTC time
                // rather than left at year 1, so ordering by last-read stays meaningful.
                var lastReadAt = value.LastReadAt == default ? DateTime.UtcNow : value.LastReadAt;
                int? page = value.LastReadPage is > 0 ? value.LastReadPage : null;
                int? chapterId = value.LastReadChapterId is > 0 ? value.LastReadChapterId : null;
                // An offset only means something inside a chapter, so it is dropped when no valid
                // chapter survives; a missing or negative offset becomes 0.
                int? characterOffset = chapterId is not null
                    ? Math.Max(0, value.LastReadCharacterOffset ?? 0)
                    : null;

                // Listening columns sit alongside the reading ones. A valid
                // reading chapterId is not required for the listening fields
                // to be retained.
                var audioPct = Math.Clamp(value.AudioPercentComplete, 0, 100);
                int? listenedChapterId = value.LastListenedChapterId is > 0
                    ? value.LastListenedChapterId
                    : null;
                // The listening position is tied to its chapter the same way: no chapter means no
                // position, and a missing or negative value becomes 0.0 seconds.
                double? listenedSeconds = listenedChapterId is not null
                    ? (value.LastListenedPositionSeconds is double seconds && seconds >= 0.0 ? seconds : 0.0)
                    : null;

                map[storyId] = new AnonymousReadingProgressEntry(
                    storyId,
                    pct,
                    completed,
                    lastReadAt,
                    page,
                    chapterId,
                    characterOffset,
                    audioPct,
                    value.IsAudioCompleted,
                    value.LastListenedAt,
                    listenedChapterId,
                    listenedSeconds);
            }

            return map;
        }
        catch (JsonException ex)
        {
            // A corrupt payload is reported, wiped from localStorage, and replaced by an empty map
            // so the page never renders from a half-written state.
            _logger.LogWarning(
                ex,
                "AnonymousReadingProgressStore: localStorage JSON corrupt — cleared. Bytes={Bytes}.",
                raw!.Length);
            // The telemetry call is not awaited, so reporting never delays the clear and the empty
            // result.
            _telemetry.CaptureMessageAsync(
                TelemetryLevel.Warning,
                "Anonymous reading-progress localStorage JSON corrupt — wiped",
                new Dictionary<string, object?>
                {
                    ["feature"] = "reading-progress",
                    ["audience"] = "anonymous",
                    ["bytes"] = raw!.Length,
                    ["jsonError"] = ex.Message,
                });
            await SafeClearAsync().ConfigureAwait(true);
            return EmptyMap;
        }
    }

    public async Task SetAsync(
        int storyId,
        int percent,
        bool isCompleted,
        int? page = null,
        int? chapterId = null,
        int? characterOffset = null)
    {
        if (storyId <= 0)
        {
            return;
        }

        // Normalise the incoming reading position before merge logic so an
        // invalid page, chapter or offset is never stored.
        if (page is < 1)
        {
            page = null;
        }
        if (chapterId is < 1)
        {
            chapterId = null;
        }
        if (characterOffset is < 0 || chapterId is null)
        {
            characterOffset = null;
        }

        // Every write is a full read-modify-write of the whole map; two tabs writing at once can
        // each overwrite the other's changes for other stories.
        var map = await LoadForWriteAsync().ConfigureAwait(true);
        percent = Math.Clamp(percent, 0, 100);

        // Reading-position side stays as captured (no monotonic merge — readers
        // can re-anchor to an earlier chapter via the continue chip).
        var mergedPage = page;
        var mergedChapterId = chapterId;
        // With a chapter but no offset, the offset defaults to 0 (start of chapter); without a
        // chapter it stays null.
        var mergedOffset = chapterId is not null ? characterOffset ?? 0 : (int?)null;

        if (map.TryGetValue(storyId, out var existing))
        {
            // Percent is monotonic: a later call reporting 30 after 60 was stored keeps 60, so
            // out-of-order tabs cannot lower progress.
            if (percent < existing.PercentComplete)
            {
                percent = existing.PercentComplete;
            }

            // Completion is sticky; once stored as completed, a later false never clears it.
            if (existing.IsCompleted)
            {
                isCompleted = true;
            }

            // Only retain the prior reading position if the caller didn't
            // supply a fresh one.
            if (mergedPage is null)
            {
                mergedPage = existing.LastReadPage;
            }
            // Chapter and offset are taken from the prior entry together, so an offset is never
            // paired with a chapter it was not measured in.
            if (mergedChapterId is null)
            {
                mergedChapterId = existing.LastReadChapterId;
                mergedOffset = existing.LastReadCharacterOffset;
            }
        }

        // Completion forces 100 so a completed entry never shows a partial percent.
        if (isCompleted)
        {
            percent = 100;
        }

        // Carry forward the listening side from the prior entry so a reading
        // update never wipes the anonymous listener's audio progress.
        map[storyId] = new PersistedEntry(
            percent,
            isCompleted,
            DateTime.UtcNow,
            mergedPage,
            mergedChapterId,
            mergedOffset,
            existing?.AudioPercentComplete ?? 0,
            existing?.IsAudioCompleted ?? false,
            existing?.LastListenedAt,
            existing?.LastListenedChapterId,
            existing?.LastListenedPositionSeconds);
        await SafeSaveAsync(map).ConfigureAwait(true);
    }

    /// <summary>
    /// Records anonymous listening progress for a story. Sits
    /// alongside <see cref="SetAsync"/> in the per-storyId persisted
    /// shape so a single <c>localStorage</c> read still serves every
    /// tile / card. The reading-side percent is preserved as-is
    /// (we don't merge "book 30% / listened 80%" into a single
    /// number — listening is a related but distinct signal).
    /// </summary>
    public async Task SetListeningAsync(
        int storyId,
        int audioPercent,
        bool isAudioCompleted,
        int? chapterId = null,
        double? positionSeconds = null)
    {
        if (storyId <= 0)
        {
            return;
        }

        // Null / <=0 chapterId means "no chapter opened", and the resume
        // position MUST clear with it so the continue chip can't claim a
        // position from a chapter the listener hasn't actually engaged.
        if (chapterId is < 1)
        {
            chapterId = null;
        }
        // NaN and infinities would not round-trip through JSON as numbers, so they are treated as
        // no position.
        if (positionSeconds is < 0 || positionSeconds is double.NaN or double.PositiveInfinity or double.NegativeInfinity)
        {
            positionSeconds = null;
        }
        if (chapterId is null)
        {
            positionSeconds = null;
        }

        audioPercent = Math.Clamp(audioPercent, 0, 100);

        // Reject isAudioCompleted=true without near-end progress.
        if (isAudioCompleted && audioPercent < 95)
        {
            isAudioCompleted = false;
        }

        var map = await LoadForWriteAsync().ConfigureAwait(true);

        PersistedEntry? existing = null;
        map.TryGetValue(storyId, out existing);

        if (existing is not null)
        {
            // Monotonic merge so a listener who advances out of order
            // across tabs doesn't lose forward progress.
            if (audioPercent < existing.AudioPercentComplete)
            {
                audioPercent = existing.AudioPercentComplete;
            }

            if (existing.IsAudioCompleted)
            {
                isAudioCompleted = true;
            }

            // The continue-listening chip wants the FRESHEST
            // (chapterId, position) pair, so plain overwrite when the
            // caller supplies one.
            if (chapterId is null)
            {
                chapterId = existing.LastListenedChapterId;
                positionSeconds = existing.LastListenedPositionSeconds;
            }
        }

        if (isAudioCompleted)
        {
            audioPercent = 100;
        }

        var now = DateTime.UtcNow;
        map[storyId] = new PersistedEntry(
            existing?.PercentComplete ?? 0,
            existing?.IsCompleted ?? false,
            existing?.LastReadAt ?? now,
            existing?.LastReadPage,
            existing?.LastReadChapterId,
            existing?.LastReadCharacterOffset,
            audioPercent,
            isAudioCompleted,
            now,
            chapterId,
            positionSeconds);
        await SafeSaveAsync(map).ConfigureAwait(true);
    }

    public Task ClearAsync()
    {
        return SafeClearAsync();
    }

    private async Task<string?> SafeLoadAsync()
    {
        try
        {
            // InvalidOperationException is thrown when JS interop is unavailable, e.g. during
            // prerendering; every failure path returns null so callers treat it as empty storage.
            return await _js.InvokeAsync<string?>(LoadFunction).ConfigureAwait(true);
        }
        catch (InvalidOperationException)
        {
            // Pre-render or non-interactive circuit — no JS. Silently return null.
            return null;
        }
        catch (JSException ex)
        {
            ReportJsInteropFailure("load", ex);
            return null;
        }
        catch (JSDisconnectedException)
        {
            ReportInteropCancelled("load");
            return null;
        }
        catch (TaskCanceledException)
        {
            ReportInteropCancelled("load");
            return null;
        }
    }

    private async Task SafeSaveAsync(Dictionary<int, PersistedEntry> map)
    {
        try
        {
            var json = JsonSerializer.Serialize(
                map.ToDictionary(kv => kv.Key.ToString(), kv => kv.Value),
                s_jsonOptions);
            await _js.InvokeVoidAsync(SaveFunction, json).ConfigureAwait(true);
        }
        catch (InvalidOperationException)
        {
            // Pre-render / non-interactive — silently drop the write.
        }
        catch (JSException ex)
        {
            // Privacy-mode / parse-error / quota-exceeded — the customer's progress will
            // not be remembered. Surface this so an operator can correlate a
            // "my progress disappeared" report with the underlying storage failure.
            ReportJsInteropFailure("save", ex);
        }
        catch (JSDisconnectedException)
        {
            ReportInteropCancelled("save");
        }
        catch (TaskCanceledException)
        {
            ReportInteropCancelled("save");
        }
    }

    /// <summary>
    /// Reports a real localStorage failure (not the circuit-disconnect path, which is benign) so an
    /// investigation can spot the failure pattern without scraping browser console logs.
    /// </summary>
    private void ReportJsInteropFailure(string operation, JSException ex)
    {
        _logger.LogWarning(
            ex,
            "AnonymousReadingProgressStore: localStorage interop failed operation={Operation}. "
            + "Anonymous reader's progress will not persist this write — sign-in is the only recovery path.",
            operation);
        _telemetry.CaptureMessageAsync(
            TelemetryLevel.Warning,
            $"Anonymous reading-progress {operation} interop failed",
            new Dictionary<string, object?>
            {
                ["feature"] = "reading-progress",
                ["audience"] = "anonymous",
                ["operation"] = operation,
                ["jsError"] = ex.Message,
            });
    }

    private void ReportInteropCancelled(string operation)
    {
        // Circuit/task cancellation during a JS interop call is expected on tab close,
        // navigation away, or pre-render — only a breadcrumb is recorded, not an event.
        _telemetry.AddBreadcrumbAsync(
            "reading-progress",
            $"Anonymous reading-progress {operation} interop cancelled (circuit/task disconnect)",
            TelemetryLevel.Info,
            new Dictionary<string, object?>
            {
                ["operation"] = operation,
                ["audience"] = "anonymous",
            });
    }

    /// <summary>
    /// Unlike the read path, entries are returned unnormalised; only non-integer keys are dropped.
    /// Corrupt JSON is wiped so the following save starts from an empty map.
    /// </summary>
    private async Task<Dictionary<int, PersistedEntry>> LoadForWriteAsync()
    {
        var raw = await SafeLoadAsync().ConfigureAwait(true);
        if (string.IsNullOrWhiteSpace(raw))
        {
            return new Dictionary<int, PersistedEntry>();
        }

        try
        {
            var persisted = JsonSerializer.Deserialize<Dictionary<string, PersistedEntry>>(raw, s_jsonOptions);
            if (persisted is null)
            {
                return new Dictionary<int, PersistedEntry>();
            }

            // The Where filter makes int.Parse safe here; keys like "007" and "7" both parse to 7,
            // and ToDictionary would throw on that duplicate.
            return persisted
                .Where(kv => int.TryParse(kv.Key, out _))
                .ToDictionary(kv => int.Parse(kv.Key), kv => kv.Value);
        }
        catch (JsonException)
        {
            // No warning is logged here, unlike the read path; only the clear itself may report.
            await SafeClearAsync().ConfigureAwait(true);
            return new Dictionary<int, PersistedEntry>();
        }
    }

    private async Task SafeClearAsync()
    {
        try
        {
            await _js.InvokeVoidAsync(ClearFunction).ConfigureAwait(true);
        }
        catch (InvalidOperationException)
        {
            // Pre-render / non-interactive — silently drop the clear.
        }
        catch (JSException ex)
        {
            ReportJsInteropFailure("clear", ex);
        }
        catch (JSDisconnectedException)
        {
            ReportInteropCancelled("clear");
        }
        catch (TaskCanceledException)
        {
            ReportInteropCancelled("clear");
        }
    }

    private sealed record PersistedEntry(
        int PercentComplete,
        bool IsCompleted,
        DateTime LastReadAt,
        int? LastReadPage = null,
        int? LastReadChapterId = null,
        int? LastReadCharacterOffset = null,
        int AudioPercentComplete = 0,
        bool IsAudioCompleted = false,
        DateTime? LastListenedAt = null,
        int? LastListenedChapterId = null,
        double? LastListenedPositionSeconds = null);
}
