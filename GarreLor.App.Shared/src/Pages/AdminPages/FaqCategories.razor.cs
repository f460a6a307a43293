/*
 * Renders an admin page, built by hand with a RenderTreeBuilder, for listing, creating, editing
 * and deleting FAQ categories through the API client. On initialization Reload fetches the list.
 * StartCreate or StartEdit puts a fresh UpsertFaqCategoryRequest in _editing, which makes
 * RenderPage show the editor, and the editor's inputs write straight into that request. Save sends
 * it as an update when _editingId holds a value and as a create otherwise, then closes the editor
 * and reloads. Delete removes a category by id and reloads. The _loading, _busy and _error fields
 * steer what the render methods show.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Pages.AdminPages;

/// <summary>
/// Admin authoring surface for FAQ categories.
/// Create, edit, toggle hide, reorder, delete-if-empty.
/// </summary>
[Route("/admin/faq-categories")]
public class FaqCategories : ComponentBase
{
    /// <summary>
    /// Inserted raw as the back button's content through AddMarkupContent, so it must stay
    /// well-formed markup.
    /// </summary>
    private const string BackIconSvg =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M19 12H5M12 5l-7 7 7 7\"></path></svg>";

    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Last list fetched from the API. It starts empty so RenderList can iterate before the first
    /// load, and every Reload replaces it whole.
    /// </summary>
    private IReadOnlyList<AdminFaqCategoryEditDto> _categories = Array.Empty<AdminFaqCategoryEditDto>();
    /// <summary>
    /// Starts true so the first render, which happens before the fetch completes, shows the loading
    /// text instead of an empty list.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// True only while Save runs; it disables the Save button and swaps its label.
    /// </summary>
    private bool _busy;
    private string? _error;
    /// <summary>
    /// Id of the category being edited, or null when the editor is creating a new one; Save and the
    /// editor heading branch on it.
    /// </summary>
    private int? _editingId;
    /// <summary>
    /// Working copy bound to the editor inputs; non-null means the editor is open. Cancel,
    /// including the one after a successful Save, sets it back to null.
    /// </summary>
    private UpsertFaqCategoryRequest? _editing;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "FAQ categories — Admin")));
        builder.CloseComponent();

        // The page body is passed to AuthGate as its child content, together with the policy name
        // and a test id for the denied state.
        builder.OpenComponent<AuthGate>(2);
        builder.AddComponentParameter(3, "Policy", "Support.Manage");
        builder.AddComponentParameter(4, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    private void RenderPage(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "admin-support os-page");
        b.AddAttribute(2, "data-testid", "admin-faq-categories-page");

        b.OpenElement(3, "header");
        b.OpenElement(4, "button");
        b.AddAttribute(5, "class", "os-page__back-btn");
        b.AddAttribute(6, "type", "button");
        // Callbacks created with this component as receiver re-render it after the handler runs,
        // which is how state changes from the handlers reach the screen.
        b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
        b.AddAttribute(8, "aria-label", "Back to admin");
        b.AddMarkupContent(9, BackIconSvg);
        b.CloseElement();
        b.AddMarkupContent(10, "<h1>FAQ categories</h1>");
        b.CloseElement();

        if (_loading)
        {
            b.AddMarkupContent(11, "<p>Loading…</p>");
        }
        else
        {
            // The region gives RenderList its own sequence-number space, so its numbers starting
            // at 0 do not collide with the ones used here.
            b.OpenRegion(12);
            RenderList(b);
            b.CloseRegion();
        }

        // The editor renders below the list whenever a working copy exists, independent of the
        // loading flag.
        if (_editing is not null)
        {
            b.OpenRegion(13);
            RenderEditor(b);
            b.CloseRegion();
        }

        b.CloseElement();
    }

    private void RenderList(RenderTreeBuilder b)
    {
        b.OpenElement(0, "ul");
        b.AddAttribute(1, "class", "admin-support__list");
        // Every row reuses sequence numbers 2 through 26. Each foreach iteration has its own c, so
        // the Edit and Delete lambdas target their own row.
        foreach (var c in _categories)
        {
            b.OpenElement(2, "li");
            b.AddAttribute(3, "class", "admin-support__row");
            b.AddAttribute(4, "data-testid", "admin-faq-category-row");

            b.OpenElement(5, "div");
            b.AddAttribute(6, "class", "admin-support__row-info");
            b.OpenElement(7, "strong");
            b.AddContent(8, c.Name);
            b.AddContent(9, " ");
            b.OpenElement(10, "small");
            b.AddContent(11, $"({c.Slug})");
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(12, "span");
            // A null description shows as a dash.
            b.AddContent(13, c.Description ?? "—");
            b.CloseElement();
            b.OpenElement(14, "small");
            b.AddContent(15, c.IsHidden ? "Hidden" : "Visible");
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(16, "div");
            b.AddAttribute(17, "class", "admin-support__row-actions");
            b.OpenElement(18, "button");
            b.AddAttribute(19, "data-testid", "admin-faq-category-edit-btn");
            b.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartEdit(c)));
            b.AddContent(21, "Edit");
            b.CloseElement();
            b.OpenElement(22, "button");
            b.AddAttribute(23, "class", "admin-support__danger");
            b.AddAttribute(24, "data-testid", "admin-faq-category-delete-btn");
            b.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(c.Id)));
            b.AddContent(26, "Delete");
            b.CloseElement();
            b.CloseElement();

            b.CloseElement();
        }
        b.CloseElement();

        b.OpenElement(27, "button");
        b.AddAttribute(28, "class", "admin-support__primary");
        b.AddAttribute(29, "data-testid", "admin-faq-categories-new-btn");
        b.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartCreate));
        b.AddContent(31, "+ New category");
        b.CloseElement();
    }

    private void RenderEditor(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "admin-support__editor os-card");
        b.AddAttribute(2, "data-testid", "admin-faq-category-editor");

        b.OpenElement(3, "h2");
        b.AddContent(4, _editingId.HasValue ? "Edit category" : "New category");
        b.CloseElement();

        // Each field gets its own region at sequences 5 to 9, because RenderTextField numbers its
        // frames from 0 on every call. The null-forgiving operator holds because RenderPage only
        // calls this method while _editing is non-null.
        RenderTextField(b, 5, "Slug", _editing!.Slug, v => _editing!.Slug = v);
        RenderTextField(b, 6, "Name (EN)", _editing.Name, v => _editing!.Name = v);
        RenderTextField(b, 7, "Name (DE)", _editing.NameDe, v => _editing!.NameDe = v);
        RenderTextField(b, 8, "Description (EN)", _editing.Description, v => _editing!.Description = v, multiline: true);
        RenderTextField(b, 9, "Description (DE)", _editing.DescriptionDe, v => _editing!.DescriptionDe = v, multiline: true);

        b.OpenElement(10, "label");
        b.AddContent(11, "Display order");
        b.OpenElement(12, "input");
        b.AddAttribute(13, "type", "number");
        // Invariant culture on both formatting and parsing keeps the number input in plain digits
        // whatever the user's culture; for example, order 10 renders as "10".
        b.AddAttribute(14, "value", BindConverter.FormatValue(_editing.DisplayOrder, CultureInfo.InvariantCulture));
        b.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, v => _editing!.DisplayOrder = v, _editing.DisplayOrder, CultureInfo.InvariantCulture));
        // Marks onchange as the updater of value, so the renderer treats the attribute as two-way
        // bound.
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(16, "label");
        b.AddAttribute(17, "class", "admin-support__check");
        b.OpenElement(18, "input");
        b.AddAttribute(19, "type", "checkbox");
        b.AddAttribute(20, "checked", BindConverter.FormatValue(_editing.IsHidden));
        b.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, v => _editing!.IsHidden = v, _editing.IsHidden));
        b.SetUpdatesAttributeName("checked");
        b.CloseElement();
        b.AddContent(22, " Hide from public listing");
        b.CloseElement();

        // Save errors show inside the editor, above its buttons.
        if (!string.IsNullOrEmpty(_error))
        {
            b.OpenElement(23, "p");
            b.AddAttribute(24, "class", "admin-support__error");
            b.AddContent(25, _error);
            b.CloseElement();
        }

        b.OpenElement(26, "div");
        b.AddAttribute(27, "class", "admin-support__editor-actions");
        b.OpenElement(28, "button");
        b.AddAttribute(29, "class", "admin-support__primary");
        b.AddAttribute(30, "data-testid", "admin-faq-category-save-btn");
        b.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        // A false boolean attribute is omitted, so the button is disabled only while _busy is
        // true.
        b.AddAttribute(32, "disabled", _busy);
        b.AddContent(33, _busy ? "Saving…" : "Save");
        b.CloseElement();
        b.OpenElement(34, "button");
        b.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        b.AddContent(36, "Cancel");
        b.CloseElement();
        b.CloseElement();

        b.CloseElement();
    }

    /// <summary>
    /// Renders a labelled input or, when multiline, a two-row textarea, bound on change to
    /// setValue. The caller's sequence opens a region, so the inner numbers 0 to 5 can repeat
    /// across calls.
    /// </summary>
    private void RenderTextField(RenderTreeBuilder b, int sequence, string label, string? value, Action<string?> setValue, bool multiline = false)
    {
        b.OpenRegion(sequence);
        b.OpenElement(0, "label");
        b.AddContent(1, label);
        b.OpenElement(2, multiline ? "textarea" : "input");
        if (multiline)
        {
            b.AddAttribute(3, "rows", "2");
        }
        b.AddAttribute(4, "value", BindConverter.FormatValue(value));
        b.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.CloseRegion();
    }

    protected override async Task OnInitializedAsync()
    {
        await Reload();
    }

    private async Task Reload()
    {
        var _ = AuthState.IsLoggedIn;
        _loading = true;
        _categories = await ApiClient.ListAdminFaqCategoriesAsync();
        _loading = false;
    }

    private void StartCreate()
    {
        _editingId = null;
        // Empty slug and name, no German texts, description or icon, order 0 and visible. A null
        // _editingId makes Save create.
        _editing = new UpsertFaqCategoryRequest("", "", null, null, null, null, 0, false);
    }

    private void StartEdit(AdminFaqCategoryEditDto c)
    {
        _editingId = c.Id;
        // A new request copied from the row, so edits leave the listed item untouched until saved
        // and Cancel can simply drop it. IconName has no input in the editor and is carried
        // through unchanged.
        _editing = new UpsertFaqCategoryRequest(
            c.Slug, c.Name, c.NameDe, c.Description, c.DescriptionDe,
            c.IconName, c.DisplayOrder, c.IsHidden);
    }

    private void Cancel()
    {
        // Clearing _editing closes the editor on the next render; the error is cleared too so it
        // does not reappear when the editor reopens.
        _editing = null;
        _editingId = null;
        _error = null;
    }

    /// <summary>
    /// As an awaited event handler it lets the component re-render at the first await, showing
    /// "Saving…", and again after it completes.
    /// </summary>
    private async Task Save()
    {
        if (_editing is null) return;
        _busy = true;
        _error = null;
        try
        {
            var _ = AuthState.IsLoggedIn;
            bool ok;
            // For example, editing the row with Id 7 calls UpdateAdminFaqCategoryAsync(7,
            // _editing), while a new category goes to CreateAdminFaqCategoryAsync. A null result
            // from either counts as failure.
            if (_editingId.HasValue)
            {
                ok = (await ApiClient.UpdateAdminFaqCategoryAsync(_editingId.Value, _editing)) is not null;
            }
            else
            {
                ok = (await ApiClient.CreateAdminFaqCategoryAsync(_editing)) is not null;
            }

            // On failure the editor stays open with the user's input and the message; the finally
            // block still clears _busy.
            if (!ok)
            {
                _error = "Save failed.";
                return;
            }

            // Cancel closes the editor first, then Reload fetches the list again so it shows the
            // saved values and order.
            Cancel();
            await Reload();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Deletes by id. A false result sets the error message and skips the reload, leaving the list
    /// unchanged.
    /// </summary>
    private async Task Delete(int id)
    {
        var _ = AuthState.IsLoggedIn;
        var ok = await ApiClient.DeleteAdminFaqCategoryAsync(id);
        if (!ok)
        {
            _error = "Delete failed (non-empty category?).";
            return;
        }

        await Reload();
    }
}
