// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui: maps BlazorWebView and RootComponent into the default
// MAUI XAML namespace, so a page writes <BlazorWebView> without an xmlns prefix.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]
