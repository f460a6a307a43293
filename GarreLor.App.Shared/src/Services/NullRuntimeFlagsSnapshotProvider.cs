/*
 * Provides no runtime flags snapshot: Current always returns null, so callers never see one.
 */
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Always-empty provider.
/// </summary>
public sealed class NullRuntimeFlagsSnapshotProvider : IRuntimeFlagsSnapshotProvider
{
    public RuntimeFlagsSnapshotDto? Current => null;
}
