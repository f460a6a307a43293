namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;ContestsResource&gt;.</summary>
public class ContestsResource { }
