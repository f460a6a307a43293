using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Runs a <c>[JSInvokable]</c> callback body and contains every failure it
/// can raise, so the exception never propagates into the browser.
///
/// <para>
/// A <c>[JSInvokable]</c> method that throws does not come back to the
/// caller in a structured form. The browser reports it as the single line
/// <c>exception invoking '...'</c> with no frames, so nothing of the C#
/// stack survives.
/// </para>
///
/// <para>
/// Wrapping the body here means a throwing callback is logged with its real
/// name and stack (via the supplied logger) and the JS caller always sees a
/// clean completion.
/// </para>
/// </summary>
public static class JsCallbackGuard
{
    /// <summary>
    /// Invokes <paramref name="body"/> and absorbs any exception, logging it
    /// against <paramref name="callbackName"/>.
    /// </summary>
    public static async Task RunAsync(
        ILogger logger,
        string callbackName,
        Func<Task> body,
        string? context = null)
    {
        // Every exception is contained here, so the awaiting JS caller always sees a normal
        // completion.
        try
        {
            await body().ConfigureAwait(false);
        }
        catch (JSDisconnectedException)
        {
            // The circuit went away between the JS -> .NET callback firing
            // and our body running. There is no renderer left to continue
            // on, so this is expected during teardown rather than a fault -
            // do not log it, just stop.
        }
        catch (ObjectDisposedException)
        {
            // Same teardown race as above, seen when a JS-object helper is
            // torn down mid-callback instead of at the interop boundary.
        }
        catch (OperationCanceledException)
        {
            // The circuit was torn down mid-callback; expected rather than a fault.
        }
        catch (Exception ex)
        {
            // The callback name is passed twice because the message template names it in two
            // places, and each placeholder takes its own argument.
            logger.LogError(ex,
                "JS-invokable callback {Callback} threw and was absorbed to " +
                "keep it off the circuit. The browser reported only " +
                "\"exception invoking '{Callback}'\"; this is the server-side " +
                "stack for it.{Context}",
                callbackName,
                callbackName,
                context is null ? string.Empty : $" Context: {context}");
        }
    }
}
