namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;PartnersResource&gt;.</summary>
public class PartnersResource { }
