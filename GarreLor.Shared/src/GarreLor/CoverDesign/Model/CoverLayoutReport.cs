namespace GarreLor.CoverDesign.Model;

/// <summary>
/// OverlapFraction is carried as measured; nothing here clamps or checks its range.
/// </summary>
public sealed record CoverLayerCollision(string LayerIdA, string LayerIdB, double OverlapFraction);

/// <summary>
/// The layout measurements of a cover draft: per-layer text fit and overlapping layers.
/// </summary>
/// <param name="Truncated">
/// Set when the report was reduced to fit the transport — see
/// <see cref="CoverLayoutReportHeader.Serialize"/>. A missing entry then means "unknown",
/// not "fits".
/// </param>
public sealed record CoverLayoutReport(
    IReadOnlyList<CoverTextLayerMetrics> TextLayers,
    IReadOnlyList<CoverLayerCollision> Collisions,
    bool Truncated = false)
{
    /// <summary>
    /// Kept out of the JSON so the computed flag never takes header space and is not read back on
    /// parse.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool HasWarnings => Collisions.Count > 0 || TextLayers.Any(l => l.Overflowed);
}
