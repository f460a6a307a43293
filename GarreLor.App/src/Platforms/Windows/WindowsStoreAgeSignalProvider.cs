using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Services.AgeSignals;

namespace GarreLor.App.Platforms.Windows;

/// <summary>
/// Reads the Windows age-consent signal by checking whether the default
/// <c>Windows.System.User</c> belongs to the child consent group.
/// <list type="bullet">
/// <item><c>Included</c> —> <see cref="StoreAgeBracket.Under13"/>.</item>
/// <item><c>NotIncluded</c> —> <see cref="StoreAgeBracket.AgedUp"/>.</item>
/// <item>Anything else (no user, exception, other results) —> <see cref="StoreAgeBracket.Unknown"/>.</item>
/// </list>
/// </summary>
public sealed class WindowsStoreAgeSignalProvider : IStoreAgeSignalProvider
{
    private readonly ILogger<WindowsStoreAgeSignalProvider> _logger;

    public WindowsStoreAgeSignalProvider(ILogger<WindowsStoreAgeSignalProvider> logger)
    {
        _logger = logger;
    }

    public async Task<StoreAgeBracket> QueryAsync(CancellationToken ct)
    {
        try
        {
            var user = global::Windows.System.User.GetDefault();
            // No default user means no signal to read, which counts as Unknown, not AgedUp.
            if (user is null) return StoreAgeBracket.Unknown;

            var consent = await user.CheckUserAgeConsentGroupAsync(
                global::Windows.System.UserAgeConsentGroup.Child).AsTask(ct);
            // Only a definite answer maps to Under13 or AgedUp. Every other result stays Unknown, so
            // callers never treat an unclear check as aged up.
            return consent switch
            {
                global::Windows.System.UserAgeConsentResult.Included => StoreAgeBracket.Under13,
                global::Windows.System.UserAgeConsentResult.NotIncluded => StoreAgeBracket.AgedUp,
                _ => StoreAgeBracket.Unknown,
            };
        }
        catch (Exception ex)
        {
            _logger.LogInformation(ex, "Windows age-consent query failed; treating as Unknown.");
            return StoreAgeBracket.Unknown;
        }
    }
}
