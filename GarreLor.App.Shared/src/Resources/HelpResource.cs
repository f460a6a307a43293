namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;HelpResource&gt;.</summary>
public class HelpResource { }
