using System;
using GarreLor.Shared.Content;

namespace GarreLor.App.Shared.Components;

/// <summary>Text stats over chapter body text. Pure statics so they are unit
/// testable without a component harness; <see cref="StoryReader"/> feeds them
/// <see cref="ReaderChapter.Content"/> (prose) only — never title, dedication, or
/// the EpubRenderer+ frame/header/corner/motif chrome.</summary>
public static class ReaderTextStats
{
    private static readonly char[] Whitespace = [' ', '\t', '\n', '\r', '\f', '\v'];

    /// <summary>Scene-break markers (<c>*</c>, <c>* * *</c>, <c>—</c>) are
    /// ornament, not prose words — tokens recognised by
    /// <see cref="SceneBreak.IsMarkerToken"/> are excluded from the count.</summary>
    public static int CountWords(string? text)
    {
        // Null, empty and whitespace-only text all count as zero words.
        if (string.IsNullOrWhiteSpace(text))
        {
            return 0;
        }

        var count = 0;
        // RemoveEmptyEntries keeps runs of whitespace from producing empty tokens. Only these six
        // characters split words, so other Unicode spaces stay inside a token.
        foreach (var token in text.Split(Whitespace, StringSplitOptions.RemoveEmptyEntries))
        {
            if (SceneBreak.IsMarkerToken(token))
            {
                continue;
            }

            count++;
        }

        return count;
    }
}
