// Stand-in for Windows.Services.Store.StoreContext (Windows SDK, not served here). It answers as the Store does for an
// app that was not acquired from the Store: no Store UI can be shown, so a rate-and-review request ends in Error.
using Windows.Foundation;

namespace Windows.Services.Store;

public sealed class StoreContext : WinRT.Interop.IInitializeWithWindow
{
    private nint _ownerWindow;

    private StoreContext()
    {
    }

    public static StoreContext GetDefault() => new();

    void WinRT.Interop.IInitializeWithWindow.Initialize(nint hwnd) => _ownerWindow = hwnd;

    public IAsyncOperation<StoreRateAndReviewResult> RequestRateAndReviewAppAsync()
    {
        var reason = _ownerWindow == 0
            ? "No owner window was set before the Store request."
            : "This app was not acquired from the Store.";
        return new AsyncOperation<StoreRateAndReviewResult>(Task.FromResult(
            new StoreRateAndReviewResult(StoreRateAndReviewStatus.Error, new InvalidOperationException(reason))));
    }
}

public sealed class StoreRateAndReviewResult
{
    internal StoreRateAndReviewResult(StoreRateAndReviewStatus status, Exception? extendedError)
    {
        Status = status;
        ExtendedError = extendedError;
    }

    public StoreRateAndReviewStatus Status { get; }

    public Exception? ExtendedError { get; }
}

public enum StoreRateAndReviewStatus
{
    Succeeded,
    CanceledByUser,
    NetworkError,
    Error,
}
