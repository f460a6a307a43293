namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;SharedVoiceReviewResource&gt;.</summary>
public sealed class SharedVoiceReviewResource { }
