namespace GarreLor.App.Shared.Auth;

/// <summary>
/// <see cref="AuthCallbackTransport"/> to and from its telemetry wire value.
/// </summary>
public static class AuthCallbackTransports
{
    /// <summary>
    /// Maps a <c>DeviceInfo.Current.Platform.ToString()</c> value to the transport whose callback
    /// is <i>instrumented</i> on that platform.
    /// </summary>
    /// <param name="devicePlatform">Accepts <b>any</b> value: null, empty, or an unrecognised
    /// platform all yield <see cref="AuthCallbackTransport.Unknown"/>, so an unknown OS shows up in
    /// telemetry instead of throwing in the login path. Case-insensitive.</param>
    public static AuthCallbackTransport ForPlatform(string? devicePlatform)
    {
        // Null, empty and whitespace all map to Unknown, so telemetry gets a value instead of an
        // exception.
        if (string.IsNullOrWhiteSpace(devicePlatform))
        {
            return AuthCallbackTransport.Unknown;
        }

        // Trimmed so " Android " still matches; comparison is ordinal and case-insensitive.
        var platform = devicePlatform.Trim();
        if (Is(platform, "iOS") || Is(platform, "iPadOS") || Is(platform, "MacCatalyst") ||
            Is(platform, "macOS") || Is(platform, "tvOS") || Is(platform, "watchOS"))
        {
            return AuthCallbackTransport.AppleOpenUrl;
        }

        if (Is(platform, "Android"))
        {
            return AuthCallbackTransport.AndroidCallbackActivity;
        }

        if (Is(platform, "WinUI") || Is(platform, "Windows") || Is(platform, "UWP"))
        {
            return AuthCallbackTransport.WindowsLoopback;
        }

        return AuthCallbackTransport.Unknown;
    }

    /// <summary>
    /// <see langword="true"/> when the transport can observe whether the auth SDK consumed the
    /// callback — the Apple and Windows transports. On Android consumption is not observable.
    /// </summary>
    public static bool ObservesConsumption(AuthCallbackTransport transport)
    {
        // Android is excluded, so its delivered attempts classify as consumption-unobservable
        // instead of refused.
        return transport is AuthCallbackTransport.AppleOpenUrl
            or AuthCallbackTransport.WindowsLoopback;
    }

    /// <summary>The value stamped as the <c>auth.callback_transport</c> tag.</summary>
    public static string ToTagValue(AuthCallbackTransport transport)
    {
        // Any transport without a case, Unknown included, maps to "unknown", so the tag is never
        // empty.
        return transport switch
        {
            AuthCallbackTransport.AppleOpenUrl => "apple.openurl",
            AuthCallbackTransport.AndroidCallbackActivity => "android.callback_activity",
            AuthCallbackTransport.WindowsLoopback => "windows.loopback",
            _ => "unknown",
        };
    }

    private static bool Is(string value, string candidate)
    {
        return string.Equals(value, candidate, StringComparison.OrdinalIgnoreCase);
    }
}
