namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;BlgArticlesResource&gt;.</summary>
public sealed class BlgArticlesResource { }
