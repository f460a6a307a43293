/*
 * Onboarding tour progress keyed by tour: whether a tour should run, marking it seen or skipped,
 * and restarting one or all tours, with a RestartRequested event.
 */
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs.Onboarding;
using GarreLor.Shared.Onboarding;

namespace GarreLor.App.Shared.Services;

public interface ITourProgressService
{
    event Action? RestartRequested;
    Task<bool> ShouldRunAsync(string tourKey);
    Task MarkSeenAsync(string tourKey, bool skipped);
    Task RestartAsync(string tourKey);
    Task RestartAllAsync();
}
