namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;TeamResource&gt;.</summary>
public class TeamResource { }
