namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;SocialResource&gt;.</summary>
public sealed class SocialResource { }
