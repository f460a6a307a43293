namespace GarreLor.Shared.Membership;

/// <summary>
/// What Premium membership actually grants, as data the membership copy is checked against.
/// This mirrors, and does not replace, the code that grants each item.
/// </summary>
public static class PremiumEntitlements
{
    /// <summary>
    /// Every surface where Premium changes what a member can do, each with the file that grants it
    /// and a snippet of code found there.
    /// </summary>
    public static readonly IReadOnlyList<PremiumGrant> Grants =
    [
        new(
            "ads-suppressed",
            "No advertising while reading or listening.",
            "src/GarreLor.App/GarreLor.App.Shared/Services/AuthStateAdAudience.cs",
            "user.IsPremium) return false"),
        new(
            "offline-pinned-downloads",
            "Pinned offline downloads of stories and their narration, in the apps.",
            "src/Offline/GarreLor.Offline.Abstractions/OfflineCachePolicy.cs",
            "IsPinned"),
        new(
            "offline-auto-cache-budget",
            "The silent auto-cache holds 20 recently-read stories instead of 1.",
            "src/Offline/GarreLor.Offline.Abstractions/OfflineCachePolicy.cs",
            "PremiumMaxAutoEntries = 20"),
        new(
            "offline-grace",
            "A downloaded library stays playable for 30 days without a connection.",
            "src/Offline/GarreLor.Offline.Abstractions/OfflineEntitlement.cs",
            "GraceDays = 30"),
        new(
            "read-along",
            "Read-along: the player highlights the text while it is narrated.",
            "src/GarreLor.App/GarreLor.App.Shared/Pages/Stories/ReadAlong.razor",
            "AuthState.CurrentUser?.IsPremium == true"),
        new(
            "read-along-entry-point",
            "The read-along entry point in the global audio player.",
            "src/GarreLor.App/GarreLor.App.Shared/Components/GlobalAudioPlayer.razor",
            "IsReadAlongPremium"),
        new(
            "own-narration-voice",
            "An author's own narration voice (voice cloning) — flag-gated, flags seed on.",
            "src/GarreLor.Api/Controllers/AuthorVoiceController.cs",
            "snap is null || !snap.IsPremium"),
        new(
            "long-form-narration",
            "A longer narration length limit per story (500,000 characters instead of 200,000).",
            "src/GarreLor.Api/Services/NarrationCapResolver.cs",
            "NarrationLengthPolicy.Resolve"),
        new(
            "cover-without-mark",
            "An author may publish a cover without the GarreLor mark.",
            "src/GarreLor.Api/Services/CoverDesign/CoverDesignBakeService.cs",
            "PremiumAccess.IsPremium"),
        new(
            "no-home-promo-banner",
            "The home page promo banner is not shown.",
            "src/GarreLor.App/GarreLor.App.Shared/Pages/Home/Index.razor",
            "AuthState.CurrentUser?.IsPremium != true"),
        new(
            "membership-trophy",
            "The membership.premium trophy.",
            "src/GarreLor.Api/Controllers/IapController.cs",
            "\"membership.premium\""),
        new(
            "profile-badge",
            "A Premium badge on the profile.",
            "src/GarreLor.App/GarreLor.App.Shared/Pages/Profile/Index.razor",
            "_user.IsPremium")
    ];

