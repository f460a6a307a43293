namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AboutResource&gt;.</summary>
public class AboutResource { }
