namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;CommunityRulesResource&gt;.</summary>
public class CommunityRulesResource { }
