namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AdminCollectionsResource&gt;.</summary>
public class AdminCollectionsResource { }
