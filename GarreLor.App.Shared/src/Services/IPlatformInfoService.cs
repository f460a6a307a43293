/*
 * Exposes the current platform, a store update key and asynchronous debug info.
 */
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

public interface IPlatformInfoService
{
    string CurrentPlatform { get; }
    string StoreUpdateKey { get; }
    Task<PlatformDebugInfo> GetDebugInfoAsync();
}
