namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;NoticeResource&gt;.</summary>
public class NoticeResource { }
