namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AudioVersionSwitcherResource&gt;.</summary>
public class AudioVersionSwitcherResource { }
