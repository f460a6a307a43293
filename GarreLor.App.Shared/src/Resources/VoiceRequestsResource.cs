namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;VoiceRequestsResource&gt;.</summary>
public sealed class VoiceRequestsResource { }
