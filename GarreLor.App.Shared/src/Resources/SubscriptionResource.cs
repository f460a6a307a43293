namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;SubscriptionResource&gt;.</summary>
public class SubscriptionResource { }
