namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;FollowResource&gt;.</summary>
public class FollowResource { }
