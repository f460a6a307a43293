namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;WebsitePrivacyResource&gt;.</summary>
public class WebsitePrivacyResource { }
