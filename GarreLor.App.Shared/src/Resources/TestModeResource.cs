namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;TestModeResource&gt;.</summary>
public class TestModeResource { }
