// Stand-in for Microsoft.Maui.MauiWinUIWindow (MAUI's WinUI window, only in the Windows build of MAUI). No WinUI
// window exists on this host, so nothing creates one: a MAUI window's PlatformView is never of this type here.
namespace Microsoft.Maui;

public class MauiWinUIWindow
{
    public MauiWinUIWindow(nint windowHandle)
    {
        WindowHandle = windowHandle;
    }

    public nint WindowHandle { get; }
}
