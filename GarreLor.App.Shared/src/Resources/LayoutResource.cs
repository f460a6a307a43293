namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;LayoutResource&gt;.</summary>
public class LayoutResource { }
