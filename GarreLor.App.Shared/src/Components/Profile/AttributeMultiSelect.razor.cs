using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components.Profile;

/// <summary>
/// A chip-style multi-select over one multi-select attribute catalog
/// (profession, hobby, sport, religion or language). Items are pre-sorted by
/// the server per the catalog's SortMode, so this control never re-sorts them.
/// </summary>
public class AttributeMultiSelect : ComponentBase
{
    /// <summary>
    /// Catalog name used as the accessible label of the chip group.
    /// </summary>
    [Parameter] public string Title { get; set; } = string.Empty;

    /// <summary>
    /// The shown items, in the server-supplied order.
    /// </summary>
    [Parameter] public IReadOnlyList<CatalogItemDto> Items { get; set; } = Array.Empty<CatalogItemDto>();

    /// <summary>
    /// The currently selected item IDs. Omitting the parameter leaves the
    /// picker empty.
    /// </summary>
    [Parameter] public IReadOnlyList<int> SelectedIds { get; set; } = Array.Empty<int>();

    /// <summary>Fired with the complete new selection whenever a chip is toggled.</summary>
    [Parameter] public EventCallback<IReadOnlyList<int>> SelectedIdsChanged { get; set; }

    /// <summary>
    /// Local copies let a toggle update the rendered state immediately, before the parent sends the
    /// parameters back.
    /// </summary>
    private List<CatalogItemDto> _items = new();
    private HashSet<int> _selected = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "attribute-multiselect");
        builder.AddAttribute(2, "data-testid", "attribute-multiselect");

        // An empty catalog renders only the outer container, with no chip group.
        if (_items.Count > 0)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "attribute-multiselect__chips");
            builder.AddAttribute(6, "role", "group");
            builder.AddAttribute(7, "aria-label", Title);

            foreach (var item in _items)
            {
                bool isSelected = _selected.Contains(item.Id);

                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "type", "button");
                builder.AddAttribute(11, "class", "attribute-multiselect__chip " + (isSelected ? "attribute-multiselect__chip--selected" : ""));
                builder.AddAttribute(12, "data-attribute-id", item.Id);
                builder.AddAttribute(13, "aria-pressed", isSelected.ToString().ToLowerInvariant());
                // Each closure captures its own item.Id, since the foreach variable is new on
                // every iteration.
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAsync(item.Id)));
                builder.AddContent(16, item.Name);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Re-snapshot on every parameter set so a re-fetched catalog or
        // selection lands.
        _items = Items.ToList();
        // The HashSet collapses duplicate ids from the parent, so a chip is selected at most once.
        _selected = new HashSet<int>(SelectedIds);
    }

    /// <summary>
    /// Toggles membership: Add returns false when the id is already present, and in that case it is
    /// removed. For example, {3,5} becomes {5} after toggling 3. The callback gets a fresh array so
    /// the parent never holds this mutable set, and the order follows the set rather than the
    /// catalog.
    /// </summary>
    private async Task ToggleAsync(int itemId)
    {
        if (!_selected.Add(itemId))
        {
            _selected.Remove(itemId);
        }

        await SelectedIdsChanged.InvokeAsync(_selected.ToArray());
    }
}
