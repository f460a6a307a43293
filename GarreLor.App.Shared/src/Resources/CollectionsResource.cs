namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;CollectionsResource&gt;.</summary>
public class CollectionsResource { }
