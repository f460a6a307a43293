/*
 * Runs a three-slide onboarding sequence from a fixed slide list and a current index.
 * `HandleContinue` moves forward one slide per call. On the last slide it navigates to /home
 * instead. Each slide carries an emoji, a CSS background, inline SVG and two resource keys rather
 * than literal text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Pages.Onboarding;

public partial class Onboarding
{
    /// <summary>
    /// The default of 0 starts on the first slide, and the only change to this value is the
    /// increment in `HandleContinue`.
    /// </summary>
    private int _currentSlide;

    /// <summary>
    /// List order is display order. Each SVG is absolutely positioned at the bottom right at 0.3
    /// opacity, so it is meant to sit over the gradient background.
    /// </summary>
    private readonly List<OnboardingSlide> _slides =
    [
        new(
            Emoji: "📖",
            IllustrationBg: "linear-gradient(135deg, #e8f1fb 0%, #d0e5ff 100%)",
            IllustrationSvg:
            """
            <svg width="120" height="120" viewBox="0 0 120 120" fill="none" xmlns="http://www.w3.org/2000/svg" style="position:absolute;bottom:16px;right:16px;opacity:0.3">
                <rect x="20" y="20" width="55" height="75" rx="4" fill="#1b6ec2"/>
                <rect x="26" y="30" width="38" height="4" rx="2" fill="white"/>
                <rect x="26" y="40" width="30" height="4" rx="2" fill="white"/>
                <rect x="26" y="50" width="34" height="4" rx="2" fill="white"/>
                <rect x="26" y="60" width="28" height="4" rx="2" fill="white"/>
                <rect x="55" y="10" width="45" height="70" rx="4" fill="#3a0647" opacity="0.7"/>
            </svg>
            """,
            TitleKey: "About_Slide1Title",
            DescriptionKey: "About_Slide1Desc"
        ),
        new(
            Emoji: "✍️",
            IllustrationBg: "linear-gradient(135deg, #f3e8ff 0%, #e4d0ff 100%)",
            IllustrationSvg:
            """
            <svg width="100" height="100" viewBox="0 0 100 100" fill="none" xmlns="http://www.w3.org/2000/svg" style="position:absolute;bottom:16px;right:16px;opacity:0.3">
                <rect x="15" y="15" width="70" height="85" rx="4" fill="#3a0647"/>
                <path d="M62 28L72 38L45 65L35 67L37 57L62 28Z" fill="white" opacity="0.8"/>
            </svg>
            """,
            TitleKey: "About_Slide2Title",
            DescriptionKey: "About_Slide2Desc"
        ),
        new(
            Emoji: "🌟",
            IllustrationBg: "linear-gradient(135deg, #e8fbef 0%, #d0f0e0 100%)",
            IllustrationSvg:
            """
            <svg width="100" height="100" viewBox="0 0 100 100" fill="none" xmlns="http://www.w3.org/2000/svg" style="position:absolute;bottom:16px;right:16px;opacity:0.3">
                <circle cx="50" cy="50" r="38" fill="#052767"/>
                <circle cx="30" cy="40" r="10" fill="white" opacity="0.6"/>
                <circle cx="55" cy="30" r="7" fill="white" opacity="0.5"/>
                <circle cx="68" cy="55" r="9" fill="white" opacity="0.6"/>
                <circle cx="40" cy="62" r="8" fill="white" opacity="0.5"/>
            </svg>
            """,
            TitleKey: "About_Slide3Title",
            DescriptionKey: "About_Slide3Desc"
        ),
    ];

    /// <summary>
    /// This holds three entries, the same count as `_slides`, so one index picks both a slide and
    /// its art.
    /// </summary>
    private static readonly string[] s_slideArtUrls =
    [
        "/_content/GarreLor.App.Shared/img/brand/onboarding-01.webp",
        "/_content/GarreLor.App.Shared/img/brand/onboarding-02.webp",
        "/_content/GarreLor.App.Shared/img/brand/onboarding-03.webp",
    ];

    /// <summary>
    /// This is the only method that changes the index. It never moves backward and never wraps.
    /// </summary>
    private void HandleContinue()
    {
        // With three slides the bound is 2: calls on slides 0 and 1 move forward, and a call on
        // slide 2 navigates away.
        if (_currentSlide < _slides.Count - 1)
        {
            _currentSlide++;
        }
        else
        {
            // `forceLoad: false` keeps client-side routing without reloading the app, and
            // `replace: false` adds a history entry so Back returns here.
            Navigation.NavigateTo("/home", forceLoad: false, replace: false);
        }
    }

    /// <summary>
    /// Keys name localization resources, not display text.
    /// </summary>
    private record OnboardingSlide(
        string Emoji,
        string IllustrationBg,
        string IllustrationSvg,
        string TitleKey,
        string DescriptionKey);
}
