/*
 * Try-pattern lookup of inline SVG markup by ornament id, with an overload that also takes a
 * viewBox.
 */
using GarreLor.Shared.Reader;
using Microsoft.AspNetCore.Components;

namespace GarreLor.App.Shared.Services;

public interface IOrnamentInlineSvgProvider
{
    bool TryGetMarkup(string ornamentId, out MarkupString markup);
    bool TryGetMarkup(string ornamentId, string viewBox, out MarkupString markup);
}
