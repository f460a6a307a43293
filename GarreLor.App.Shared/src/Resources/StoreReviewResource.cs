namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;StoreReviewResource&gt;.</summary>
public class StoreReviewResource { }
