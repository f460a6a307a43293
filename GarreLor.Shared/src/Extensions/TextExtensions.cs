/*
 * Cleans text produced by AI models: strips reasoning blocks, removes a code fence that wraps a
 * whole reply, renders a limited markdown subset as HTML, and splits a tagged report into two
 * sections. ParseMarkdownToHtml is an ordered pipeline. Media tags and YouTube links are first
 * swapped for NUL-delimited placeholders, then the text is HTML-escaped. Citations, URLs and bare
 * domains become anchors, block markdown is converted, then markdown links, and finally the
 * placeholders are restored. The static regexes are shared, read-only state used by these steps.
 */
using System.Text.RegularExpressions;

namespace GarreLor.Shared.Extensions;

public static partial class TextExtensions
{
    /// <summary>
    /// Group 1 holds the digits of a bracketed marker, so "[3]" yields "3".
    /// </summary>
    private static readonly Regex _citationRegex = new(@"\[(\d+)\]", RegexOptions.Compiled);
    private static readonly Regex _urlRegex = new(@"https?://(?:(?!&(?:quot|lt|gt);)[^\s<>\""])+", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    // Common domains that should be auto-detected as URLs even without https://
    // Uses a [@\w.-] lookbehind exclusion to avoid re-matching TLDs within file paths (e.g. config.svelte)
    // and a lookbehind for http(s):// URL text, so a domain inside a URL or its generated anchor is not linked again
    private static readonly Regex _domainRegex = TldMatchGenerator();

    [GeneratedRegex(@"(?<![@\w.-])(?<!https?://[^\s<>""]*)(?:[A-Za-z0-9](?:[A-Za-z0-9-]{0,61}[A-Za-z0-9])?\.)+(?-i:com|net|org|info|biz|io|co|de|ch|uk|eu|ru|xyz|ly|gg|app|site|online|shop|store|link|art|studio|page|dev|ai|tv|top|club|live|blog|pro|fr|nl|pl|ca|au|COM|NET|ORG|INFO|BIZ|IO|CO|DE|CH|UK|EU|RU|XYZ|LY|GG|APP|SITE|ONLINE|SHOP|STORE|LINK|ART|STUDIO|PAGE|DEV|AI|TV|TOP|CLUB|LIVE|BLOG|PRO|FR|NL|PL|CA|AU)(?![A-Za-z0-9-])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, 250)]
    private static partial Regex TldMatchGenerator();

    /// <summary>
    /// Tries three strategies in turn. First, it returns the trimmed text after the last
    /// "&lt;/thinking&gt;", if that text is not blank. Next, it removes the first "&lt;think&gt;"
    /// through the next "&lt;/think&gt;", or cuts at an unclosed "&lt;think&gt;". Last, it keeps
    /// what follows a lone "&lt;/think&gt;". For example, "&lt;think&gt;a&lt;/think&gt;Hi" gives
    /// "Hi", while "x&lt;/thinking&gt;" with nothing after falls through to the later strategies.
    /// </summary>
    public static string RemoveThinking(this string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        const string lastTag = "</thinking>";

        var idx = input.LastIndexOf(lastTag, StringComparison.OrdinalIgnoreCase);

        if (idx >= 0)
        {
            var intermediate = input[(idx + lastTag.Length)..].Trim();

            if (!string.IsNullOrWhiteSpace(intermediate))
            {
                return intermediate;
            }
        }

        const string thinkTag = "<think>";
        var start = input.IndexOf(thinkTag, StringComparison.OrdinalIgnoreCase);
        if (start >= 0)
        {
            const string endTag = "</think>";
            // The search starts after the opening tag, so the closing tag must follow it. Only
            // this first pair is removed, and any later pairs stay in the text.
            var end = input.IndexOf(endTag, start + thinkTag.Length, StringComparison.OrdinalIgnoreCase);
            if (end >= 0)
            {
                return input[..start] + input[(end + endTag.Length)..];
            }

            // Unclosed <think> — strip from the tag to end
            return input[..start];
        }

        // Handle unclosed </think> (LLM skipped opening tag)
        const string unclosedEndTag = "</think>";
        // Reached only when no "<think>" exists, so this handles output that begins mid-reasoning.
        var unclosedEnd = input.IndexOf(unclosedEndTag, StringComparison.OrdinalIgnoreCase);
        if (unclosedEnd >= 0)
        {
            return input[(unclosedEnd + unclosedEndTag.Length)..];
        }

        return input;
    }

    /// <summary>
    /// Unpacks the tag pair and defers to the string overload.
    /// </summary>
    public static string RemoveThinking(this string input, VsCodeMessageReasoningTags tags)
    {
        var startTag = tags.StartTag;
        var endTag = tags.EndTag;

        return input.RemoveThinking(startTag, endTag);
    }

    /// <summary>
    /// Mirrors the parameterless overload, but with caller-supplied tags. It falls back to the
    /// default tags only when both tags are null or empty.
    /// </summary>
    public static string RemoveThinking(this string input, string startTag, string endTag)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        if (string.IsNullOrEmpty(startTag) && string.IsNullOrEmpty(endTag))
        {
            return input.RemoveThinking();
        }

        // The same endTag serves both the "content after the last close" step and the pair search
        // below.
        var idx = input.LastIndexOf(endTag, StringComparison.OrdinalIgnoreCase);

        if (idx >= 0)
        {
            var intermediate = input[(idx + endTag.Length)..].Trim();

            if (!string.IsNullOrWhiteSpace(intermediate))
            {
                return intermediate;
            }
        }

        var start = input.IndexOf(startTag, StringComparison.OrdinalIgnoreCase);
        if (start >= 0)
        {
            var end = input.IndexOf(endTag, start + startTag.Length, StringComparison.OrdinalIgnoreCase);
            if (end >= 0)
            {
                return input[..start] + input[(end + endTag.Length)..];
            }

            // Unclosed start tag — strip from the tag to end
            return input[..start];
        }

        // LLM skipped the opening tag but still closed it with the endTag.
        var unclosedEnd = input.IndexOf(endTag, StringComparison.OrdinalIgnoreCase);
        if (unclosedEnd >= 0)
        {
            return input[(unclosedEnd + endTag.Length)..];
        }

        return input;
    }

    /// <summary>
    /// A blank input is returned as is, without stripping reasoning. The first line is dropped
    /// when, after leading whitespace, it starts with ``` or ~~~ (so "```json" counts). The last
    /// line is dropped when it is exactly such a fence after trimming. The two checks are
    /// independent, so a lone closing fence is removed too.
    /// </summary>
    public static string CleanAiContent(this string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return input;
        }

        var result = input.RemoveThinking();

        static bool IsClosingFence(ReadOnlySpan<char> line) =>
            line.Trim() is "```" or "~~~";

        static bool IsOpeningFence(ReadOnlySpan<char> line) =>
            line.TrimStart() is ['`', '`', '`', ..] or ['~', '~', '~', ..];

        var lines = result.SplitLines();

        // The [_, _, _, ..] pattern limits both checks to lines of at least three characters.
        if (lines.FirstOrDefault() is [_, _, _, ..] firstLine && IsOpeningFence(firstLine))
        {
            result = string.Join('\n', lines.Skip(1));
            // Re-splitting lets the closing-fence check see the lines left after the first one was
            // dropped.
            lines = result.SplitLines();
        }

        if (lines.LastOrDefault() is [_, _, _, ..] lastLine && IsClosingFence(lastLine))
        {
            result = string.Join('\n', lines.Take(lines.Length - 1));
        }

        return result;
    }

    public static string ParseMarkdownToHtml(this string input, Func<string, string>? citationResolver = null, Func<string, string?>? mediaResolver = null)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return input;
        }

        // Convert <media:uuid> tags to <img> or <video> tags using the resolver. The markup goes
        // into placeholders, restored at the end, so escaping and the URL regexes leave it intact.
        var mediaPlaceholders = new List<string>();
        if (mediaResolver is not null)
        {
            // The resolver receives the whole matched tag. A null result leaves the tag in place,
            // where it is later HTML-escaped like ordinary text.
            input = _mediaTagRegex.Replace(input, match =>
            {
                var resolved = mediaResolver(match.Groups[0].Value);
                if (resolved is null)
                {
                    return match.Value;
                }

                mediaPlaceholders.Add(resolved);
                // Each placeholder's number equals its list index, which the restore loop near the
                // end relies on.
                return $"\x00MEDIA{mediaPlaceholders.Count - 1}\x00";
            });
        }

        // Extract YouTube URLs (bare and markdown links) into placeholders BEFORE the auto-link
        // regexes run, so the regexes can't wrap the URL in a nested <a> and break the iframe.
        var youtubePlaceholders = new List<string>();
        // The video id fills the "{id}" slot in both the watch and embed templates. Each match
        // becomes an anchor followed by an iframe, held in a placeholder until the end.
        input = _bareYouTubeRegex.Replace(input, m =>
        {
            NewsSlopDetector.ExtractYouTubeId(m.Value, out var id);
            var url = NewsSlopDetector.YouTubeWatchUrlTemplate.Replace("{id}", id);
            var iframe = $"<iframe class=\"my-3 block w-full aspect-video rounded\" src=\"{NewsSlopDetector.YouTubeEmbedTemplate.Replace("{id}", id)}\" loading=\"lazy\" allow=\"accelerometer; autoplay; clipboard-write; encrypted-media; gyroscope; picture-in-picture; web-share\" allowfullscreen title=\"YouTube video {id}\"></iframe>";
            var html = $"<a href=\"{url}\" target=\"_blank\" rel=\"noopener noreferrer\" class=\"inline-flex items-center gap-1.5 text-primary no-underline hover:underline\"><span class=\"i-lucide-youtube w-4 h-4\" aria-hidden=\"true\"></span><span>{url}</span></a>\n{iframe}\n";
            var placeholder = $"\x00YT{youtubePlaceholders.Count}\x00";
            youtubePlaceholders.Add(html);
            return placeholder;
        });
        // Only group 1, the href, is used, so the markdown link's own text is dropped and the same
        // anchor and iframe are produced.
        input = _markdownYouTubeLinkRegex.Replace(input, m =>
        {
            var href = m.Groups[1].Value;
            NewsSlopDetector.ExtractYouTubeId(href, out var id);
            var url = NewsSlopDetector.YouTubeWatchUrlTemplate.Replace("{id}", id);
            var iframe = $"<iframe class=\"my-3 block w-full aspect-video rounded\" src=\"{NewsSlopDetector.YouTubeEmbedTemplate.Replace("{id}", id)}\" loading=\"lazy\" allow=\"accelerometer; autoplay; clipboard-write; encrypted-media; gyroscope; picture-in-picture; web-share\" allowfullscreen title=\"YouTube video {id}\"></iframe>";
            var html = $"<a href=\"{url}\" target=\"_blank\" rel=\"noopener noreferrer\" class=\"inline-flex items-center gap-1.5 text-primary no-underline hover:underline\"><span class=\"i-lucide-youtube w-4 h-4\" aria-hidden=\"true\"></span><span>{url}</span></a>\n{iframe}\n";
            var placeholder = $"\x00YT{youtubePlaceholders.Count}\x00";
            youtubePlaceholders.Add(html);
            return placeholder;
        });

        // Escaping runs after the placeholder swaps, so generated markup is not escaped. It runs
        // before the anchor steps, so the tags they add stay raw.
        var escaped = EscapeHtml(input);

        // Convert [N] citation markers to clickable links
        if (citationResolver is null)
        {
            // Without a resolver, "[3]" links to the in-page anchor "#candidate-2", since the
            // index is N-1. A digit run too large for int makes int.Parse throw.
            escaped = _citationRegex.Replace(escaped, match =>
            {
                var num = int.Parse(match.Groups[1].Value);
                var idx = num - 1;
                return $"<a href=\"#candidate-{idx}\" class=\"citation-link\">[{num}]</a>";
            });
        }
        else
        {
            escaped = _citationRegex.Replace(escaped, match =>
            {
                var num = int.Parse(match.Groups[1].Value);
                var idx = num - 1;
                // For "[3]" the resolver receives "{source_2}", and its result is placed in href
                // as returned.
                var href = citationResolver($"{{source_{idx}}}");
                return $"<a href=\"{href}\" class=\"citation-link\">[{num}]</a>";
            });
        }

        // Convert URLs to clickable links (http:// and https://)
        escaped = _urlRegex.Replace(escaped, match =>
        {
            var url = match.Value.TrimEnd(',', '.', ')', ']', ';', ':');
            var suffix = match.Value[url.Length..];
            return $"<a href=\"{url}\" target=\"_blank\" rel=\"noopener noreferrer\" class=\"citation-link\">{url}</a>{suffix}";
        });

        // Convert bare domain names to clickable links when not preceded by other URL text
        escaped = _domainRegex.Replace(escaped, match =>
        {
            // This pass follows the URL pass. The regex's lookbehind on http(s):// text keeps it
            // from relinking domains inside those URLs or their anchors.
            var raw = match.Value;
            var url = raw.TrimEnd(',', '.', ')', ']', ';', ':');
            var suffix = raw[url.Length..];
            // Skip if already a valid http/https URL (handled above)
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                return match.Value;
            }

            // Skip code-like names whose extension matches a TLD (e.g. .ai)
            if (url.Contains(".ai", StringComparison.OrdinalIgnoreCase))
            {
                // For names containing ".ai", an uppercase letter before the last dot marks a code
                // name. So "Config.ai" stays text while "example.ai" becomes a link.
                var tldIdx = url.LastIndexOf('.');
                if (tldIdx > 0 && url[..tldIdx].Any(char.IsUpper))
                {
                    return match.Value;
                }
            }

            return $"<a href=\"https://{url}\" target=\"_blank\" rel=\"noopener noreferrer\" class=\"citation-link\">{url}</a>{suffix}";
        });

        // Markdown headings (must be before other markdown conversions)
        escaped = ConvertHeadings(escaped);

        // Markdown bullet lists (- item or * item or + item)
        escaped = ConvertBulletLists(escaped);

        // Markdown numbered lists (1. item)
        escaped = ConvertNumberedLists(escaped);

        // Markdown italic (*text* or _text_)
        escaped = ConvertMarkdown(escaped, "*", "*", "<em class=\"italic\">", "</em>");
        // Underscore italics run after asterisk italics, with the same output tags.
        escaped = ConvertMarkdown(escaped, "_", "_", "<em class=\"italic\">", "</em>");

        // Markdown strikethrough (~~text~~)
        escaped = ConvertMarkdown(escaped, "~~", "~~", "<del>", "</del>");

        // Markdown paragraphs (blank lines separate paragraphs)
        escaped = ConvertParagraphs(escaped);

        // Convert markdown links [text](url) — URLs may contain raw spaces in the path component.
        escaped = _markdownLinkRegex.Replace(escaped, m =>
        {
            var text = m.Groups[1].Value;
            var url = m.Groups[2].Value;
            const string relList = "col-start-2 flex items-start gap-x-1.5 text-sm";

            // Markdown links are converted last among the anchor steps, after paragraphs, on the
            // escaped text.
            var isWebUrl = url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);

            // Only http(s) and scheme-less (relative) links become anchors.
            if (!isWebUrl && HasUrlScheme(url))
            {
                return text;
            }

            // Constructing a Uri from a web URL it cannot parse throws UriFormatException.
            if (isWebUrl && IsForbiddenHost(new Uri(url)))
            {
                return text;
            }

            return $"<a href=\"{url}\" target=\"_blank\" rel=\"noopener noreferrer\" class=\"{relList} hover:underline\"><span class=\"i-lucide-link w-3 h-3\" aria-hidden=\"true\"></span><span>{text}</span></a>";
        });

        // Restore YouTube placeholders — must run after every URL-related regex above.
        for (var i = 0; i < youtubePlaceholders.Count; i++)
        {
            // YouTube placeholders are restored before media ones. Both go in after every regex
            // and markdown step, so their markup is never rewritten.
            escaped = escaped.Replace($"\x00YT{i}\x00", youtubePlaceholders[i]);
        }

        for (var i = 0; i < mediaPlaceholders.Count; i++)
        {
            escaped = escaped.Replace($"\x00MEDIA{i}\x00", mediaPlaceholders[i]);
        }

        // Clean up any stray paragraph tags that crossed block boundaries
        escaped = _strayParagraphRegex.Replace(escaped, "$1");
        escaped = _openParagraphRegex.Replace(escaped, "<p>");

        return escaped;
    }

    /// <summary>
    /// A scheme is assumed when a colon appears before any '/', '?' or '#'. So "mailto:a@b" gives
    /// true, while "/p:x" and "docs/a:b" give false because the delimiter comes first.
    /// </summary>
    private static bool HasUrlScheme(string url)
    {
        var colon = url.IndexOf(':');
        if (colon < 0)
        {
            return false;
        }

        var delimiter = url.IndexOfAny(['/', '?', '#']);
        return delimiter < 0 || colon < delimiter;
    }

    /// <summary>
    /// Scans for tag pairs using ordinal, case-sensitive matching and returns the trimmed inner
    /// text of each section, or empty strings when a section is absent. A later complete block of
    /// the same kind overwrites an earlier one. For example, "&lt;news-shadow&gt; a
    /// &lt;/news-shadow&gt;&lt;news-intelligence&gt;b&lt;/news-intelligence&gt;" gives ("a", "b").
    /// </summary>
    public static (string NewsShadow, string NewsIntelligence) ParseIntelligenceReport(this string input)
    {
        static bool FindTag(string source, string tag, int from, out int start, out int end)
        {
            start = source.IndexOf(tag, from, StringComparison.Ordinal);
            if (start < 0)
            {
                end = -1;
                return false;
            }

            end = start + tag.Length;
            return true;
        }

        if (string.IsNullOrWhiteSpace(input))
        {
            return (string.Empty, string.Empty);
        }

        const string shadowOpen = "<news-shadow>";
        const string shadowClose = "</news-shadow>";
        const string intelligenceOpen = "<news-intelligence>";
        const string intelligenceClose = "</news-intelligence>";

        var pos = 0;
        var shadow = "";
        var intelligence = "";

        while (pos < input.Length)
        {
            // The shadow branch runs only when no intelligence opening tag comes before the shadow
            // opening tag, so whichever section starts first is handled first.
            if (FindTag(input, shadowOpen, pos, out var shadowOpenPos, out var openEnd)
                && !(FindTag(input, intelligenceOpen, pos, out var intelOpenPos, out _) && intelOpenPos < shadowOpenPos))
            {
                pos = openEnd;
                if (FindTag(input, shadowClose, pos, out var shadowClosePos, out var closeEnd))
                {
                    shadow = input[pos..shadowClosePos].Trim();
                    pos = closeEnd;
                    continue;
                }
            }

            // Searches from the current position, so it can still find an intelligence block after
            // an unclosed shadow tag.
            if (FindTag(input, intelligenceOpen, pos, out _, out openEnd))
            {
                pos = openEnd;
                if (FindTag(input, intelligenceClose, pos, out var intelClosePosition, out var closeEnd))
                {
                    intelligence = input[pos..intelClosePosition].Trim();
                    pos = closeEnd;
                    continue;
                }
            }

            // Stops when neither section can be completed, which guarantees the loop ends.
            break;
        }

        return (shadow, intelligence);
    }
}
