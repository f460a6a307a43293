// Stand-in for WinUI.WindowsWebViewInput, the Windows head's hook that wires input handling into the native WebView2
// once the BlazorWebView has created it. Here the BlazorWebView stand-in is shown by a browser, which handles its own
// input, so attaching only says where that input is handled.
namespace WinUI;

public static class WindowsWebViewInput
{
    public static void Attach(object webView)
    {
        ArgumentNullException.ThrowIfNull(webView);
        Console.WriteLine($"WindowsWebViewInput: input for {webView} is handled by the browser.");
    }
}
