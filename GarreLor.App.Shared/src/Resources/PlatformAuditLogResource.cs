namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;PlatformAuditLogResource&gt;.</summary>
public class PlatformAuditLogResource { }
