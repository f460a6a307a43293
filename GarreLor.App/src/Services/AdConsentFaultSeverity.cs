namespace GarreLor.App.Services;

/// <summary>How severe a consent-request fault is, see <see cref="AdConsentPromptGate.ClassifyConsentFault"/>.</summary>
internal enum AdConsentFaultSeverity
{
    None,
    Informational,
    Warning,
    Error,
}
