namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;SecurityResource&gt;.</summary>
public class SecurityResource { }
