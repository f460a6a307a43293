namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;WriterPrivacyResource&gt;.</summary>
public class WriterPrivacyResource { }
