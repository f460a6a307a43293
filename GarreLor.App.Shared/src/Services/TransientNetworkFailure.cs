using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Single source of truth for "is this failure a connectivity glitch, or is it a genuine
/// failure?" — the question that must be answered before a member is signed out.
///
/// <para>
/// Besides <see cref="HttpRequestException"/> and <see cref="TaskCanceledException"/>, the
/// classifier recognises:
/// </para>
///
/// <list type="number">
/// <item><b><c>System.Net.WebException</c></b> — Android's <c>HttpWebRequest</c> (and the iOS
/// fallback) report a refused/blocked connection this way rather than as an
/// <see cref="HttpRequestException"/>.</item>
/// <item><b>A Polly resilience rejection</b> — the <c>Microsoft.Extensions.Http.Resilience</c>
/// standard pipeline opens its <b>circuit breaker</b> after consecutive transient failures,
/// so callers fast-fail with <c>Polly.ExecutionRejectedException</c> while the circuit holds.</item>
/// <item><b>A wrapped cause</b> — callers often see the exception <em>inside</em> an
/// <see cref="AggregateException"/> or another wrapper.</item>
/// </list>
/// </summary>
public static class TransientNetworkFailure
{
    /// <summary>
    /// Maximum <see cref="Exception.InnerException"/> links followed when checking a wrapped
    /// failure. Bounds the walk so a pathological cycle (a custom exception whose
    /// <c>InnerException</c> points back at itself) cannot hang the caller.
    /// </summary>
    internal const int MaxInnerDepth = 8;

    /// <summary>
    /// True when <paramref name="ex"/> itself is a transport-level failure, a cancellation, or a
    /// resilience pipeline rejection.
    /// </summary>
    internal static bool IsTransient(Exception ex)
    {
        // OperationCanceledException already covers TaskCanceledException, so any cancellation
        // counts as transient here, unlike the stricter timeout-only rule in IsConnectivityLink.
        var isTransportFailure =
            ex is HttpRequestException
            || ex is TaskCanceledException
            || ex is OperationCanceledException
            || ex is IOException
            || ex is SocketException
            || ex is WebException;

        return isTransportFailure || IsResiliencePipelineRejection(ex);
    }

    /// <summary>
    /// True when <paramref name="ex"/> or any exception it wraps (up to
    /// <see cref="MaxInnerDepth"/> links) is a connectivity failure.
    /// </summary>
    public static bool IsTransientIncludingInner(Exception? ex) => Walk(ex, 0);

    private static bool Walk(Exception? ex, int depth)
    {
        // With depth starting at 0, at most MaxInnerDepth + 1 links (nine) are examined before
        // giving up with false.
        if (ex is null || depth > MaxInnerDepth)
        {
            return false;
        }

        // This uses the narrower per-link test, not IsTransient, so a plain cancellation does not
        // count; a Polly rejection in the chain does.
        if (IsConnectivityLink(ex) || IsResiliencePipelineRejection(ex))
        {
            return true;
        }

        if (ex is AggregateException aggregate)
        {
            foreach (var inner in aggregate.InnerExceptions)
            {
                // Each branch of an aggregate is walked at depth + 1, so the depth limit bounds
                // every path but not the total number of exceptions visited.
                if (Walk(inner, depth + 1))
                {
                    return true;
                }
            }

            return false;
        }

        // A non-aggregate with no inner exception ends here as Walk(null), which is false.
        return Walk(ex.InnerException, depth + 1);
    }

    /// <summary>
    /// True when this single exception (not its inner chain) reports a connectivity failure.
    /// Android's Java networking exceptions are matched by type name, since their assembly is
    /// only present on that platform.
    /// </summary>
    private static bool IsConnectivityLink(Exception ex) => ex switch
    {
        SocketException => true,
        HttpRequestException http => http.HttpRequestError is HttpRequestError.NameResolutionError
            or HttpRequestError.ConnectionError
            or HttpRequestError.ProxyTunnelError,
        WebException web => IsConnectivityWebException(web),
        TaskCanceledException { InnerException: TimeoutException } => true,
        _ => ex.GetType().FullName is "Java.Net.UnknownHostException"
            or "Java.Net.ConnectException"
            or "Java.Net.SocketTimeoutException"
            or "Java.Net.SocketException"
            or "Java.Net.NoRouteToHostException",
    };

    private static bool IsConnectivityWebException(WebException web)
    {
        // In the browser runtime, WebException is never treated as a connectivity failure and
        // Status is never read.
        if (OperatingSystem.IsBrowser())
        {
            return false;
        }

        return web.Status is WebExceptionStatus.NameResolutionFailure
            or WebExceptionStatus.ConnectFailure
            or WebExceptionStatus.ReceiveFailure
            or WebExceptionStatus.SendFailure
            or WebExceptionStatus.ConnectionClosed
            or WebExceptionStatus.Timeout
            or WebExceptionStatus.ProxyNameResolutionFailure;
    }

    private static string DescribeWebException(WebException web)
    {
        if (!OperatingSystem.IsBrowser())
        {
            return $"{nameof(WebException)}({web.Status})";
        }

        return nameof(WebException);
    }

    /// <summary>
    /// Builds a short, log-safe description of the exception chain, e.g.
    /// <c>HttpRequestException(ConnectionError) &gt; SocketException(ConnectionRefused)</c>.
    /// For an <see cref="AggregateException"/> only the first inner exception is followed.
    /// </summary>
    public static string DescribeChain(Exception? ex)
    {
        var parts = new List<string>();
        var current = ex;
        // parts.Count <= MaxInnerDepth allows up to nine entries, matching the nine links Walk
        // examines.
        while (current is not null && parts.Count <= MaxInnerDepth)
        {
            parts.Add(current switch
            {
                SocketException socket => $"{nameof(SocketException)}({socket.SocketErrorCode})",
                HttpRequestException http => $"{nameof(HttpRequestException)}({http.HttpRequestError})",
                WebException web => DescribeWebException(web),
                _ => current.GetType().Name,
            });

            // Only the first inner of an aggregate is followed, so a description can omit the
            // branch Walk matched on.
            current = current is AggregateException { InnerExceptions.Count: > 0 } aggregate
                ? aggregate.InnerExceptions[0]
                : current.InnerException;
        }

        return string.Join(" > ", parts);
    }

    /// <summary>
    /// True when <paramref name="ex"/> is a Polly resilience <em>rejection</em> rather than the
    /// request having actually been attempted. A fresh pipeline instance has a closed circuit, so a
    /// rejection only ever means the breaker tripped on earlier transient failures — which is
    /// precisely the "connectivity" case this classifier exists to recognise.
    ///
    /// <para>
    /// Matched by <b>type name</b>, not by referencing <c>Polly.Core.dll</c>: that assembly is not a
    /// direct PackageReference. Names are compared exactly against the type's ancestry chain —
    /// never as a suffix — so unrelated exception types whose names merely end in a token stay
    /// classified as non-transient. Reflection/string matching only runs on the exceptional,
    /// already-failing path.
    /// </para>
    /// </summary>
    private static bool IsResiliencePipelineRejection(Exception ex)
    {
        // The ancestry walk lets derived types such as BrokenCircuitException subclasses match
        // through their exact base names.
        for (var type = ex.GetType(); type is not null; type = type.BaseType)
        {
            var name = type.FullName;
            if (name == "Polly.ExecutionRejectedException" ||
                name == "Polly.CircuitBreaker.BrokenCircuitException" ||
                name == "Polly.Timeout.TimeoutRejectedException")
            {
                return true;
            }
        }

        return false;
    }
}
