using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// 5-star rating display and optional interactive input.
/// Uses half-star precision via an SVG gradient and displays the review count next to the stars.
/// The static display uses pure CSS/SVG instead of JS interop.
/// </summary>
public class StarRating : ComponentBase
{
    private const string ScopeId = "b-9qvsvvym28";

    private const string StarPoints = "12,2 15.09,8.26 22,9.27 17,14.14 18.18,21.02 12,17.77 5.82,21.02 7,14.14 2,9.27 8.91,8.26";

    [Parameter] public double Rating { get; set; }

    /// <summary>
    /// Total number of reviews/ratings submitted. When > 0, renders the secondary
    /// count text next to the stars as "(N)" with a tooltip explaining its meaning.
    /// Used as a quantified social-proof signal alongside the average <see cref="Rating"/>.
    /// </summary>
    [Parameter] public int ReviewCount { get; set; }

    /// <summary>
    /// When true, renders interactive buttons for star selection instead of a static display.
    /// </summary>
    [Parameter] public bool IsInteractive { get; set; }

    /// <summary>
    /// Invoked when <see cref="IsInteractive"/> is true and the user selects a star rating (1-5).
    /// </summary>
    [Parameter] public EventCallback<double> OnRatingChanged { get; set; }

    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    /// <summary>
    /// Tooltip attribute for the count text, populated only when <see cref="ReviewCount"/> is positive.
    /// Empty when there are no reviews so the default browser-native tooltip does not appear.
    /// </summary>
    private Dictionary<string, object> TooltipAttrs
    {
        get
        {
            if (ReviewCount <= 0)
            {
                // Passing an empty dictionary to AddMultipleAttributes adds no attributes, so no
                // title attribute is emitted.
                return new Dictionary<string, object>();
            }

            return new Dictionary<string, object>
            {
                ["title"] = L["Component_RatingCountTooltip", ReviewCount].Value
            };
        }
    }

