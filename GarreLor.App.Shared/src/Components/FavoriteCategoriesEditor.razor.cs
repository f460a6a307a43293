using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Shared sub-page component that renders the favourite-categories chip-grid editor.
///
/// <para>
/// The component fetches the category list from
/// <see cref="IGarreLorApiClient.GetCategoriesAsync"/> on first render and keeps
/// only the top-level categories, ordered by display order and name.
/// </para>
///
/// <para>
/// The component owns no state beyond its loaded chip list and the selection
/// currently highlighted the host page passes via the <see cref="Selected" />
/// parameter. Toggling a chip raises
/// <see cref="SelectedChanged"/> with the updated id list — the host's existing
/// save path then takes over.
/// </para>
/// </summary>
public class FavoriteCategoriesEditor : ComponentBase
{
    /// <summary>
    /// Blazor CSS isolation marks every element with this bare attribute so the component's scoped
    /// stylesheet applies; each element opened below must carry it or its styles stop matching.
    /// </summary>
    private const string ScopeAttribute = "b-hlbzt4ftt6";

    [Inject] private ICultureService CultureService { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;

    /// <summary>The category ids currently highlighted. The component does not
    /// retain selection state itself — it is owned by the parent page.</summary>
    [Parameter] public IReadOnlyList<int> Selected { get; set; } = Array.Empty<int>();

    /// <summary>Invoked with the new selection list every time the user toggles a
    /// chip.</summary>
    [Parameter] public EventCallback<IReadOnlyList<int>> SelectedChanged { get; set; }

    /// <summary>aria-label for the chip group.</summary>
    [Parameter] public string GroupLabel { get; set; } = "Favorite categories";

    /// <summary>Loading hint shown while the categories API call is in flight.</summary>
    [Parameter] public string LoadingText { get; set; } = "Loading…";

    /// <summary>Empty-state copy shown when the API returns no categories.</summary>
    [Parameter] public string EmptyText { get; set; } = "No categories available.";

    private readonly List<CategoryDto> _categories = new();
    private HashSet<int> _selected = new();
    private bool _loading = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "favorite-categories");
        builder.AddAttribute(2, "data-testid", "favorite-categories-editor");
        builder.AddAttribute(3, ScopeAttribute);

        if (_loading)
        {
            builder.OpenElement(4, "p");
            builder.AddAttribute(5, "class", "favorite-categories__hint");
            builder.AddAttribute(6, ScopeAttribute);
            builder.AddContent(7, LoadingText);
            builder.CloseElement();
        }
        else if (_categories.Count == 0)
        {
            builder.OpenElement(8, "p");
            builder.AddAttribute(9, "class", "favorite-categories__hint");
            builder.AddAttribute(10, ScopeAttribute);
            builder.AddContent(11, EmptyText);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "favorite-categories__chips");
            builder.AddAttribute(14, "role", "group");
            builder.AddAttribute(15, "aria-label", GroupLabel);
            builder.AddAttribute(16, ScopeAttribute);

            foreach (var cat in _categories)
            {
                var isSelected = _selected.Contains(cat.Id);
                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "type", "button");
                builder.AddAttribute(19, "class",
                    "favorite-categories__chip " + (isSelected ? "favorite-categories__chip--selected" : ""));
                builder.AddAttribute(20, "data-testid", "favorite-category-chip");
                builder.AddAttribute(21, "data-category-id", cat.Id);
                builder.AddAttribute(22, "aria-pressed", isSelected.ToString().ToLowerInvariant());
                builder.AddAttribute(23, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAsync(cat.Id)));
                builder.AddAttribute(24, ScopeAttribute);
                builder.AddContent(25, DisplayName(cat));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Rebuilds the lookup from the parent's list on every parameter pass, so a host that changes
    /// or clears Selected is reflected on the next render; duplicate ids in Selected collapse to
    /// one.
    /// </summary>
    protected override void OnParametersSet()
    {
        _selected = new HashSet<int>();
        foreach (var id in Selected) _selected.Add(id);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The categories are fetched once, after the first render, so the loading hint is painted
        // before the API call; later renders reuse the loaded list.
        if (!firstRender) return;

        try
        {
            var all = await ApiClient.GetCategoriesAsync();
            _categories.Clear();
            // Only categories without a parent become chips; ties in DisplayOrder fall back to
            // Name, e.g. two entries with order 1 show in alphabetical order.
            _categories.AddRange(
                all.Where(c => !c.ParentCategoryId.HasValue)
                   .OrderBy(c => c.DisplayOrder)
                   .ThenBy(c => c.Name));
        }
        catch
        {
            // Component is best-effort. Leave the chip list empty so the
            // empty-state copy is shown instead of breaking the page.
        }
        finally
        {
            _loading = false;
            // A manual re-render is needed because the list was filled after rendering; it runs on
            // success and on failure so the loading hint never stays up.
            StateHasChanged();
        }
    }

    private async Task ToggleAsync(int categoryId)
    {
        // HashSet.Add returns false when the id is already present, which turns this into a
        // toggle: a second click on the same chip removes it.
        if (!_selected.Add(categoryId))
        {
            _selected.Remove(categoryId);
        }
        // A fresh array is passed so the parent gets a snapshot; the set is rebuilt from Selected
        // on the next parameter pass anyway.
        await SelectedChanged.InvokeAsync(_selected.ToArray());
    }

    // ── Locale-aware chip label ─────────────────────────────────
    // CategoryDto has both Name and NameDe (German label). The chip grid
    // displays NameDe on non-English cultures, Name otherwise. Falls back to
    // Name so a missing NameDe never leaves the chip blank.
    private bool IsEnglish
    {
        get
        {
            var culture = CultureService.CurrentCulture;
            // Only the first two letters count, so "en-GB" and "en-US" both read as English; a
            // culture shorter than two characters is treated as English.
            var isoShort = culture.Length >= 2 ? culture.Substring(0, 2) : "en";
            return isoShort == "en"; // default fallback
        }
    }

    private string DisplayName(CategoryDto cat)
        => IsEnglish || string.IsNullOrWhiteSpace(cat.NameDe) ? cat.Name : cat.NameDe;
}
