namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AdPrivacyResource&gt;.</summary>
public class AdPrivacyResource { }
