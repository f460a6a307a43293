/*
 * Renders a tour step as a modal dialog: an SVG scrim dimming the page except for a hole around
 * the anchor, a ring tracing that hole, and a TourCard placed beside it. ComputeShape turns the
 * anchor rectangle into the spotlight geometry and is also called by TourCard, so the hole, the
 * ring and the card's clearance agree. Step data and callbacks pass straight through to the card,
 * Escape invokes OnSkip, and after rendering focus moves into the card once per step number.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.Shared.Onboarding;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Components.Onboarding;

public class TourOverlay : ComponentBase
{
    private const double Pad = 10d;

    /// <summary>
    /// A padded box with a width-to-height ratio between 0.6 and 1.7 and a longer side of at most
    /// 240px is drawn as a circle instead of a rounded rectangle.
    /// </summary>
    private const double NearSquareRatioMin = 0.6d;
    private const double NearSquareRatioMax = 1.7d;
    private const double CompactLongerSideMax = 240d;

    /// <summary>
    /// Half-size of the outer scrim rectangle, large enough to cover any viewport around the hole.
    /// </summary>
    private const double OuterExtent = 1e6d;

    /// <summary>
    /// Unique per instance, so the dialog's aria-labelledby and the card's title id pair up even
    /// with more than one overlay on the page.
    /// </summary>
    private readonly string _titleId = $"tour-card-title-{Guid.NewGuid():N}";

    private TourCard? _card;

    /// <summary>
    /// Last step whose render moved focus; null until the first focus, so re-renders for the same
    /// step leave the user's focus alone.
    /// </summary>
    private int? _focusedStepNumber;

    [Parameter][EditorRequired] public AnchorRect Rect { get; set; } = null!;
    [Parameter][EditorRequired] public TourStep Step { get; set; } = null!;
    [Parameter] public int StepNumber { get; set; }
    [Parameter] public int StepCount { get; set; }
    [Parameter] public EventCallback OnNext { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }
    [Parameter] public EventCallback OnSkip { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tour-overlay");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", "true");
        builder.AddAttribute(4, "aria-labelledby", _titleId);
        builder.AddAttribute(5, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        builder.AddAttribute(6, "data-testid", "tour-overlay");

        builder.OpenElement(7, "svg");
        builder.AddAttribute(8, "class", "tour-overlay__scrim");
        builder.AddAttribute(9, "aria-hidden", "true");
        builder.AddAttribute(10, "focusable", "false");
        builder.OpenElement(11, "path");
        builder.AddAttribute(12, "fill-rule", "evenodd");
        builder.AddAttribute(13, "class", "tour-overlay__dim");
        builder.AddAttribute(14, "d", DimPathData);
        builder.AddAttribute(15, "data-shape-x", Fmt(Shape.X));
        builder.AddAttribute(16, "data-shape-y", Fmt(Shape.Y));
        builder.AddAttribute(17, "data-shape-width", Fmt(Shape.Width));
        builder.AddAttribute(18, "data-shape-height", Fmt(Shape.Height));
        builder.AddAttribute(19, "data-shape-radius", Fmt(Shape.Radius));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(20, "svg");
        builder.AddAttribute(21, "class", "tour-overlay__ring-layer");
        builder.AddAttribute(22, "aria-hidden", "true");
        builder.AddAttribute(23, "focusable", "false");
        builder.OpenElement(24, "rect");
        builder.AddAttribute(25, "x", Fmt(Shape.X));
        builder.AddAttribute(26, "y", Fmt(Shape.Y));
        builder.AddAttribute(27, "width", Fmt(Shape.Width));
        builder.AddAttribute(28, "height", Fmt(Shape.Height));
        builder.AddAttribute(29, "rx", Fmt(Shape.Radius));
        builder.AddAttribute(30, "ry", Fmt(Shape.Radius));
        builder.AddAttribute(31, "class", "tour-overlay__ring");
        builder.AddAttribute(32, "fill", "none");
        builder.AddAttribute(33, "pointer-events", "none");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<TourCard>(34);
        builder.AddComponentParameter(35, nameof(TourCard.TitleElementId), _titleId);
        builder.AddComponentParameter(36, nameof(TourCard.Step), Step);
        builder.AddComponentParameter(37, nameof(TourCard.StepNumber), StepNumber);
        builder.AddComponentParameter(38, nameof(TourCard.StepCount), StepCount);
        builder.AddComponentParameter(39, nameof(TourCard.Rect), Rect);
        builder.AddComponentParameter(40, nameof(TourCard.OnNext), OnNext);
        builder.AddComponentParameter(41, nameof(TourCard.OnBack), OnBack);
        builder.AddComponentParameter(42, nameof(TourCard.OnSkip), OnSkip);
        builder.AddComponentReferenceCapture(43, value => _card = (TourCard)value);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private SpotlightShape Shape => ComputeShape(Rect, Pad);

    private string DimPathData => $"{OuterRectSubpath()} {RoundedRectSubpath(Shape.X, Shape.Y, Shape.Width, Shape.Height, Shape.Radius)}";

    private static string OuterRectSubpath() => $"M{Fmt(-OuterExtent)},{Fmt(-OuterExtent)} " +
                                                $"H{Fmt(OuterExtent)} V{Fmt(OuterExtent)} H{Fmt(-OuterExtent)} Z";

    /// <summary>
    /// The contour runs from (x+radius, y) along the top, arcs to (x+width, y+radius), goes down,
    /// arcs to (x+width-radius, y+height), goes left, arcs to (x, y+height-radius), goes up and
    /// arcs back; with the radius at half a side the straight runs have zero length.
    /// </summary>
    private static string RoundedRectSubpath(double x, double y, double width, double height, double radius)
    {
        var r = Fmt(radius);
        var rightEdge = Fmt(x);
        var topEdge = Fmt(y);
        var leftEdge = Fmt(x + width);
        var bottomEdge = Fmt(y + height);
        var topLeftCorner = Fmt(x + radius);
        var topRightCorner = Fmt(y + radius);
        var bottomRightCorner = Fmt(x + width - radius);
        var bottomLeftCorner = Fmt(y + height - radius);

        // Clockwise rounded contour; drawn with OuterRectSubpath() in one
        // evenodd <path>, it cuts a hole through the scrim.
        return $"M{topLeftCorner},{topEdge} " +
               $"H{bottomRightCorner} A{r},{r} 0 0,1 {leftEdge},{topRightCorner} " +
               $"V{bottomLeftCorner} A{r},{r} 0 0,1 {bottomRightCorner},{bottomEdge} " +
               $"H{topLeftCorner} A{r},{r} 0 0,1 {rightEdge},{bottomLeftCorner} " +
               $"V{topRightCorner} A{r},{r} 0 0,1 {topLeftCorner},{topEdge} Z";
    }

    /// <summary>
    /// Escape does the same as the Skip button; other keys are ignored.
    /// </summary>
    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            await OnSkip.InvokeAsync();
        }
    }

    /// <summary>
    /// Focus moves after rendering because the card's element references are captured during
    /// render; the step number is recorded before the await so a render during it does not focus
    /// again.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_card is null || _focusedStepNumber == StepNumber)
        {
            return;
        }

        _focusedStepNumber = StepNumber;
        await _card.FocusCardAsync();
    }

    /// <summary>
    /// Same invariant two-decimal format as TourCard, so SVG numbers parse under any locale.
    /// </summary>
    private static string Fmt(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Grows the anchor by pad on every side. Near-square compact boxes become a circle whose
    /// diameter is the padded diagonal, so the corners stay inside: a 40x40 anchor with pad 10
    /// gives 60x60, ratio 1, diameter about 84.85 and radius about 42.43, centered on the anchor.
    /// Other boxes keep the padded size with a radius of half the shorter side, fully rounding the
    /// short ends; a 300x20 anchor gives 320x40 and radius 20. A padded height of zero or less
    /// gives an infinite ratio, which is never near square.
    /// </summary>
    internal static SpotlightShape ComputeShape(AnchorRect rect, double pad)
    {
        var shapeX = rect.X - pad;
        var shapeY = rect.Y - pad;
        var shapeWidth = rect.Width + (pad * 2d);
        var shapeHeight = rect.Height + (pad * 2d);

        var shorterSide = Math.Min(shapeWidth, shapeHeight);
        var nearSquareRatio = shapeHeight <= 0 ? double.PositiveInfinity : shapeWidth / shapeHeight;
        var longerSide = Math.Max(shapeWidth, shapeHeight);

        var isNearSquare = nearSquareRatio >= NearSquareRatioMin && nearSquareRatio <= NearSquareRatioMax;
        if (isNearSquare && longerSide <= CompactLongerSideMax)
        {
            var centerX = rect.X + (rect.Width / 2d);
            var centerY = rect.Y + (rect.Height / 2d);
            var diagonal = Math.Sqrt((shapeWidth * shapeWidth) + (shapeHeight * shapeHeight));
            var halfDiagonal = diagonal / 2d;

            return new SpotlightShape(
                X: centerX - halfDiagonal,
                Y: centerY - halfDiagonal,
                Width: diagonal,
                Height: diagonal,
                Radius: halfDiagonal);
        }

        return new SpotlightShape(
            X: shapeX,
            Y: shapeY,
            Width: shapeWidth,
            Height: shapeHeight,
            Radius: shorterSide / 2d);
    }

    /// <summary>
    /// X and Y are the top-left corner; for the circle Width equals Height and Radius is half of
    /// it.
    /// </summary>
    internal readonly record struct SpotlightShape(double X, double Y, double Width, double Height, double Radius);
}
