namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;PublishersResource&gt;.</summary>
public class PublishersResource { }
