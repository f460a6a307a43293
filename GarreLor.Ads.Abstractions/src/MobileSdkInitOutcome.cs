namespace GarreLor.Ads.Abstractions;

/// <summary>Result of one attempt to initialise a mobile ad SDK.</summary>
public enum MobileSdkInitOutcome
{
    /// <summary>The SDK is up.</summary>
    Succeeded = 0,

    /// <summary>The attempt failed; a later one may succeed.</summary>
    Failed = 1,

    /// <summary>The SDK can never come up in this process; retrying is pointless.</summary>
    PermanentlyUnavailable = 2,
}
