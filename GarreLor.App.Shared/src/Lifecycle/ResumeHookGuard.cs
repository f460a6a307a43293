namespace GarreLor.App.Shared.Lifecycle;

/// <summary>
/// Runs a lifecycle resume hook - <c>OnReaderResume</c>, <c>OnPageUnpause</c>, <c>OnPauseAsAnonymous</c> - so a
/// throw or fault cannot become process death on Android.
/// </summary>
/// <remarks>
/// The lifecycle relays run on the UI context - main thread on Android - as are the hooks they fire. Two failure
/// modes are covered:
/// <list type="bullet">
/// <item>
/// <term>Sync throw</term>
/// <description>
/// The hook throws before returning; the exception is reported instead of escaping the main-thread dispatch it
/// was invoked from.
/// </description>
/// </item>
/// <item>
/// <term>Async fault</term>
/// <description>
/// The hook's task faults or is cancelled later; the task is observed and the fault reported instead of being left
/// as an unobserved task exception.
/// </description>
/// </item>
/// </list>
/// </remarks>
public static class ResumeHookGuard
{
    /// <summary>
    /// Invoke <paramref name="body"/> and report anything it throws - including an
    /// <see cref="System.OperationCanceledException"/> - through <paramref name="onFault"/> instead of letting it propagate
    /// out of the main-thread dispatch the relay was invoked from.
    /// </summary>
    public static void Run(System.Action body, string hookName, System.Action<System.Exception, string> onFault)
    {
        try
        {
            // The catch takes every exception, OperationCanceledException included, so a cancelled
            // hook is reported like any other fault.
            body();
        }
        catch (System.Exception ex) // INTENTIONAL: a lifecycle hook fault must never escape the main thread.
        {
            Report(onFault, ex, hookName);
        }
    }

    /// <summary>
    /// Fire <paramref name="body"/> and route every outcome through <paramref name="onFault"/>: a synchronous throw,
    /// an asynchronous fault, and a task cancellation (<see cref="System.OperationCanceledException"/>).
    /// </summary>
    public static void Fire(System.Func<System.Threading.Tasks.Task> body, string hookName, System.Action<System.Exception, string> onFault)
    {
        System.Threading.Tasks.Task task;
        try
        {
            task = body();
        }
        catch (System.Exception ex) // INTENTIONAL: a lifecycle hook fault must never escape the main thread.
        {
            Report(onFault, ex, hookName);
            // The hook never returned a task, so there is nothing left to observe.
            return;
        }

        // A null task counts as nothing to watch, and a task that already succeeded has no fault
        // to report. A task that has already faulted or been cancelled still goes to ObserveAsync.
        if (task is null || task.IsCompletedSuccessfully)
            return;

        // A task still running, faulted or cancelled is observed, so its fault is reported rather than left
        // unobserved.
        _ = ObserveAsync(task, hookName, onFault);
    }

    private static async System.Threading.Tasks.Task ObserveAsync(System.Threading.Tasks.Task task, string hookName, System.Action<System.Exception, string> onFault)
    {
        try
        {
            // ConfigureAwait(false) lets the continuation, and so onFault, run off the UI thread.
            // onFault therefore cannot rely on being on the main thread for an async fault.
            await task.ConfigureAwait(false);
        }
        catch (System.Exception ex)
        {
            Report(onFault, ex, hookName);
        }
    }

    private static void Report(System.Action<System.Exception, string> onFault, System.Exception ex, string hookName)
    {
        try
        {
            // Anything onFault throws is swallowed. Otherwise it would escape the dispatch (sync
            // path) or fault the discarded ObserveAsync task and go unobserved (async path).
            onFault(ex, hookName);
        }
        #pragma warning disable ERP022 // nothing the fault report can do is safe to let another unobserved exception escape into
        catch
        {
        }
        #pragma warning restore ERP022
    }
}
