namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AppsResource&gt;.</summary>
public class AppsResource { }
