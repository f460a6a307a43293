namespace GarreLor.Shared.Theming;

/// <summary>
/// Display metadata for one theme: its id, display name, description, default
/// mode, the optional role gate that decides whether the theme is offered at all,
/// and the font stylesheet it uses.
/// </summary>
public sealed record ThemeManifest(
    string Id,
    string DisplayName,
    string Description,
    ThemeMode DefaultMode,
    IReadOnlyList<string>? RequiredRoles = null,
    string? GoogleFontHref = null)
{
    /// <summary>
    /// Whether this theme is offered to a user holding <paramref name="userRoles"/>.
    /// A gated theme whose roles the user lacks is unavailable.
    /// </summary>
    public bool IsAvailableTo(IReadOnlyCollection<string>? userRoles)
    {
        // An empty role list counts as ungated, same as null.
        if (RequiredRoles is null || RequiredRoles.Count == 0) return true;
        if (userRoles is null || userRoles.Count == 0) return false;
        // Any single matching role is enough; role comparison depends on the collection's own
        // comparer.
        return RequiredRoles.Any(role => userRoles.Contains(role));
    }
}
