/*
 * Reports whether social features are enabled, with a change event.
 */
namespace GarreLor.App.Shared.Services.AgeSignals;

public interface ISocialFeatureGate
{
    bool SocialEnabled { get; }
    bool KnownUnder13 { get; }
    event Action Changed;
    Task EnsureResolvedAsync();
}
