// Part of the Microsoft.AspNetCore.Components.WebView.Maui stand-in: the host page, cut into its markup and the places
// where root components render. Each root component takes the element its "#id" selector names (the element's own
// content, e.g. a "Loading..." text, is what the component replaces). The page's blazor.webview.js, which talks to a
// native web view, becomes blazor.web.js, which talks to the server's circuit; a page with neither gets blazor.web.js.
// The native web view starts Blazor itself (so its script tag may say autostart="false"); here nothing else would, so
// the script starts it, unless the page calls Blazor.start() itself.
using System.Text.RegularExpressions;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

internal sealed partial class HostPageDocument
{
    private const string WebViewScript = "_framework/blazor.webview.js";
    private const string ServerScript = "_framework/blazor.web.js";

    private HostPageDocument(IReadOnlyList<Segment> segments)
    {
        Segments = segments;
    }

    /// <summary>Markup (Component null) and root components (Markup null), in page order.</summary>
    public IReadOnlyList<Segment> Segments { get; }

    public static HostPageDocument Load(string hostPagePath, IEnumerable<RootComponent> rootComponents)
    {
        var html = File.ReadAllText(hostPagePath);
        var webViewScriptTag = WebViewScriptTag().Match(html);
        html = webViewScriptTag.Success
            ? html[..webViewScriptTag.Index]
              + (html.Contains("Blazor.start(", StringComparison.Ordinal)
                  ? webViewScriptTag.Value.Replace(WebViewScript, ServerScript, StringComparison.Ordinal)
                  : $"<script src=\"{ServerScript}\">")
              + html[(webViewScriptTag.Index + webViewScriptTag.Length)..]
            : html.Contains(ServerScript, StringComparison.Ordinal)
                ? html
                : InsertBeforeBodyEnd(html, $"<script src=\"{ServerScript}\"></script>");

        var places = new List<(int Start, int End, RootComponent Component)>();
        foreach (var component in rootComponents)
        {
            if (component.ComponentType is null)
                throw new InvalidOperationException($"The root component at '{component.Selector}' has no ComponentType.");
            var id = component.Selector is ['#', .. var rest] && rest.Length > 0
                ? rest
                : throw new InvalidOperationException(
                    $"Root component selector '{component.Selector}' is not an id selector (\"#id\").");
            places.Add(FindElementContent(html, id, hostPagePath) is var (start, end)
                ? (start, end, component)
                : throw new InvalidOperationException($"The host page '{hostPagePath}' has no element '{component.Selector}'."));
        }

        var segments = new List<Segment>();
        var position = 0;
        foreach (var (start, end, component) in places.OrderBy(p => p.Start))
        {
            if (start < position)
                throw new InvalidOperationException($"Root component '{component.Selector}' lies inside another root component.");
            segments.Add(new Segment(html[position..start], null));
            segments.Add(new Segment(null, component));
            position = end;
        }

        segments.Add(new Segment(html[position..], null));
        return new HostPageDocument(segments);
    }

    /// <summary>The range of the content of the element with this id: from after its start tag to its end tag.</summary>
    private static (int Start, int End)? FindElementContent(string html, string id, string hostPagePath)
    {
        var startTag = ElementWithId(Regex.Escape(id)).Match(html);
        if (!startTag.Success)
            return null;
        var name = startTag.Groups["name"].Value;
        var contentStart = startTag.Index + startTag.Length;
        var tags = new Regex($@"<(?<close>/)?{Regex.Escape(name)}\b[^>]*>", RegexOptions.IgnoreCase);
        var depth = 1;
        for (var tag = tags.Match(html, contentStart); tag.Success; tag = tag.NextMatch())
        {
            depth += tag.Groups["close"].Success ? -1 : 1;
            if (depth == 0)
                return (contentStart, tag.Index);
        }

        throw new InvalidOperationException($"The element '#{id}' of the host page '{hostPagePath}' is never closed.");
    }

    [GeneratedRegex(@"<script\b[^>]*_framework/blazor\.webview\.js[^>]*>", RegexOptions.IgnoreCase)]
    private static partial Regex WebViewScriptTag();

    private static Regex ElementWithId(string escapedId) =>
        new($@"<(?<name>[a-zA-Z][\w-]*)\b[^>]*\bid\s*=\s*([""']){escapedId}\1[^>]*>", RegexOptions.IgnoreCase);

    private static string InsertBeforeBodyEnd(string html, string markup)
    {
        var bodyEnd = html.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
        return bodyEnd < 0 ? html + markup : html.Insert(bodyEnd, markup);
    }

    internal sealed record Segment(string? Markup, RootComponent? Component);
}
