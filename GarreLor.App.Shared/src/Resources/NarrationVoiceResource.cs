namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;NarrationVoiceResource&gt;.</summary>
public class NarrationVoiceResource { }
