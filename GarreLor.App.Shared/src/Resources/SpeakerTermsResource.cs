namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;SpeakerTermsResource&gt;.</summary>
public class SpeakerTermsResource { }
