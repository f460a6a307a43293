using System.Text.RegularExpressions;

namespace GarreLor.Domain.BabyLoveGrowth;

public static partial class BlgGuardrails
{
  /// <summary>
  /// Characters examined before and after a testimonial-shaped quote for context — as a role
  /// attributed afterwards ("…" - the narrator).
  /// </summary>
  private const int DialogueContextWindow = 60;

  /// <summary>
  /// Stems such as "earn" and "verdien" also match inflected forms like "earned" and "verdient",
  /// because no word boundary follows them.
  /// </summary>
  private const string EarningsVerbs = @"(verdien|earn|einkommen|income|umsatz|payout)";
  /// <summary>
  /// The reverse form, figure before verb, leaves out "umsatz" and "payout", so "500 € payout" does
  /// not match through this branch.
  /// </summary>
  private const string EarningsVerbsReverse = @"(verdien|earn|einkommen|income)";
  /// <summary>
  /// The gap stops at a sentence end and spans at most 60 characters, so a verb and a figure in
  /// separate sentences never pair up.
  /// </summary>
  private const string Gap = @"[^.!?]{0,60}?";
  // A bare "dollars" (US Dollars) must carry a count, like every other figure form: as an
  // earnings unit it only occurs as "N dollars", and allowing it on its own flagged ordinary
  // advice about other topics ("a few dollars a month") as an earnings figure.
  private const string Currency = @"(?:€|\$|(?:EUR(?:OS?)?|USD|US[\s\-]?Dollars?|Dollars?)\b)";
  private const string Quantity = @"(?:\d[\d.,]*|\b[a-zäöüß]*(?:hundert|tausend|millionen?|milliarden?)\b|\b(?:\w+[\s\-])?(?:hundred|thousand|million|billion)s?\b)";
  /// <summary>
  /// A figure needs a quantity next to a currency in either order, for example "€ 3.000" or "2,000
  /// USD".
  /// </summary>
  private const string Amount = $"(?:{Quantity}\\s*{Currency}|{Currency}\\s*{Quantity})";

