// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui's RootComponent and its collection: a Razor component to
// render at the element of the host page that Selector names ("#id").
using System.Collections.ObjectModel;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class RootComponent
{
    /// <summary>The host page element the component renders in; the stand-in takes an id selector, e.g. "#app".</summary>
    public string? Selector { get; set; }

    public Type? ComponentType { get; set; }

    /// <summary>Parameters for the component; they cross to the browser's circuit, so they must serialize to JSON.</summary>
    public IDictionary<string, object?>? Parameters { get; set; }
}

public class RootComponentsCollection : ObservableCollection<RootComponent>
{
}
