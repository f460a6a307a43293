namespace GarreLor.CoverDesign.Model;

/// <summary>
/// A book's cover design: a background plus an ordered stack of layers, serialized as
/// version-stamped JSON. Every holder treats an instance as immutable.
/// </summary>
/// <remarks>
/// Wire JSON uses camelCase properties and kebab-case enum values. This build supports
/// versions 1-2 only and throws on anything else; version 2 identity-stamps layers.
/// </remarks>
public sealed class CoverDesignDocument
{
    /// <summary>
    /// Raising this needs a matching upgrade step in CoverDesignJson.Deserialize, which reads every
    /// version from MinSupportedVersion up to this one.
    /// </summary>
    public const int CurrentVersion = 2;

    /// <summary>
    /// Oldest version this build reads; documents without a version field are rejected at parse.
    /// </summary>
    public const int MinSupportedVersion = 1;

    /// <summary>
    /// Hard cap on <see cref="Layers"/> count.
    /// </summary>
    public const int MaxLayers = 40;

    /// <summary>Cap on image layers.</summary>
    public const int MaxImageLayers = 8;

    /// <summary>
    /// Cap on image layers backed by generated covers.
    /// </summary>
    public const int MaxGeneratedImageLayers = 3;

    /// <summary>
    /// Returns a new instance on each read, so callers never share one default document.
    /// </summary>
    public static CoverDesignDocument Empty => new();

    /// <summary>
    /// Defaults to CurrentVersion, so newly built documents serialize as the current version
    /// without setting V.
    /// </summary>
    public int V { get; init; } = CurrentVersion;
    public CoverBackground Background { get; init; } = new();
    public IReadOnlyList<CoverLayer> Layers { get; init; } = [];
    public CoverLogo Logo { get; init; } = new();
}

/// <summary>
/// Which of BlobName, Color, Gradient and Prompt apply depends on Kind; the others may be null and
/// are omitted from JSON.
/// </summary>
public sealed class CoverBackground
{
    /// <summary>Fallback solid background color.</summary>
    public const string DefaultColor = "#1B1033";

    /// <summary>
    /// A background with no kind in JSON binds as a solid color.
    /// </summary>
    public CoverBackgroundKind Kind { get; init; } = CoverBackgroundKind.Color;
    public string? BlobName { get; init; }
    public string? Color { get; init; }
    public CoverBackgroundPrompt? Prompt { get; init; }
    public CoverGradient? Gradient { get; init; }
    public CoverImageFilter? Filter { get; init; }
}

/// <summary>Options for the background generation prompt.</summary>
public sealed class CoverBackgroundPrompt
{
    /// <summary>
    /// Defaults to true, so a prompt without this field uses the description.
    /// </summary>
    public bool UseDescription { get; init; } = true;
    public bool UseCategory { get; init; }
    public string? Custom { get; init; }
}

/// <summary>
/// A single layer (text / shape / image). Each carries <see cref="Id"/>, a document-scoped stable identity.
/// </summary>
[System.Text.Json.Serialization.JsonPolymorphic(
    TypeDiscriminatorPropertyName = "type",
    UnknownDerivedTypeHandling = System.Text.Json.Serialization.JsonUnknownDerivedTypeHandling.FallBackToNearestAncestor,
    IgnoreUnrecognizedTypeDiscriminators = true)]
[System.Text.Json.Serialization.JsonDerivedType(typeof(CoverTextLayer), "text")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(CoverShapeLayer), "shape")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(CoverImageLayer), "image")]
public class CoverLayer
{
    /// <summary>
    /// Document-scoped stable identity: 8 lowercase hex chars, minted at load when missing or duplicated.
    /// </summary>
    public string Id { get; init; } = string.Empty;

    /// <summary>Optional display name.</summary>
    public string? Name { get; init; }

    /// <summary>Position as a fraction of the canvas; 0.5 is the centre.</summary>
    public double X { get; init; } = 0.5;
    /// <summary>
    /// Fraction of canvas height, matching X; 0.5 is the centre.
    /// </summary>
    public double Y { get; init; } = 0.5;

    /// <summary>Layer width as a fraction of canvas width.</summary>
    public double W { get; init; } = 0.8;

    /// <summary>Rotation in degrees.</summary>
    public double Rotation { get; init; }

    /// <summary>1 opaque, 0 invisible, in between translucent.</summary>
    public double Opacity { get; init; } = 1;

