namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;StoriesResource&gt;.</summary>
public class StoriesResource { }
