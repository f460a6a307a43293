
/*
 * Declares Show for a toast and an OnToast event that carries it.
 */
namespace GarreLor.App.Shared.Services;

public interface IToastService
{
    event Action<ToastNotification>? OnToast;
    void Show(ToastNotification toast);
}
