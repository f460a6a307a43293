namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AdminFaqsResource&gt;.</summary>
public class AdminFaqsResource { }