    /// <summary>
    /// A hidden layer stays in the list, so its id and any blob it holds still count.
    /// </summary>
    public bool Hidden { get; init; }

    public bool Locked { get; init; }

    /// <summary>
    /// Protected so only the three derived layer types exist; JSON binds unknown type values to
    /// this base through IgnoreUnrecognizedTypeDiscriminators.
    /// </summary>
    [System.Text.Json.Serialization.JsonConstructor]
    protected CoverLayer() { }

    /// <summary>Reconstructs this layer with a new id (<see cref="Id"/> is init-only); the load path uses it to backfill legacy documents.</summary>
    public virtual CoverLayer WithId(string id) => new CoverLayer
    {
        Id = id,
        Name = Name,
        X = X,
        Y = Y,
        W = W,
        Rotation = Rotation,
        Hidden = Hidden,
        Locked = Locked,
        Opacity = Opacity,
    };
}

public sealed class CoverTextLayer : CoverLayer
{
    public CoverLayerKind Kind { get; init; } = CoverLayerKind.Custom;
    public string Text { get; init; } = string.Empty;
    public string Font { get; init; } = "inter";

    /// <summary>
    /// Font size as a fraction of the canvas; 0.06 is 6%.
    /// </summary>
    public double SizePct { get; init; } = 0.06;

    public CoverTextAlign Align { get; init; } = CoverTextAlign.Center;
    public string Color { get; init; } = "#FFFFFF";

    public bool Bold { get; init; }

    public bool Italic { get; init; }

    public bool Underline { get; init; }

    /// <summary>
    /// Optional text outline; null = no outline, omitted.
    /// </summary>
    public CoverStroke? Stroke { get; init; }

    /// <summary>
    /// Optional text shadow; null = no shadow, omitted.
    /// </summary>
    public CoverShadow? Shadow { get; init; }

    /// <summary>
    /// Every property must be copied here; a property added to this class and left out is silently
    /// reset to its default when a load remints the id.
    /// </summary>
    public override CoverLayer WithId(string id) => new CoverTextLayer
    {
        Id = id,
        Name = Name,
        X = X,
        Y = Y,
        W = W,
        Rotation = Rotation,
        Hidden = Hidden,
        Locked = Locked,
        Opacity = Opacity,
        Kind = Kind,
        Text = Text,
        Font = Font,
        SizePct = SizePct,
        Align = Align,
        Color = Color,
        Bold = Bold,
        Italic = Italic,
        Underline = Underline,
        Stroke = Stroke,
        Shadow = Shadow,
    };
}

public sealed class CoverShapeLayer : CoverLayer
{
    /// <summary>
    /// Defaults to Rect, the first enum value.
    /// </summary>
    public CoverShapeKind Shape { get; init; }

    /// <summary>
    /// Layer height as a fraction of canvas height.
    /// </summary>
    public double H { get; init; } = 0.2;

    /// <summary>
    /// Corner rounding as a fraction; only meaningful for rect shapes.
    /// </summary>
    public double CornerRadiusPct { get; init; }

    /// <summary>
    /// Star point count; only read for stars.
    /// </summary>
    public int Points { get; init; } = 5;

    /// <summary>
    /// Polygon side count; only read for polygons.
    /// </summary>
    public int Sides { get; init; } = 6;

    /// <summary>
    /// A fresh fill per layer, so the default white fill is never shared between layers.
    /// </summary>
    public CoverFill Fill { get; init; } = new();

    /// <summary>
    /// Optional shape outline; null = no outline, omitted.
    /// </summary>
    public CoverStroke? Stroke { get; init; }

    /// <summary>
    /// Optional shape shadow; null = no shadow, omitted.
    /// </summary>
    public CoverShadow? Shadow { get; init; }

    /// <summary>
    /// Every property must be copied here; one left out is reset to its default when a load remints
    /// the id.
    /// </summary>
    public override CoverLayer WithId(string id) => new CoverShapeLayer
    {
        Id = id,
        Name = Name,
        X = X,
        Y = Y,
        W = W,
        Rotation = Rotation,
        Hidden = Hidden,
        Locked = Locked,
        Opacity = Opacity,
        H = H,
        Shape = Shape,
        CornerRadiusPct = CornerRadiusPct,
        Points = Points,
        Sides = Sides,
        Fill = Fill,
        Stroke = Stroke,
        Shadow = Shadow,
    };
}

public sealed class CoverImageLayer : CoverLayer
{
    /// <summary>
    /// Layer height as a fraction of canvas height.
    /// </summary>
    public double H { get; init; } = 0.3;

