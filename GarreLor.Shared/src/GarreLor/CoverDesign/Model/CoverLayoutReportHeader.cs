using System.Text.Json;

namespace GarreLor.CoverDesign.Model;

/// <summary>
/// Wire contract for carrying a <see cref="CoverLayoutReport"/> in a request header:
/// camel-cased JSON, capped at <see cref="MaxChars"/> characters.
/// </summary>
public static class CoverLayoutReportHeader
{
    public const string Name = "X-Cover-Layout";

    /// <summary>The largest serialized report the header may carry.</summary>
    public const int MaxChars = 8192;

    /// <summary>
    /// Cap applied separately to text layers and collisions, so a reduced report holds at most 24
    /// entries.
    /// </summary>
    private const int MaxReducedEntries = 12;

    /// <summary>
    /// Web defaults give camel-case names and case-insensitive reading, matching the wire contract.
    /// </summary>
    private static readonly JsonSerializerOptions s_json = new(JsonSerializerDefaults.Web);

    public static CoverLayoutReport? TryParse(string? headerValue)
    {
        // A missing or blank header means no report, not an empty one.
        if (string.IsNullOrWhiteSpace(headerValue)) return null;
        try
        {
            var report = JsonSerializer.Deserialize<CoverLayoutReport>(headerValue, s_json);
            // A literal "null" or a body missing either list yields null, so callers never see a
            // null collection.
            return report?.TextLayers is null || report.Collisions is null ? null : report;
        }
        catch (JsonException)
        {
            // Malformed JSON is treated the same as an absent header; other exception types still
            // propagate.
            return null;
        }
    }

    public static string Serialize(CoverLayoutReport report)
    {
        ArgumentNullException.ThrowIfNull(report);
        var json = JsonSerializer.Serialize(report, s_json);
        // Most reports fit whole and go out untouched with Truncated as given.
        if (json.Length <= MaxChars) return json;

        // Keep only overflowed layers first, then also cap the number of entries.
        json = JsonSerializer.Serialize(Reduce(report, int.MaxValue), s_json);
        // Dropping non-overflowed layers loses "fits" information, which is why Truncated is set.
        if (json.Length <= MaxChars) return json;

        // Each step only runs when the previous one is still over MaxChars.
        json = JsonSerializer.Serialize(Reduce(report, MaxReducedEntries), s_json);
        return json.Length <= MaxChars
            ? json
            : JsonSerializer.Serialize(
                new CoverLayoutReport(Array.Empty<CoverTextLayerMetrics>(), Array.Empty<CoverLayerCollision>(),
                    Truncated: true),
                s_json);
    }

    /// <summary>
    /// Text layers keep only overflowed ones; collisions are all kept up to max.
    /// </summary>
    private static CoverLayoutReport Reduce(CoverLayoutReport report, int max) => report with
    {
        TextLayers = report.TextLayers.Where(l => l.Overflowed).Take(max).ToList(),
        Collisions = report.Collisions.Take(max).ToList(),
        Truncated = true,
    };
}
