/*
 * Tests the blog guardrails, the blog body auto-fixer, the override parsers and the writing-prompt
 * guardrails. Blog cases pass an HTML body, a title, an FAQ JSON-LD string and a hero image URL,
 * then check the finding codes and severities that come back. Fixer cases check the rewritten
 * HTML, the title and the ordered list of applied fixes.
 */
using GarreLor.Domain.BabyLoveGrowth;
using GarreLor.Domain.WritingPrompts;

namespace GarreLor.Tests.Domain;

public class ContentGuardrailTests
{
    private const string Clean = "<p>Write <a href=\"/stories\">your story</a> tonight.</p>";

    [Theory]
    [InlineData("<p>You can earn 3.000 € a month.</p>", "earnings_figure")]
    [InlineData("<p>Join thousands of writers today.</p>", "scale_claim")]
    [InlineData("<h1>Title</h1><p>Text</p>", "h1_in_body")]
    [InlineData("<p>&lt;p&gt;escaped&lt;/p&gt;</p>", "escaped_html")]
    [InlineData("<p>EN: Hello</p>", "language_prefix")]
    [InlineData("<img src=\"https://cdn/hero.png\">", "duplicate_cover")]
    public void Blog_guardrails_block_fabricated_claims_and_broken_structure(string html, string code)
    {
        // FAQ schema is supplied here, so its warning does not interfere. The hero URL differs
        // from the duplicate_cover image only in host case, so that row also pins a
        // case-insensitive host match.
        var findings = BlgGuardrails.Evaluate(html, "Title", "{}", "https://CDN/hero.png");
        Assert.Contains(findings, f => f.Code == code && f.Severity == GuardrailSeverity.Blocking);
    }

    [Fact]
    public void Blog_guardrails_only_warn_on_a_clean_body_without_faq_schema()
    {
        var findings = BlgGuardrails.Evaluate(Clean, "Title", faqJsonLd: null, heroImageUrl: null);
        Assert.Equal(["missing_faq_schema"], findings.Select(f => f.Code));
        Assert.Equal(GuardrailSeverity.Warning, findings[0].Severity);
    }

    [Fact]
    public void Auto_fixer_decodes_escapes_demotes_h1_and_drops_the_language_prefix()
    {
        // Decoding runs first, which exposes the h1 so it can be demoted to h2 with its attribute
        // kept; then the "EN: " title prefix is stripped. The fixes are reported in that order.
        var result = BlgBodyAutoFixer.Fix("&lt;h1 class=\"x\"&gt;Hi&lt;/h1&gt;", "EN: Title", heroImageUrl: null);

        Assert.Equal("<h2 class=\"x\">Hi</h2>", result.ContentHtml);
        Assert.Equal("Title", result.Title);
        Assert.Equal(["escaped_html", "h1_in_body", "language_prefix"], result.AppliedFixes);
        Assert.False(BlgBodyAutoFixer.Fix(Clean, "Title", null).Changed);
    }

    [Fact]
    public void Auto_fixer_strips_a_claim_in_loose_text_split_by_inline_markup()
    {
        // The claim is loose text split by a strong element, yet the whole sentence is removed and
        // the preceding paragraph stays.
        var result = BlgBodyAutoFixer.Fix("<p>Write tonight.</p>Join <strong>thousands</strong> of writers today.", "Title", null);

        Assert.Equal("<p>Write tonight.</p>", result.ContentHtml);
        Assert.Equal(["scale_claim"], result.AppliedFixes);
    }

    [Fact]
    public void Overrides_parse_leniently_and_flags_suppress_only_enabled_codes()
    {
        // Invalid JSON and a JSON null both give an empty list instead of throwing.
        Assert.Empty(BlgGuardrailOverrides.Parse("not json"));
        Assert.Empty(BlgGuardrailOverrides.Parse("null"));
        Assert.Equal(["h1_in_body"], BlgGuardrailOverrides.OverriddenCodes(
            "[{\"code\":\"h1_in_body\",\"actor\":\"a\",\"atUtc\":\"2025-01-01T00:00:00Z\",\"reason\":\"r\"}]"));

        // The predicate answers for flag keys, and only the scale_claim key returns true. An
        // unknown code resolves to no key, and the out value is empty.
        Assert.Equal(["scale_claim"], BlgGuardrailOverrideFlags.SuppressedCodes(k => k == "blg-override-scale-claim"));
        Assert.False(BlgGuardrailOverrideFlags.TryResolveFlagKey("unknown", out var key));
        Assert.Equal(string.Empty, key);
    }

    [Theory]
    [InlineData("Write your own Star Wars ending", null, "<p>x</p>", "ip_solicitation")]
    [InlineData("A prompt", "This is the story that you would love to write", "<p>x</p>", "mixed_language")]
    [InlineData("A prompt", null, "<p><em>x</p>", "html_structure")]
    [InlineData("A prompt", null, "<p>x</p><script>y</script>", "html_structure")]
    public void Prompt_guardrails_block_unsafe_copy(string title, string? titleDe, string body, string code)
    {
        // The fourth argument is null. Both html_structure rows yield the same code, one from an
        // unclosed em and one from a script element.
        var findings = PromptGuardrails.Evaluate(title, titleDe, "Blurb", null, body);
        Assert.Contains(findings, f => f.Code == code);
        Assert.True(PromptGuardrails.HasBlocking(findings));
    }

    [Fact]
    public void Prompt_guardrails_pass_clean_bilingual_copy() =>
        Assert.Empty(PromptGuardrails.Evaluate(
            "A door in the fog", "Eine Tür im Nebel, die nur du öffnen kannst", "Blurb", null, "<p>Go <em>now</em>.</p>"));
}
