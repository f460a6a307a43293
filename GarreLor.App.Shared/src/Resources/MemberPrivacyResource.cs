namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;MemberPrivacyResource&gt;.</summary>
public class MemberPrivacyResource { }
