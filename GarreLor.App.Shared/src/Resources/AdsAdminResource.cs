namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AdsAdminResource&gt;.</summary>
public sealed class AdsAdminResource { }
