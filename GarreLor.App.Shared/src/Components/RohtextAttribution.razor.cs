/*
 * Renders an attribution box for a story only when its import source matches the expected source
 * string, ignoring case, and it has a non-empty source URL; otherwise it renders nothing. The box
 * holds fixed German markup, an optional sentence about the author's death year, a link to the
 * source page with a shortened label, and a mail link whose subject carries the story title.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Public-domain attribution card for stories imported from rohtext.org.
/// No @inject, no JS interop, no localization (the German copy is fixed).
/// </summary>
public class RohtextAttribution : ComponentBase
{
    [Parameter, EditorRequired]
    public StoryDetailDto Story { get; set; } = null!;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Also guards against a null Story, even though the parameter is marked required.
        if (Story is null
            || !string.Equals(Story.ImportSource, "rohtext.org", StringComparison.OrdinalIgnoreCase)
            || string.IsNullOrEmpty(Story.ImportSourceStoryUrl))
        {
            return;
        }

        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "rohtext-attribution");
        builder.AddAttribute(2, "role", "complementary");
        builder.AddAttribute(3, "aria-labelledby", "rohtext-attribution-heading");

        builder.AddMarkupContent(4,
            "<h3 id=\"rohtext-attribution-heading\" class=\"rohtext-attribution__heading\">" +
            "<span class=\"rohtext-attribution__icon\" aria-hidden=\"true\">📖</span> Über diesen Text</h3>");

        builder.OpenElement(5, "p");
        builder.AddAttribute(6, "class", "rohtext-attribution__body");
        builder.AddMarkupContent(7,
            "Dieser gemeinfreie Text wurde von " +
            "<a href=\"https://rohtext.org/\" target=\"_blank\" rel=\"noopener noreferrer\">rohtext.org</a> " +
            "bezogen und ist Teil unseres Klassiker-Katalogs. ");
        // The author sentence appears only when both a non-empty name and a death year are
        // present. If either is missing, the whole sentence is dropped.
        var author = Story.AuthorName;
        if (!string.IsNullOrEmpty(author) && Story.AuthorDeathYear is int deathYear)
        {
            // Author text goes through AddContent and is therefore HTML-encoded, unlike the fixed
            // markup strings around it.
            builder.AddContent(8, author);
            builder.AddContent(9, " starb ");
            builder.AddContent(10, deathYear);
            builder.AddContent(11, "; der Text ist in Deutschland, Österreich und der Schweiz seit ");
            // Prints the death year plus 71; for example, a death year of 1910 shows 1981.
            builder.AddContent(12, deathYear + 71);
            builder.AddContent(13, " gemeinfrei.");
        }
        builder.CloseElement();

        builder.OpenElement(14, "ul");
        builder.AddAttribute(15, "class", "rohtext-attribution__links");

        builder.OpenElement(16, "li");
        builder.AddMarkupContent(17, "<span class=\"rohtext-attribution__arrow\" aria-hidden=\"true\">→</span> Original-Quelle: ");
        builder.OpenElement(18, "a");
        builder.AddAttribute(19, "href", Story.ImportSourceStoryUrl);
        builder.AddAttribute(20, "target", "_blank");
        builder.AddAttribute(21, "rel", "noopener noreferrer");
        builder.AddContent(22, DisplayUrl(Story.ImportSourceStoryUrl));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "li");
        builder.AddMarkupContent(24, "<span class=\"rohtext-attribution__arrow\" aria-hidden=\"true\">→</span> Fehler im Text? ");
        builder.OpenElement(25, "a");
        builder.AddAttribute(26, "href", MailtoLink(Story.Title));
        builder.AddContent(27, "kontakt@rohtext.org");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// URLs up to 48 characters are shown whole. Longer ones are cut to their first 45 characters
    /// plus an ellipsis, so a 60-character URL is shown as 46 characters.
    /// </summary>
    private static string DisplayUrl(string url) =>
        url.Length <= 48 ? url : url[..45] + "…";

    /// <summary>
    /// The title is escaped together with its prefix, so spaces, ampersands or question marks in it
    /// cannot break the query string.
    /// </summary>
    private static string MailtoLink(string title) =>
        "mailto:kontakt@rohtext.org?subject=" +
        System.Uri.EscapeDataString("Textfehler: " + title);
}
