using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;

namespace GarreLor.App.Services;

/// <summary>
/// Best-effort push client lifecycle binder. This build carries no push SDK: initialization only
/// checks the configured App ID, and permission queries report no permission. Every path is a
/// quiet no-op; the rest of the app continues working without push.
/// </summary>
public sealed class OneSignalPushClientBinder : IDisposable
{
    // MAUI.Preferences key marking that the push permission prompt has been shown.
    private const string PromptShownKey = "os.push-prompt-shown";

    private readonly IAuthState _auth;
    private readonly IGarreLorApiClient _api;
    private readonly IWidgetDeepLinkService _deepLink;
    private readonly IFeatureFlags _flags;
    private readonly ILogger<OneSignalPushClientBinder> _logger;
    private readonly string? _appId;
    private bool _initialized;
    private bool _disposed;
    private volatile bool _bindPending;

    public OneSignalPushClientBinder(
        IAuthState auth,
        IGarreLorApiClient api,
        IWidgetDeepLinkService deepLink,
        IFeatureFlags flags,
        IConfiguration configuration,
        ILogger<OneSignalPushClientBinder> logger)
    {
        _auth = auth;
        _api = api;
        _deepLink = deepLink;
        _flags = flags;
        _logger = logger;
        // The App ID is read once at construction. A later configuration reload is not picked up.
        _appId = configuration["OneSignal:AppId"];
        // Subscribed in the constructor. Dispose must run to unhook this handler from the auth
        // state.
        _auth.OnAuthChanged += HandleAuthChanged;
    }

    /// <summary>
    /// Marks the binder initialized once, on host startup, logging whether push is configured.
    /// Safe to call multiple times. Never prompts for notification permission.
    /// </summary>
    public void Initialize()
    {
        // Both branches below set _initialized, so a blank App ID still counts as initialized.
        // Repeat calls return without logging again.
        if (_initialized)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(_appId))
        {
            _logger.LogError(
                "OneSignal:AppId not configured — push notifications disabled on this client. " +
                "The App ID is a public identifier committed to appsettings.json; this should " +
                "never be blank in a real build. Check that appsettings.json was bundled/embedded " +
                "correctly for this platform/configuration.");
            _initialized = true;
            return;
        }

        _initialized = true;
        _logger.LogInformation("OneSignal SDK is not available on this platform — push notifications disabled.");
    }

    /// <summary>
    /// Deferred permission prompt entry point. Returns without prompting when push is not configured
    /// or the prompt has already been shown; no native prompt is available in this build.
    /// </summary>
    public async Task EnsurePermissionAsync()
    {
        // Does nothing until Initialize has run with a non-blank App ID.
        if (!_initialized || string.IsNullOrWhiteSpace(_appId))
        {
            return;
        }

        // Once the prompt-shown flag is true, nothing more happens. Nothing in this class sets
        // that flag.
        if (Preferences.Default.Get<bool>(PromptShownKey, defaultValue: false))
        {
            return;
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Requests notification permission, returning true on grant. Always false in this build,
    /// which has no push SDK.
    /// </summary>
    public async Task<bool> RequestPermissionAsync()
    {
        // Returns false without prompting before Initialize or with a blank App ID.
        if (!_initialized || string.IsNullOrWhiteSpace(_appId))
        {
            return false;
        }

        await Task.CompletedTask;

        return false;
    }

    /// <summary>
    /// Current push permission. Always false in this build, which has no push SDK.
    /// </summary>
    public bool HasPermission
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// True if a push SDK is available on the current platform/build; never the case in this build.
    /// </summary>
    public bool IsAvailable => false;

    private void HandleAuthChanged()
    {
        // Auth changes that arrive before Initialize are ignored.
        if (!_initialized)
        {
            return;
        }

        _bindPending = false;
    }

    /// <summary>
    /// Hook the host calls on app resume. No bind is performed in this build.
    /// </summary>
    public void OnAppResumed()
    {
        if (!_initialized)
        {
            return;
        }

        if (!_bindPending)
        {
            return;
        }
    }

    public void Dispose()
    {
        // Repeat calls return early, so the auth handler is removed only once.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _auth.OnAuthChanged -= HandleAuthChanged;
    }
}
