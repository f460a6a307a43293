using System.Text.Json.Serialization;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// The persisted shape of the details an offline download keeps for a story:
/// the included field keys plus category, tags, main characters, locations and
/// copyright line. Serialized as JSON with web defaults.
/// </summary>
public sealed record KeptStoryDetails
{
    /// <summary>Field-key vocabulary.</summary>
    public const string Category = "category";
    public const string Tags = "tags";
    public const string Characters = "characters";
    public const string Locations = "locations";
    public const string Copyright = "copyright";
    /// <summary>Key for the read order kept for the downloaded chapters; it is
    /// not rendered by <see cref="ToPlainText"/>.</summary>
    public const string ChapterOrder = "chapterOrder";

    /// <summary>
    /// Web defaults read property names case-insensitively. The explicit JsonPropertyName
    /// attributes fix the stored names, so renaming a C# property does not change the stored form.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions s_json =
        new(System.Text.Json.JsonSerializerDefaults.Web);

    /// <summary>Field keys included in the offline version, in order.
    /// Unknown values are kept but not rendered.</summary>
    [JsonPropertyName("fields")]
    public IReadOnlyList<string> Fields { get; init; } = [];

    /// <summary>The kept category NAME.</summary>
    [JsonPropertyName("categoryName")]
    public string? CategoryName { get; init; }

    /// <summary>The kept tag NAMES.</summary>
    [JsonPropertyName("tagNames")]
    public IReadOnlyList<string>? TagNames { get; init; }

    /// <summary>Main characters (name, estimated age, description).</summary>
    [JsonPropertyName("mainCharacters")]
    public IReadOnlyList<MainCharacterInputDto>? MainCharacters { get; init; }

    /// <summary>Locations (name, description).</summary>
    [JsonPropertyName("locations")]
    public IReadOnlyList<LocationInputDto>? LocationList { get; init; }

    /// <summary>The exact copyright line as kept.</summary>
    [JsonPropertyName("copyrightLine")]
    public string? CopyrightLine { get; init; }

    /// <summary>Serializes to the canonical wire form (web defaults).</summary>
    public string Serialize() => System.Text.Json.JsonSerializer.Serialize(this, s_json);

    /// <summary>
    /// The kept snapshot as plain text, one line per included field in
    /// <see cref="Fields"/> order. <paramref name="label"/> supplies the label
    /// for each field key.
    /// </summary>
    public string ToPlainText(Func<string, string> label)
    {
        var sb = new System.Text.StringBuilder();
        // A plain '\n' is used instead of AppendLine so the output does not depend on the
        // platform's line ending.
        void Line(string line) => sb.Append(line).Append('\n');

        foreach (var field in Fields)
        {
            switch (field)
            {
                // Keys not matched here, including ChapterOrder and unknown values, produce no
                // line. A duplicate key prints its line again.
                case Category:
                    if (string.IsNullOrWhiteSpace(CategoryName)) break;
                    Line($"{label(field)}: {CategoryName}");
                    break;
                case Tags:
                    // Null tags print the label with nothing after it, for example "Tags: ".
                    Line($"{label(field)}: {string.Join(", ", TagNames ?? [])}");
                    break;
                case Characters:
                    Line($"{label(field)}:");
                    foreach (var c in MainCharacters ?? [])
                    {
                        // For example a character "Ann" aged "30" with description "a pilot"
                        // prints "- Ann (30): a pilot"; blank parts are dropped with their
                        // punctuation.
                        var age = string.IsNullOrWhiteSpace(c.EstimatedAge) ? string.Empty : $" ({c.EstimatedAge})";
                        var desc = string.IsNullOrWhiteSpace(c.Description) ? string.Empty : $": {c.Description}";
                        Line($"- {c.Name}{age}{desc}");
                    }
                    break;
                case Locations:
                    Line($"{label(field)}:");
                    foreach (var l in LocationList ?? [])
                    {
                        var desc = string.IsNullOrWhiteSpace(l.Description) ? string.Empty : $": {l.Description}";
                        Line($"- {l.Name}{desc}");
                    }
                    break;
                case Copyright:
                    Line($"{label(field)}: {CopyrightLine}");
                    break;
            }
        }
        return sb.ToString().TrimEnd();
    }

    /// <summary>Parses a stored snapshot; null for blank or non-JSON payloads.</summary>
    public static KeptStoryDetails? TryParse(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        // Only JsonException is caught. A literal "null" payload also yields null through
        // Deserialize.
        try { return System.Text.Json.JsonSerializer.Deserialize<KeptStoryDetails>(json, s_json); }
        catch (System.Text.Json.JsonException) { return null; }
    }
}
