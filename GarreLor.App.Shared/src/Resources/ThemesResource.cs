namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;ThemesResource&gt;.</summary>
public sealed class ThemesResource { }
