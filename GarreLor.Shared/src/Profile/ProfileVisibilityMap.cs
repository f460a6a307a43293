/*
 * Holds the per-field visibility settings for a profile and answers whether a given viewer may see
 * a field. Parse turns stored JSON into a map, keeping only known ProfileFieldKeys with a defined
 * ProfileFieldVisibility value. Get falls back to OnlyMe for any field that has no entry. CanView
 * builds on Get, and ToJson writes enum names so that Parse can read them back.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GarreLor.Shared.Profile
{
    public sealed class ProfileVisibilityMap
    {
        /// <summary>
        /// The string enum converter makes ToJson write values as names, such as "Public", instead
        /// of numbers.
        /// </summary>
        private static readonly JsonSerializerOptions s_jsonOptions = new()
        {
            Converters = { new JsonStringEnumConverter() },
        };

        private static readonly HashSet<string> s_knownFieldKeys = new(
            ProfileFieldKeys.All,
            StringComparer.Ordinal);

        private readonly IReadOnlyDictionary<string, ProfileFieldVisibility> _map;

        public ProfileVisibilityMap(IReadOnlyDictionary<string, ProfileFieldVisibility> map)
        {
            // The dictionary is stored as given and not copied here.
            _map = map ?? throw new ArgumentNullException(nameof(map));
        }

        /// <summary>
        /// This never throws on bad input. Blank text, a non-object root or malformed JSON each
        /// give an empty map, and then every field reads as OnlyMe.
        /// </summary>
        public static ProfileVisibilityMap Parse(string? json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new ProfileVisibilityMap(new Dictionary<string, ProfileFieldVisibility>());
            }

            Dictionary<string, ProfileFieldVisibility> result = new();
            try
            {
                using JsonDocument document = JsonDocument.Parse(json);
                JsonElement root = document.RootElement;
                if (root.ValueKind != JsonValueKind.Object)
                {
                    return new ProfileVisibilityMap(result);
                }

                foreach (JsonProperty property in root.EnumerateObject())
                {
                    // Unknown keys are dropped, so a map built by the constructor with extra keys
                    // loses them after a ToJson and Parse round trip.
                    if (!s_knownFieldKeys.Contains(property.Name))
                    {
                        continue;
                    }

                    if (!TryReadVisibility(property.Value, out ProfileFieldVisibility visibility))
                    {
                        continue;
                    }

                    // When a key appears twice, the indexer lets the later value overwrite the
                    // earlier one.
                    result[property.Name] = visibility;
                }
            }
            catch (JsonException)
            {
                return new ProfileVisibilityMap(new Dictionary<string, ProfileFieldVisibility>());
            }

            return new ProfileVisibilityMap(result);
        }

        private static bool TryReadVisibility(JsonElement value, out ProfileFieldVisibility visibility)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String:
                    string? name = value.GetString();
                    // Names match ignoring case. Enum.TryParse also accepts numeric strings such
                    // as "1", so IsDefined is needed to reject values outside the enum.
                    return Enum.TryParse(name, ignoreCase: true, out visibility) && Enum.IsDefined(visibility);
                case JsonValueKind.Number:
                    // Fractions and numbers beyond the int range fail TryGetInt32 and fall through
                    // to the rejection below. An int that is in range but undefined fails
                    // IsDefined instead.
                    if (value.TryGetInt32(out int numeric))
                    {
                        visibility = (ProfileFieldVisibility)numeric;
                        return Enum.IsDefined(visibility);
                    }
                    break;
            }

            // The out value is set only because the compiler requires it; callers skip the
            // property when the result is false.
            visibility = ProfileFieldVisibility.OnlyMe;
            return false;
        }

        /// <summary>
        /// An absent field reads as OnlyMe, and CanView grants that value only to the owner.
        /// </summary>
        public ProfileFieldVisibility Get(string fieldKey)
        {
            return _map.TryGetValue(fieldKey, out ProfileFieldVisibility visibility)
                ? visibility
                : ProfileFieldVisibility.OnlyMe;
        }

        /// <summary>
        /// This separates a stored OnlyMe from the OnlyMe that Get returns for a missing entry.
        /// </summary>
        public bool HasExplicitEntry(string fieldKey)
        {
            return _map.ContainsKey(fieldKey);
        }

        public string ToJson()
        {
            return JsonSerializer.Serialize(_map, s_jsonOptions);
        }

        public bool CanView(string fieldKey, ViewerRelation viewer)
        {
            // The owner sees every field, whatever is stored.
            if (viewer == ViewerRelation.Owner)
            {
                return true;
            }

            ProfileFieldVisibility visibility = Get(fieldKey);
            // A follower may see Public and FollowersOnly fields. Any other relation may see only
            // Public fields.
            return viewer switch
            {
                ViewerRelation.Follower => visibility is ProfileFieldVisibility.Public
                    or ProfileFieldVisibility.FollowersOnly,
                _ => visibility == ProfileFieldVisibility.Public,
            };
        }
    }
}
