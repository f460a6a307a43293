namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;WritersResource&gt;.</summary>
public class WritersResource { }
