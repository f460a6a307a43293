namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AuthResource&gt;.</summary>
public class AuthResource { }
