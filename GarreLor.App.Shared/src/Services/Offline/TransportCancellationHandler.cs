namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Converts a host-initiated native transport cancellation — the "Canceled"
/// <c>WebException</c> raised when the app is backgrounded or the connection is
/// torn down — into an <see cref="OperationCanceledException"/> <b>before</b> it
/// reaches handlers that would fold it into a user-facing error.
/// </summary>
/// <remarks>
/// Only what <see cref="TransportCancellation.IsNativeTransportCancellation"/> accepts is
/// converted; every other transport failure is rethrown unchanged, so a real network
/// failure is never mislabelled as a cancellation. The converted exception keeps the
/// native failure as its inner exception and carries the caller's token.
/// </remarks>
public sealed class TransportCancellationHandler : DelegatingHandler
{
    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        try
        {
            // ConfigureAwait(false): a handler has no UI context to return to.
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (TransportCancellation.IsNativeTransportCancellation(ex))
        {
            // Converted, so every consumer's cancellation handling treats it as quiet.
            throw new TransportCancelledException(ex, cancellationToken);
        }
    }
}
