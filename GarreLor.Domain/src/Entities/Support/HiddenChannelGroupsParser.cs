using System;
using GarreLor.Domain;

namespace GarreLor.Domain.Entities.Support;

/// <summary>
/// Parses a comma- or pipe-separated list of <see cref="HiddenChannelGroups"/>
/// names (case-insensitive) into the combined flags value. Unknown tokens are skipped;
/// null, empty or whitespace input yields <c>None</c>.
/// </summary>
public static class HiddenChannelGroupsParser
{
    public static HiddenChannelGroups Parse(string? raw)
    {
        // Null, empty or whitespace input means "hidden from no one".
        if (string.IsNullOrWhiteSpace(raw))
        {
            return HiddenChannelGroups.None;
        }

        var result = HiddenChannelGroups.None;
        // Both separators are accepted and tokens are trimmed, so "Foo, bar|Baz" yields three
        // tokens; empty pieces from doubled separators are dropped.
        var tokens = raw.Split(new[] { '|', ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (var token in tokens)
        {
            // Matching ignores case; an unknown token is skipped instead of failing the whole
            // parse. Enum.TryParse also accepts numeric strings, so a token like "3" sets those
            // bits.
            if (Enum.TryParse<HiddenChannelGroups>(token, ignoreCase: true, out var flag))
            {
                // OR-ing makes duplicate tokens harmless: "A,A" gives the same value as "A".
                result |= flag;
            }
        }

        return result;
    }
}
