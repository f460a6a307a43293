namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;TrophiesResource&gt;.</summary>
public class TrophiesResource { }
