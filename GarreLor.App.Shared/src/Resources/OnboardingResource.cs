namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;OnboardingResource&gt;.</summary>
public class OnboardingResource { }
