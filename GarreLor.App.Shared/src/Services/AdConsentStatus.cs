/*
 * Consent states for showing ads; Unknown is the zero default.
 */
namespace GarreLor.App.Shared.Services;

public enum AdConsentStatus
{
    Unknown,
    Required,
    NotRequired,
    Obtained,
}
