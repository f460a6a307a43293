namespace GarreLor.Domain.BabyLoveGrowth;

public static class BlgGuardrailOverrideFlags
{
  /// <summary>Guardrail codes mapped to override feature flag keys.</summary>
  public static readonly IReadOnlyDictionary<string, string> FlagKeyByCode = new Dictionary<string, string>(StringComparer.Ordinal)
  {
    ["earnings_figure"] = "blg-override-earnings-figure",
    ["invented_testimonial"] = "blg-override-invented-testimonial",
    ["scale_claim"] = "blg-override-scale-claim",
    ["language_prefix"] = "blg-override-language-prefix",
    ["escaped_html"] = "blg-override-escaped-html",
    ["h1_in_body"] = "blg-override-h1-in-body",
    ["duplicate_cover"] = "blg-override-duplicate-cover",
  };

  /// <summary>Returns the set of guardrail codes whose override flag is enabled.</summary>
  public static HashSet<string> SuppressedCodes(Func<string, bool> isEnabled)
  {
    // Each flag key is passed to isEnabled once; a code is suppressed only when its own key
    // reports enabled.
    ArgumentNullException.ThrowIfNull(isEnabled);

    return FlagKeyByCode
      .Where(pair => isEnabled(pair.Value))
      .Select(pair => pair.Key)
      .ToHashSet(StringComparer.Ordinal);
  }

  /// <summary>Resolves a guardrail code to its override flag key. Returns false for unknown codes.</summary>
  public static bool TryResolveFlagKey(string code, out string flagKey)
  {
    flagKey = string.Empty;

    // flagKey stays empty on failure: the lookup writes a separate variable, since TryGetValue
    // sets its out value to null for a missing key.
    if (string.IsNullOrWhiteSpace(code) || !FlagKeyByCode.TryGetValue(code, out var key))
    {
      return false;
    }

    flagKey = key;
    return true;
  }
}
