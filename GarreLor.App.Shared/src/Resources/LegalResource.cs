namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;LegalResource&gt;.</summary>
public class LegalResource { }
