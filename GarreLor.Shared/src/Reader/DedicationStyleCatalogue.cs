namespace GarreLor.Shared.Reader;

/// <summary>
/// One allowed dedication styling choice: a stable persisted <paramref name="Id"/>, the localized resource
/// key and an explicit <paramref name="SortOrder"/>. The Id is what persistence stores — never the key or its text.
/// </summary>
public sealed record DedicationStyleEntry(string Id, string NameKey, int SortOrder);

/// <summary>
/// The closed set of per-story dedication styling choices, as stable persisted Ids with explicit SortOrder.
/// A styling id outside this set (when non-null) is invalid. Null is always allowed and means "use the
/// owner's saved dedication styling".
/// </summary>
public static class DedicationStyleCatalogue
{
    /// <summary>Persisted default per facet.</summary>
    public const string DefaultFontId = "serif";
    /// <summary>
    /// Each default must stay an Id present in its facet list, or the default itself would fail
    /// validation.
    /// </summary>
    public const string DefaultSizeId = "md";
    public const string DefaultColorId = "theme";
    public const string DefaultModeId = "footer";

    /// <summary>
    /// SortOrder values step by 10, leaving room to insert new choices without renumbering;
    /// existing Ids must never change since persistence stores them.
    /// </summary>
    public static IReadOnlyList<DedicationStyleEntry> Fonts { get; } = new[]
    {
        new DedicationStyleEntry("serif", "DedicationFont_Serif", 10),
        new DedicationStyleEntry("sans", "DedicationFont_Sans", 20),
        new DedicationStyleEntry("script", "DedicationFont_Script", 30),
        new DedicationStyleEntry("handwritten", "DedicationFont_Handwritten", 40),
        new DedicationStyleEntry("casual", "DedicationFont_Casual", 50),
    };

    public static IReadOnlyList<DedicationStyleEntry> Sizes { get; } = new[]
    {
        new DedicationStyleEntry("sm", "DedicationSize_Sm", 10),
        new DedicationStyleEntry("md", "DedicationSize_Md", 20),
        new DedicationStyleEntry("lg", "DedicationSize_Lg", 30),
        new DedicationStyleEntry("xl", "DedicationSize_Xl", 40),
    };

    public static IReadOnlyList<DedicationStyleEntry> Colors { get; } = new[]
    {
        new DedicationStyleEntry("theme", "DedicationColor_Theme", 10),
        new DedicationStyleEntry("ink", "DedicationColor_Ink", 20),
        new DedicationStyleEntry("crimson", "DedicationColor_Crimson", 30),
        new DedicationStyleEntry("royal", "DedicationColor_Royal", 40),
        new DedicationStyleEntry("forest", "DedicationColor_Forest", 50),
        new DedicationStyleEntry("amber", "DedicationColor_Amber", 60),
        new DedicationStyleEntry("rose", "DedicationColor_Rose", 70),
    };

    public static IReadOnlyList<DedicationStyleEntry> Modes { get; } = new[]
    {
        new DedicationStyleEntry("footer", "DedicationMode_Footer", 10),
        new DedicationStyleEntry("page", "DedicationMode_Page", 20),
    };

    /// <summary>True when <paramref name="id"/> is null (use saved) or a known font id.</summary>
    public static bool IsValidFont(string? id) => IsNullOrKnown(id, Fonts);
    public static bool IsValidSize(string? id) => IsNullOrKnown(id, Sizes);
    public static bool IsValidColor(string? id) => IsNullOrKnown(id, Colors);
    public static bool IsValidMode(string? id) => IsNullOrKnown(id, Modes);

    private static bool IsNullOrKnown(string? id, IReadOnlyList<DedicationStyleEntry> entries)
    {
        // Null means "use the owner's saved styling" and is valid for every facet, but an empty
        // string is not a known id and is rejected.
        if (id is null) return true;
        foreach (DedicationStyleEntry e in entries)
            if (string.Equals(e.Id, id, StringComparison.Ordinal)) return true;
        return false;
    }
}
