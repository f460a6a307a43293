namespace GarreLor.CoverDesign.Model;

/// <summary>
/// A document this build cannot parse — a version below <see cref="CoverDesignDocument.MinSupportedVersion"/>
/// or above <see cref="CoverDesignDocument.CurrentVersion"/>.
/// </summary>
public sealed class CoverDesignVersionException : Exception
{
    /// <summary>
    /// The message names the supported range, e.g. "version 3 ... (expected 1-2)".
    /// </summary>
    public CoverDesignVersionException(int version)
        : base($"Cover design document version {version} is not supported by this build " +
               $"(expected {CoverDesignDocument.MinSupportedVersion}-{CoverDesignDocument.CurrentVersion}).")
    {
        // Kept so callers can tell a version 0 (missing field) from one newer than this build.
        Version = version;
    }

    public int Version { get; }
}
