namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;SearchIndexResource&gt;.</summary>
public sealed class SearchIndexResource { }
