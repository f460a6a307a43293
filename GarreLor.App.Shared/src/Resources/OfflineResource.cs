namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;OfflineResource&gt;.</summary>
public class OfflineResource { }
