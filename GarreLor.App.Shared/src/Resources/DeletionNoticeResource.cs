namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;DeletionNoticeResource&gt;.</summary>
public class DeletionNoticeResource { }
