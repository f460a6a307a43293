namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;EditorialStandardsResource&gt;.</summary>
public class EditorialStandardsResource { }
