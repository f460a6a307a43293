using Microsoft.Extensions.Options;
using GarreLor.Ads.Abstractions;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Live <see cref="IAdAudience"/> implementation. Combines the configured
/// <see cref="AdsOptions.Enabled"/> flag with the current user's premium bit:
/// anonymous users and signed-in users without premium see ads.
/// </summary>
public sealed class AuthStateAdAudience : IAdAudience
{
    private readonly IAuthState _authState;
    private readonly AdsOptions _options;

    public AuthStateAdAudience(IAuthState authState, IOptions<AdsOptions> options)
    {
        _authState = authState;
        _options = options.Value;
    }

    /// <summary>
    /// True when the global ads flag is enabled <b>and</b> the user is not signed in
    /// or is not premium.
    /// </summary>
    public bool ShouldShowAds
    {
        get
        {
            // The config flag is checked first, so disabling ads wins even for anonymous users.
            if (!_options.Enabled) return false;
            var user = _authState.CurrentUser;
            // A null user counts as a non-premium audience.
            return user is null || !user.IsPremium;
        }
    }
}
