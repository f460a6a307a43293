namespace GarreLor.App.Shared.Services;

/// <summary>
/// Cross-platform surface for the host's authentication state. Blazor pages
/// compose against this rather than a platform-specific implementation so
/// that page components stay platform-neutral.
///
/// <para>
/// The runtime instance is registered by each platform during startup; the
/// page-side code never names a concrete type.
/// </para>
/// </summary>
public interface IAuthState
{
    /// <summary>True when the user is signed in.</summary>
    bool IsLoggedIn { get; }

    /// <summary>
    /// True when the signed-in user's roles grant the community management
    /// policy. Single place for the staff check used by staff-gated pages.
    /// </summary>
    bool IsStaff
    {
        // Default body on the interface, so every platform gets the same staff check unless it
        // overrides it. It reads only IsLoggedIn and CurrentUser, which keeps the rule in one
        // place.
        get
        {
            // Checked before the roles so a leftover profile after logout can never grant staff
            // access. A signed-out user is always false, whatever CurrentUser still holds.
            if (!IsLoggedIn) return false;
            var roles = CurrentUser?.Roles;
            // A null profile or null role list yields false rather than reaching the policy map.
            // An empty list is still passed on, and the map decides.
            return roles is not null
                && GarreLor.Shared.Authorization.PolicyRoleMap.IsAuthorized(
                    "Community.Manage",
                    roles);
        }
    }

    /// <summary>
    /// True when the signed-in user's roles grant the author write policy.
    /// Counterpart of <see cref="IsStaff"/> for writer-gated pages.
    /// </summary>
    bool IsWriter
    {
        // Same pattern as IsStaff, differing only in the policy name. A change to the gating rule
        // must be made in both getters.
        get
        {
            // Signed-out users are never writers, even when a cached profile carries writer roles.
            if (!IsLoggedIn) return false;
            var roles = CurrentUser?.Roles;
            // The policy name is matched as a literal string, so renaming the policy on the role
            // map silently makes this false.
            return roles is not null
                && GarreLor.Shared.Authorization.PolicyRoleMap.IsAuthorized(
                    "Author.Write",
                    roles);
        }
    }

    /// <summary>
    /// The current user profile, or null when not signed in. Platform-neutral
    /// shape — pages don't need to know which Auth provider produced this.
    /// </summary>
    GarreLor.Shared.DTOs.UserProfileDto? CurrentUser { get; }

    /// <summary>
    /// Diagnostic — why the most recent <see cref="LoginAsync"/> ended without
    /// establishing a session. <c>None</c> by default.
    /// </summary>
    Auth.LoginFailureKind LastLoginFailure => Auth.LoginFailureKind.None;

    /// <summary>
    /// Raised after login, logout, or any other state change so subscribed
    /// components can re-render.
    /// </summary>
    event Action? OnAuthChanged;

    /// <summary>
    /// Kicks off the platform's preferred login flow. Page code calls this
    /// without caring which external identity provider responds; callers
    /// observe <see cref="OnAuthChanged"/> for the real outcome.
    /// </summary>
    /// <param name="screenHint">
    /// Optional hint forwarded to the hosted login page, e.g. <c>"signup"</c>
    /// or <c>"login"</c>; null leaves the page's default in place.
    /// </param>
    System.Threading.Tasks.Task LoginAsync(string? screenHint = null);

    /// <summary>
    /// Login entry point pinned to the given identity connection name.
    /// </summary>
    System.Threading.Tasks.Task LoginWithConnectionAsync(string connection, string? screenHint = null);

    /// <summary>
    /// Ends the local session and clears persisted tokens.
    /// </summary>
    System.Threading.Tasks.Task LogoutAsync();

    /// <summary>
    /// Restores any previously-stored session. Safe on first launch.
    /// </summary>
    System.Threading.Tasks.Task InitializeAsync();

    /// <summary>
    /// Verifies and refreshes the cached tokens if needed. Does nothing by
    /// default.
    /// </summary>
    System.Threading.Tasks.Task EnsureFreshTokensAsync(System.Threading.CancellationToken ct = default)
        => System.Threading.Tasks.Task.CompletedTask;

    /// <summary>
    /// Force-refreshes the tokens ahead of any natural expiry. Returns
    /// <see langword="false"/> by default.
    /// </summary>
    System.Threading.Tasks.Task<bool> ForceRefreshTokensAsync(
        System.Threading.CancellationToken ct = default)
        => System.Threading.Tasks.Task.FromResult(false);

    /// <summary>
    /// Exchanges an Apple credential lifted off the native sign-in dialog
    /// for a session. Returns <see langword="false"/> by default, on
    /// platforms without native Apple sign-in.
    /// </summary>
    System.Threading.Tasks.Task<bool> LoginWithAppleNativeAsync(
        string authorizationCode,
        string? fullName,
        string? email,
        System.Threading.CancellationToken ct = default)
        => System.Threading.Tasks.Task.FromResult(false);
}
