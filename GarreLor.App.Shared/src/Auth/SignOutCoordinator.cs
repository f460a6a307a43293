using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Auth;

namespace GarreLor.App.Shared.Auth;

/// <summary>
/// Runs the cleanup steps registered as <see cref="ISignOutHook"/> when the user
/// signs out.
///
/// <para>Ordering is guaranteed by awaiting each hook in turn, and a failing hook
/// is logged without stopping the ones after it, so cleanup failure never blocks
/// sign-out.</para>
/// </summary>
public sealed class SignOutCoordinator
{
    private readonly IReadOnlyList<ISignOutHook> _hooks;
    private readonly ILogger<SignOutCoordinator> _logger;

    public SignOutCoordinator(
        IEnumerable<ISignOutHook> hooks,
        ILogger<SignOutCoordinator>? logger = null)
    {
        // The hooks are copied into a list once, so each run iterates the same set in registration
        // order.
        _hooks = hooks.ToList();
        _logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<SignOutCoordinator>.Instance;
    }

    /// <summary>Runs every hook in order, awaiting each before starting the next.</summary>
    public async Task RunAsync(CancellationToken ct = default)
    {
        foreach (var hook in _hooks)
        {
            try
            {
                // Each hook is awaited before the next one starts, which is what keeps the order.
                await hook.OnSignOutAsync(ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The loop continues after a failure. A cancellation exception is also caught
                // here, so the remaining hooks still run.
                _logger.LogWarning(ex,
                    "SignOutCoordinator: sign-out hook '{Hook}' threw — sign-out continues and the remaining hooks still run, but this step did NOT complete.",
                    hook.Name);
            }
        }
    }
}
