namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;SessionExpiredResource&gt;.</summary>
public class SessionExpiredResource { }
