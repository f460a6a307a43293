namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;HomeRailsResource&gt;.</summary>
public class HomeRailsResource { }