    /// <summary>
    /// Claims the membership copy must not make. Each entry gives the reason, the patterns that catch
    /// the claim, and a sample sentence those patterns catch.
    /// </summary>
    public static readonly IReadOnlyList<PremiumExclusion> Exclusions =
    [
        new(
            "not-a-different-catalogue",
            "It is not a different catalogue. Every story is available to every reader regardless of " +
            "Premium status.",
            [
                @"\b(full|complete|unlimited|exclusive)\s+access\s+to\s+(every|all|the\s+(entire|whole))",
                @"\b(voll\w*|unbegrenzt\w*|exklusiv\w*)\s+Zugriff\s+auf\s+(alle|jede)",
                @"\bexclusive\s+(content|stories|chapters)\b",
                @"\bexklusive\w*\s+(Inhalte|Geschichten|Kapitel)\b"
            ],
            "You have full access to every story, plus exclusive content."),
        new(
            "not-a-better-voice",
            "It is not a better voice. There is no separate voice tier for Premium listeners.",
            [
                @"\b(premium|exclusive|better|higher[-\s]quality)\s+(narration\s+)?voices?\s+(tier|quality|only)\b",
                @"\bvoice\s+(tier|quality)\s+for\s+premium\b",
                @"\b(bessere|exklusive|hochwertigere)\s+(Stimme|Stimmen|Vertonung)\s+für\s+Premium\b"
            ],
            "Premium unlocks a higher-quality voice tier."),
        new(
            "not-a-different-player",
            "It is not faster narration or a different player. The player is the same for everyone.",
            [
                @"\b(faster|exclusive|premium)\s+(narration|playback|player)\b",
                @"\b(schnellere|exklusiver?|eigener)\s+(Vertonung|Wiedergabe|Player)\b"
            ],
            "Premium gives you faster narration."),
        new(
            "no-listening-cap-lift",
            "There is no listening cap anywhere, so Premium lifts none — it removes audio ADS.",
            [
                @"\bunlimited\s+(audio|listening|audiobooks|stories|reading|chapters)\b",
                @"\bunbegrenzt\w*\s+(Audio|Hören|Hörbücher|Geschichten|Lesen|Kapitel)\b"
            ],
            "Premium unlocks unlimited audio and offline downloads."),
        new(
            "no-priority-support",
            "There is no support tier. Premium members reach support the way everyone does.",
            [
                @"\bpriority\s+support\b",
                @"\b(bevorzugt\w*|vorrangig\w*|Priorit(y|ä)ts?-?)\s*Support\b"
            ],
            "Priority support"),
        new(
            "no-early-access",
            "There is no early-access gate. Premium members see releases and features when everyone does.",
            [
                @"\bearly\s+access\b",
                @"\b(früh\w*\s+Zugang|Vorabzugang|Vorabzugriff)\b"
            ],
            "Early access to new features"),
        new(
            "no-credit-grant",
            "Premium grants no credits — credits are bought separately (see credits-and-wallet).",
            [
                @"\b\w+\s+(free\s+)?credits\s+(a|per|each|every)\s+month\b",
                @"\bCredits\s+(pro\s+Monat\s+)?(inklusive|gratis|geschenkt)\b"
            ],
            "Premium includes 500 free credits every month.")
    ];

    /// <summary>
    /// The sentences that say what Premium is not.
    /// </summary>
    public static readonly IReadOnlyList<string> HelpArticleNegationAnchors =
    [
        "It is not a different catalogue.",
        "It is not a better voice.",
        "It is not faster narration or a different player."
    ];

    /// <summary>
    /// The files whose copy describes Premium.
    /// </summary>
    public static readonly IReadOnlyList<string> CopySurfaces =
    [
        "src/GarreLor.Initialization.Products/Services/PlanCatalogue.cs",
        "src/GarreLor.App/GarreLor.App.Shared/Resources/SubscriptionResource.resx",
        "src/GarreLor.App/GarreLor.App.Shared/Resources/SubscriptionResource.en-US.resx",
        "src/GarreLor.App/GarreLor.App.Shared/Resources/SubscriptionResource.de-DE.resx",
        "src/GarreLor.Email/Templates/Resources/subscription-activated.en.html",
        "src/GarreLor.Email/Templates/Resources/subscription-activated.de.html",
        "src/GarreLor.Initialization.Data/SeedData/help-articles.yaml",
        "src/GarreLor.Initialization.Data/SeedData/faqs.yaml",
        "src/GarreLor.Initialization.Data/SeedData/legal-documents.yaml",
        // The store listings, one per platform and locale.
        "assets/StoreMarketing/amazon-appstore.en.md",
        "assets/StoreMarketing/amazon-appstore.de.md",
        "assets/StoreMarketing/app-store-ios.en.md",
        "assets/StoreMarketing/app-store-ios.de.md",
        "assets/StoreMarketing/app-store-ipados.en.md",
        "assets/StoreMarketing/app-store-ipados.de.md",
        "assets/StoreMarketing/google-play.en.md",
        "assets/StoreMarketing/google-play.de.md",
        "assets/StoreMarketing/mac-app-store.en.md",
        "assets/StoreMarketing/mac-app-store.de.md",
        "assets/StoreMarketing/microsoft-store.en.md",
        "assets/StoreMarketing/microsoft-store.de.md"
    ];
}
