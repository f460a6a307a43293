namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;MemberTermsResource&gt;.</summary>
public class MemberTermsResource { }
