using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

public interface IAppWebAdsPolicy
{
    /// <summary>
    /// This is a single synchronous flag, and the interface offers no change event.
    /// </summary>
    bool InAppWebAdsEnabled { get; }
}
