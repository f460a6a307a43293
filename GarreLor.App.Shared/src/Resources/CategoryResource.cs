namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;CategoryResource&gt;.</summary>
public class CategoryResource { }
