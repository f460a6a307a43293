// Stand-in for Windows.Foundation.IAsyncOperation<T> (Windows SDK, not served here): an operation that can be
// awaited directly or turned into a Task with AsTask(CancellationToken).
using System.Runtime.CompilerServices;

namespace Windows.Foundation;

public interface IAsyncOperation<TResult>
{
    Task<TResult> AsTask(CancellationToken cancellationToken = default);

    TaskAwaiter<TResult> GetAwaiter();
}

internal sealed class AsyncOperation<TResult>(Task<TResult> task) : IAsyncOperation<TResult>
{
    public Task<TResult> AsTask(CancellationToken cancellationToken = default) => task.WaitAsync(cancellationToken);

    public TaskAwaiter<TResult> GetAwaiter() => task.GetAwaiter();
}
