namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;ForSpeakersResource&gt;.</summary>
public class ForSpeakersResource { }
