namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;YouthProtectionResource&gt;.</summary>
public class YouthProtectionResource { }
