namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;NotificationsResource&gt;.</summary>
public class NotificationsResource { }
