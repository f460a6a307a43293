using GarreLor.Domain.Entities;

namespace GarreLor.Shared.Onboarding;

/// <summary>
/// One step of the guided product tour. The anchor is the stable
/// <c>data-testid</c> attribute on the page control the step points at.
/// </summary>
public sealed record TourStep(
    string AnchorTestId,
    string TitleKey,
    string BodyKey,
    TourPlacement Placement = TourPlacement.Auto,
    bool Required = false,
    bool HighContrast = false);
