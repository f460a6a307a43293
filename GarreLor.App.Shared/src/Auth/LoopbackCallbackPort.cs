namespace GarreLor.App.Shared.Auth;

/// <summary>
/// Chooses the desktop OAuth loopback callback port before the login is started.
///
/// <para>Loopback redirects are matched on scheme, host and path regardless of
/// the port (RFC 8252 §7.3), so several candidate ports can be offered and the
/// first one that can be bound is used.</para>
/// </summary>
public static class LoopbackCallbackPort
{
    /// <summary>
    /// The loopback ports tried by default, in fixed probe order.
    /// </summary>
    public static readonly IReadOnlyList<int> DefaultCandidates = [5282, 5283, 5284, 5285];

    /// <summary>Builds the exact redirect URI to advertise to the login provider.</summary>
    public static string RedirectUriFor(int port) => $"http://localhost:{port}/callback";

    /// <summary>
    /// Probes candidates in caller order and returns the first bound port.
    /// Every unavailable candidate is recorded as "port already in use".
    /// </summary>
    public static LoopbackCallbackPortSelection Select(
        IReadOnlyList<int> candidates,
        Func<int, bool> canBind)
    {
        ArgumentNullException.ThrowIfNull(canBind);
        // A bind probe that returns false becomes the same fixed failure text for every port.
        return Select(candidates, port =>
            canBind(port) ? null : "port already in use");
    }

    /// <summary>
    /// Probes candidates in caller order and retains the specific failure for
    /// every port that cannot be reserved.
    /// </summary>
    /// <remarks>
    /// A non-null result is the failure description; the first null result
    /// stops probing and is returned as the selected port. An exception is
    /// recorded as that port's failure and probing continues.
    /// </remarks>
    public static LoopbackCallbackPortSelection Select(
        IReadOnlyList<int> candidates,
        Func<int, string?> tryBind)
    {
        ArgumentNullException.ThrowIfNull(candidates);
        ArgumentNullException.ThrowIfNull(tryBind);
        // Validation runs before any probe, so a bad list throws without attempting any bind.
        ValidateCandidates(candidates);

        var attempts = new List<LoopbackCallbackPortAttempt>(candidates.Count);
        foreach (var port in candidates)
        {
            string? failure;
            try
            {
                failure = tryBind(port);
            }
            catch (Exception ex)
            {
                // A blank exception message falls back to the type name, so every failed attempt
                // keeps a non-null failure; a null there would wrongly mean the port was bound.
                failure = string.IsNullOrWhiteSpace(ex.Message)
                    ? ex.GetType().Name
                    : ex.Message;
            }

            if (failure is null)
            {
                attempts.Add(new LoopbackCallbackPortAttempt(port, Failure: null));
                // Probing stops at the first bound port, so later candidates never appear in
                // Attempts.
                return new LoopbackCallbackPortSelection(port, attempts);
            }

            attempts.Add(new LoopbackCallbackPortAttempt(port, failure));
        }

        // When every candidate fails, Port is null and Attempts lists all of them in order.
        return new LoopbackCallbackPortSelection(Port: null, attempts);
    }

    private static void ValidateCandidates(IReadOnlyList<int> candidates)
    {
        if (candidates.Count == 0)
        {
            throw new ArgumentException(
                "At least one loopback port candidate is required.",
                nameof(candidates));
        }

        var seen = new HashSet<int>();
        foreach (var port in candidates)
        {
            // Port 0 is rejected, because it would ask the system for an arbitrary port and no
            // fixed redirect URI could be advertised.
            if (port is < 1 or > 65535)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(candidates),
                    port,
                    "A loopback port candidate must be in 1..65535.");
            }

            // A duplicate throws rather than being probed twice.
            if (!seen.Add(port))
            {
                throw new ArgumentException(
                    $"Loopback port candidate {port} is listed more than once.",
                    nameof(candidates));
            }
        }
    }
}

/// <summary>One attempt in the ordered port preflight.</summary>
public sealed record LoopbackCallbackPortAttempt(int Port, string? Failure)
{
    /// <summary>Whether this candidate can serve as the callback host port.</summary>
    public bool Bound => Failure is null;

    /// <summary>A concise detail string for this attempt.</summary>
    public string Describe() =>
        Bound ? $"{Port} (bound)" : $"{Port}: {Failure}";
}

/// <summary>The port choice and every bind result taken beforehand.</summary>
public sealed partial record LoopbackCallbackPortSelection(
    int? Port,
    IReadOnlyList<LoopbackCallbackPortAttempt> Attempts)
{
    /// <summary>True when a port was bound.</summary>
    public bool Succeeded => Port is not null;

    /// <summary>Every port tried, in caller-specified order.</summary>
    public string PortsTried =>
        string.Join(",", Attempts.Select(a => a.Port));

    /// <summary>The exact redirect URI the caller must pass to the login provider.</summary>
    public string? RedirectUri =>
        Port is int port ? LoopbackCallbackPort.RedirectUriFor(port) : null;

    /// <summary>A compact per-port summary.</summary>
    public string Describe()
    {
        var details = string.Join("; ", Attempts.Select(a => a.Describe()));
        return Succeeded
            ? $"chose {Port} after probing {details}"
            : $"no loopback callback port could be bound — tried {details}";
    }
}
