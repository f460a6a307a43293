namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;StoriesHubResource&gt;.</summary>
public class StoriesHubResource { }
