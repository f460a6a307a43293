/*
 * Pins down pure decision rules of the app head: how an ad-consent fault is graded, when the
 * consent form may be shown, how observed WebView2 runtime versions become a verdict, and which
 * Play billing offer is chosen. Each test calls a static rule with literal inputs and compares its
 * result, so no platform service, store or device is needed.
 */
using GarreLor.App.Services;
using GarreLor.App.Shared.Services;

namespace GarreLor.Tests.App;

public sealed class AppRulesTests
{
    /// <summary>
    /// Each row is (consent info updated, form available, consent status, Play services present,
    /// expected severity). An update with the form reported unavailable grades Error. A failed
    /// update grades Informational when consent is already obtained and Warning when it is still
    /// required. Two rows grade None: a failed update with the form available and Play services
    /// missing, and an update with the form unknown and Play services present.
    /// </summary>
    [Theory]
    [InlineData(false, true, AdConsentStatus.Required, false, AdConsentFaultSeverity.None)]
    [InlineData(false, null, AdConsentStatus.Obtained, true, AdConsentFaultSeverity.Informational)]
    [InlineData(false, null, AdConsentStatus.Required, true, AdConsentFaultSeverity.Warning)]
    [InlineData(true, false, AdConsentStatus.Required, null, AdConsentFaultSeverity.Error)]
    [InlineData(true, null, AdConsentStatus.Required, true, AdConsentFaultSeverity.None)]
    internal void ConsentFault_IsClassifiedBySeverity(
        bool updated, bool? formAvailable, AdConsentStatus status, bool? playServices, AdConsentFaultSeverity expected) =>
        Assert.Equal(expected, AdConsentPromptGate.ClassifyConsentFault(updated, formAvailable, status, playServices));

    [Fact]
    public void ConsentForm_IsPresentedOncePerProcessUnlessForced_AndOnlyAfterAnUpdate()
    {
        // A first prompt after an update is shown, and a second is suppressed. Force overrides the
        // once-only rule but not the need for an update.
        Assert.True(AdConsentPromptGate.ShouldPresentForm(consentInfoUpdated: true, alreadyPrompted: false, force: false));
        Assert.False(AdConsentPromptGate.ShouldPresentForm(consentInfoUpdated: true, alreadyPrompted: true, force: false));
        Assert.True(AdConsentPromptGate.ShouldPresentForm(consentInfoUpdated: true, alreadyPrompted: true, force: true));
        Assert.False(AdConsentPromptGate.ShouldPresentForm(consentInfoUpdated: false, alreadyPrompted: false, force: true));
    }

    /// <summary>
    /// Each row gives the observed version strings, a count of unreadable entries and the expected
    /// verdict. One usable version is enough even beside zeros or unreadable entries. Only blank or
    /// all-zero versions read as Missing. Nothing observed, or a lone "120" with three unreadable
    /// entries, reads as Unknown.
    /// </summary>
    [Theory]
    [InlineData(new[] { "0.0.0.0", "120.0.2210.91" }, 0, WebView2Verdict.Present)]
    [InlineData(new[] { "120.0.2210.91" }, 3, WebView2Verdict.Present)]
    [InlineData(new[] { "", "0.0.0.0" }, 1, WebView2Verdict.Missing)]
    [InlineData(new string[0], 0, WebView2Verdict.Unknown)]
    [InlineData(new[] { "120" }, 3, WebView2Verdict.Unknown)]
    public void WebView2Verdict_FollowsTheObservedRuntimeVersions(string[] observed, int unreadable, WebView2Verdict expected) =>
        Assert.Equal(expected, WebView2Availability.Evaluate(observed, unreadable));

    [Fact]
    public void PlayOffer_IsTheCheapest_TiesKeepTheEarlier_AndNoneIsNull()
    {
        // Two offers tie at 3,000,000, below 5,000,000, and "b" wins over "c" because a tie keeps
        // the earlier one. An empty list yields null instead of throwing.
        var offers = new[] { new PlayOffer("a", 5_000_000), new PlayOffer("b", 3_000_000), new PlayOffer("c", 3_000_000) };

        Assert.Equal("b", IapPlayBillingRules.SelectOffer(offers)?.OfferToken);
        Assert.Null(IapPlayBillingRules.SelectOffer([]));
    }
}
