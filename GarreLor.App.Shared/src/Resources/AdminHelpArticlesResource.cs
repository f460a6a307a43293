namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AdminHelpArticlesResource&gt;.</summary>
public class AdminHelpArticlesResource { }
