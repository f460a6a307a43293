namespace GarreLor.Shared.Onboarding;

/// <summary>
/// Where a coach-mark's bubble is pinned against its target. One path maps this onto both MudBlazor's
/// <c>Popover.AnchorOrigin</c> and <c>Popover.TransformOrigin</c> (in each app, which sees MudBlazor).
/// <see cref="Auto"/> lets <c>MudPopoverProvider</c> flip the bubble on its own, leaving
/// viewport-flipping to the popover itself.
/// </summary>
public enum TourPlacement
{
    /// <summary>
    /// Auto is the first member and so the default value, leaving placement to the popover.
    /// </summary>
    Auto,
    Above,
    Below,
    Start,
    End,
}
