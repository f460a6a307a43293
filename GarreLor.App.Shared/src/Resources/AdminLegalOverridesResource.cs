namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AdminLegalOverridesResource&gt;.</summary>
public class AdminLegalOverridesResource { }
