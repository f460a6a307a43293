namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AiGuidelinesResource&gt;.</summary>
public class AiGuidelinesResource { }
