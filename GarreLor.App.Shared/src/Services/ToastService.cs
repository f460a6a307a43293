
namespace GarreLor.App.Shared.Services;

public sealed class ToastService : IToastService
{
    private readonly IClientTelemetry _telemetry;

    public ToastService(IClientTelemetry telemetry)
    {
        _telemetry = telemetry;
    }

    public event Action<ToastNotification>? OnToast;

    public void Show(ToastNotification toast)
    {
        // Subscribers run synchronously before the breadcrumb is queued, so an exception thrown by
        // a handler skips telemetry.
        OnToast?.Invoke(toast);

        // Every toast leaves a `ui.toast` breadcrumb ("{title}: {body}").
        // `error`-typed toasts are recorded at warning level; everything
        // else is an information breadcrumb.
        var level = toast.Type == "error"
            ? TelemetryLevel.Warning
            : TelemetryLevel.Info;
        // Fire-and-forget: the breadcrumb task is never awaited, so Show never waits on telemetry
        // and its failures are not seen here.
        _ = _telemetry.AddBreadcrumbAsync(
            category: "ui.toast",
            message: $"{toast.Title}: {toast.Body}",
            level: level,
            data: new Dictionary<string, object?>
            {
                ["toastId"] = toast.Id,
                ["type"] = toast.Type,
                ["actionUrl"] = toast.ActionUrl
            });
    }
}
