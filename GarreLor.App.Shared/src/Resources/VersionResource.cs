namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;VersionResource&gt;.</summary>
public class VersionResource { }
