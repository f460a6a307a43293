/*
 * Each overridden flag reads the provider's current snapshot on every access and, when one is
 * present, returns that snapshot's value for the flag only if the snapshot does not mark the
 * flag's key as preview-only. While no snapshot is present, each property falls back to the base
 * class, which is built from the options monitor. Nothing is cached here, so a flag can change
 * between two reads when the provider swaps or clears its snapshot.
 */
using Microsoft.Extensions.Options;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Runtime-aware <see cref="FeatureFlags"/>: each carried flag overlays the
/// latest catalogue snapshot from <see cref="IRuntimeFlagsSnapshotProvider"/>
/// onto the build-time options. While the snapshot is <c>null</c> the
/// build-time options win; once a snapshot is present, the catalogue wins.
///
/// <para>
/// Per-flag pattern: every override path checks <see cref="RuntimeFlagsSnapshotDto.IsPreviewOnly"/>
/// before honouring the catalogue's enabled value, so preview-only rows
/// never switch a flag on.
/// </para>
/// </summary>
public class RuntimeAwareFeatureFlags : FeatureFlags
{
    /// <summary>
    /// Source of the runtime snapshot; its Current property is read afresh by every flag getter
    /// below.
    /// </summary>
    private readonly IRuntimeFlagsSnapshotProvider _provider;

    /// <summary>
    /// The options monitor goes only to the base class for the build-time fallback, while the
    /// provider is kept for the overlay.
    /// </summary>
    public RuntimeAwareFeatureFlags(
        IOptionsMonitor<FeatureFlagsOptions> options,
        IRuntimeFlagsSnapshotProvider provider)
        : base(options)
    {
        _provider = provider;
    }

    /// <summary>
    /// The pattern match reads Current once into a local, so the value and the preview check come
    /// from the same snapshot. Example: a snapshot with SerializedStories true whose key is
    /// preview-only gives false, and a snapshot with it false gives false even when the build-time
    /// option is true.
    /// </summary>
    public override bool SerializedStories =>
        _provider.Current is { } snapshot
            ? snapshot.SerializedStories && !snapshot.IsPreviewOnly("serialized-stories-enabled")
            : base.SerializedStories;

    /// <summary>
    /// Same overlay keyed by "credits-enabled": a present snapshot decides alone, and the
    /// build-time value counts only while Current is null.
    /// </summary>
    public override bool CreditsEnabled =>
        _provider.Current is { } snapshot
            ? snapshot.CreditsEnabled && !snapshot.IsPreviewOnly("credits-enabled")
            : base.CreditsEnabled;

    public override bool VoiceCloningEnabled =>
        _provider.Current is { } snapshot
            ? snapshot.VoiceCloningEnabled && !snapshot.IsPreviewOnly("voice-cloning-enabled")
            : base.VoiceCloningEnabled;

    public override bool AssistantEnabled =>
        _provider.Current is { } snapshot
            ? snapshot.AssistantEnabled && !snapshot.IsPreviewOnly("assistant-enabled")
            : base.AssistantEnabled;

    public override bool HomeCatalogueEndpointEnabled =>
        _provider.Current is { } snapshot
            ? snapshot.HomeCatalogueEndpointEnabled && !snapshot.IsPreviewOnly("home-catalogue-endpoint-enabled")
            : base.HomeCatalogueEndpointEnabled;

    /// <summary>
    /// The key string passed to IsPreviewOnly differs from the property name here
    /// ("trophies-enabled" for Trophies), so the two are not derived from each other.
    /// </summary>
    public override bool Trophies =>
        _provider.Current is { } snapshot
            ? snapshot.Trophies && !snapshot.IsPreviewOnly("trophies-enabled")
            : base.Trophies;

    public override bool CoverDesignerEnabled =>
        _provider.Current is { } snapshot
            ? snapshot.CoverDesignerEnabled && !snapshot.IsPreviewOnly("cover-designer-enabled")
            : base.CoverDesignerEnabled;

    public override bool CategoryCoverSelectionEnabled =>
        _provider.Current is { } snapshot
            ? snapshot.CategoryCoverSelectionEnabled && !snapshot.IsPreviewOnly("category-cover-selection-enabled")
            : base.CategoryCoverSelectionEnabled;

    public override bool StoryCardAgeBadgeEnabled =>
        _provider.Current is { } snapshot
            ? snapshot.StoryCardAgeBadgeEnabled && !snapshot.IsPreviewOnly("story-card-age-badge-enabled")
            : base.StoryCardAgeBadgeEnabled;

    public override bool SideNavAiLinkEnabled =>
        _provider.Current is { } snapshot
            ? snapshot.SideNavAiLinkEnabled && !snapshot.IsPreviewOnly("side-nav-ai-link-enabled")
            : base.SideNavAiLinkEnabled;

    /// <summary>
    /// An enforcement flag follows the same rule, so a preview-only row turns enforcement off
    /// rather than on.
    /// </summary>
    public override bool PushIdentityVerificationEnforced =>
        _provider.Current is { } snapshot
            ? snapshot.PushIdentityVerificationEnforced && !snapshot.IsPreviewOnly("push-identity-verification-enforced")
            : base.PushIdentityVerificationEnforced;

    /// <summary>
    /// Each onboarding tour flag below checks only its own key, so each tour is gated separately.
    /// </summary>
    public override bool OnboardingTourHomeEnabled =>
        _provider.Current is { } snapshot
            ? snapshot.OnboardingTourHomeEnabled && !snapshot.IsPreviewOnly("onboarding-tour-home-enabled")
            : base.OnboardingTourHomeEnabled;

    public override bool OnboardingTourMyStoriesEnabled =>
        _provider.Current is { } snapshot
            ? snapshot.OnboardingTourMyStoriesEnabled && !snapshot.IsPreviewOnly("onboarding-tour-my-stories-enabled")
            : base.OnboardingTourMyStoriesEnabled;

    public override bool OnboardingTourWriteEnabled =>
        _provider.Current is { } snapshot
            ? snapshot.OnboardingTourWriteEnabled && !snapshot.IsPreviewOnly("onboarding-tour-write-enabled")
            : base.OnboardingTourWriteEnabled;

    public override bool OnboardingTourReadEnabled =>
        _provider.Current is { } snapshot
            ? snapshot.OnboardingTourReadEnabled && !snapshot.IsPreviewOnly("onboarding-tour-read-enabled")
            : base.OnboardingTourReadEnabled;

    public override bool OnboardingTourCoverDesignerEnabled =>
        _provider.Current is { } snapshot
            ? snapshot.OnboardingTourCoverDesignerEnabled && !snapshot.IsPreviewOnly("onboarding-tour-cover-designer-enabled")
            : base.OnboardingTourCoverDesignerEnabled;

    /// <summary>
    /// Last property in this group; ContextualHelpEnabled after it uses the same overlay with the
    /// "contextual-help-enabled" key.
    /// </summary>
    public override bool OnboardingTourSettingsEnabled =>
        _provider.Current is { } snapshot
            ? snapshot.OnboardingTourSettingsEnabled && !snapshot.IsPreviewOnly("onboarding-tour-settings-enabled")
            : base.OnboardingTourSettingsEnabled;

    /// <summary>
    /// Runtime-overlaid master switch for contextual help topics.
    /// </summary>
    public override bool ContextualHelpEnabled =>
        _provider.Current is { } snapshot
            ? snapshot.ContextualHelpEnabled && !snapshot.IsPreviewOnly("contextual-help-enabled")
            : base.ContextualHelpEnabled;
}
