using System.Collections.Generic;

namespace GarreLor.Shared.DTOs;

/// <summary>Oblíbené kategorie uživatele — seznam ID kategorií.</summary>
public sealed record FavoriteCategoriesDto(IReadOnlyList<int> CategoryIds);
