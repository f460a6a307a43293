namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;ReportResource&gt;.</summary>
public class ReportResource { }
