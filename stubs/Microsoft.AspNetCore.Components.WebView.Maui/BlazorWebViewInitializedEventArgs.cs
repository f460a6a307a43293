// Stand-in for Microsoft.AspNetCore.Components.WebView's BlazorWebViewInitializedEventArgs (part of the
// Microsoft.AspNetCore.Components.WebView.Maui stand-in): raised once the view's web content is being served.
// WebView is the stand-in's server (there is no native web view): its Address is what a browser opens.
using Microsoft.AspNetCore.Components.WebView.Maui;

namespace Microsoft.AspNetCore.Components.WebView;

public class BlazorWebViewInitializedEventArgs : EventArgs
{
    public BlazorWebViewInitializedEventArgs(BlazorWebViewServer webView)
    {
        WebView = webView;
    }

    public BlazorWebViewServer WebView { get; }
}
