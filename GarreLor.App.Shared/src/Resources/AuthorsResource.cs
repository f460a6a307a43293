namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AuthorsResource&gt;.</summary>
public class AuthorsResource { }
