namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;TourResource&gt;.</summary>
public class TourResource { }
