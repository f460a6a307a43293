namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;VersionUpdateResource&gt;.</summary>
public class VersionUpdateResource { }
