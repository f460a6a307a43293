using System.Net;
using System.Text;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Canonical asset paths for the RCL project content of <c>GarreLor.App.Shared</c> (web root: <c>/_content/GarreLor.App.Shared/...</c>),
/// grouped into the stylesheet sets each page needs.
/// </summary>
public static class PageStylesheetSets
{
    /// <summary>
    /// The root has no leading slash; BuildLinkMarkup adds it after the asset resolver runs, so
    /// resolvers receive the relative path.
    /// </summary>
    private const string CssRoot = "_content/GarreLor.App.Shared/css/";

    public const string Publish = CssRoot + "publish.css";
    public const string WysiwygMarkers = CssRoot + "wysiwyg-markers.css";
    public const string Comments = CssRoot + "comments.css";
    public const string CommentComposer = CssRoot + "comment-composer.css";
    public const string Report = CssRoot + "report.css";
    public const string ReaderPanels = CssRoot + "reader-panels.css";
    public const string RoleOverview = CssRoot + "role-overview.css";
    public const string CoverDesignerShell = CssRoot + "cover-designer.css";
    public const string DesignerFonts = CssRoot + "designer-fonts.css";

    /// <summary>Story detail comment/report stylesheets.</summary>
    public static readonly string[] StoryDetail =
    [
        Comments,
        CommentComposer,
        Report,
    ];

    /// <summary>Reader page comment/report/panel stylesheets.</summary>
    public static readonly string[] Reader =
    [
        Comments,
        CommentComposer,
        ReaderPanels,
        Report,
    ];

    /// <summary>Author detail report stylesheet.</summary>
    public static readonly string[] AuthorDetail =
    [
        Report,
    ];

    /// <summary>Story write surface stylesheets.</summary>
    public static readonly string[] WriteSurface =
    [
        Publish,
        WysiwygMarkers,
    ];

    /// <summary>
    /// Stylesheets for the list of the user's own stories.
    /// </summary>
    public static readonly string[] MyStories =
    [
        Publish,
    ];

    /// <summary>
    /// The cover designer needs the publish styles plus its own shell and font stylesheets.
    /// </summary>
    public static readonly string[] CoverDesigner =
    [
        Publish,
        CoverDesignerShell,
        DesignerFonts,
    ];

    /// <summary>Stylesheet for staff role overview pages.</summary>
    public static readonly string[] Staff =
    [
        RoleOverview,
    ];

    /// <summary>
    /// Builds one link tag per stylesheet in the given order, so later sheets in a set override
    /// earlier ones on equal specificity.
    /// </summary>
    public static string BuildLinkMarkup(
        IEnumerable<string> stylesheets,
        Func<string, string> resolveAsset)
    {
        // A missing resolver throws, while a null stylesheet sequence only yields empty markup.
        ArgumentNullException.ThrowIfNull(resolveAsset);

        if (stylesheets is null)
        {
            return string.Empty;
        }

        var builder = new StringBuilder();
        foreach (var stylesheet in stylesheets)
        {
            // Blank entries are skipped rather than emitting a link to the site root.
            if (string.IsNullOrWhiteSpace(stylesheet))
            {
                continue;
            }

            // The resolved path is HTML-encoded because it lands inside a quoted attribute; for
            // example, an ampersand in a query string becomes &amp;.
            var href = WebUtility.HtmlEncode("/" + resolveAsset(stylesheet));
            builder.Append("<link rel=\"stylesheet\" href=\"").Append(href).Append("\" />");
        }

        return builder.ToString();
    }
}
