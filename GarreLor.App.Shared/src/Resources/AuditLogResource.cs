namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AuditLogResource&gt;.</summary>
public class AuditLogResource { }
