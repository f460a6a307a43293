namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AdminCategoriesResource&gt;.</summary>
public class AdminCategoriesResource { }
