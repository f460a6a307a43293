using System.Collections.Immutable;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GarreLor.CoverDesign.Model;

/// <summary>
/// Serializes a <see cref="CoverDesignDocument"/> for persistence and parses it back.
/// </summary>
public static class CoverDesignJson
{
    /// <summary>
    /// Deserialize uses these same options, so renaming a property or enum value breaks reading
    /// stored JSON.
    /// </summary>
    private static readonly JsonSerializerOptions s_options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        // Omit nulls; default-valued fields still serialize.
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters =
        {
            // kebab-case lower, so e.g. CoverLayerKind.BackText <--> "back-text".
            new JsonStringEnumConverter(JsonNamingPolicy.KebabCaseLower),
        },
    };

    public static string Serialize(CoverDesignDocument document) => JsonSerializer.Serialize(document, s_options);

    public static CoverDesignDocument Deserialize(string json)
    {
        var node = JsonNode.Parse(json) as JsonObject
            ?? throw new JsonException("Cover design document is not a JSON object.");

        // A missing or null "v" becomes 0 and is rejected below; a non-integer value throws from
        // GetValue.
        int version = node["v"]?.GetValue<int>() ?? 0;
        // Below 1 (missing field / 0) or above CurrentVersion is unsupported.
        if (version < CoverDesignDocument.MinSupportedVersion ||
            version > CoverDesignDocument.CurrentVersion)
        {
            throw new CoverDesignVersionException(version);
        }

        // Upgrades run on the raw node before binding, so old shapes are fixed while they can
        // still be read.
        if (version < CoverDesignDocument.CurrentVersion)
        {
            UpgradeV1ToV2(node);
        }

        // Must run before binding: a layer without "type" would otherwise bind as the base layer
        // and be skipped rather than read as text.
        EnsureLayerTypeDiscriminators(node);

        var document = JsonSerializer.Deserialize<CoverDesignDocument>(node, s_options)
                       ?? throw new JsonException("Cover design document deserialized to null.");
        // Ids are backfilled after binding because WithId works on typed layers, not JSON nodes.
        return EnsureLayerIds(document);
    }

    /// <summary>
    /// Stamps version 2 onto a v1 node; layer ids are backfilled after binding.
    /// </summary>
    private static void UpgradeV1ToV2(JsonObject node)
    {
        node["v"] = 2;
    }

    /// <summary>
    /// Inserts a leading <c>text</c> type discriminator on every layer that has none.
    /// </summary>
    private static void EnsureLayerTypeDiscriminators(JsonObject node)
    {
        if (node["layers"] is not JsonArray layers)
        {
            return;
        }

        foreach (var layer in layers.OfType<JsonObject>())
        {
            if (layer["type"] == null)
            {
                // Layers without a discriminator are text layers.
                layer.Insert(0, "type", JsonValue.Create("text"));
            }
        }
    }

    /// <summary>
    /// Backfills a fresh <see cref="CoverLayer.Id"/> onto any layer whose id is blank or duplicated; other layers keep their ids verbatim.
    /// </summary>
    private static CoverDesignDocument EnsureLayerIds(CoverDesignDocument doc)
    {
        // Ordinal, so ids that differ only in case are not duplicates.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        List<CoverLayer>? stamped = null;
        for (int i = 0; i < doc.Layers.Count; i++)
        {
            var layer = doc.Layers[i];
            // Blank ("" or whitespace) and already-seen ids are reminted with an id unique in this document.
            if (string.IsNullOrWhiteSpace(layer.Id) || !seen.Add(layer.Id))
            {
                string minted = NewLayerId();
                // Eight hex chars give 2^32 ids, so a clash is rare; the loop redraws until the id
                // is unique in this document.
                while (!seen.Add(minted))
                {
                    minted = NewLayerId();
                }

                // The list is copied only once an id must change, so a document with valid ids
                // comes back unchanged.
                stamped ??= doc.Layers.Take(i).ToList();
                stamped.Add(layer.WithId(minted));
            }
            else
            {
                stamped?.Add(layer);
            }
        }

        // Null means no layer needed an id, so the original instance is returned.
        if (stamped == null)
        {
            return doc;
        }

        // Fields added to CoverDesignDocument must be copied here, or they are lost whenever an id
        // is reminted.
        return new CoverDesignDocument
        {
            V = doc.V,
            Background = doc.Background,
            Layers = stamped,
            Logo = doc.Logo,
        };
    }

    /// <summary>
    /// First 8 of the 32 lowercase hex chars of a new Guid.
    /// </summary>
    private static string NewLayerId() => Guid.NewGuid().ToString("N")[..8];
}
