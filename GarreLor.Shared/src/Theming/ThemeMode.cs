namespace GarreLor.Shared.Theming;

/// <summary>
/// Which surface palette a viewer sees: the DS1c light surfaces, the DS1c dark surfaces, or the
/// platform's own preference. Lives here because Web stamps the result into a document attribute
/// and Api must be able to validate a stored preference — and neither may take the other's
/// reference just for an enum.
/// </summary>
/// <remarks>
/// Persisted by name in <c>user_preferences.theme_mode</c>, so the declaration order is the
/// serialization order: append only, never reorder.
/// </remarks>
public enum ThemeMode
{
    /// <summary>The parchment surface palette (DS1c `:root`).</summary>
    Light,

    /// <summary>The "Library by night" palette (DS1c `@media (prefers-color-scheme: dark)`).</summary>
    Dark,

    /// <summary>Follow the platform's <c>prefers-color-scheme</c>, client-side.</summary>
    System,
}
