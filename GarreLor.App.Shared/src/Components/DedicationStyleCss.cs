namespace GarreLor.App.Shared.Components;

/// <summary>
/// Maps the dedication style presets (font, size, color and render mode ids) to CSS values.
/// </summary>
public static class DedicationStyleCss
{
    /// <summary>Default font stack, also used for unknown font ids.</summary>
    public const string DefaultFontFamily = "'Fraunces', Fraunces-fallback, Georgia, serif";

    /// <summary>Default font size, also used for unknown size ids.</summary>
    public const string DefaultSizeRem = "1.1rem";

    /// <summary>Default text color, also used for unknown color ids.</summary>
    public const string DefaultColorVar = "var(--os-primary)";

    /// <summary>Font family CSS value for a font preset id (unknown ids fall back to the default stack).</summary>
    public static string FontFamily(string fontId) => fontId switch
    {
        "sans" => "'Inter', Inter-fallback, Arial, sans-serif",
        "script" => "'Great Vibes', cursive",
        "handwritten" => "'Caveat', cursive",
        "casual" => "'Shadows Into Light', cursive",
        _ => DefaultFontFamily,
    };

    /// <summary>Font size in rem for a size token id (unknown ids fall back to the default).</summary>
    public static string SizeRem(string sizeId) => sizeId switch
    {
        "sm" => "0.95rem",
        "lg" => "1.35rem",
        "xl" => "1.7rem",
        _ => DefaultSizeRem,
    };

    /// <summary>Text color CSS value (a <c>var()</c> reference) for a color token id (unknown ids fall back to the default).</summary>
    public static string ColorVar(string colorId) => colorId switch
    {
        "ink" => "var(--os-dedication-ink)",
        "crimson" => "var(--os-dedication-crimson)",
        "royal" => "var(--os-dedication-royal)",
        "forest" => "var(--os-dedication-forest)",
        "amber" => "var(--os-dedication-amber)",
        "rose" => "var(--os-dedication-rose)",
        _ => DefaultColorVar,
    };

    /// <summary>Where the dedication renders: <c>"page"</c> selects page mode, every other id the footer.</summary>
    public static DedicationRenderMode Mode(string modeId) => modeId switch
    {
        "page" => DedicationRenderMode.Page,
        _ => DedicationRenderMode.Footer,
    };
}
