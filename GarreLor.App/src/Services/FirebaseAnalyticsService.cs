/*
 * Keeps the analytics-consent flag in MAUI Preferences under one key, reading false when unset.
 * Granting only logs on this platform and writes nothing, so only Revoke changes the stored value.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;

namespace GarreLor.App.Services;

public sealed class FirebaseAnalyticsService : IAnalyticsConsent
{
    private const string ConsentKey = "os.analytics-consent-granted";
    private readonly ILogger<FirebaseAnalyticsService> _logger;

    public FirebaseAnalyticsService(ILogger<FirebaseAnalyticsService> logger) => _logger = logger;

    public bool IsGranted => Preferences.Default.Get(ConsentKey, false);

    public async Task GrantAsync()
    {
        if (IsGranted) return;
        _logger.LogInformation("Firebase Analytics is not available on this platform; consent grant is a no-op.");
        await Task.CompletedTask;
    }

    public void Revoke()
    {
        // Skips the write when the flag is already false or unset, so revoking twice is harmless.
        if (!IsGranted) return;
        Preferences.Default.Set(ConsentKey, false);
    }
}
