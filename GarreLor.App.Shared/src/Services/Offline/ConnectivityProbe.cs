namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Probes the API's liveness endpoint (<see cref="ApiReachabilityPrimeProbe.AlivePath"/>) through the
/// same base address the ads client targets, within <see cref="ApiReachabilityPrimeProbe.Timeout"/>,
/// and records the outcome on <see cref="ApiReachabilitySignal"/>: any HTTP answer is a success, a
/// transport failure or the probe's own timeout a failure.
/// </summary>
public sealed class ConnectivityProbe(IHttpClientFactory httpClientFactory, ApiReachabilitySignal signal, TimeProvider clock)
    : IConnectivityProbe
{
    public async Task ProbeAsync(CancellationToken ct = default)
    {
        var client = httpClientFactory.CreateClient("AdsRuntimeConfigClient");
        using var budget = new CancellationTokenSource(ApiReachabilityPrimeProbe.Timeout, clock);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, budget.Token);
        try
        {
            using var response = await client.GetAsync(
                ApiReachabilityPrimeProbe.AlivePath, HttpCompletionOption.ResponseHeadersRead, linked.Token).ConfigureAwait(false);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested
                                   && (budget.IsCancellationRequested || TransientNetworkFailure.IsTransientIncludingInner(ex)))
        {
            signal.RecordFailure();
            return;
        }

        signal.RecordSuccess();
    }
}
