using System;
using GarreLor.Shared.Configuration;

namespace GarreLor.Domain.RuntimeFlags;

/// <summary>
/// Cached snapshot of runtime feature flags: raw key string in,
/// off/preview/on out.
/// </summary>
public interface IRuntimeFlagsSnapshot
{
    /// <summary>
    /// Takes the raw key string and returns off, preview or on.
    /// </summary>
    FlagState GetState(string key);
    bool IsEnabled(string key);

    /// <summary>
    /// Returns the flag's state when present, otherwise the caller's
    /// preferred value.
    /// </summary>
    bool IsEnabledOrDefault(string key, bool defaultWhenMissing);

    /// <summary>
    /// Time this cached snapshot was taken.
    /// </summary>
    DateTime SnapshotAt { get; }

    /// <summary>
    /// Discards the cached snapshot.
    /// </summary>
    void Invalidate();
}
