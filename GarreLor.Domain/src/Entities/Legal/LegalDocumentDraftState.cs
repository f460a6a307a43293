/*
 * Reports whether a legal document's draft differs from its published version by comparing titles,
 * bodies and section overrides with ordinal string equality.
 */
using System;
using System.Linq;
using GarreLor.Domain;

namespace GarreLor.Domain.Entities.Legal;

public static class LegalDocumentDraftState
{
    public static bool HasUnpublishedChanges(LegalDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);

        var published = document.PublishedVersion;
        // With nothing published, a non-blank German title or body or any override counts as a
        // change, and the English draft fields are not consulted.
        if (published is null)
        {
            return !string.IsNullOrWhiteSpace(document.DraftTitleDe)
                || !string.IsNullOrWhiteSpace(document.DraftBodyMarkdownDe)
                || document.SectionOverrides.Count > 0;
        }

        if (document.DraftTitleDe != published.TitleDe
            || document.DraftBodyMarkdownDe != published.BodyMarkdownDe
            || document.DraftTitleEn != published.TitleEn
            || document.DraftBodyMarkdownEn != published.BodyMarkdownEn)
        {
            return true;
        }

        // Comparing counts first means every published override must pair with a draft one once
        // the loop finds all matches; for example, 3 draft against 2 published returns true at
        // once.
        if (document.SectionOverrides.Count != published.SectionOverrides.Count)
        {
            return true;
        }

        foreach (var draftOverride in document.SectionOverrides)
        {
            // Overrides pair up by policy group plus section key, and a duplicate key on the
            // published side resolves to its first match.
            var publishedOverride = published.SectionOverrides.FirstOrDefault(o =>
                o.PolicyGroup == draftOverride.PolicyGroup
                && o.SectionKey == draftOverride.SectionKey);
            if (publishedOverride == null
                || publishedOverride.BodyMarkdownDe != draftOverride.BodyMarkdownDe
                || publishedOverride.BodyMarkdownEn != draftOverride.BodyMarkdownEn)
            {
                return true;
            }
        }

        return false;
    }
}
