/*
 * Renders an admin page that lists help categories fetched through the API client and offers an
 * inline editor to create, update or delete them. BuildRenderTree hands the page to AuthGate as
 * its child content with the "Support.Manage" policy. BuildPage shows either a loading message or
 * the list, then appends the editor whenever _editing holds a request. StartCreate or StartEdit
 * fills _editing, and _editingId as well for updates. The input bindings write each field straight
 * back into that request, and Save sends it as an update when _editingId has a value or as a
 * create otherwise, reloading the list on success.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Entities.Support;
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Pages.AdminPages;

[Route("/admin/help-categories")]
public class HelpCategories : ComponentBase
{
    /// <summary>
    /// Attribute name added to every rendered element and also written literally inside the raw
    /// markup strings; all copies must stay identical so styles scoped to this page keep matching
    /// both kinds of content.
    /// </summary>
    private const string Scope = "b-wm35j19ubd";

    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;

    /// <summary>
    /// Starts empty so BuildList can iterate safely before the first load finishes; each Reload
    /// replaces it as a whole rather than patching it.
    /// </summary>
    private IReadOnlyList<HelpCategoryDto> _categories = Array.Empty<HelpCategoryDto>();
    /// <summary>
    /// Starts true so the first render, which happens while OnInitializedAsync is still awaiting
    /// the API, shows the loading message instead of an empty list.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// True only while Save awaits the API; it disables the Save button and swaps its label, which
    /// blocks a second click from sending a duplicate request.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Shown only inside the editor; null or empty hides the message, and Cancel and each new Save
    /// clear it.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Id of the category being updated; null means the editor is creating a new one, which decides
    /// both the editor heading and which API call Save makes.
    /// </summary>
    private int? _editingId;
    /// <summary>
    /// Request being edited; null hides the editor. The input binders mutate this same instance in
    /// place, so it always holds the latest committed field values.
    /// </summary>
    private UpsertHelpCategoryRequest? _editing;

    /// <summary>
    /// The integer passed to each builder call is a sequence number the renderer uses to match
    /// elements between renders; keep each number fixed to its place in the code and ascending, and
    /// give new elements fresh numbers rather than reusing existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddMarkupContent(2, "Help categories — Admin")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");
        builder.OpenComponent<AuthGate>(4);
        builder.AddComponentParameter(5, "Policy", "Support.Manage");
        builder.AddComponentParameter(6, "DeniedTestId", "management-gate-denied");
        // BuildPage is passed as a delegate, so it reads the current field values each time the
        // gate renders its child content, not just once.
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    private void BuildPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "admin-support os-page");
        builder.AddAttribute(10, "data-testid", "admin-help-categories-page");
        builder.AddAttribute(11, Scope);

        builder.OpenElement(12, "header");
        builder.AddAttribute(13, Scope);
        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "class", "os-page__back-btn");
        builder.AddAttribute(16, "type", "button");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
        builder.AddAttribute(18, "aria-label", "Back to admin");
        builder.AddAttribute(19, Scope);
        builder.AddMarkupContent(20, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-wm35j19ubd><path d=\"M19 12H5M12 5l-7 7 7 7\" b-wm35j19ubd></path></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(21, "\r\n            ");
        builder.AddMarkupContent(22, "<h1 b-wm35j19ubd>Help categories</h1>");
        builder.CloseElement();

        // The loading check and the editor check are independent, so an open editor stays visible
        // during a Reload while the list is replaced by the loading text.
        if (_loading)
        {
            builder.AddMarkupContent(23, "<p b-wm35j19ubd>Loading…</p>");
        }
        else
        {
            BuildList(builder);
        }

        if (_editing is not null)
        {
            BuildEditor(builder);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Emits one row per category with name, slug, description, article count, an optional audience
    /// badge and Edit and Delete buttons, followed by the New category button.
    /// </summary>
    private void BuildList(RenderTreeBuilder builder)
    {
        builder.OpenElement(24, "ul");
        builder.AddAttribute(25, "class", "admin-support__list");
        builder.AddAttribute(26, Scope);
        // The sequence numbers inside the loop repeat for every row; the renderer accepts this
        // because each iteration emits the same structure.
        foreach (var c in _categories)
        {
            builder.OpenElement(27, "li");
            builder.AddAttribute(28, "class", "admin-support__row");
            builder.AddAttribute(29, "key", c.Id);
            builder.AddAttribute(30, "data-testid", "admin-help-category-row");
            builder.AddAttribute(31, Scope);

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "admin-support__row-info");
            builder.AddAttribute(34, Scope);
            builder.OpenElement(35, "strong");
            builder.AddAttribute(36, Scope);
            builder.AddContent(37, c.Name);
            builder.AddContent(38, " ");
            builder.OpenElement(39, "small");
            builder.AddAttribute(40, Scope);
            builder.AddContent(41, "(");
            builder.AddContent(42, c.Slug);
            builder.AddContent(43, ")");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(44, "\r\n                            ");
            builder.OpenElement(45, "span");
            builder.AddAttribute(46, Scope);
            // A null description renders as a dash so the row keeps its layout.
            builder.AddContent(47, c.Description ?? "—");
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n                            ");
            builder.OpenElement(49, "small");
            builder.AddAttribute(50, Scope);
            builder.AddContent(51, c.ArticleCount);
            builder.AddContent(52, " article");
            // Adds the plural suffix for every count except one: ArticleCount 1 gives "1 article",
            // while 0 gives "0 articles" and 3 gives "3 articles".
            builder.AddContent(53, c.ArticleCount == 1 ? "" : "s");
            builder.CloseElement();
            // Public categories get no badge; any other audience renders its enum name as a small
            // badge.
            if (c.RequiredAudience != RequiredAudience.Public)
            {
                builder.OpenElement(54, "small");
                builder.AddAttribute(55, "class", "admin-support__audience-badge");
                builder.AddAttribute(56, Scope);
                builder.AddContent(57, c.RequiredAudience);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(58, "\r\n                        ");

            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "admin-support__row-actions");
            builder.AddAttribute(61, Scope);
            builder.OpenElement(62, "button");
            builder.AddAttribute(63, "data-testid", "admin-help-category-edit-btn");
            // Each iteration captures its own c, so each Edit button opens the editor for its own
            // row.
            builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartEdit(c)));
            builder.AddAttribute(65, Scope);
            builder.AddContent(66, "Edit");
            builder.CloseElement();
            builder.AddMarkupContent(67, "\r\n                            ");
            builder.OpenElement(68, "button");
            builder.AddAttribute(69, "class", "admin-support__danger");
            builder.AddAttribute(70, "data-testid", "admin-help-category-delete-btn");
            // Only the id is passed; the click goes straight to the API without any confirmation
            // step.
            builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(c.Id)));
            builder.AddAttribute(72, Scope);
            builder.AddContent(73, "Delete");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(74, "button");
        builder.AddAttribute(75, "class", "admin-support__primary");
        builder.AddAttribute(76, "data-testid", "admin-help-categories-new-btn");
        builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartCreate));
        builder.AddAttribute(78, Scope);
        builder.AddContent(79, "+ New category");
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the form for the request held in _editing: text fields, the display order, an
    /// audience select and a hidden checkbox, plus the error line and the Save and Cancel buttons.
    /// </summary>
    private void BuildEditor(RenderTreeBuilder builder)
    {
        // BuildPage only calls this when _editing is set, so the null-forgiving operator holds
        // here.
        var editing = _editing!;

        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "admin-support__editor os-card");
        builder.AddAttribute(82, "data-testid", "admin-help-category-editor");
        builder.AddAttribute(83, Scope);

        builder.OpenElement(84, "h2");
        builder.AddAttribute(85, Scope);
        // The heading follows _editingId rather than _editing, which is why StartCreate must clear
        // the id.
        builder.AddContent(86, _editingId.HasValue ? "Edit category" : "New category");
        builder.CloseElement();
        builder.AddMarkupContent(87, "\r\n                ");

        builder.OpenElement(88, "label");
        builder.AddAttribute(89, Scope);
        builder.AddContent(90, "Slug");
        builder.OpenElement(91, "input");
        builder.AddAttribute(92, "value", BindConverter.FormatValue(editing.Slug));
        // The binder fires on the DOM change event, which for a text input comes when it loses
        // focus or on Enter, so the request updates once per commit rather than once per
        // keystroke.
        builder.AddAttribute(93, "onchange", EventCallback.Factory.CreateBinder(this, value => _editing!.Slug = value, editing.Slug));
        // Tells the renderer this handler updates the element's value attribute, so the DOM value
        // and the bound field stay in sync across renders.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(94, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(95, "\r\n                ");

        builder.OpenElement(96, "label");
        builder.AddAttribute(97, Scope);
        builder.AddContent(98, "Name (EN)");
        builder.OpenElement(99, "input");
        builder.AddAttribute(100, "value", BindConverter.FormatValue(editing.Name));
        builder.AddAttribute(101, "onchange", EventCallback.Factory.CreateBinder(this, value => _editing!.Name = value, editing.Name));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(102, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(103, "\r\n                ");

        builder.OpenElement(104, "label");
        builder.AddAttribute(105, Scope);
        builder.AddContent(106, "Name (DE)");
        builder.OpenElement(107, "input");
        builder.AddAttribute(108, "value", BindConverter.FormatValue(editing.NameDe));
        builder.AddAttribute(109, "onchange", EventCallback.Factory.CreateBinder(this, value => _editing!.NameDe = value, editing.NameDe));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(110, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(111, "\r\n                ");

        builder.OpenElement(112, "label");
        builder.AddAttribute(113, Scope);
        builder.AddContent(114, "Description (EN)");
        builder.OpenElement(115, "textarea");
        builder.AddAttribute(116, "rows", "2");
        builder.AddAttribute(117, "value", BindConverter.FormatValue(editing.Description));
        builder.AddAttribute(118, "onchange", EventCallback.Factory.CreateBinder(this, value => _editing!.Description = value, editing.Description));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(119, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(120, "\r\n                ");

        builder.OpenElement(121, "label");
        builder.AddAttribute(122, Scope);
        builder.AddContent(123, "Description (DE)");
        builder.OpenElement(124, "textarea");
        builder.AddAttribute(125, "rows", "2");
        builder.AddAttribute(126, "value", BindConverter.FormatValue(editing.DescriptionDe));
        builder.AddAttribute(127, "onchange", EventCallback.Factory.CreateBinder(this, value => _editing!.DescriptionDe = value, editing.DescriptionDe));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(128, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(129, "\r\n                ");

        builder.OpenElement(130, "label");
        builder.AddAttribute(131, Scope);
        builder.AddContent(132, "Icon name (Lucide)");
        builder.OpenElement(133, "input");
        builder.AddAttribute(134, "placeholder", "e.g. book-open");
        builder.AddAttribute(135, "value", BindConverter.FormatValue(editing.IconName));
        builder.AddAttribute(136, "onchange", EventCallback.Factory.CreateBinder(this, value => _editing!.IconName = value, editing.IconName));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(137, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(138, "\r\n                ");

        builder.OpenElement(139, "label");
        builder.AddAttribute(140, Scope);
        builder.AddContent(141, "Display order");
        builder.OpenElement(142, "input");
        builder.AddAttribute(143, "type", "number");
        // Formatting and parsing with the invariant culture matches the number format HTML number
        // inputs use, whatever the user's culture is.
        builder.AddAttribute(144, "value", BindConverter.FormatValue(editing.DisplayOrder, CultureInfo.InvariantCulture));
        builder.AddAttribute(145, "onchange", EventCallback.Factory.CreateBinder(this, value => _editing!.DisplayOrder = value, editing.DisplayOrder, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(146, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(147, "\r\n                ");

        builder.OpenElement(148, "label");
        builder.AddAttribute(149, Scope);
        builder.AddMarkupContent(150, "Required audience\r\n                    ");
        builder.OpenElement(151, "select");
        // The enum is formatted as its name, and each option's value attribute below also renders
        // as an enum name, so the stored audience selects the matching option.
        builder.AddAttribute(152, "value", BindConverter.FormatValue<RequiredAudience>(editing.RequiredAudience));
        builder.AddAttribute(153, "onchange", EventCallback.Factory.CreateBinder<RequiredAudience>(this, value => _editing!.RequiredAudience = value, editing.RequiredAudience));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(154, Scope);
        builder.OpenElement(155, "option");
        builder.AddAttribute(156, "value", RequiredAudience.Public);
        builder.AddAttribute(157, Scope);
        builder.AddMarkupContent(158, "Public — visible to everyone");
        builder.CloseElement();
        builder.AddMarkupContent(159, "\r\n                        ");
        builder.OpenElement(160, "option");
        builder.AddAttribute(161, "value", RequiredAudience.Management);
        builder.AddAttribute(162, Scope);
        builder.AddMarkupContent(163, "Management — Admin or Developer");
        builder.CloseElement();
        builder.AddMarkupContent(164, "\r\n                        ");
        builder.OpenElement(165, "option");
        builder.AddAttribute(166, "value", RequiredAudience.Moderation);
        builder.AddAttribute(167, Scope);
        builder.AddMarkupContent(168, "Moderation — Admin, Developer, or Moderator");
        builder.CloseElement();
        builder.AddMarkupContent(169, "\r\n                        ");
        builder.OpenElement(170, "option");
        builder.AddAttribute(171, "value", RequiredAudience.Developer);
        builder.AddAttribute(172, Scope);
        builder.AddMarkupContent(173, "Developer — Developer only");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(174, "\r\n                ");

        builder.OpenElement(175, "label");
        builder.AddAttribute(176, "class", "admin-support__check");
        builder.AddAttribute(177, Scope);
        builder.OpenElement(178, "input");
        builder.AddAttribute(179, "type", "checkbox");
        // A checkbox binds through checked rather than value, which is why the updates attribute
        // name below differs from the text inputs.
        builder.AddAttribute(180, "checked", BindConverter.FormatValue(editing.IsHidden));
        builder.AddAttribute(181, "onchange", EventCallback.Factory.CreateBinder(this, value => _editing!.IsHidden = value, editing.IsHidden));
        builder.SetUpdatesAttributeName("checked");
        builder.AddAttribute(182, Scope);
        builder.CloseElement();
        builder.AddMarkupContent(183, " Hide from public listing\r\n                ");
        builder.CloseElement();

        // The error paragraph sits inside the editor, so a message only becomes visible while the
        // editor is open.
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(184, "p");
            builder.AddAttribute(185, "class", "admin-support__error");
            builder.AddAttribute(186, Scope);
            builder.AddContent(187, _error);
            builder.CloseElement();
        }

        builder.OpenElement(188, "div");
        builder.AddAttribute(189, "class", "admin-support__editor-actions");
        builder.AddAttribute(190, Scope);
        builder.OpenElement(191, "button");
        builder.AddAttribute(192, "class", "admin-support__primary");
        builder.AddAttribute(193, "data-testid", "admin-help-category-save-btn");
        builder.AddAttribute(194, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        // Disabled while a save is in flight; the label switches to "Saving…" at the same time.
        builder.AddAttribute(195, "disabled", _busy);
        builder.AddAttribute(196, Scope);
        builder.AddContent(197, _busy ? "Saving…" : "Save");
        builder.CloseElement();
        builder.AddMarkupContent(198, "\r\n                    ");
        builder.OpenElement(199, "button");
        builder.AddAttribute(200, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(201, Scope);
        builder.AddContent(202, "Cancel");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The first render runs before this await completes, which is why _loading starts out true.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await Reload();
    }

    /// <summary>
    /// Fetches the full category list and swaps it in, setting _loading around the call so the list
    /// area shows the loading text meanwhile.
    /// </summary>
    private async Task Reload()
    {
        var _ = AuthState.IsLoggedIn;
        _loading = true;
        _categories = await ApiClient.ListAdminHelpCategoriesAsync();
        _loading = false;
    }

    /// <summary>
    /// Opens a blank editor: empty slug and name, order 0, visible, Public audience. The id is
    /// cleared so Save calls the create endpoint.
    /// </summary>
    private void StartCreate()
    {
        _editingId = null;
        _editing = new UpsertHelpCategoryRequest(
            slug: "", name: "", nameDe: null, description: null, descriptionDe: null,
            iconName: null, displayOrder: 0, isHidden: false, requiredAudience: RequiredAudience.Public);
    }

    /// <summary>
    /// Seeds a fresh request from the row's values so edits change only the request, not the listed
    /// DTO, until a save succeeds and the list reloads. Setting the id routes Save to the update
    /// endpoint.
    /// </summary>
    private void StartEdit(HelpCategoryDto c)
    {
        _editingId = c.Id;
        _editing = new UpsertHelpCategoryRequest(
            slug: c.Slug, name: c.Name, nameDe: null, description: c.Description,
            descriptionDe: null, iconName: c.IconName, displayOrder: c.DisplayOrder,
            isHidden: false, requiredAudience: c.RequiredAudience);
    }

    /// <summary>
    /// Closes the editor and clears the id and error together. Save also calls this after a
    /// successful save, so a later StartCreate starts without a stale id.
    /// </summary>
    private void Cancel()
    {
        _editing = null;
        _editingId = null;
        _error = null;
    }

    private async Task Save()
    {
        // Guards against a click arriving after the editor has been closed.
        if (_editing is null) return;
        _busy = true;
        _error = null;
        try
        {
            var _ = AuthState.IsLoggedIn;
            bool ok;
            // The property pattern matches only a non-null _editingId and extracts its value into
            // id for the update call.
            if (_editingId is { } id)
                ok = await ApiClient.UpdateAdminHelpCategoryAsync(id, _editing) is not null;
            else
                ok = await ApiClient.CreateAdminHelpCategoryAsync(_editing) is not null;
            // A null response from either call counts as failure; the editor stays open with the
            // user's input intact so they can retry.
            if (!ok)
            {
                _error = "Save failed.";
                return;
            }
            // Closes the editor before reloading, so the refreshed list appears without the form.
            Cancel();
            await Reload();
        }
        finally
        {
            // Runs on success, on the early return and on an exception alike, so the Save button
            // is never left stuck disabled.
            _busy = false;
        }
    }

    /// <summary>
    /// Deletes by id and reloads the list on success; on failure the list stays as it was and only
    /// _error is set.
    /// </summary>
    private async Task Delete(int id)
    {
        var _ = AuthState.IsLoggedIn;
        var ok = await ApiClient.DeleteAdminHelpCategoryAsync(id);
        if (!ok)
        {
            // The text suggests the server can refuse to delete a category that still has
            // articles; the page itself does no such check before calling the API.
            _error = "Delete failed (non-empty category?).";
            return;
        }
        await Reload();
    }
}
