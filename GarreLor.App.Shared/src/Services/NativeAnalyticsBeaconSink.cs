using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Receives one analytics BATCH from the JS beacon module and forwards it to the API. A batch is
/// the <see cref="SubmitAnalyticsBatchDto"/> wire shape — SessionToken plus the Events[] the
/// browser built. Malformed batches are refused, and server-owned fields are cleared before the
/// batch is forwarded.
/// </summary>
public sealed class NativeAnalyticsBeaconSink
{
    /// <summary>The JS-invokable identifier of <see cref="SubmitAsync"/>.</summary>
    public const string SubmitMethodName = "SubmitAnalyticsBatch";

    /// <summary>
    /// The largest batch forwarded; an oversize batch is dropped at the boundary.
    /// </summary>
    public const int MaxEventsPerBatch = 50;

    private readonly IGarreLorApiClient _api;
    private readonly IAuthState _authState;
    private readonly ILogger<NativeAnalyticsBeaconSink> _logger;

    public NativeAnalyticsBeaconSink(IGarreLorApiClient api, IAuthState authState, ILogger<NativeAnalyticsBeaconSink> logger)
    {
        _api = api;
        _authState = authState;
        _logger = logger;
    }

    /// <summary>
    /// Parses and validates the batch JSON and forwards it. Returns <c>false</c> when the batch is
    /// refused or the forward fails; never throws.
    /// </summary>
    [JSInvokable(SubmitMethodName)]
    public async Task<bool> SubmitAsync(string payloadJson)
    {
        // The value is discarded; only the property read itself happens here.
        _ = _authState.IsLoggedIn;
        var batch = Parse(payloadJson);
        if (batch is null)
        {
            return false;
        }

        try
        {
            // The API call's boolean result is passed straight through to the JS caller.
            return await _api.SubmitAnalyticsEventsAsync(batch);
        }
        catch (Exception ex)
        {
            // Best-effort: a failed forward drops the batch.
            _logger.LogDebug(ex, "Native analytics batch forward failed (events={Count}); dropping.", batch.Events.Count);
            // Returning false instead of rethrowing keeps JS interop from surfacing a .NET
            // exception in the browser.
            return false;
        }
    }

    // Public so the wire-shape rules are unit-testable; the component invokes SubmitAsync above.
    public static SubmitAnalyticsBatchDto? Parse(string payloadJson)
    {
        // Empty or whitespace input is refused before parsing, since such text is not valid JSON.
        if (string.IsNullOrWhiteSpace(payloadJson))
        {
            return null;
        }

        SubmitAnalyticsBatchDto? batch;
        try
        {
            // The Web options match camelCase property names case-insensitively, which fits the
            // browser's JSON.
            batch = JsonSerializer.Deserialize<SubmitAnalyticsBatchDto>(payloadJson, JsonSerializerOptions.Web);
        }
        catch (JsonException)
        {
            // Malformed JSON is treated as a refused batch; only JsonException is caught here.
            return null;
        }

        // Shape gate: a batch needs 1..MaxEventsPerBatch events and a session token.
        if (batch is null || batch.Events is null || batch.Events.Count == 0
            || batch.Events.Count > MaxEventsPerBatch || string.IsNullOrEmpty(batch.SessionToken))
        {
            // An empty SessionToken is refused, but one made only of whitespace passes this check.
            return null;
        }

        // Identity and geo fields are server-owned and never taken from the browser.
        batch.UserSub = null;
        // These fields are cleared after validation, so a refused batch is never changed; any
        // browser-supplied values are overwritten before forwarding.
        batch.DescendedFromUserId = null;
        batch.ClientIpHash = null;
        batch.CountryCode = null;
        batch.Region = null;
        batch.City = null;
        // This flag is forced to false so the browser can never claim that geo data has already
        // been resolved.
        batch.GeoResolvedByWeb = false;
        return batch;
    }
}
