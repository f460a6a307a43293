using System.Net;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;

namespace GarreLor.Domain.BabyLoveGrowth;

/// <summary>
/// Deterministic structural fixes for model-drafted legacy bodies.
///
/// This fixer decodes escaped markup, demotes body headings, removes a repeated cover image
/// and strips fabricated claims: whole leaf blocks, or only the claim-bearing sentences where
/// the rest of the block stays claim-free.
/// </summary>
public static partial class BlgBodyAutoFixer
{
    /// <summary>
    /// Upper bound on escape-decoding passes; see <see cref="DecodeEscapedHtmlUntilStable"/>.
    /// </summary>
    private const int MaxEscapeDecodePasses = 5;

    /// <summary>
    /// Applies every available fix. The title gets only the language-prefix fix: it is plain
    /// text.
    /// </summary>
    public static BlgAutoFixResult Fix(string? contentHtml, string? title, string? heroImageUrl)
    {
        // A null body is treated as empty, so every check below runs on a string and the result is
        // never null.
        var html = contentHtml ?? string.Empty;
        var safeTitle = title ?? string.Empty;
        var applied = new List<string>();

        // Decoding runs before any check, because the h1, cover and claim patterns only match real
        // tags, not their escaped form.
        html = DecodeEscapedHtmlUntilStable(html, applied);

        var hasH1 = BlgGuardrails.H1Pattern().IsMatch(html);
        var hasDuplicateCover = HasDuplicateCoverImage(html, heroImageUrl);
        // The fix decision uses the same normalized prose and claim scan as the evaluation, so the
        // body is parsed only when the scan would flag something.
        var claimCodes = BlgGuardrails.MatchFabricatedClaims(BlgGuardrails.NormalizeProse(html));

        // h1, cover and claim removal need real markup, so that path round-trips the body
        // through AngleSharp.
        if (hasH1 || hasDuplicateCover || claimCodes.Count > 0)
        {
            // Wrapping in body makes AngleSharp place the fragment's nodes directly under
            // document.Body, where the fixes below walk it.
            var document = s_parser.ParseDocument($"<body>{html}</body>");
            var body = document.Body!;
            // Bare text under body is no leaf block, so without wrapping, a claim in loose text
            // would never be found or stripped.
            WrapLooseBodyText(document, body);

            if (hasH1)
            {
                DemoteHeadings(document, body);
                applied.Add("h1_in_body");
            }

            if (hasDuplicateCover)
            {
                // The non-null assertion holds because HasDuplicateCoverImage returns false for a
                // null or empty hero URL.
                RemoveDuplicateCover(body, heroImageUrl!);
                applied.Add("duplicate_cover");
            }

            // Claim codes are added only when something was actually stripped, so a body whose
            // claims survive reports no claim fix.
            applied.AddRange(StripFabricatedClaims(body));

            // Reading InnerHtml returns the children only, so the synthetic body wrapper never
            // reaches the output.
            html = body.InnerHtml;
        }

        if (BlgGuardrails.LanguagePrefixPattern().IsMatch(html)
            || BlgGuardrails.LanguagePrefixPattern().IsMatch(safeTitle))
        {
            // The replacement keeps group 1, the leading start, whitespace or '>', and drops only
            // the label and its colon.
            html = BlgGuardrails.LanguagePrefixPattern().Replace(html, "$1");
            // The title is trimmed at the start because removing "EN:" from "EN: Title" leaves a
            // leading space.
            safeTitle = BlgGuardrails.LanguagePrefixPattern().Replace(safeTitle, "$1").TrimStart();
            applied.Add("language_prefix");
        }

        // Codes are deduplicated with ordinal comparison, so each fix is reported once even when
        // several passes add it.
        return new BlgAutoFixResult(html, safeTitle, applied.Distinct(StringComparer.Ordinal).ToList());
    }

    /// <summary>
    /// Decodes HTML-escaped markup until the body stops matching
    /// <see cref="BlgGuardrails.EscapedHtmlPattern"/>, bounded by <see cref="MaxEscapeDecodePasses"/>.
    ///
    /// A body may store its HTML escaped more than once, so a single decode pass is not enough.
    /// The loop also stops as soon as a decode no longer changes the body.
    /// </summary>
    private static string DecodeEscapedHtmlUntilStable(string html, List<string> applied)
    {
        var decoded = false;
        // The pattern is checked before each pass, so a body that only holds ordinary entities is
        // never decoded at all.
        for (var pass = 0; pass < MaxEscapeDecodePasses && BlgGuardrails.EscapedHtmlPattern().IsMatch(html); pass++)
        {
            var next = WebUtility.HtmlDecode(html);
            // An unchanged result means the remaining match can no longer be decoded, and further
            // passes would only repeat the work.
            if (string.Equals(next, html, StringComparison.Ordinal))
            {
                break;
            }

            html = next;
            decoded = true;
        }

        if (decoded)
        {
            applied.Add("escaped_html");
        }

        return html;
    }

