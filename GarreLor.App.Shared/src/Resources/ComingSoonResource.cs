namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;ComingSoonResource&gt;.</summary>
public class ComingSoonResource { }
