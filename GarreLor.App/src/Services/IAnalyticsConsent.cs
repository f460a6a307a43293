namespace GarreLor.App.Services;

/// <summary>The device's native analytics consent, see <see cref="FirebaseAnalyticsService"/>.</summary>
public interface IAnalyticsConsent
{
    bool IsGranted { get; }

    Task GrantAsync();

    void Revoke();
}
