namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;DeveloperResource&gt;.</summary>
public class DeveloperResource { }
