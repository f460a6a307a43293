/*
 * Exposes the current runtime flags snapshot, which may be null.
 */
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

public interface IRuntimeFlagsSnapshotProvider
{
    RuntimeFlagsSnapshotDto? Current { get; }
}
