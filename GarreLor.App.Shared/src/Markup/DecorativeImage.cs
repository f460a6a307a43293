namespace GarreLor.App.Shared.Markup;

/// <summary>
/// Marker constants for decorative image markup.
/// </summary>
public static class DecorativeImage
{
    /// <summary>
    /// Use for decorative images only: an empty <c>alt</c>.
    /// </summary>
    public const string Alt = "";
}
