namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;ShortLinksResource&gt;.</summary>
public class ShortLinksResource { }
