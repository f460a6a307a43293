using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

/// <summary>
/// Pure decisions around the UMP consent prompt: whether to present the form, whether a call latches the
/// once-per-process prompt, and how severe a consent-request fault is.
/// </summary>
internal static class AdConsentPromptGate
{
    /// <summary>Whether to present the UMP form: only after a successful consent-info update, and only once
    /// per process unless forced.</summary>
    public static bool ShouldPresentForm(bool consentInfoUpdated, bool alreadyPrompted, bool force) =>
        consentInfoUpdated && (force || !alreadyPrompted);

    /// <summary>
    /// Whether this call counts as a completed prompt-decision for the once-per-process latch: only after a successful
    /// consent-info update that resolved to a not-required or obtained status.
    /// </summary>
    public static bool ShouldLatchPromptShown(bool consentInfoUpdated, AdConsentStatus resolvedStatus) =>
        consentInfoUpdated && resolvedStatus is AdConsentStatus.NotRequired or AdConsentStatus.Obtained;

    /// <summary>
    /// Classifies a consent-request outcome by severity.
    /// <para>
    /// • <see cref="AdConsentFaultSeverity.None"/> — Play Services unavailable, or the update succeeded and nothing is blocking.
    /// • <see cref="AdConsentFaultSeverity.Informational"/> — the update failed but consent is already obtained or not required.
    /// • <see cref="AdConsentFaultSeverity.Warning"/> — the update failed with no usable consent status.
    /// • <see cref="AdConsentFaultSeverity.Error"/> — the update succeeded, consent is required, but no form is available.
    /// </para>
    /// </summary>
    public static AdConsentFaultSeverity ClassifyConsentFault(
        bool consentInfoUpdated,
        bool? consentFormAvailable,
        AdConsentStatus resolvedStatus,
        bool? playServicesAvailable)
    {
        // This check runs before the update result is checked, so a device without Play Services
        // never reports a fault, even when the update failed.
        if (playServicesAvailable == false) return AdConsentFaultSeverity.None; // no paid path on this build/device
        if (!consentInfoUpdated)
        {
            // If consent is already handled (Obtained/NotRequired), the failure is expected and harmless.
            return resolvedStatus is AdConsentStatus.Obtained or AdConsentStatus.NotRequired
                ? AdConsentFaultSeverity.Informational
                : AdConsentFaultSeverity.Warning;
        }
        // A null form availability counts as available, so only a definite false combined with
        // Required status gives Error.
        if (consentFormAvailable != false || resolvedStatus != AdConsentStatus.Required) return AdConsentFaultSeverity.None;
        // Consent is required but no form can be shown.
        return AdConsentFaultSeverity.Error;
    }
}
