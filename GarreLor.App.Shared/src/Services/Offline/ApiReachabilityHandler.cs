namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// The transport handler that feeds <see cref="ApiReachabilitySignal"/>: a call that got any HTTP
/// answer reached the API; a call that failed on the way (connection, DNS, timeout, as
/// <see cref="TransientNetworkFailure.IsTransientIncludingInner"/> tells them) did not. A cancellation the caller asked for says nothing about reachability and is
/// not recorded.
/// </summary>
public sealed class ApiReachabilityHandler(ApiReachabilitySignal signal) : DelegatingHandler
{
    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        HttpResponseMessage response;
        try
        {
            response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested
                                   && TransientNetworkFailure.IsTransientIncludingInner(ex))
        {
            signal.RecordFailure();
            throw;
        }

        signal.RecordSuccess();
        return response;
    }
}
