namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Recognises a request that died because its HOST tore the transport down — not
/// because the caller asked for that.
/// <para>
/// When the app is backgrounded or the connection is torn down, the in-flight
/// call can fail with a plain <see cref="System.Net.WebException"/> ("<c>Canceled</c>")
/// rather than an <see cref="OperationCanceledException"/>.
/// <see cref="TransportCancellationHandler"/> recognises that signal in its raw form
/// and converts it to an <see cref="OperationCanceledException"/>, so callers'
/// existing cancellation handling covers it.
/// </para>
/// </summary>
public static class TransportCancellation
{
    /// <summary>The detail carried when the handler synthesises the cancellation from a native "Canceled" signal.</summary>
    public const string TranslatedMessage = "The request was cancelled by the transport "
        + "(the app was backgrounded or the connection was torn down).";

    /// <summary>How far down the inner-exception chain the message check looks.</summary>
    private const int MaxInnerDepth = 8;

    /// <summary>
    /// True for a cancellation of any provenance: the managed
    /// <see cref="OperationCanceledException"/> family, or a native transport
    /// cancellation (<see cref="IsNativeTransportCancellation"/>).
    /// </summary>
    public static bool IsTransportCancellation(Exception ex) =>
        ex is OperationCanceledException || IsNativeTransportCancellation(ex);

    /// <summary>
    /// True when the failure is the native half of a host-initiated cancellation: a
    /// <see cref="System.Net.WebException"/> whose <see cref="System.Net.WebException.Status"/> is
    /// <see cref="System.Net.WebExceptionStatus.RequestCanceled"/> (outside the browser), or a
    /// transport-layer failure (<see cref="System.Net.WebException"/>,
    /// <see cref="System.Net.Http.HttpRequestException"/>, <see cref="IOException"/>) that
    /// carries the native <c>"Canceled"</c> description itself or in one of its inner exceptions.
    /// </summary>
    /// <remarks>
    /// The message match owns the <b>whole</b> trimmed message, compared
    /// case-insensitively — so it matches exactly "Canceled" or "Cancelled" and
    /// nothing else, while tolerating surrounding whitespace.
    /// </remarks>
    public static bool IsNativeTransportCancellation(Exception? ex)
    {
        if (ex is null)
        {
            return false;
        }

        // Status is checked only outside the browser, where WebException status is read. In the
        // browser only the message check below applies.
        if (!OperatingSystem.IsBrowser()
            && ex is System.Net.WebException { Status: System.Net.WebExceptionStatus.RequestCanceled })
        {
            return true;
        }

        // Only a transport-layer type carries the native description; anything else
        // is excluded up front rather than trusted on its message alone.
        if (ex is not (System.Net.WebException or System.Net.Http.HttpRequestException or IOException))
        {
            return false;
        }

        var depth = 0;
        // At most 8 levels, including the outer exception, so a deep or cyclic inner chain cannot
        // loop without end.
        for (var current = ex; current is not null && depth < MaxInnerDepth; current = current.InnerException, depth++)
        {
            if (IsCanceledMessage(current.Message))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The whole trimmed message is exactly a native cancellation description —
    /// never a superstring of one, so a different message that merely CONTAINS the
    /// word is not treated as such.
    /// </summary>
    private static bool IsCanceledMessage(string? message)
    {
        // A null message trims to null, which equals neither literal, so it returns false.
        var trimmed = message?.Trim();
        return string.Equals(trimmed, "Canceled", StringComparison.OrdinalIgnoreCase)
            || string.Equals(trimmed, "Cancelled", StringComparison.OrdinalIgnoreCase);
    }
}