  /// <summary>Thresholds, scale numbers, prices and currency figures.</summary>
  [GeneratedRegex($@"{EarningsVerbs}{Gap}(?:{Amount})|(?:{Amount}){Gap}{EarningsVerbsReverse}", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
  private static partial Regex EarningsPattern();

  /// <summary>Quoted statements attributed to a capitalised name: "..." — Name</summary>
  [GeneratedRegex(@"[""„“»][^""„“”«»]{10,}[""“”«][\s]*[—–-][\s]*[A-ZÄÖÜ][\wäöüß]+", RegexOptions.CultureInvariant)]
  private static partial Regex TestimonialPattern();

  /// <summary>A role usage phrase adjacent to a quote counts as story attribution, not a testimonial.</summary>
  [GeneratedRegex(@"\b(heldin|held|figur|protagonist|erzähler|erzählerin|character|narrator)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
  private static partial Regex StoryRoleAttributionPattern();

  /// <summary>Vague volume claims about readers or writers.</summary>
  [GeneratedRegex(@"\b(tausende?|hunderte?|millionen|thousands|hundreds|millions|über\s+\d[\d.,]*|over\s+\d[\d.,]*|\d{1,3}[.,]\d{3}\+?)\s+(von\s+|of\s+)?(autor|leser|nutzer|user|writer|reader|geschichten|stories|downloads|abonnent|subscriber)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
  private static partial Regex ScaleClaimPattern();

  /// <summary>A visible language label, such as "DE:" or "EN:".</summary>
  [GeneratedRegex(@"(^|[\s>])(DE|EN|German|English)\s*:", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
  internal static partial Regex LanguagePrefixPattern();

  /// <summary>
  /// Markup that is still entity-escaped in the stored body. The column holds HTML as a string,
  /// so a body may legitimately contain entities; only escaped element tags and double-escaped
  /// less-than signs count as the defect.
  /// </summary>
  [GeneratedRegex(@"&lt;\s*/?\s*(p|h[1-6]|div|ul|li|strong|em|a|img|script)\b|&amp;lt;", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
  internal static partial Regex EscapedHtmlPattern();

  [GeneratedRegex(@"<h1[\s>]", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
  internal static partial Regex H1Pattern();

  [GeneratedRegex(@"<img[^>]+src\s*=\s*[""']([^""']+)[""']", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
  internal static partial Regex ImgSrcPattern();

  [GeneratedRegex(@"<a[^>]+href\s*=\s*[""']/(stories|write)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
  private static partial Regex InternalLinkPattern();

  /// <summary>
  /// Removes remaining inline markup so the fabricated-claim scan reads prose. A model-drawn
  /// body marks figures up inline, and a <c>&lt;strong&gt;</c> between a figure and its earning
  /// verb defeats every adjacency scan — strip the tags before scanning.
  /// </summary>
  [GeneratedRegex(@"<[^>]*>", RegexOptions.CultureInvariant)]
  private static partial Regex InlineTagPattern();

  /// <summary>Evaluates an article body against the output guardrails. Pure: no IO, no side effects.</summary>
  public static IReadOnlyList<GuardrailFinding> Evaluate(string? contentHtml, string? title, string? faqJsonLd, string? heroImageUrl)
  {
    var html = contentHtml ?? string.Empty;
    var findings = new List<GuardrailFinding>();

    void Block(string code, string detail) => findings.Add(new GuardrailFinding(code, GuardrailSeverity.Blocking, detail));
    void Warn(string code, string detail) => findings.Add(new GuardrailFinding(code, GuardrailSeverity.Warning, detail));

    // The title is joined after a ". " so the Gap cannot pair a verb at the end of the body with a
    // figure in the title.
    var haystack = NormalizeProse(html) + ". " + NormalizeProse(title ?? string.Empty);

    foreach (var (code, match) in MatchFabricatedClaims(haystack))
    {
      Block(code, DescribeFabricatedClaim(code, match));
    }

    // The prefix check runs on the normalized text, so a label right after a stripped tag is
    // caught through the inserted space.
    var prefix = LanguagePrefixPattern().Match(haystack);
    if (prefix.Success)
    {
      Block("language_prefix", $"Language prefix present: \"{Excerpt(prefix.Value)}\". One language per article.");
    }

    // These structure checks use the raw html, since NormalizeProse would erase the tags they look
    // for.
    if (EscapedHtmlPattern().IsMatch(html))
    {
      Block("escaped_html", "Body contains HTML-escaped markup; tags would render as visible text.");
    }

    if (H1Pattern().IsMatch(html))
    {
      Block("h1_in_body", "Body contains an <h1>; the blog renders the title itself, so this duplicates it.");
    }

    foreach (Match image in ImgSrcPattern().Matches(html))
    {
      var src = image.Groups[1].Value;
      if (!string.IsNullOrEmpty(heroImageUrl) && string.Equals(src, heroImageUrl, StringComparison.OrdinalIgnoreCase))
      {
        // A repeated hero image blocks once for each img that matches.
        Block("duplicate_cover", "Body repeats the hero image; the blog renders the cover itself.");
      }
      else if (src.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
        || src.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
        || src.StartsWith("//", StringComparison.Ordinal))
      {
        Warn("external_image", $"External image URL in body: \"{Excerpt(src)}\". Rehosted into our own media library at publish.");
      }
    }

    if (string.IsNullOrWhiteSpace(faqJsonLd))
    {
      Warn("missing_faq_schema", "No FAQPage schema. This is the strongest signal for being cited by AI search.");
    }

    if (!InternalLinkPattern().IsMatch(html))
    {
      Warn("no_internal_link", "No in-body link to /stories or /write. The CTA block adds one, but a natural link converts better.");
    }

    return findings;
  }

  /// <summary>
  /// Fabricated-claim scans over normalized prose, in finding order: earnings figure,
  /// invented testimonial, scale claim. Pure, so the fixer strips exactly what the scans flag.
  /// </summary>
  internal static IReadOnlyList<(string Code, Match Match)> MatchFabricatedClaims(string normalizedProse)
  {
    var claims = new List<(string Code, Match Match)>();

    // Only the first match of each pattern is reported, so one finding per claim type, however
    // many occur.
    var earnings = EarningsPattern().Match(normalizedProse);
    if (earnings.Success)
    {
      claims.Add(("earnings_figure", earnings));
    }

    var testimonial = TestimonialPattern().Match(normalizedProse);
    // A testimonial-shaped match that is attributed to a story role produces no claim, and later
    // matches of the pattern are not tried.
    if (testimonial.Success && !IsAttributedToStoryRole(normalizedProse, testimonial))
    {
      // An adjacent role word means story attribution ("… - the narrator"), not a fabricated
      // cited quote.
      claims.Add(("invented_testimonial", testimonial));
    }

    var scale = ScaleClaimPattern().Match(normalizedProse);
    if (scale.Success)
    {
      claims.Add(("scale_claim", scale));
    }

    return claims;
  }

  private static string DescribeFabricatedClaim(string code, Match match) => code switch
  {
    "earnings_figure" => $"Earnings figure near an earning verb: \"{Excerpt(match.Value)}\".",
    "invented_testimonial" => $"Quoted statement attributed to a named person: \"{Excerpt(match.Value)}\".",
    "scale_claim" => $"Unverifiable scale claim: \"{Excerpt(match.Value)}\".",
    _ => throw new ArgumentOutOfRangeException(nameof(code), code, "Not a fabricated-claim code."),
  };

  /// <summary>
  /// Tags become spaces, not empty strings, so words on either side of a tag stay apart.
  /// </summary>
  internal static string NormalizeProse(string value) => InlineTagPattern()
    .Replace(value, " ")
    .Replace("&nbsp;", " ", StringComparison.OrdinalIgnoreCase)
    .Replace("&#160;", " ", StringComparison.OrdinalIgnoreCase)
    .Replace('\u00A0', ' ');

  /// <summary>
  /// True when a role word (heldin, Figur, protagonist…) sits near the testimonial-shaped
  /// quote, within a fixed width around the match.
  /// </summary>
  private static bool IsAttributedToStoryRole(string haystack, Match testimonialMatch)
  {
    // The window is clamped to the string bounds, so a quote near either end cannot index out of
    // range.
    var start = Math.Max(0, testimonialMatch.Index - DialogueContextWindow);
    var end = Math.Min(haystack.Length, testimonialMatch.Index + testimonialMatch.Length + DialogueContextWindow);
    return StoryRoleAttributionPattern().IsMatch(haystack[start..end]);
  }

  /// <summary>
  /// Values longer than 80 characters are cut to 80 and end with an ellipsis; shorter ones are only
  /// trimmed.
  /// </summary>
  private static string Excerpt(string value) => value.Length <= 80 ? value.Trim() : $"{value[..80].Trim()}…";
}
