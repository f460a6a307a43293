using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Duende.IdentityModel.OidcClient.Browser;
using GarreLor.App.Shared.Auth;
using Sentry;

namespace GarreLor.App.Platforms.Windows;

/// <summary>
/// Desktop sign-in browser for Windows. Opens the system browser via ShellExecute and listens
/// for the HTTP redirect on a loopback port chosen from a fixed candidate list.
/// <para>
/// The port is probed once at startup by binding and releasing it. If the bind fails when the
/// sign-in starts, the candidates are probed again and both results are reported to Sentry.
/// If no callback arrives within <see cref="BrowserTimeout"/>, the flow ends with a timeout result.
/// </para>
/// </summary>
public class SystemBrowser : Duende.IdentityModel.OidcClient.Browser.IBrowser
{
    private static readonly IReadOnlyList<int> PortCandidates = LoopbackCallbackPort.DefaultCandidates;
    // If no callback lands within this window, abort and surface an error
    // rather than leaving the user stuck.
    private static readonly TimeSpan BrowserTimeout = TimeSpan.FromMinutes(5);

    private readonly int _port;

    // Captured once at startup so a bind failure report can show what the
    // probe found before the OIDC flow started.
    private readonly LoopbackCallbackPortSelection _startupProbe;

    public SystemBrowser()
    {
        _startupProbe = LoopbackCallbackPort.Select(PortCandidates, TryBindAndRelease);
        // When no candidate bound at startup, the first candidate is used anyway, so the later
        // bind in InvokeAsync fails and reports both probes.
        _port = _startupProbe.Port ?? PortCandidates[0];
        SentrySdk.AddBreadcrumb(
            $"Windows SystemBrowser: loopback callback port probe — {_startupProbe.Describe()}.",
            category: "auth.browser",
            level: _startupProbe.Succeeded ? BreadcrumbLevel.Info : BreadcrumbLevel.Warning);
    }

    /// <summary>
    /// Bind a listener on <paramref name="port"/>, then immediately stop it to free the port.
    /// Return null on success or the exception message on failure.
    /// </summary>
    private static string? TryBindAndRelease(int port)
    {
        // The listener is stopped in finally, so the port is free again before the sign-in flow
        // binds it for real. A free port can still be taken by another process between probe and
        // sign-in.
        var listener = new TcpListener(IPAddress.Loopback, port);
        try
        {
            listener.Start();
            return null;
        }
        catch (SocketException e)
        {
            return e.Message;
        }
        finally
        {
            // Stop runs even when Start threw, so a failed bind leaves nothing to release.
            listener.Stop();
        }
    }

    /// <summary>
    /// The redirect URI is fixed by the port chosen at construction, so the listener in InvokeAsync
    /// has to bind that same port to receive the callback.
    /// </summary>
    public string RedirectUri => LoopbackCallbackPort.RedirectUriFor(_port);

