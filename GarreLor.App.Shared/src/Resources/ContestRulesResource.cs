namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;ContestRulesResource&gt;.</summary>
public class ContestRulesResource { }
