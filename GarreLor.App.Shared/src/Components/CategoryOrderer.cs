using System.Globalization;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Shared category ordering for the currently selected language: the user's own top categories first (in their configured order),
/// then everything else sorted by its <em>translated</em> name. German languages sort with the German culture, all others with en-US.
/// </summary>
public static class CategoryOrderer
{
    public static List<CategoryDto> Order(
        IReadOnlyList<CategoryDto> categories,
        IReadOnlyList<int> topCategoryIds,
        string language)
    {
        // Only the language code picks the comparer: "de" or any "de-" region uses de-DE,
        // everything else, including an empty string, uses en-US.
        var comparer = StringComparer.Create(CultureFor(language), ignoreCase: true);
        // With no preferences the whole list is simply sorted by translated name.
        if (topCategoryIds.Count == 0)
        {
            return categories.OrderBy(c => c.DisplayName(language), comparer).ToList();
        }

        var byId = new Dictionary<int, CategoryDto>();
        foreach (var category in categories)
        {
            // TryAdd keeps the first category for a duplicate id instead of throwing, so a
            // repeated id in the input cannot break ordering.
            byId.TryAdd(category.Id, category);
        }

        // Preferred ids keep the user's configured order; ids with no matching category are
        // dropped, but a repeated preferred id appears twice.
        var preferred = topCategoryIds.Where(byId.ContainsKey).Select(id => byId[id]).ToList();
        var preferredIds = preferred.Select(c => c.Id).ToHashSet();
        // Every category whose id was picked as preferred is excluded here, so input duplicates of
        // a preferred id do not reappear in the sorted tail.
        var rest = categories.Where(c => !preferredIds.Contains(c.Id)).OrderBy(c => c.DisplayName(language), comparer);
        preferred.AddRange(rest);
        return preferred;
    }

    private static CultureInfo CultureFor(string language) =>
        language.Equals("de", StringComparison.OrdinalIgnoreCase) ||
        language.StartsWith("de-", StringComparison.OrdinalIgnoreCase)
            ? CultureInfo.GetCultureInfo("de-DE")
            : CultureInfo.GetCultureInfo("en-US");
}
