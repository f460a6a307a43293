using GarreLor.Domain.Entities.Support;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Does <i>this</i> client hold the session a surface's <see cref="RequiredAudience"/> binds to?
/// </summary>
/// <remarks>
/// Role strings are the seeded bundle's canonical casing (<c>Admin</c>/<c>Developer</c>/<c>Moderator</c>),
/// compared ordinally. The server resolves against the real roles and is the authority; this only
/// shapes what the client shows.
/// </remarks>
public static class HelpAudienceClientGate
{
    /// <summary>
    /// Public short-circuits before the login check, so a signed-out client qualifies for Public
    /// surfaces and nothing else.
    /// </summary>
    public static bool Qualifies(IAuthState authState, RequiredAudience audience)
    {
        if (audience == RequiredAudience.Public)
        {
            return true;
        }

        // A signed-in user with no role list is treated as holding no roles, not as an error.
        if (!authState.IsLoggedIn) { return false; }
        var roles = authState.CurrentUser?.Roles;
        if (roles is null) { return false; }

        // Each tier lists every role that qualifies instead of ranking roles, so a new role needs
        // adding to each tier it should pass; unknown audience values never qualify.
        return audience switch
        {
            RequiredAudience.Management => roles.Contains("Admin", StringComparer.Ordinal)
                                             || roles.Contains("Developer", StringComparer.Ordinal),
            RequiredAudience.Moderation => roles.Contains("Admin", StringComparer.Ordinal)
                                                 || roles.Contains("Developer", StringComparer.Ordinal)
                                                 || roles.Contains("Moderator", StringComparer.Ordinal),
            RequiredAudience.Developer => roles.Contains("Developer", StringComparer.Ordinal),
            _ => false,
        };
    }
}
