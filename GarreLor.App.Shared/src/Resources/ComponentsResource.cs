namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;ComponentsResource&gt;.</summary>
public class ComponentsResource { }
