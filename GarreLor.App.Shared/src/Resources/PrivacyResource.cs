namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;PrivacyResource&gt;.</summary>
public class PrivacyResource { }
