using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Reconciles the local <see cref="IAiContentFilterService.HideAiContent"/> preference with
/// the server-side value on sign-in. The local value is authoritative until sign-in, then the
/// server wins.
/// </summary>
/// <remarks>
/// <para><b>Four reconcile branches:</b></para>
/// <list type="number">
///   <item><description>GET throws (warning log) or returns null (debug log)
///   → leave local intact and return.</description></item>
///   <item><description>Server <c>HideAiContent</c> is non-null → apply to local
///   via <see cref="IAiContentFilterService.SetAsync"/> and stop. Server wins.</description></item>
///   <item><description>Server <c>HideAiContent</c> is null AND local is the
///   default (<c>false</c>) → no-op. There's nothing to push because the caller
///   hasn't made a choice yet.</description></item>
///   <item><description>Server <c>HideAiContent</c> is null AND local is
///   non-default (<c>true</c>) → push to server via PUT.</description></item>
/// </list>
/// <para><b>Why "null + default → skip PUT" matters:</b> pushing the default
/// would author a row that didn't previously exist. We only push when local
/// carries an explicit caller-visible value.</para>
/// </remarks>
public sealed class AiContentFilterSyncService
{
    /// <summary>
    /// A missing or blank server value never overwrites the local one; only a non-null
    /// HideAiContent is applied.
    /// </summary>
    private readonly IAiContentFilterService _filter;
    private readonly IGarreLorApiClient _api;
    private readonly ILogger<AiContentFilterSyncService> _logger;

    /// <param name="filter">Local AI-content filter.</param>
    /// <param name="api">Cloud API client.</param>
    /// <param name="logger">Structured logger.</param>
    public AiContentFilterSyncService(
        IAiContentFilterService filter,
        IGarreLorApiClient api,
        ILogger<AiContentFilterSyncService> logger)
    {
        _filter = filter;
        _api = api;
        _logger = logger;
    }

    /// <summary>
    /// Runs after a successful sign-in. Fetches the server-side preference and
    /// reconciles per the four branches described above.
    /// </summary>
    /// <param name="ct">Cancellation token propagated to the underlying HTTP calls.</param>
    public async Task SyncOnSignInAsync(CancellationToken ct = default)
    {
        AiContentPreferenceDto? serverPref;
        try
        {
            // Any failure here, including cancellation through ct, is logged and swallowed, so
            // sign-in never fails because of this sync.
            serverPref = await _api.GetAiContentPreferenceAsync(ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "AiContentFilterSyncService.SyncOnSignInAsync: GetAiContentPreferenceAsync threw — leaving local preference intact.");
            return;
        }

        // Null from the client is treated like a read failure: local stays as it is and nothing is
        // pushed.
        if (serverPref is null)
        {
            _logger.LogDebug(
                "AiContentFilterSyncService: server preference unreadable, leaving local intact.");
            return;
        }

        var serverValue = serverPref.HideAiContent;

        // Branch 2 — server wins when set.
        if (serverValue.HasValue)
        {
            var value = serverValue.Value;
            try
            {
                // SetAsync is not given ct, so applying the server value is not cancelled by the
                // sign-in token. A failure is only logged, leaving local out of step with the
                // server until the next sync.
                await _filter.SetAsync(value);
                _logger.LogInformation(
                    "AiContentFilterSyncService: applied server hideAiContent={Value} on sign-in.",
                    value);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "AiContentFilterSyncService: applying server hideAiContent={Value} failed.",
                    value);
            }
            return;
        }

        // Branch 3 — server null + local default → silent no-op. Skipping the PUT here
        // prevents the default value from being authored as a row the server didn't
        // previously hold.
        if (!_filter.HideAiContent)
        {
            // Since false is the default, reaching the PUT below implies local is true, which is
            // why the DTO is built with a literal true.
            _logger.LogDebug(
                "AiContentFilterSyncService: server unset + local is default, nothing to sync.");
            return;
        }

        // Branch 4 — server null + local non-default (true). Push local up to server.
        try
        {
            // A false result means the server declined; local is not rolled back, so the two
            // values stay different until something pushes again.
            var pushed = await _api.PutAiContentPreferenceAsync(
                new AiContentPreferenceDto(true),
                ct);
            if (pushed)
            {
                _logger.LogInformation(
                    "AiContentFilterSyncService: pushed local hideAiContent=true to server.");
            }
            else
            {
                _logger.LogInformation(
                    "AiContentFilterSyncService: server rejected local push — local kept, will retry on next toggle.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "AiContentFilterSyncService: pushing local hideAiContent=true threw.");
        }
    }
}
