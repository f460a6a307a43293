namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;CompanyResource&gt;.</summary>
public class CompanyResource { }