    private static void WrapLooseBodyText(IDocument document, IElement body)
    {
        // The child list is copied first because moving nodes into a new paragraph changes
        // body.ChildNodes during the loop.
        var run = new List<INode>();
        foreach (var node in body.ChildNodes.ToList())
        {
            // Any non-inline element ends the current run of text and inline elements.
            if (node is IElement element && !s_inlineTagNames.Contains(element.TagName))
            {
                WrapInlineRun(document, body, run);
                continue;
            }

            run.Add(node);
        }

        WrapInlineRun(document, body, run);
    }

    private static void WrapInlineRun(IDocument document, IElement body, List<INode> run)
    {
        // A run without non-whitespace loose text is left as it is, so no empty paragraphs appear.
        if (run.Any(node => node is IText text && !string.IsNullOrWhiteSpace(text.Data)))
        {
            var paragraph = document.CreateElement("p");
            body.InsertBefore(paragraph, run[0]);
            foreach (var node in run)
            {
                paragraph.AppendChild(node);
            }
        }

        run.Clear();
    }

    private static void DemoteHeadings(IDocument document, IElement body)
    {
        // QuerySelectorAll searches all depths, so nested h1 elements are demoted too, not just
        // top-level ones.
        foreach (var heading in body.QuerySelectorAll("h1").ToList())
        {
            var replacement = document.CreateElement("h2");
            foreach (var attribute in heading.Attributes)
            {
                replacement.SetAttribute(attribute.Name, attribute.Value);
            }

            // Children are moved, not copied, so inline markup and links inside the heading keep
            // their identity.
            foreach (var child in heading.ChildNodes.ToList())
            {
                replacement.AppendChild(child);
            }

            var parent = heading.Parent;
            if (parent is null)
            {
                heading.Remove();
                continue;
            }

            parent.InsertBefore(replacement, heading);
            heading.Remove();
        }
    }