    /// <summary>
    /// Stored blob backing this image layer.
    /// </summary>
    public string? BlobName { get; init; }

    /// <summary>
    /// Absent = <see cref="CoverImageSource.Upload"/>.
    /// </summary>
    public CoverImageSource Source { get; init; } = CoverImageSource.Upload;

    /// <summary>
    /// Defaults to Crop, the first enum value.
    /// </summary>
    public CoverImageFit Fit { get; init; }

    public double CornerRadiusPct { get; init; }

    /// <summary>
    /// Optional image filter; null means none.
    /// </summary>
    public CoverImageFilter? Filter { get; init; }

    /// <summary>
    /// Optional image outline; null means none.
    /// </summary>
    public CoverStroke? Stroke { get; init; }

    /// <summary>
    /// Optional image shadow; null means none.
    /// </summary>
    public CoverShadow? Shadow { get; init; }

    /// <summary>
    /// Every property must be copied here; one left out is reset to its default when a load remints
    /// the id, which could drop BlobName and lose the blob from ownership.
    /// </summary>
    public override CoverLayer WithId(string id) => new CoverImageLayer
    {
        Id = id,
        Name = Name,
        X = X,
        Y = Y,
        W = W,
        Rotation = Rotation,
        Hidden = Hidden,
        Locked = Locked,
        Opacity = Opacity,
        H = H,
        BlobName = BlobName,
        Source = Source,
        Fit = Fit,
        CornerRadiusPct = CornerRadiusPct,
        Filter = Filter,
        Stroke = Stroke,
        Shadow = Shadow,
    };
}

/// <summary>
/// Shape fill (color, or gradient).
/// </summary>
public sealed class CoverFill
{
    /// <summary>
    /// Color is used unless Kind is Gradient.
    /// </summary>
    public CoverFillKind Kind { get; init; } = CoverFillKind.Color;
    public string Color { get; init; } = "#FFFFFF";

    /// <summary>
    /// Used when Kind = gradient.
    /// </summary>
    public CoverGradient? Gradient { get; init; }
}

public sealed class CoverGradient
{
    /// <summary>
    /// Defaults to Linear, the first enum value.
    /// </summary>
    public CoverGradientType Type { get; init; }

    /// <summary>
    /// Degrees; used when Type = linear.
    /// </summary>
    public double Angle { get; init; }

    /// <summary>
    /// Gradient color stops.
    /// </summary>
    public IReadOnlyList<CoverGradientStop> Stops { get; init; } = [];
}

/// <summary>
/// One gradient stop.
/// </summary>
public sealed class CoverGradientStop
{
    /// <summary>
    /// Position of the stop along the gradient, as a fraction.
    /// </summary>
    public double Pos { get; init; }
    public string Color { get; init; } = "#000000";
}

public sealed class CoverImageFilter
{
    /// <summary>
    /// Brightness, contrast and saturation are multipliers, so 1 leaves the image unchanged.
    /// </summary>
    public double Brightness { get; init; } = 1;
    public double Contrast { get; init; } = 1;
    public double Saturation { get; init; } = 1;
    public double HueDeg { get; init; }
    public double BlurPct { get; init; }
}

/// <summary>
/// Optional text/shape/image outline.
/// </summary>
public sealed class CoverStroke
{
    public string Color { get; init; } = "#000000";

    /// <summary>
    /// Outline width as a fraction of canvas height.
    /// </summary>
    public double WidthPct { get; init; } = 0.003;
}

/// <summary>
/// Optional text/shape/image shadow.
/// </summary>
public sealed class CoverShadow
{
    /// <summary>
    /// Eight hex digits: the last pair is alpha, making the default shadow translucent black.
    /// </summary>
    public string Color { get; init; } = "#000000A0";

    /// <summary>
    /// Offset as a fraction of canvas height.
    /// </summary>
    public double DxPct { get; init; } = 0.004;
    public double DyPct { get; init; } = 0.006;

    /// <summary>
    /// Blur as a fraction of canvas height.
    /// </summary>
    public double BlurPct { get; init; } = 0.008;
}

public sealed class CoverLogo
{
    /// <summary>
    /// Defaults to Dark, the first enum value.
    /// </summary>
    public CoverLogoVariant Variant { get; init; }
    public CoverLogoCorner Corner { get; init; } = CoverLogoCorner.BottomRight;
    public bool Hidden { get; init; }
}
