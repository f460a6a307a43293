namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;CampaignsResource&gt;.</summary>
public class CampaignsResource { }