    private static bool HasDuplicateCoverImage(string html, string? heroImageUrl)
    {
        if (string.IsNullOrEmpty(heroImageUrl))
        {
            return false;
        }

        foreach (Match match in BlgGuardrails.ImgSrcPattern().Matches(html))
        {
            // The comparison ignores case to match the evaluation in BlgGuardrails, so the fixer
            // repairs exactly what Evaluate blocks.
            if (string.Equals(match.Groups[1].Value, heroImageUrl, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private static void RemoveDuplicateCover(IElement body, string heroImageUrl)
    {
        foreach (var image in body.QuerySelectorAll("img").ToList())
        {
            var src = image.GetAttribute("src");
            if (src is null || !string.Equals(src, heroImageUrl, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // The whole figure or picture wrapper goes, so no caption or source elements are left
            // behind without their image.
            RemoveElementAndEmptyAncestors(image.Closest("figure") ?? image.Closest("picture") ?? image);
        }
    }

    /// <summary>
    /// Removes every leaf block that carries a fabricated claim, or only its claim-bearing
    /// sentences where that leaves the block claim-free.
    /// </summary>
    private static List<string> StripFabricatedClaims(IElement body)
    {
        var applied = new List<string>();

        // The leaf list is built before anything is removed; a block detached through an
        // ancestor's removal is skipped in StripBlockOfFabricatedClaims.
        foreach (var block in LeafBlockElements(body).ToList())
        {
            StripBlockOfFabricatedClaims(block, applied);
        }

        return applied.Distinct(StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// Every block-level element that contains no block-level children.
    /// </summary>
    private static IEnumerable<IElement> LeafBlockElements(IElement root)
    {
        // The names are lowercased to build a CSS selector, for example "p,li,blockquote,...,h6".
        var tags = string.Join(",", s_blockTagNames.Select(tag => tag.ToLowerInvariant()));

        return root.QuerySelectorAll(tags).Where(element =>
            !element.Children.Any(child => s_blockTagNames.Contains(child.TagName)));
    }

    private static void StripBlockOfFabricatedClaims(IElement block, List<string> applied)
    {
        // The block can already be detached from the body.
        if (block.Parent is null)
        {
            return;
        }

        // The scan reads InnerHtml through NormalizeProse, so inline tags between a figure and its
        // verb cannot hide the claim.
        var claims = BlgGuardrails.MatchFabricatedClaims(BlgGuardrails.NormalizeProse(block.InnerHtml));
        if (claims.Count == 0)
        {
            return;
        }

        // Sentence-level stripping works only on blocks without child elements, because setting
        // TextContent would wipe any inline markup.
        if (block.Children.Length == 0 && TryStripSentences(block, applied))
        {
            return;
        }

        foreach (var (code, _) in claims)
        {
            applied.Add(code);
        }

        RemoveElementAndEmptyAncestors(block);
    }

    /// <summary>
    /// Drops only the claim-bearing sentences from <paramref name="block"/> and keeps the rest.
    ///
    /// A mixed paragraph — one verified sentence, one fabricated figure — would otherwise lose
    /// draft text for no reason. The survivors must be claim-free, or the whole block is
    /// removed instead.
    /// </summary>
    private static bool TryStripSentences(IElement block, List<string> applied)
    {
        // The split works on TextContent, so sentences keep no markup; boundaries are '.', '!' or
        // '?' followed by whitespace.
        var sentences = SentenceSplitter().Split(block.TextContent.Trim());
        var kept = new List<string>();
        var removedCodes = new List<string>();

        foreach (var raw in sentences)
        {
            var sentence = raw.Trim();
            if (sentence.Length == 0)
            {
                continue;
            }

            var sentenceClaims = BlgGuardrails.MatchFabricatedClaims(BlgGuardrails.NormalizeProse(sentence));
            if (sentenceClaims.Count > 0)
            {
                removedCodes.AddRange(sentenceClaims.Select(claim => claim.Code));
            }
            else
            {
                kept.Add(sentence);
            }
        }

        if (removedCodes.Count == 0)
        {
            return false;
        }

        // Survivors are rejoined with single spaces, so the original spacing between sentences is
        // not kept.
        var survivor = string.Join(" ", kept);
        if (survivor.Length > 0 && BlgGuardrails.MatchFabricatedClaims(BlgGuardrails.NormalizeProse(survivor)).Count > 0)
        {
            // The joined survivors still match a claim, so a sentence-level cut would leave the
            // block failing. Remove it whole instead.
            return false;
        }

        applied.AddRange(removedCodes);

        // Every sentence carried a claim, so the block goes entirely, together with any containers
        // that become empty.
        if (survivor.Length == 0)
        {
            RemoveElementAndEmptyAncestors(block);
        }
        else
        {
            // The setter writes text through AngleSharp, so no HTML reaches the string and the
            // survivor cannot inject markup of its own.
            block.TextContent = survivor;
        }

        return true;
    }

    private static void RemoveElementAndEmptyAncestors(IElement element)
    {
        var parent = element.Parent;
        element.Remove();

        // The climb stops at body, so the root wrapper is never removed even when the whole
        // fragment empties.
        while (parent is IElement ancestor && !string.Equals(ancestor.TagName, "BODY", StringComparison.OrdinalIgnoreCase))
        {
            // Figures, lists and table cells only earn their place as containers of content.
            if (ancestor.Children.Length > 0 || !string.IsNullOrWhiteSpace(ancestor.TextContent))
            {
                break;
            }

            var next = ancestor.Parent;
            ancestor.Remove();
            parent = next;
        }
    }

    /// <summary>
    /// Parser for the fragment round-trip.
    /// </summary>
    private static readonly HtmlParser s_parser = new();

    /// <summary>Block-level elements the fabricated-claim scan treats as paragraph candidates.</summary>
    private static readonly HashSet<string> s_blockTagNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "P", "LI", "BLOCKQUOTE", "DD", "DT", "TD", "TH", "FIGCAPTION", "DIV",
        "H2", "H3", "H4", "H5", "H6",
    };

    /// <summary>Inline elements that stay in the same paragraph as the loose text around them.</summary>
    private static readonly HashSet<string> s_inlineTagNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "A", "ABBR", "B", "BR", "CITE", "CODE", "EM", "I", "MARK", "Q", "S", "SMALL", "SPAN",
        "STRONG", "SUB", "SUP", "TIME", "U",
    };

    /// <summary>Sentence boundaries for the claim-keeping strip.</summary>
    [GeneratedRegex(@"(?<=[.!?])\s+", RegexOptions.CultureInvariant)]
    private static partial Regex SentenceSplitter();
}
