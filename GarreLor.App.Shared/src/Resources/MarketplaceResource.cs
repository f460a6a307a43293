namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;MarketplaceResource&gt;.</summary>
public class MarketplaceResource { }
