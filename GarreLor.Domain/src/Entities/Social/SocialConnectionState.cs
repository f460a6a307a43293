namespace GarreLor.Domain.Entities.Social;

/// <summary>
/// Public social-network identifier. Stored as a byte.
/// </summary>
public enum SocialNetwork : byte
{
    /// <summary>
    /// Numbering starts at 1, so a zero byte is not a valid network.
    /// </summary>
    Facebook = 1,
    Instagram = 2,
    Bluesky = 3,
}

/// <summary>Per-network connection health state.</summary>
public enum SocialConnectionStatus : byte
{
    NotConnected = 0,
    Connected = 1,
    Error = 2,
}
