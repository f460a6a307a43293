namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;ProfileResource&gt;.</summary>
public class ProfileResource { }
