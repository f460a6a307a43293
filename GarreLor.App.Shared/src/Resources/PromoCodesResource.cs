namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;PromoCodesResource&gt;.</summary>
public class PromoCodesResource { }
