namespace GarreLor.App.Shared.Layout;

/// <summary>
/// The `data-layout` attribute value for a theme preference: "dark", "light", or none when no preference is set.
/// </summary>
public static class LayoutThemeAttribute
{
    /// <summary>
    /// A null preference yields null, so Blazor omits the data-layout attribute entirely.
    /// </summary>
    public static string? For(bool? isDark) => isDark switch
    {
        true => "dark",
        false => "light",
        _ => null
    };
}
