/*
 * Renders a story summary card as an article element: a cover area with an image or placeholder
 * and optional overlay badges, then a body with a title link, an optional author, the category, a
 * StarRating child and a chapter count. BuildRenderTree builds the output by hand from the
 * parameters. Computed properties derive the story link, the responsive image source set, the
 * new-release flag and the age badge text. Visible and accessible text comes from two injected
 * localizers, and an injected feature flag also gates the age badge. Every element carries the
 * same scope attribute so that component-scoped styles match it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.Media;

namespace GarreLor.App.Shared.Components;

public class StoryCard : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element and written into the placeholder markup by
    /// hand, so any new element, including raw markup, must carry it for the component's scoped
    /// styles to apply.
    /// </summary>
    private const string CssScope = "b-jzkrkavyux";

    [Inject] private IFeatureFlags Flags { get; set; } = default!;

    [Parameter, EditorRequired] public int Id { get; set; }
    [Parameter] public string? Slug { get; set; }
    [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;
    [Parameter, EditorRequired] public string AuthorName { get; set; } = string.Empty;
    /// <summary>
    /// When this is null or empty, the author is shown as plain text instead of a link to the
    /// author page.
    /// </summary>
    [Parameter] public string? AuthorSlug { get; set; } = string.Empty;
    [Parameter, EditorRequired] public string CoverUrl { get; set; } = string.Empty;
    [Parameter, EditorRequired] public string Category { get; set; } = string.Empty;
    [Parameter] public double Rating { get; set; }
    [Parameter] public int ReviewCount { get; set; }
    [Parameter] public int ChapterCount { get; set; }
    [Parameter] public DateTime? PublishedDate { get; set; }
    [Parameter] public bool HasAudio   { get; set; }
    [Parameter] public bool IsSerialized  { get; set; }
    [Parameter] public bool IsAiGenerated { get; set; }
    [Parameter] public int?  ReadingProgressPercent { get; set; }
    [Parameter] public bool  IsReadingComplete      { get; set; }
    [Parameter] public int?   MinAge { get; set; }
    /// <summary>
    /// True when PublishedDate lies at most 7 days before the current UTC time. A story published 3
    /// days ago gives 3 ≤ 7 and shows the badge, one published 8 days ago does not, and a future
    /// date gives a negative span and also counts as new.
    /// </summary>
    private bool     IsNew => PublishedDate.HasValue && (DateTime.UtcNow - PublishedDate.Value.ToUniversalTime()).TotalDays <= 7d;

    /// <summary>
    /// The known ages 0, 6, 12, 16 and 18 each get their own label, and null gives no badge. Any
    /// other value falls back to the 18 label, so MinAge 14 shows the 18 rating.
    /// </summary>
    private string? AgeBadgeLabel => MinAge switch
    {
        0  => LStories["Publish_AgeRating_0"].Value,
        6  => LStories["Publish_AgeRating_6"].Value,
        12 => LStories["Publish_AgeRating_12"].Value,
        16 => LStories["Publish_AgeRating_16"].Value,
        18 => LStories["Publish_AgeRating_18"].Value,
        null => null,
        _    => LStories["Publish_AgeRating_18"].Value,
    };

    /// <summary>
    /// AgeDeMetaLabel.IsAdult is consulted only when MinAge has a value. The result only adds the
    /// is-adult class to the age badge.
    /// </summary>
    private bool     IsAdultRated => MinAge is not null && AgeDeMetaLabel.IsAdult(MinAge);
    /// <summary>
    /// A blank or whitespace slug falls back to the numeric id, so Id 42 with no slug links to
    /// /stories/42, while slug "my-tale" links to /stories/my-tale.
    /// </summary>
    private string   StoryHref    => string.IsNullOrWhiteSpace(Slug) ? $"/stories/{Id}" : $"/stories/{Slug}";
    private string?  CoverSrcSet
    {
        get
        {
            var candidates = CoverVariants.SrcSetCandidates(CoverUrl);
            if (candidates.Count == 0) return null;
            // Each candidate pairs a URL with a pixel width and becomes "resolvedUrl 640w", joined
            // by commas. No candidates gives null, and Blazor then omits the srcset attribute.
            return string.Join(", ", candidates.Select(c => $"{MediaUrlResolver.Resolve(c.Item1)} {c.Item2}w"));
        }
    }
    [Inject] private IStringLocalizer<StoriesResource>    LStories { get; set; } = default!;
    [Inject] private IStringLocalizer<ComponentsResource> L        { get; set; } = default!;

    /// <summary>
    /// The sequence numbers are fixed per call site, and Blazor's diffing matches frames by them
    /// across renders. Each number must stay unique and tied to its own call, so new calls need
    /// fresh numbers rather than reused ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "article");
        builder.AddAttribute(1, "class", "story-card story-card--v2");
        builder.AddAttribute(2, CssScope);

        // Cover area with its overlay badges
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "story-card__cover-wrap");
        builder.AddAttribute(5, CssScope);

        if (!string.IsNullOrEmpty(CoverUrl))
        {
            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "class", "story-card__cover");
            // The src uses the card-width variant of the cover, while srcset lets the browser
            // choose among the other sizes.
            builder.AddAttribute(8, "src", MediaUrlResolver.Resolve(CoverVariants.WithCardWidth(CoverUrl)));
            builder.AddAttribute(9, "srcset", CoverSrcSet);
            builder.AddAttribute(10, "sizes", "auto");
            builder.AddAttribute(11, "alt", L["Component_CoverAlt", Title].Value);
            // Fixed width and height let the browser reserve the card's cover space before the
            // lazily loaded image arrives.
            builder.AddAttribute(12, "width", "220");
            builder.AddAttribute(13, "height", "310");
            builder.AddAttribute(14, "loading", "lazy");
            builder.AddAttribute(15, CssScope);
            builder.CloseElement();
        }
        else
        {
            // Raw markup bypasses AddAttribute, so the scope attribute is interpolated into the
            // HTML string directly.
            builder.AddMarkupContent(16,
                $"<div class=\"story-card__cover story-card__cover--placeholder\" aria-hidden=\"true\" {CssScope}></div>");
        }

        // A finished story shows only the finished badge and never the percentage. A null, zero or
        // negative percent shows no progress badge at all.
        if (IsReadingComplete)
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "story-card__progress-badge story-card__progress-badge--finished");
            builder.AddAttribute(19, "aria-label", L["Component_ReadingFinishedAriaLabel"].Value);
            builder.AddAttribute(20, CssScope);
            builder.AddContent(21, L["Component_ReadingFinished"].Value);
            builder.CloseElement();
        }
        else if (ReadingProgressPercent is int percent && percent > 0)
        {
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "story-card__progress-badge story-card__progress-badge--in-progress");
            builder.AddAttribute(24, "aria-label", L["Component_ReadingProgressAriaLabel", percent].Value);
            builder.AddAttribute(25, CssScope);
            // The number and the percent sign are separate text frames, so 45 renders as "45%".
            builder.AddContent(26, percent);
            builder.AddContent(27, "%");
            builder.CloseElement();
        }

        if (IsNew)
        {
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "story-card__badge story-card__badge--new");
            builder.AddAttribute(30, "aria-label", L["Component_NewReleaseAriaLabel"].Value);
            builder.AddAttribute(31, CssScope);
            builder.AddContent(32, L["Component_NewBadge"].Value);
            builder.CloseElement();
        }

        if (HasAudio)
        {
            var audioLabel = L["Components_HasAudioBadge"].Value;
            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "class", "story-card__badge story-card__audio-badge");
            builder.AddAttribute(35, "aria-label", audioLabel);
            builder.AddAttribute(36, "title", audioLabel);
            builder.AddAttribute(37, CssScope);
            builder.AddContent(38, "🎧");
            builder.CloseElement();
        }

        if (IsSerialized)
        {
            var serialLabel = L["Component_SerialBadgeAriaLabel"].Value;
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "story-card__badge story-card__badge--serial");
            builder.AddAttribute(41, "data-testid", "story-card-serial-badge");
            builder.AddAttribute(42, "aria-label", serialLabel);
            builder.AddAttribute(43, "title", serialLabel);
            builder.AddAttribute(44, CssScope);
            builder.AddContent(45, L["Component_SerialBadge"].Value);
            builder.CloseElement();
        }

        if (IsAiGenerated)
        {
            var aiLabel = L["Component_AiGeneratedBadgeAriaLabel"].Value;
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "story-card__badge story-card__ai-badge");
            builder.AddAttribute(48, "data-testid", "story-card-ai-badge");
            builder.AddAttribute(49, "aria-label", aiLabel);
            builder.AddAttribute(50, "title", aiLabel);
            builder.AddAttribute(51, CssScope);
            builder.AddContent(52, L["Component_AiGeneratedBadge"].Value);
            builder.CloseElement();
        }

        // Shown only when the feature flag is on and MinAge produced a label.
        if (Flags.StoryCardAgeBadgeEnabled && AgeBadgeLabel is { } ageLabel)
        {
            builder.OpenElement(53, "span");
            // When the story is not adult rated, the class string ends with a trailing space,
            // which is harmless in a class list.
            builder.AddAttribute(54, "class", "story-card__badge story-card__age-badge " + (IsAdultRated ? "is-adult" : ""));
            builder.AddAttribute(55, "data-testid", "story-age-badge");
            builder.AddAttribute(56, "title", ageLabel);
            builder.AddAttribute(57, CssScope);
            builder.AddContent(58, ageLabel);
            builder.CloseElement();
        }

        // Closes the cover-wrap div, so all badges above sit inside the cover area.
        builder.CloseElement();

        // Text body: title, author and meta line
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "story-card__body");
        builder.AddAttribute(62, CssScope);

        builder.OpenElement(63, "a");
        builder.AddAttribute(64, "class", "story-card__link");
        builder.AddAttribute(65, "href", StoryHref);
        builder.AddAttribute(66, CssScope);
        builder.OpenElement(67, "span");
        builder.AddAttribute(68, "class", "story-card__title");
        builder.AddAttribute(69, CssScope);
        builder.AddContent(70, Title);
        builder.CloseElement();
        builder.CloseElement();

        // An empty AuthorName renders nothing for the author, whatever the slug holds.
        if (!string.IsNullOrEmpty(AuthorName))
        {
            if (!string.IsNullOrEmpty(AuthorSlug))
            {
                builder.OpenElement(71, "a");
                builder.AddAttribute(72, "class", "story-card__author story-card__author-link");
                builder.AddAttribute(73, "href", "/authors/" + AuthorSlug);
                builder.AddAttribute(74, CssScope);
                builder.AddContent(75, AuthorName);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(76, "span");
                builder.AddAttribute(77, "class", "story-card__author");
                builder.AddAttribute(78, CssScope);
                builder.AddContent(79, AuthorName);
                builder.CloseElement();
            }
        }

        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "story-card__meta");
        builder.AddAttribute(82, CssScope);

        builder.OpenElement(83, "p");
        builder.AddAttribute(84, "class", "story-card__category");
        builder.AddAttribute(85, CssScope);
        builder.AddContent(86, Category);
        builder.CloseElement();

        builder.OpenElement(88, "div");
        builder.AddAttribute(89, "class", "story-card__rating");
        builder.AddAttribute(90, CssScope);
        // The rating display is delegated to the StarRating child component, which receives only
        // Rating and ReviewCount.
        builder.OpenComponent<StarRating>(91);
        builder.AddComponentParameter(92, "Rating", Rating);
        builder.AddComponentParameter(93, "ReviewCount", ReviewCount);
        builder.CloseComponent();
        builder.CloseElement();

        // The localized string takes ChapterCount as its format argument and serves as both the
        // visible text and the aria-label.
        var chaptersLabel = L["Component_ChaptersCount", ChapterCount].Value;
        builder.OpenElement(95, "span");
        builder.AddAttribute(96, "class", "story-card__chapter-badge");
        builder.AddAttribute(97, "aria-label", chaptersLabel);
        builder.AddAttribute(98, CssScope);
        builder.AddContent(99, chaptersLabel);
        builder.CloseElement();

        // These three closes end the meta div, the body div and the article, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
