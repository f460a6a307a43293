// Stand-in for WinRT.Interop.WindowNative / InitializeWithWindow (CsWinRT, not served here): the window handle of a
// WinUI window, and handing it to a WinRT object that shows UI.
namespace WinRT.Interop;

public interface IInitializeWithWindow
{
    void Initialize(nint hwnd);
}

public static class WindowNative
{
    public static nint GetWindowHandle(object window) =>
        window is Microsoft.Maui.MauiWinUIWindow winUiWindow ? winUiWindow.WindowHandle : 0;
}

public static class InitializeWithWindow
{
    public static void Initialize(object target, nint hwnd)
    {
        if (target is not IInitializeWithWindow initializable)
            throw new ArgumentException("The object does not take an owner window.", nameof(target));
        initializable.Initialize(hwnd);
    }
}
