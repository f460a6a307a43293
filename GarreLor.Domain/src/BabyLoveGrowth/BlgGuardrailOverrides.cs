/*
 * Parses a JSON list of guardrail overrides and collects their codes into an ordinal set, where
 * duplicate codes collapse. Blank or malformed JSON yields no overrides.
 */
namespace GarreLor.Domain.BabyLoveGrowth;

public static class BlgGuardrailOverrides
{
  public static IReadOnlyList<GuardrailOverride> Parse(string? json)
  {
    if (string.IsNullOrWhiteSpace(json))
    {
      return [];
    }

    try
    {
      // A JSON null literal deserializes to null, so it falls back to an empty list.
      return System.Text.Json.JsonSerializer.Deserialize<List<GuardrailOverride>>(json, GuardrailJson.Options) ?? [];
    }
    catch (System.Text.Json.JsonException)
    {
      return [];
    }
  }

  public static HashSet<string> OverriddenCodes(string? json) =>
    Parse(json).Select(o => o.Code).ToHashSet(StringComparer.Ordinal);
}
