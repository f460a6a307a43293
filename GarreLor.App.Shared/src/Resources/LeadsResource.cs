namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;LeadsResource&gt;.</summary>
public class LeadsResource { }
