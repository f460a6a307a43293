namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;WriterTermsResource&gt;.</summary>
public class WriterTermsResource { }
