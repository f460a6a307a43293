namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;TesterResource&gt;.</summary>
public class TesterResource { }
