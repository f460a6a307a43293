using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Services;

/// <summary>Sign-in avatar refresh: fetches the authoritative avatar URL from the API profile. A failed
/// fetch is logged and yields <c>null</c>, so the caller keeps the avatar it already has.</summary>
public sealed class AvatarSyncService
{
    private readonly IGarreLorApiClient _api;
    private readonly ILogger<AvatarSyncService> _logger;

    public AvatarSyncService(IGarreLorApiClient api, ILogger<AvatarSyncService> logger)
    {
        _api = api;
        _logger = logger;
    }

    /// <summary>The fresh avatar URL, or <c>null</c> when the API has none (empty/whitespace) or the fetch
    /// failed — a best-effort sync: the avatar the host already stored stays in effect.</summary>
    public async Task<string?> SyncOnSignInAsync(CancellationToken ct = default)
    {
        try
        {
            // A null completion and a blank URL are both reported as null, indistinguishable from
            // a failed fetch.
            var completion = await _api.GetProfileCompletionStatusAsync(ct);
            var url = completion?.AvatarUrl;
            return string.IsNullOrWhiteSpace(url) ? null : url;
        }
        catch (Exception ex)
        {
            // Cancellation also lands here, so a cancelled sync is logged as a warning and returns
            // null rather than throwing.
            _logger.LogWarning(ex, "AvatarSyncService.SyncOnSignInAsync: GetProfileCompletionStatusAsync threw — claim avatar kept.");
            return null;
        }
    }
}