    /// <summary>
    /// CSS custom properties for the static (non-interactive) rating display, enabling clip-path fill levels.
    /// The fill is clamped to the [0, 5] range so out-of-bounds ratings never produce silly CSS values.
    /// </summary>
    private string StaticFillStyle
    {
        get
        {
            // Negative ratings become 0 and ratings above 5 become 5, so intPart is always 0–5 and
            // fracPart is always in [0, 1).
            var clamped = Math.Clamp(Rating, 0.0, 5.0);
            var intPart = (int)Math.Floor(clamped);
            var fracPart = clamped - intPart;

            // Invariant formatting keeps a '.' decimal separator that CSS can parse in any
            // culture. Example: 3.72 gives "--sr-int:3;--sr-frac:0.72", and 7 clamps to
            // "--sr-int:5;--sr-frac:0".
            return FormattableString.Invariant($"--sr-int:{intPart};--sr-frac:{fracPart:0.###}");
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var ratingText = Rating.ToString("F1");
        // The aria-label carries the full spoken text because the visible count span is
        // aria-hidden. That keeps screen readers from reading the count twice.
        var ariaLabel = ReviewCount > 0
            ? L["Component_RatingLabel", ratingText, ReviewCount].Value
            : L["Component_RatingLabelNoReviews", ratingText].Value;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "star-rating");
        builder.AddAttribute(2, "role", IsInteractive ? "radiogroup" : "img");
        builder.AddAttribute(3, "aria-label", ariaLabel);
        builder.AddMultipleAttributes(4, TooltipAttrs);
        // A render tree built by hand does not get the CSS isolation attribute automatically.
        // Every element and markup string carries ScopeId so scoped styles still match.
        builder.AddAttribute(5, ScopeId);

        if (IsInteractive)
        {
            // Sequence numbers 6–13 repeat on each pass. Blazor diffs the repeated buttons by
            // position, so these numbers must stay constant and must not be computed.
            for (var i = 1; i <= 5; i++)
            {
                // A for-loop variable is shared across iterations. Without this copy, every click
                // handler would see the final value 6.
                var index = i;

                builder.OpenElement(6, "button");
                builder.AddAttribute(7, "type", "button");
                builder.AddAttribute(8, "class", "star-rating__star star-rating__star--interactive");
                builder.AddAttribute(9, "aria-label", L["Component_RateStarLabel", index].Value);
                // Math.Round defaults to round-half-to-even. With a rating of 2.5, stars 1–2 are
                // pressed; with 3.5, stars 1–4 are pressed.
                builder.AddAttribute(10, "aria-pressed", index <= Math.Round(Rating) ? "true" : "false");
                builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleStarClick(index)));
                builder.AddAttribute(12, ScopeId);
                builder.AddContent(13, RenderStar(GetFill(index)));
                builder.CloseElement();
            }
        }
        else
        {
            // The static track is aria-hidden. Its meaning comes from the outer element's role
            // "img" and its aria-label.
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "star-rating__track");
            builder.AddAttribute(16, "style", StaticFillStyle);
            builder.AddAttribute(17, "aria-hidden", "true");
            builder.AddAttribute(18, ScopeId);
            builder.AddMarkupContent(19, $"<span class=\"star-rating__fill\" {ScopeId}></span>");
            builder.CloseElement();
        }

        if (ReviewCount > 0)
        {
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "star-rating__count");
            builder.AddAttribute(22, "aria-hidden", "true");
            builder.AddAttribute(23, ScopeId);
            builder.AddContent(24, "(");
            builder.AddContent(25, ReviewCount);
            builder.AddContent(26, ")");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Returns the CSS fill class for a star at the given 1-based index,
    /// based on how much of that star is covered by the current rating.
    /// For example, rating = 2.5: star 1 -> "full", star 2 -> "full", star 3 -> "half", stars 4-5 -> "empty".
    /// </summary>
    private string GetFill(int starIndex)
    {
        // The value is the part of the rating that falls on this star. With a rating of 2.4, star
        // 3 gets 0.4, which is below 0.5, so it renders empty.
        var value = Rating - (starIndex - 1);

        if (value >= 1.0)
            return "full";

        if (value >= 0.5)
            return "half";

        return "empty";
    }

    /// <summary>
    /// Returns the SVG markup for a single star based on its fill state.
    /// Three variants: full, half, and empty - using an SVG linearGradient for the half-star case.
    /// </summary>
    private RenderFragment RenderStar(string fill) => fill switch
    {
        "full" => builder => builder.AddMarkupContent(27, SolidStarMarkup("var(--os-star-filled)")),
        "half" => RenderHalfStar,
        _ => builder => builder.AddMarkupContent(52, SolidStarMarkup("var(--os-star-empty)"))
    };

    private static string SolidStarMarkup(string color) =>
        $"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" class=\"star-icon\" aria-hidden=\"true\" {ScopeId}>" +
        $"<polygon points=\"{StarPoints}\" fill=\"{color}\" stroke=\"{color}\" stroke-width=\"1\" stroke-linejoin=\"round\" {ScopeId}></polygon></svg>";

    private void RenderHalfStar(RenderTreeBuilder builder)
    {
        // Only one star can be "half" for a given rating, because just one index has a remainder
        // in [0.5, 1). So a single gradient id per component instance is enough. Hashing the
        // instance keeps two widgets on the same page from sharing one id.
        var gradientId = "half-grad-" + GetHashCode().ToString();

        builder.OpenElement(28, "svg");
        builder.AddAttribute(29, "xmlns", "http://www.w3.org/2000/svg");
        builder.AddAttribute(30, "viewBox", "0 0 24 24");
        builder.AddAttribute(31, "class", "star-icon");
        builder.AddAttribute(32, "aria-hidden", "true");
        builder.AddAttribute(33, ScopeId);

        builder.OpenElement(34, "defs");
        builder.AddAttribute(35, ScopeId);
        builder.OpenElement(36, "linearGradient");
        builder.AddAttribute(37, "id", gradientId);
        builder.AddAttribute(38, "x1", "0");
        builder.AddAttribute(39, "x2", "1");
        builder.AddAttribute(40, "y1", "0");
        builder.AddAttribute(41, "y2", "0");
        builder.AddAttribute(42, ScopeId);
        // Both stops sit at the same 50% offset, so the colour changes at a hard edge instead of
        // blending.
        builder.AddMarkupContent(43,
            $"<stop offset=\"50%\" stop-color=\"var(--os-star-filled)\" {ScopeId}></stop>" +
            $"<stop offset=\"50%\" stop-color=\"var(--os-star-empty)\" {ScopeId}></stop>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(45, "polygon");
        builder.AddAttribute(46, "points", StarPoints);
        builder.AddAttribute(47, "fill", "url(#" + gradientId + ")");
        builder.AddAttribute(48, "stroke", "var(--os-star-filled)");
        builder.AddAttribute(49, "stroke-width", "1");
        builder.AddAttribute(50, "stroke-linejoin", "round");
        builder.AddAttribute(51, ScopeId);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Invokes the rating change callback with the selected star count.
    /// </summary>
    private async Task HandleStarClick(int starIndex)
    {
        // IsInteractive is checked again at click time because the parameter may have changed
        // after the buttons were rendered. The int star index, 1–5, is passed as a double.
        if (IsInteractive)
        {
            await OnRatingChanged.InvokeAsync(starIndex);
        }
    }
}
