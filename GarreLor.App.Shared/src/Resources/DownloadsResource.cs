namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;DownloadsResource&gt;.</summary>
public class DownloadsResource { }
