namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;MembersResource&gt;.</summary>
public class MembersResource { }
