namespace GarreLor.App.Shared.Auth;

/// <summary>The platform channel a login callback arrived on.</summary>
public enum AuthCallbackTransport
{
    /// <summary>
    /// Zero is the default value, so an uninitialised transport reads as Unknown.
    /// </summary>
    Unknown = 0,
    AppleOpenUrl = 1,
    AndroidCallbackActivity = 2,
    WindowsLoopback = 3,
}
