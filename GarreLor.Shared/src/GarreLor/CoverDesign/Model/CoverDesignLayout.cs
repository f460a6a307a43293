namespace GarreLor.CoverDesign.Model;

/// <summary>
/// A normalized cover-local layout rectangle. Coordinates and dimensions are fractions of the card.
/// </summary>
public sealed record CoverLayoutBox(double X, double Y, double W, double H)
{
    /// <summary>
    /// Derived values are ignored in JSON so only X, Y, W and H are stored.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public double Right => X + W;

    [System.Text.Json.Serialization.JsonIgnore]
    public double Bottom => Y + H;

    /// <summary>
    /// Negative sizes count as zero, so an inverted box has no area.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public double Area => Math.Max(0, W) * Math.Max(0, H);

    /// <summary>Calculates the intersection area without allocating a third layout box.</summary>
    public double IntersectionArea(CoverLayoutBox other)
    {
        ArgumentNullException.ThrowIfNull(other);
        double width = Math.Min(Right, other.Right) - Math.Max(X, other.X);
        double height = Math.Min(Bottom, other.Bottom) - Math.Max(Y, other.Y);
        // Boxes that only touch edges give zero and do not intersect; e.g. (0,0,0.5,0.5) and
        // (0.25,0.25,0.5,0.5) overlap by 0.25×0.25 = 0.0625.
        return width <= 0 || height <= 0 ? 0 : width * height;
    }

    public bool Intersects(CoverLayoutBox other)
        => IntersectionArea(other) > 0;
}

/// <summary>
/// Immutable text-layout observations for one text layer.
/// </summary>
public sealed record CoverTextLayerMetrics(
    string LayerId,
    string? Name,
    double SizePct,
    int LineCount,
    int AuthoredLineCount,
    bool Wrapped,
    bool OutsideCanvas,
    bool Overflowed,
    CoverLayoutBox Box);
