namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;SharedNarrationResource&gt;.</summary>
public class SharedNarrationResource { }
