namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;PseudonymsResource&gt;.</summary>
public class PseudonymsResource { }
