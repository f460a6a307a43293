namespace GarreLor.App.Shared.Markup;

/// The in-app equivalent of the web app's <c>target="_blank"</c> enhancement.
///
/// Rendering stored HTML leaves its anchors as stored. When the app runs as the web app, this class gives every
/// anchor that names no target <c>target="_blank"</c>. On other form factors the body is left untouched.
///
/// It rewrites an anchor's <c>target</c> only where the author did not set one, so a deliberately navigational link
/// keeps that intent.
public static class InAppLink
{
    /// The form-factor string the web app reports - see <c>Client/Services/WebFormFactor.cs</c>. A constant rather
    /// than a reference, because this project must not depend on the web client.
    internal const string WebFormFactor = "Web";

    /// An anchor open tag with no <c>target</c> already set. The lookahead after the tag name (whitespace or
    /// <c>&gt;</c>) keeps it off <c>&lt;area&gt;</c>-style prefixes, and the attribute scan stops at <c>&gt;</c> so it
    /// cannot look past the tag. The match has a one-second budget, because it runs over document-sized stored HTML.
    private static readonly System.Text.RegularExpressions.Regex s_anchorWithoutTarget = new(
        "<a(?=[\\s>])(?![^>]*\\starget\\s*=)",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase |
        System.Text.RegularExpressions.RegexOptions.Compiled |
        System.Text.RegularExpressions.RegexOptions.CultureInvariant,
        System.TimeSpan.FromSeconds(1));

    /// The target a document's links should get on this form factor, or <c>null</c> when they should be left alone.
    /// Only the web app gets <c>"_blank"</c>.
    public static string? NewTabTarget(System.IServiceProvider services) =>
        (services?.GetService(typeof(Services.IFormFactor)) as Services.IFormFactor)?.GetFormFactor() ==
        WebFormFactor
            ? "_blank"
            : null;

    /// <summary>
    /// Give every link in a stored HTML body that names no target <c>target="_blank"</c>, so the web client opens
    /// it in a new tab. An anchor that already names a target keeps it - a deliberately navigational link should not
    /// be clobbered.
    /// </summary>
    /// <param name="html">The stored (sanitised) HTML body.</param>
    /// <param name="services">
    /// The host's service provider - the form factor is the gate, so outside the web app the body is returned untouched.
    /// </param>
    public static string OpenInternalLinksInNewTab(string? html, System.IServiceProvider services) =>
        string.IsNullOrEmpty(html) || NewTabTarget(services) is null
            ? html ?? string.Empty
            : s_anchorWithoutTarget.Replace(html, "<a target=\"_blank\" rel=\"noopener\"");
}
