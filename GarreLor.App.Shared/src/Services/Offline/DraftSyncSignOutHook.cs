using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Auth;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// On an explicit sign-out, uploads pending offline authoring work first. The
/// purge that follows sign-out removes unsynced drafts, so an edit captured
/// offline would otherwise be lost before it was uploaded. Runs only while the
/// device is online. Any failure is logged and never aborts the sign-out.
/// </summary>
public sealed class DraftSyncSignOutHook : ISignOutHook
{
    private readonly IConnectivityState _connectivity;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<DraftSyncSignOutHook> _logger;

    public DraftSyncSignOutHook(IConnectivityState connectivity,
                                IServiceScopeFactory scopeFactory,
                                ILogger<DraftSyncSignOutHook> logger)
    {
        _connectivity = connectivity;
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    /// <inheritdoc />
    public string Name => "draft-sync";

    /// <summary>
    /// Returns 0 for a missing or unsupported store and swallows any listing error, so a failed
    /// count never blocks the sync or the sign-out. The before/after comparison then only warns
    /// when both counts were readable.
    /// </summary>
    private static async Task<int> CountKeptAsync(IOfflineDraftStore? drafts, CancellationToken ct)
    {
        if (drafts is null || !drafts.IsSupported) return 0;
        try { return (await drafts.ListUnappliedChapterEditsAsync(ct).ConfigureAwait(false))?.Count ?? 0; }
        catch (Exception) { return 0; }
    }

    /// <inheritdoc />
    public async Task OnSignOutAsync(CancellationToken ct = default)
    {
        // Not online: nothing can be uploaded; the drafts simply stay.
        if (!_connectivity.IsOnline) return;
        try
        {
            // A fresh scope owned by this hook and disposed after the flush.
            await using var scope = _scopeFactory.CreateAsyncScope();
            // Required, so a host without an engine throws here and lands in the catch below; the
            // draft store is optional and may be null.
            var engine = scope.ServiceProvider.GetRequiredService<IDraftSyncEngine>();
            var drafts = scope.ServiceProvider.GetService<IOfflineDraftStore>();

            // The count is taken before the sync so that only edits held back by this flush are
            // reported, not ones already kept earlier.
            var before = await CountKeptAsync(drafts, ct).ConfigureAwait(false);
            await engine.SyncAllAsync(ct).ConfigureAwait(false);

            // Edits of published stories kept back by the sync are removed by
            // the imminent purge; report that loss.
            var after = await CountKeptAsync(drafts, ct).ConfigureAwait(false);
            // A drop or no change logs nothing; for example before=2, after=5 reports 3 new edits.
            if (after > before)
                _logger.LogWarning("DraftSyncSignOutHook: the pre-purge sync kept back {New} more offline edit(s) of published stories (before={Before} after={After}); the purge will remove them.",
                    after - before, before, after);
        }
        catch (Exception ex)
        {
            // The exception is swallowed on purpose so that sign-out always continues.
            _logger.LogWarning(ex, "DraftSyncSignOutHook: pre-sign-out sync failed; unsynced drafts remain and the purge will remove them.");
        }
    }
}
