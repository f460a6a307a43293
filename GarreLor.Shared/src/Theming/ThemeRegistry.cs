namespace GarreLor.Shared.Theming;

/// <summary>
/// The inventory of selectable themes, the seasonal themes, and the map from
/// retired theme ids to their current replacements.
/// </summary>
public static class ThemeRegistry
{
    /// <summary>The signature theme's id.</summary>
    public const string DefaultId = "default";

    /// <summary>The font stylesheet the Default theme uses.</summary>
    public const string DefaultFontHref = "https://fonts.googleapis.com/css2?family=Inter:wght@400;500;600;700&display=swap";

    /// <summary>
    /// Maps a stored theme id to a current one: empty falls back to the default,
    /// a known id stays, and a retired id is mapped through <see cref="LegacyThemeMap"/>.
    /// </summary>
    public static string ResolveLegacyId(string id)
    {
        // Blank or null ids resolve to the default theme.
        if (string.IsNullOrWhiteSpace(id)) return DefaultId;
        // Known ids pass through unchanged, even if also listed as retired.
        if (FindById(id) is not null) return id;
        // An unknown, unmapped id is returned as is, so callers must still handle a missing theme.
        return LegacyThemeMap.TryGetValue(id, out var current) ? current : id;
    }

    /// <summary>
    /// The theme record for an id — by id alone, with no role gate. Callers that
    /// need availability ask <see cref="GetAvailable(IReadOnlyCollection{string})"/>.
    /// </summary>
    public static ThemeManifest? FindById(string id)
    {
        // Seasonal themes are not searched here, so their ids return null.
        if (string.IsNullOrWhiteSpace(id)) return null;
        foreach (var theme in Themes)
            if (string.Equals(theme.Id, id, StringComparison.Ordinal))
                return theme;
        return null;
    }

    /// <summary>
    /// The themes that are offered to a user holding <paramref name="userRoles"/>:
    /// every ungated theme, plus a gated theme whose required role the user has.
    /// </summary>
    public static IReadOnlyList<ThemeManifest> GetAvailable(IReadOnlyCollection<string> userRoles)
    {
        // Returns a new list each call; callers may modify it without touching Themes.
        var available = new List<ThemeManifest>(Themes.Count);
        foreach (var theme in Themes)
            if (theme.IsAvailableTo(userRoles))
                available.Add(theme);
        return available;
    }

    /// <summary>
    /// Order here is the order GetAvailable returns. Ids are matched ordinally, so case matters.
    /// Legend and high-contrast carry no font stylesheet.
    /// </summary>
    public static IReadOnlyList<ThemeManifest> Themes { get; } =
    [
        new(DefaultId, "Default", "The signature GarreLor look.", ThemeMode.System, null, DefaultFontHref),
        new("nebula", "Nebula", "Industrial command-console style — electric blue, plasma cyan, and a void-black starfield.", ThemeMode.Dark, null,
            "https://fonts.googleapis.com/css2?family=Orbitron:wght@400;500;600;700&display=swap"),
        new("velvet", "Velvet", "Drawing-room romance — blush cream, antique gold pinstripe, and gilded book edges.", ThemeMode.Light, null,
            "https://fonts.googleapis.com/css2?family=Cormorant+Garamond:wght@400;500;600;700&display=swap"),
        new("noir", "Noir", "1940s detective fiction — bone paper, printing ink, and amber streetlight glow.", ThemeMode.Dark, null,
            "https://fonts.googleapis.com/css2?family=IBM+Plex+Serif:wght@400;500;600;700&display=swap"),
        new("crimson", "Crimson", "Gothic horror — typewriter manuscript, blood-red borders, and a candle that just blew out.", ThemeMode.Dark, null,
            "https://fonts.googleapis.com/css2?family=Special+Elite&family=IBM+Plex+Serif:wght@400;700&display=swap"),
        new("quill", "Quill", "Literary fiction — warm cream, hairline borders, ghost buttons. Confidence through restraint.", ThemeMode.Light, null,
            "https://fonts.googleapis.com/css2?family=Lora:ital,wght@0,400;0,500;0,600;0,700;1,400;1,500&display=swap"),
        new("parchment", "Parchment", "Historical fiction — aged amber paper, ledger lines, iron-gall ink, leather-bound depths.", ThemeMode.Light, null,
            "https://fonts.googleapis.com/css2?family=EB+Garamond:ital,wght@0,400;0,500;0,600;0,700;1,400&display=swap"),
        new("aether", "Aether", "Paranormal — pale mist, ghost-violet glow, spectral aura. What remains after the wolf has gone.", ThemeMode.Dark, null,
            "https://fonts.googleapis.com/css2?family=Cinzel:wght@400;500;600;700&display=swap"),
        new("legend", "Legend", "Fantasy epic — emerald battlefield, banner-gold, forged steel. The wind never stops.", ThemeMode.Dark),
        new("high-contrast", "High Contrast", "Maximum-legibility theme — pure black and white, bold borders, no animation.", ThemeMode.System),
    ];

    /// <summary>
    /// Seasonal themes: not in <see cref="Themes"/> because they are never a
    /// user's own choice — <see cref="SeasonalThemeCalendar"/> decides what's
    /// active from the date.
    /// </summary>
    public static IReadOnlyList<ThemeManifest> SeasonalThemes { get; } =
    [
        new("christmas", "Christmas", "Snow falls over a lantern-lit village — the Default look during the Christmas days.", ThemeMode.System),
        new("new-year", "New Year", "Fireworks over the skyline — the Default look around New Year's Eve.", ThemeMode.System),
        new("valentine", "Valentine's Day", "Roses and candlelight — the Default look around Valentine's Day.", ThemeMode.System),
        new("carnival", "Carnival", "Confetti and masks — the Default look during Carnival.", ThemeMode.System),
        new("easter", "Easter", "A spring meadow in bloom — the Default look around Easter.", ThemeMode.System),
        new("halloween", "Halloween", "Jack-o-lanterns under a full moon — the Default look around Halloween.", ThemeMode.System),
    ];

    /// <summary>Retired theme id → current theme id.</summary>
    public static IReadOnlyDictionary<string, string> LegacyThemeMap { get; } =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["pulse"] = DefaultId,
            ["pulse-na"] = DefaultId,
            ["lockerroom"] = DefaultId,
            ["daylight"] = DefaultId,
            ["multiverse"] = "nebula",
            ["marquee"] = "velvet",
            ["vignette"] = "velvet",
            ["enchanted"] = "velvet",
            ["wolfsbane"] = "noir",
            ["lcars"] = "noir",
            ["compass"] = "parchment",
            ["field-notes"] = "parchment",
            ["mithril"] = "parchment",
            ["inkwell"] = "quill",
            ["prism"] = "aether",
        };

}
