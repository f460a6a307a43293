/*
 * Holds a measured anchor box plus optional viewport size, defaulting to zero.
 */
namespace GarreLor.App.Shared.Components.Onboarding;

public sealed record AnchorRect(
    double X,
    double Y,
    double Width,
    double Height,
    double ViewportWidth = 0,
    double ViewportHeight = 0);
