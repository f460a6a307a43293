namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;StaffDashboardResource&gt;.</summary>
public sealed class StaffDashboardResource { }
