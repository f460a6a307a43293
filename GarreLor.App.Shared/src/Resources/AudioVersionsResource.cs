namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AudioVersionsResource&gt;.</summary>
public class AudioVersionsResource { }
