/*
 * Renders the floating card of an onboarding tour step and works out where it sits beside a
 * highlighted anchor rectangle. ResolvePlacement picks a side, overriding the step's request when
 * the anchor is low on screen or lacks room, and PositionStyle turns that side into clamped CSS
 * custom properties. Spotlight geometry comes from TourOverlay.ComputeShape, so clearance is
 * measured against the same hole the overlay draws. The buttons only raise the parent's Next, Back
 * and Skip callbacks.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.Onboarding;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Components.Onboarding;

public class TourCard : ComponentBase
{
    /// <summary>
    /// The card's real size is not measured; placement math assumes this box for both the clamp
    /// limits and the room checks.
    /// </summary>
    private const double AssumedWidth = 360d;

    private const double AssumedHeight = 160d;

    private const double Gap = 12d;

    private const double SpotlightPad = 10d;

    /// <summary>
    /// Used when the anchor reports a viewport height of zero or less.
    /// </summary>
    private const double FallbackViewportHeight = 800d;

    /// <summary>
    /// An anchor centered at or below this share of the viewport height always gets the card above
    /// it; for an 800px viewport that is 533.33px.
    /// </summary>
    private const double BottomThirdFraction = 2d / 3d;

    /// <summary>
    /// Focus targets for the sentinels; the Back button, and so _backRef, exists only after step 1.
    /// </summary>
    private ElementReference _backRef;
    private ElementReference _skipRef;
    private ElementReference _nextRef;

    [Parameter][EditorRequired] public AnchorRect Rect { get; set; } = null!;
    [Parameter][EditorRequired] public TourStep Step { get; set; } = null!;
    [Parameter] public int StepNumber { get; set; }
    [Parameter] public int StepCount { get; set; }
    [Parameter] public EventCallback OnNext { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }
    [Parameter] public EventCallback OnSkip { get; set; }
    [Parameter] public string TitleElementId { get; set; } = "tour-card-title";

    [Inject] private IStringLocalizer<TourResource> L { get; set; } = null!;

    /// <summary>
    /// At step 5 of 5, or any number past the count, the primary button reads Done instead of Next.
    /// </summary>
    private bool IsLastStep => StepNumber >= StepCount;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CardCssClass);
        builder.AddAttribute(2, "style", PositionStyle);
        builder.AddAttribute(3, "data-testid", "tour-card");

        // Shift+Tab from the first button lands on this leading sentinel, which sends focus to
        // Next; the trailing sentinel sends Tab from Next back to the first button, so focus wraps
        // inside the card.
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "tour-card__sentinel");
        builder.AddAttribute(6, "tabindex", "0");
        builder.AddAttribute(7, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, FocusLastAsync));
        builder.CloseElement();

        builder.OpenElement(8, "h2");
        builder.AddAttribute(9, "class", "tour-card__title");
        builder.AddAttribute(10, "id", TitleElementId);
        builder.AddContent(11, L[Step.TitleKey].Value);
        builder.CloseElement();

        builder.OpenElement(12, "p");
        builder.AddAttribute(13, "class", "tour-card__body");
        builder.AddContent(14, L[Step.BodyKey].Value);
        builder.CloseElement();

        builder.OpenElement(15, "p");
        builder.AddAttribute(16, "class", "tour-card__progress");
        builder.AddAttribute(17, "aria-live", "polite");
        builder.AddContent(18, L["Tour_StepProgress", StepNumber, StepCount].Value);
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "tour-card__actions");

        // Fixed sequence numbers inside the branch let Blazor's diff add or drop Back without
        // disturbing the later buttons.
        if (StepNumber > 1)
        {
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "os-btn os-btn-outline tour-card__back");
            builder.AddAttribute(24, "data-testid", "tour-back");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackAsync));
            builder.AddElementReferenceCapture(26, value => _backRef = value);
            builder.AddContent(27, L["Tour_Back"].Value);
            builder.CloseElement();
        }

        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "type", "button");
        builder.AddAttribute(30, "class", "os-btn os-btn-ghost tour-card__skip");
        builder.AddAttribute(31, "data-testid", "tour-skip");
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSkipAsync));
        builder.AddAttribute(33, "aria-label", L["Tour_CloseLabel"].Value);
        builder.AddElementReferenceCapture(34, value => _skipRef = value);
        builder.AddContent(35, L["Tour_Skip"].Value);
        builder.CloseElement();

        builder.OpenElement(36, "button");
        builder.AddAttribute(37, "type", "button");
        builder.AddAttribute(38, "class", "os-btn os-btn-primary tour-card__next");
        builder.AddAttribute(39, "data-testid", "tour-next");
        builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleNextAsync));
        builder.AddElementReferenceCapture(41, value => _nextRef = value);
        builder.AddContent(42, IsLastStep ? L["Tour_Done"].Value : L["Tour_Next"].Value);
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(43, "span");
        builder.AddAttribute(44, "class", "tour-card__sentinel");
        builder.AddAttribute(45, "tabindex", "0");
        builder.AddAttribute(46, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, FocusFirstAsync));
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// TourOverlay calls this after a new step renders.
    /// </summary>
    public async Task FocusCardAsync() => await FocusFirstAsync();

    /// <summary>
    /// Uses the same StepNumber test as the render, so it targets whichever of Back or Skip is
    /// drawn first.
    /// </summary>
    private async Task FocusFirstAsync()
    {
        if (StepNumber > 1)
        {
            await _backRef.FocusAsync();
            return;
        }

        await _skipRef.FocusAsync();
    }

    private async Task FocusLastAsync() => await _nextRef.FocusAsync();

    private async Task HandleNextAsync() => await OnNext.InvokeAsync();

    private async Task HandleBackAsync() => await OnBack.InvokeAsync();

    private async Task HandleSkipAsync() => await OnSkip.InvokeAsync();

    /// <summary>
    /// Keeps the assumed box 8px inside the viewport: Clamp("-40px", "100vw", 360) gives clamp(8px,
    /// -40px, calc(100vw - 360px - 8px)), which resolves to 8px.
    /// </summary>
    private static string Clamp(string rawValueExpression, string axisExtent, double assumedBoxSize) =>
        $"clamp(8px, {rawValueExpression}, calc({axisExtent} - {Fmt(assumedBoxSize)}px - 8px))";

    private double EffectiveViewportHeight =>
        Rect.ViewportHeight > 0 ? Rect.ViewportHeight : FallbackViewportHeight;

    private double AnchorCenterY => Rect.Y + (Rect.Height / 2d);

    private bool AnchorInBottomThird =>
        AnchorCenterY >= EffectiveViewportHeight * BottomThirdFraction;

    /// <summary>
    /// Every bottom-third anchor qualifies, since ResolvePlacement returns Above for those first
    /// and their center is already past half the height.
    /// </summary>
    internal bool IsDockedTop =>
        ResolvePlacement() == TourPlacement.Above && AnchorCenterY >= EffectiveViewportHeight / 2d;

    private string CardCssClass => IsDockedTop ? "tour-card tour-card--docked-top" : "tour-card";

    private TourOverlay.SpotlightShape Shape => TourOverlay.ComputeShape(Rect, SpotlightPad);

    /// <summary>
    /// Above sets --tour-bottom measured up from the viewport bottom, leaving Gap between the card
    /// and the spotlight top. Above and Below center the card on the anchor horizontally: X 100 and
    /// width 80 give 140 - 180 = -40px, clamped to 8px.
    /// </summary>
    private string PositionStyle
    {
        get
        {
            var shape = Shape;

            var centerLeft = Clamp($"{Fmt(Rect.X + (Rect.Width / 2d) - AssumedWidth / 2d)}px", "100vw", AssumedWidth);
            var bottomAnchored = Clamp($"calc({Fmt(shape.Y + shape.Height)}px + {Fmt(Gap)}px)", "100vh", AssumedHeight);
            var topAnchored = Clamp($"calc(100vh - {Fmt(shape.Y)}px + {Fmt(Gap)}px)", "100vh", AssumedHeight);
            var rightAnchored = Clamp($"calc(100vw - {Fmt(shape.X)}px + {Fmt(Gap)}px)", "100vw", AssumedWidth);
            var centerTop = Clamp($"{Fmt(Rect.Y + (Rect.Height / 2d) - AssumedHeight / 2d)}px", "100vh", AssumedHeight);
            var leftAnchored = Clamp($"calc({Fmt(shape.X + shape.Width)}px + {Fmt(Gap)}px)", "100vw", AssumedWidth);

            var placement = ResolvePlacement();
            return placement switch
            {
                TourPlacement.Above => $"--tour-bottom: {topAnchored}; --tour-left: {centerLeft};",
                TourPlacement.Below => $"--tour-top: {bottomAnchored}; --tour-left: {centerLeft};",
                TourPlacement.Start => $"--tour-right: {rightAnchored}; --tour-top: {centerTop};",
                TourPlacement.End => $"--tour-left: {leftAnchored}; --tour-top: {centerTop};",
                var other => throw new ArgumentOutOfRangeException(nameof(other), other, "Unresolved tour placement."),
            };
        }
    }

    /// <summary>
    /// The bottom-third rule beats even an explicit step placement. For Auto the larger vertical
    /// gap wins, ties going Below: an 800px viewport with an anchor at Y 100, height 50 leaves 100
    /// above and 650 below, so Below.
    /// </summary>
    private TourPlacement ResolvePlacement()
    {
        if (AnchorInBottomThird)
        {
            return TourPlacement.Above;
        }

        if (Step.Placement != TourPlacement.Auto)
        {
            return WithRoomToClearTheSpotlight(Step.Placement);
        }

        double spaceAbove = Rect.Y;
        double spaceBelow = EffectiveViewportHeight - (Rect.Y + Rect.Height);
        var preferred = spaceBelow >= spaceAbove ? TourPlacement.Below : TourPlacement.Above;

        return WithRoomToClearTheSpotlight(preferred);
    }

    /// <summary>
    /// Keeps the request if it has room, flips only when the opposite side has room, and otherwise
    /// keeps it and lets the CSS clamp hold the card on screen; values without an opposite come
    /// back unchanged.
    /// </summary>
    private TourPlacement WithRoomToClearTheSpotlight(TourPlacement placement)
    {
        var oppositeOfCurrent = placement switch
        {
            TourPlacement.Above => TourPlacement.Below,
            TourPlacement.Below => TourPlacement.Above,
            TourPlacement.End => TourPlacement.Start,
            TourPlacement.Start => TourPlacement.End,
            _ => placement,
        };
        var oppositeOfCurrentPlacement = oppositeOfCurrent;

        if (oppositeOfCurrentPlacement == placement || HasRoomToClearTheSpotlight(placement))
        {
            return placement;
        }

        return HasRoomToClearTheSpotlight(oppositeOfCurrentPlacement) ? oppositeOfCurrentPlacement : placement;
    }

    /// <summary>
    /// The gap from spotlight edge to viewport edge, less Gap, must fit the assumed box plus the
    /// 8px clamp margin: for Below, viewport 800 and spotlight bottom 600 give 188 &gt;= 168. An
    /// unknown viewport width counts as room for End.
    /// </summary>
    private bool HasRoomToClearTheSpotlight(TourPlacement placement)
    {
        var shape = Shape;

        return placement switch
        {
            TourPlacement.Below => EffectiveViewportHeight - (shape.Y + shape.Height) - Gap >= AssumedHeight + 8d,
            TourPlacement.Above => shape.Y - Gap >= AssumedHeight + 8d,
            TourPlacement.Start => shape.X - Gap >= AssumedWidth + 8d,
            TourPlacement.End => Rect.ViewportWidth <= 0 || Rect.ViewportWidth - (shape.X + shape.Width) - Gap >= AssumedWidth + 8d,
            _ => true,
        };
    }

    /// <summary>
    /// Invariant culture keeps a dot decimal separator in CSS under any locale; at most two
    /// decimals are kept, so 2 gives "2" and 1.5 gives "1.5".
    /// </summary>
    private static string Fmt(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
}
