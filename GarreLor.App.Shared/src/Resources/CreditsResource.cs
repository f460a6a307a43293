namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;CreditsResource&gt;.</summary>
public class CreditsResource { }
