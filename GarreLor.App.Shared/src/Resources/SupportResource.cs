namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;SupportResource&gt;.</summary>
public class SupportResource { }
