namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;HomeResource&gt;.</summary>
public class HomeResource { }
