namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;Auth0OrphansResource&gt;.</summary>
public sealed class Auth0OrphansResource { }
