namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;GeneralResource&gt;.</summary>
public class GeneralResource { }
