namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;SpeakersResource&gt;.</summary>
public class SpeakersResource { }
