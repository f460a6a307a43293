using System;

namespace GarreLor.App.Shared.Services.Iap;

/// <summary>
/// Owns the currently registered billing listener context. An Activity
/// registration takes precedence over an application-context registration.
/// </summary>
public sealed class IapListenerRegistrationState
{
    private readonly object _gate = new();
    /// <summary>
    /// The context is held weakly, so a collected Activity reads as not registered and the next
    /// ShouldRegister call returns true.
    /// </summary>
    private WeakReference<object>? _registeredContext;
    private bool _registeredContextIsActivity;

    public bool IsRegistered
    {
        get
        {
            lock (_gate)
            {
                return TryGetRegisteredContext(out object? context);
            }
        }
    }

    /// <summary>
    /// A null context is never registered, whatever the current state.
    /// </summary>
    public bool ShouldRegister(object? context, bool isActivity)
    {
        if (context is null)
        {
            return false;
        }

        lock (_gate)
        {
            if (!TryGetRegisteredContext(out object? registeredContext))
            {
                return true;
            }

            // Reference comparison: the same context registering again is a no-op.
            if (registeredContext == context)
            {
                return false;
            }

            // Re-arm only when the fallback app-context registration needs to
            // become the foreground Activity listener. Once an Activity is
            // armed, stale lifecycle calls cannot downgrade it back to an
            // Application context.
            return isActivity || !_registeredContextIsActivity;
        }
    }

    /// <summary>
    /// MarkRegistered overwrites the stored context without any check, so callers gate it with
    /// ShouldRegister.
    /// </summary>
    public void MarkRegistered(object context, bool isActivity)
    {
        ArgumentNullException.ThrowIfNull(context);

        lock (_gate)
        {
            _registeredContext = new WeakReference<object>(context);
            _registeredContextIsActivity = isActivity;
        }
    }

    /// <summary>
    /// Invalidate also clears the Activity flag, so the next context of either kind may register.
    /// </summary>
    public void Invalidate()
    {
        lock (_gate)
        {
            _registeredContext = null;
            _registeredContextIsActivity = false;
        }
    }

    private bool TryGetRegisteredContext(out object? context)
    {
        context = null;

        WeakReference<object>? reference = _registeredContext;
        return reference is not null
            && reference.TryGetTarget(out context)
            && context is not null;
    }
}
