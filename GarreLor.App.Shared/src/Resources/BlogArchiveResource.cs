namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;BlogArchiveResource&gt;.</summary>
public class BlogArchiveResource { }
