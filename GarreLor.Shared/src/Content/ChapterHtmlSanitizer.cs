using Ganss.Xss;

namespace GarreLor.Shared.Content;

/// <summary>
/// Cleans a chapter's formatting content before it is saved or compared. Deliberately more
/// limited than <see cref="StoryContentSanitizer"/>: chapters are an author's own prose and never
/// legitimately carry links, <c>&lt;img&gt;</c>, or inline styles, so those are stripped rather
/// than protected (no URL-scheme allow-list or <c>data-</c> preservation is needed here). This
/// avoids dragging the URL/protocol handling of that class into the editor.
/// </summary>
public static class ChapterHtmlSanitizer
{
    /// <summary>
    /// Built once and shared by every call, so the allow-lists below are configured a single time.
    /// </summary>
    private static readonly HtmlSanitizer s_sanitizer = Create();

    /// <summary>
    /// Sanitizes <paramref name="html"/> and replaces every non-breaking space entity with a
    /// normal space. RichTextEditor v11 otherwise writes chapter prose such
    /// as "a part&nbsp;of" that the Latin-1 search index cannot store.
    /// </summary>
    public static (string Html, int ReplacedCount) Sanitize(string html)
        => NonBreakingSpaceNormalizer.NormalizeIncludingEntity(
            s_sanitizer.Sanitize(html ?? string.Empty));

    /// <summary>
    /// True when two chapter bodies are the same content once sanitized. Comparing the sanitized
    /// forms lets a browser's own HTML round-trip (attribute order, whitespace) register as "no change".
    /// </summary>
    public static bool SameAsSaved(string localHtml, string storedHtml)
        => string.Equals(Sanitize(localHtml).Html, Sanitize(storedHtml).Html, StringComparison.Ordinal);

    /// <summary>
    /// Each allow-list is cleared first so that only the tags added here survive.
    /// </summary>
    private static HtmlSanitizer Create()
    {
        var sanitizer = new HtmlSanitizer();

        // Formatting the editor's load path accepts back: paragraphs, breaks, emphasis, and
        // horizontal rules (scene breaks). No anchors, no images, no inline styles.
        sanitizer.AllowedTags.Clear();
        sanitizer.AllowedTags.Add("p");
        sanitizer.AllowedTags.Add("br");
        sanitizer.AllowedTags.Add("b");
        sanitizer.AllowedTags.Add("i");
        sanitizer.AllowedTags.Add("u");
        sanitizer.AllowedTags.Add("strong");
        sanitizer.AllowedTags.Add("em");
        sanitizer.AllowedTags.Add("hr");

        // With no attributes, CSS properties or URL schemes allowed, every attribute is stripped,
        // including href, src and style.
        sanitizer.AllowedAttributes.Clear();
        sanitizer.AllowedCssProperties.Clear();
        sanitizer.AllowedSchemes.Clear();

        return sanitizer;
    }
}
