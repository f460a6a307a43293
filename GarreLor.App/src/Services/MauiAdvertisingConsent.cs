using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

/// <summary>
/// The IAB consent-string seam. <see cref="HasAdvertisingConsent"/> is delegated to
/// <see cref="IAdConsentService"/>; the TCF string is read from the platform's preferences where
/// available (shared <see cref="TcStringKey"/> contract). Access is fail-closed.
/// </summary>
public sealed class MauiAdvertisingConsent : IAdvertisingConsent
{
    public const string TcStringKey = "IABTCF_TCString";

    private readonly IAdConsentService _ump;

    public MauiAdvertisingConsent(IAdConsentService ump) => _ump = ump;

    public bool HasAdvertisingConsent => _ump.CanRequestAds;

    public string? TcString
    {
        get
        {
            try
            {
#if ANDROID
                var ctx = Android.App.Application.Context;
                var prefs = ctx.GetSharedPreferences(ctx.PackageName + "_preferences", Android.Content.FileCreationMode.Private);
                return prefs?.GetString(TcStringKey, null);
#elif IOS || MACCATALYST
                return Foundation.NSUserDefaults.StandardUserDefaults.StringForKey(TcStringKey);
#else
                return null;
#endif
            }
            catch { return null; }
        }
    }
}
