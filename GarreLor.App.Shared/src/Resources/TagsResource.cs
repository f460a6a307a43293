namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;TagsResource&gt;.</summary>
public class TagsResource { }
