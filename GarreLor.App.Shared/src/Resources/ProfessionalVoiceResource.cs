namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;ProfessionalVoiceResource&gt;.</summary>
public class ProfessionalVoiceResource { }
