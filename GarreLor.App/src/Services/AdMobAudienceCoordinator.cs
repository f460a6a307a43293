namespace GarreLor.App.Services;

/// <summary>
/// Registered by <see cref="MauiProgram"/> as a singleton next to the AdMob bridge; nothing resolves it
/// and no file calls a member of it. The viewer's ad-request tagging (the minor-ads posture) is applied
/// per request by GoogleAdMobAdService, and the premium/anonymous audience by AuthStateAdAudience.
/// </summary>
public sealed class AdMobAudienceCoordinator;
