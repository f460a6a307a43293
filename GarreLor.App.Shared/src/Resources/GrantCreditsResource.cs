namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;GrantCreditsResource&gt;.</summary>
public class GrantCreditsResource { }
