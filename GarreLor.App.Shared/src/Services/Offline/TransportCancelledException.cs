namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// The managed form of a native transport cancellation
/// (<see cref="TransportCancellation.IsNativeTransportCancellation"/>): it <b>is</b>
/// an <see cref="OperationCanceledException"/>, so every cancellation catch in the
/// app already treats it as quiet.
/// </summary>
/// <remarks>
/// It carries the native failure as its <see cref="Exception.InnerException"/> so the
/// diagnostic log keeps the original signal across the wrap, and it carries the
/// caller's <see cref="System.Threading.CancellationToken"/>.
/// </remarks>
public sealed class TransportCancelledException(
    Exception transportException,
    CancellationToken cancellationToken)
    : OperationCanceledException(
        TransportCancellation.TranslatedMessage,
        transportException,
        cancellationToken);
