namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;AdminUsersResource&gt;.</summary>
public class AdminUsersResource { }