    public async Task<BrowserResult> InvokeAsync(
        BrowserOptions options,
        CancellationToken cancellationToken = default)
    {
        SentrySdk.AddBreadcrumb(
            $"Windows SystemBrowser.InvokeAsync: startUrl host={SafeHost(options.StartUrl)}",
            category: "auth.browser",
            level: BreadcrumbLevel.Info);

        var listener = new TcpListener(IPAddress.Loopback, _port);

        try
        {
            // Binding happens before the browser opens, so a port that cannot be bound returns an
            // error and no browser tab is left waiting.
            listener.Start();
        }
        catch (SocketException e)
        {
            // Re-probe now so the report shows whether the candidate set was bindable
            // right now, independent of the startup probe.
            var probeNow = LoopbackCallbackPort.Select(PortCandidates, TryBindAndRelease);
            // The trace goes into ErrorDescription and to Sentry, so the same port detail shows in
            // the user-facing error and in the report.
            var trace = $"Could not bind loopback callback port {_port}: {e.Message} " +
                        $"Startup probe: {_startupProbe.Describe()}. Probe now: {probeNow.Describe()}.";
            SentrySdk.CaptureException(e, scope =>
            {
                scope.SetTag("auth.stage", "systembrowser.bind");
                scope.SetTag("auth.port", _port.ToString());
                scope.SetTag("auth.port_candidates", string.Join(",", PortCandidates));
                scope.SetTag("auth.port_startup_probe", _startupProbe.Succeeded ? "bound" : "none_bindable");
                scope.SetExtra("auth.port_startup_probe", _startupProbe.Describe());
                scope.SetExtra("auth.port_probe_now", probeNow.Describe());
            });
            return new BrowserResult
            {
                ResultType = BrowserResultType.UnknownError,
                Error = "loopback_bind_failed",
                ErrorDescription = trace
            };
        }

        // All I/O below this line is cancellable by the caller or by the internal timeout.
        using var timeoutCts = new CancellationTokenSource(BrowserTimeout);
        // Either the caller's token or the five-minute timer ends the accept and the reads below,
        // and the catch filters tell the two apart.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);

        try
        {
            OpenBrowser(options.StartUrl);
            SentrySdk.AddBreadcrumb(
                $"Windows SystemBrowser: browser launched, awaiting callback on port {_port} (timeout={BrowserTimeout.TotalMinutes:0}m).",
                category: "auth.browser",
                level: BreadcrumbLevel.Info);

            // Only the first connection is accepted. The request is read and answered on it, then
            // the listener stops.
            using var client = await listener.AcceptTcpClientAsync(linkedCts.Token);
            using var stream = client.GetStream();
            using var reader = new StreamReader(stream, System.Text.Encoding.UTF8);

            var requestLine = await reader.ReadLineAsync(linkedCts.Token);
            // Drain headers so the TCP stream is clean before we respond.
            while (await reader.ReadLineAsync(linkedCts.Token) is { Length: > 0 }) { }

            var parts = requestLine?.Split(' ');
            // Rebuild the callback URL from the bound port and the request target.
            var responseUrl = parts is { Length: >= 2 } ? $"http://localhost:{_port}{parts[1]}" : "";
            AuthCallbackSignal.RecordCallbackDelivered(Uri.UriSchemeHttp, "localhost");
            var body =
                "<html><body><h1>Login successful</h1><p>You can close this window.</p>" +
                "<script>window.close();</script></body></html>";
            var response = System.Text.Encoding.UTF8.GetBytes(
                $"HTTP/1.1 200 OK\r\n" +
                $"Content-Type: text/html\r\n" +
                $"Content-Length: {System.Text.Encoding.UTF8.GetByteCount(body)}\r\n" +
                $"Connection: close\r\n" +
                $"\r\n{body}");
            await stream.WriteAsync(response, linkedCts.Token);
            // This is reached only after the response was written. If the write throws, the
            // callback counts as delivered but not consumed.
            AuthCallbackSignal.RecordCallbackConsumed();
            SentrySdk.AddBreadcrumb(
                "Windows SystemBrowser: redirect captured, returning success to OidcClient.",
                category: "auth.browser",
                level: BreadcrumbLevel.Info);

            return new BrowserResult
            {
                Response = responseUrl,
                ResultType = BrowserResultType.Success
            };
        }
        catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested)
        {
            // The internal timer fired before the user completed sign-in.
            SentrySdk.CaptureMessage(
                $"Windows SystemBrowser: internal timeout fired after {BrowserTimeout.TotalMinutes:0}m. " +
                "User likely closed the browser without completing the redirect, or the redirect never reached the loopback listener.",
                SentryLevel.Warning);
            return new BrowserResult
            {
                ResultType = BrowserResultType.Timeout,
                Error = "browser_timeout",
                ErrorDescription = $"No callback received within {BrowserTimeout.TotalMinutes:0} minutes."
            };
        }
        catch (OperationCanceledException)
        {
            SentrySdk.AddBreadcrumb(
                "Windows SystemBrowser: caller cancelled the browser session.",
                category: "auth.browser",
                level: BreadcrumbLevel.Warning);
            return new BrowserResult
            {
                ResultType = BrowserResultType.UserCancel,
                Error = "user_cancel",
                ErrorDescription = "Browser interaction cancelled by caller."
            };
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex, scope =>
            {
                scope.SetTag("auth.stage", "systembrowser.invoke");
            });
            return new BrowserResult
            {
                ResultType = BrowserResultType.UnknownError,
                Error = "browser_exception",
                ErrorDescription = ex.Message
            };
        }
        finally
        {
            // Runs on every exit after a successful bind, so a timeout or error never leaves the
            // port held.
            listener.Stop();
        }
    }

    private static void OpenBrowser(string url)
    {
        // UseShellExecute makes Windows open the URL with the default browser. Without it,
        // Process.Start would try to run the URL as a program.
        Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
    }

    private static string SafeHost(string url)
    {
        if (string.IsNullOrEmpty(url)) return "(empty)";
        // Only the host is logged, so the query string of the authorize URL stays out of
        // breadcrumbs.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var u)) return "(unparseable)";
        return u.Host;
    }
}
