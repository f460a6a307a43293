namespace GarreLor.CoverDesign.Model;

/// <summary>
/// Enum types for the cover-design document, all kebab-case in JSON (the converter policy).
/// </summary>
public enum CoverLayerKind
{
    Custom,
    Title,
    Subtitle,
    Author,
    Spine,
    /// <summary>
    /// Serialized as "back-text" under the kebab-case policy.
    /// </summary>
    BackText,
}

public enum CoverBackgroundKind
{
    Color,
    Upload,
    Generated,

    /// <summary>
    /// A shared cover-asset blob named by <see cref="CoverBackground.BlobName"/>.
    /// </summary>
    Inherited,

    /// <summary>
    /// A gradient background described by <see cref="CoverBackground.Gradient"/>.
    /// </summary>
    Gradient,
}

public enum CoverShapeKind
{
    Rect,
    Ellipse,
    Star,
    Polygon,
}

/// <summary>
/// Where an image layer's <see cref="CoverImageLayer.BlobName"/> comes from.
/// </summary>
public enum CoverImageSource
{
    /// <summary>
    /// The default, so an image layer without "source" is treated as an upload.
    /// </summary>
    Upload,
    Generated,
    Inherited,
}

public enum CoverImageFit
{
    Crop,
    Contain,
    Center,
    Cover,
}

public enum CoverTextAlign
{
    Center,
    Justify,
    Leading,
    Trailing,
}

public enum CoverFillKind
{
    Color,
    Gradient,
}

public enum CoverGradientType
{
    Linear,
    Radial,
}

public enum CoverLogoVariant
{
    Dark,
    Light,
}

public enum CoverLogoCorner
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
}
