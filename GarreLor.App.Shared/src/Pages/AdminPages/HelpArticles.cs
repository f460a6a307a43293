/*
 * Renders an admin screen, wrapped in an AuthGate with the "Support.Manage" policy, that lists
 * help articles, filters them by text and category, and creates, edits or deletes them through
 * IGarreLorApiClient. Which view appears depends only on _editing: when it is null the list shows,
 * and otherwise the editor shows, bound to that request object. Initialisation loads categories
 * first and then articles. Each search keystroke, category change, successful save and successful
 * delete calls Reload, which uses _reloadVersion so that only the newest request's results are
 * applied. StartCreate and StartEdit fill _editing, the form fields write straight into it, and
 * Save posts it and then returns to the list through Cancel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Pages.AdminPages;

/// <summary>
/// The markup is built by hand in BuildRenderTree, so each sequence number must stay the same for
/// its call site across renders. The diff matches elements between renders by these numbers.
/// </summary>
[Route("/admin/help-articles")]
public class HelpArticles : ComponentBase
{
    [Inject] private IStringLocalizer<AdminHelpArticlesResource> L { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Both lists start empty rather than null, so the render loops and the Count check work before
    /// the first API call returns.
    /// </summary>
    private IReadOnlyList<HelpArticleDto> _articles = Array.Empty<HelpArticleDto>();
    private IReadOnlyList<HelpCategoryDto> _categories = Array.Empty<HelpCategoryDto>();
    /// <summary>
    /// Starts true because the first render happens while OnInitializedAsync is still awaiting. The
    /// page then shows the loading text instead of "No articles match."
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// True only while Save awaits the API. It disables the Save button and changes its caption,
    /// and a finally block resets it.
    /// </summary>
    private bool _busy;
    private string _query = "";
    /// <summary>
    /// Holds the selected option's value as text. The empty string is the "All categories" option
    /// and makes Reload send a null category.
    /// </summary>
    private string _categoryFilter = "";
    /// <summary>
    /// Rendered only inside the editor. Cancel clears it, and so does the start of each Save.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Each Reload call increments this counter, and a response is applied only if no newer call
    /// has started since.
    /// </summary>
    private int _reloadVersion;

    /// <summary>
    /// Null while creating a new article. Save checks whether it has a value to choose between
    /// update and create.
    /// </summary>
    private int? _editingId;
    /// <summary>
    /// The mutable request that the editor fields write into. A non-null value switches the page
    /// from the list to the editor.
    /// </summary>
    private UpsertHelpArticleRequest? _editing;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Help articles — Admin")));
        builder.CloseComponent();

        // RenderPage is handed to AuthGate as its child content, together with the policy name and
        // a test id for the denied state.
        builder.OpenComponent<AuthGate>(2);
        builder.AddComponentParameter(3, "Policy", "Support.Manage");
        builder.AddComponentParameter(4, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "admin-support os-page");
        builder.AddAttribute(2, "data-testid", "admin-help-articles-page");

        builder.OpenElement(3, "header");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "class", "os-page__back-btn");
        builder.AddAttribute(6, "type", "button");
        // Uses this component as the callback receiver, like every handler on the page, so the
        // page re-renders after the handler runs.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
        builder.AddAttribute(8, "aria-label", "Back to admin");
        builder.AddMarkupContent(9, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M19 12H5M12 5l-7 7 7 7\"></path></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(10, "<h1>Help articles</h1>");
        builder.CloseElement();

        // Regions give each helper its own sequence-number space, so RenderList and RenderEditor
        // can both start at 0 without clashing with the header's numbers.
        if (_editing is null)
        {
            builder.OpenRegion(11);
            RenderList(builder);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenRegion(12);
            RenderEditor(builder);
            builder.CloseRegion();
        }

        builder.CloseElement();
    }

    private void RenderList(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "admin-support__filters");

        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "search");
        builder.AddAttribute(4, "placeholder", "Search title / slug / body…");
        builder.AddAttribute(5, "value", BindConverter.FormatValue(_query));
        // Bound to oninput, so every keystroke starts a new search. Overlapping responses are
        // sorted out by the version check in Reload.
        builder.AddAttribute(6, "oninput", EventCallback.Factory.CreateBinder(this, (Func<string, Task>)(async value =>
        {
            _query = value;
            await Reload();
        }), _query));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.OpenElement(7, "select");
        builder.AddAttribute(8, "value", BindConverter.FormatValue(_categoryFilter));
        // A category change reloads at once. The value stays a string here and is parsed only in
        // Reload.
        builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, (Func<string, Task>)(async value =>
        {
            _categoryFilter = value;
            await Reload();
        }), _categoryFilter));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(10, "option");
        builder.AddAttribute(11, "value", "");
        builder.AddContent(12, "All categories");
        builder.CloseElement();
        foreach (var c in _categories)
        {
            builder.OpenElement(13, "option");
            // Option values are category Ids, and "All categories" uses the empty value.
            builder.AddAttribute(14, "value", c.Id);
            builder.AddContent(15, c.Name);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "class", "admin-support__primary");
        builder.AddAttribute(18, "data-testid", "admin-help-articles-new-btn");
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartCreate));
        builder.AddContent(20, "+ New article");
        builder.CloseElement();

        builder.CloseElement();

        if (_loading)
        {
            builder.AddMarkupContent(21, "<p>Loading…</p>");
        }
        else if (_articles.Count == 0)
        {
            builder.AddMarkupContent(22, "<p>No articles match.</p>");
        }
        else
        {
            builder.OpenElement(23, "ul");
            builder.AddAttribute(24, "class", "admin-support__list");
            // Each iteration gets a fresh variable a, so the Edit and Delete lambdas below capture
            // their own row's Id rather than the last row's.
            foreach (var a in _articles)
            {
                builder.OpenElement(25, "li");
                builder.AddAttribute(26, "class", "admin-support__row");
                builder.AddAttribute(27, "data-testid", "admin-help-article-row");

                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "admin-support__row-info");
                builder.OpenElement(30, "strong");
                builder.AddContent(31, a.Title);
                builder.AddContent(32, " ");
                builder.OpenElement(33, "small");
                builder.AddContent(34, "(");
                builder.AddContent(35, a.Slug);
                builder.AddContent(36, ")");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(37, "span");
                builder.AddContent(38, a.CategoryName);
                builder.CloseElement();
                builder.OpenElement(39, "small");
                builder.AddContent(40, a.IsFeatured ? "★ featured · " : "");
                builder.AddContent(41, " Updated ");
                // This format uses the current culture, so month abbreviations follow the UI
                // culture.
                builder.AddContent(42, a.UpdatedAt.ToString("MMM d, yyyy"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "admin-support__row-actions");
                builder.OpenElement(45, "button");
                builder.AddAttribute(46, "data-testid", "admin-help-article-edit-btn");
                builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartEdit(a.Id)));
                builder.AddContent(48, "Edit");
                builder.CloseElement();
                builder.OpenElement(49, "button");
                builder.AddAttribute(50, "class", "admin-support__danger");
                builder.AddAttribute(51, "data-testid", "admin-help-article-delete-btn");
                // Deletes at once, with no confirmation step. On success the list reloads; on
                // failure only _error is set.
                builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(a.Id)));
                builder.AddContent(53, "Delete");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    private void RenderEditor(RenderTreeBuilder builder)
    {
        // RenderPage calls this only when _editing is non-null, so the assertion holds here. The
        // setter lambdas read _editing again when the event fires rather than using this local.
        var editing = _editing!;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "admin-support__editor os-card");
        builder.AddAttribute(2, "data-testid", "admin-help-article-editor");

        builder.OpenElement(3, "h2");
        builder.AddContent(4, _editingId.HasValue ? "Edit article" : "New article");
        builder.CloseElement();

        builder.OpenElement(5, "label");
        builder.AddContent(6, "Category");
        builder.OpenElement(7, "select");
        builder.AddAttribute(8, "data-testid", "admin-help-article-category");
        builder.AddAttribute(9, "value", BindConverter.FormatValue(editing.HelpCategoryId));
        // The binder parses the chosen option's value, a category Id, back to int before storing
        // it.
        builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _editing!.HelpCategoryId = value, editing.HelpCategoryId));
        builder.SetUpdatesAttributeName("value");
        foreach (var c in _categories)
        {
            builder.OpenElement(11, "option");
            builder.AddAttribute(12, "value", c.Id);
            builder.AddContent(13, c.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "admin-support__lang-grid");

        builder.OpenElement(16, "fieldset");
        builder.AddMarkupContent(17, "<legend>English</legend>");
        // A null rows argument gives a single-line input, and a value gives a textarea. Slug,
        // Title and Body use value! when storing, while Summary and the German fields store null
        // as it comes.
        AddTextField(builder, 18, "Slug", "admin-help-article-slug", null, editing.Slug, value => _editing!.Slug = value!);
        AddTextField(builder, 19, "Title", "admin-help-article-title", null, editing.Title, value => _editing!.Title = value!);
        AddTextField(builder, 20, "Summary", null, "2", editing.Summary, value => _editing!.Summary = value);
        AddTextField(builder, 21, "Body (Markdown)", "admin-help-article-body", "14", editing.BodyMarkdown, value => _editing!.BodyMarkdown = value!);
        builder.CloseElement();

        builder.OpenElement(22, "fieldset");
        builder.AddMarkupContent(23, "<legend>German</legend>");
        AddTextField(builder, 24, "Slug DE", null, null, editing.SlugDe, value => _editing!.SlugDe = value);
        AddTextField(builder, 25, "Title DE", null, null, editing.TitleDe, value => _editing!.TitleDe = value);
        AddTextField(builder, 26, "Summary DE", null, "2", editing.SummaryDe, value => _editing!.SummaryDe = value);
        AddTextField(builder, 27, "Body DE (Markdown)", null, "14", editing.BodyMarkdownDe, value => _editing!.BodyMarkdownDe = value);
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "admin-support__editor-row");
        builder.OpenElement(30, "label");
        builder.AddContent(31, "Display order");
        builder.OpenElement(32, "input");
        builder.AddAttribute(33, "type", "number");
        // Invariant culture formats and parses the number without culture-specific separators, on
        // both the display side and the binding side.
        builder.AddAttribute(34, "value", BindConverter.FormatValue(editing.DisplayOrder, CultureInfo.InvariantCulture));
        builder.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _editing!.DisplayOrder = value, editing.DisplayOrder, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        // The Published and Featured checkboxes pass literal label text and no test id.
        AddCheckbox(builder, 36, null, editing.IsPublished, value => _editing!.IsPublished = value, "Published");
        AddCheckbox(builder, 37, null, editing.IsFeatured, value => _editing!.IsFeatured = value, "Featured");
        builder.CloseElement();

        builder.OpenElement(38, "fieldset");
        // Holds nine per-platform flags. Each checkbox writes into its matching request property,
        // and its label comes from the localizer, unlike the page's other literal English text.
        builder.AddAttribute(39, "data-testid", "admin-help-article-hidden-on");
        builder.OpenElement(40, "legend");
        builder.AddContent(41, L["HelpArticle_HiddenOn_Legend"]);
        builder.CloseElement();
        AddCheckbox(builder, 42, "admin-help-article-hidden-web", editing.HiddenOnWeb, value => _editing!.HiddenOnWeb = value, L["HelpArticle_HiddenOnWeb"]);
        AddCheckbox(builder, 43, "admin-help-article-hidden-googleplay", editing.HiddenOnGooglePlay, value => _editing!.HiddenOnGooglePlay = value, L["HelpArticle_HiddenOnGooglePlay"]);
        AddCheckbox(builder, 44, "admin-help-article-hidden-appleios", editing.HiddenOnAppleIos, value => _editing!.HiddenOnAppleIos = value, L["HelpArticle_HiddenOnAppleIos"]);
        AddCheckbox(builder, 45, "admin-help-article-hidden-applemac", editing.HiddenOnAppleMac, value => _editing!.HiddenOnAppleMac = value, L["HelpArticle_HiddenOnAppleMac"]);
        AddCheckbox(builder, 46, "admin-help-article-hidden-windows", editing.HiddenOnWindows, value => _editing!.HiddenOnWindows = value, L["HelpArticle_HiddenOnWindows"]);
        AddCheckbox(builder, 47, "admin-help-article-hidden-nopurchase", editing.HiddenOnNoPurchase, value => _editing!.HiddenOnNoPurchase = value, L["HelpArticle_HiddenOnNoPurchase"]);
        AddCheckbox(builder, 48, "admin-help-article-hidden-amazoniap", editing.HiddenOnAmazonIap, value => _editing!.HiddenOnAmazonIap = value, L["HelpArticle_HiddenOnAmazonIap"]);
        AddCheckbox(builder, 49, "admin-help-article-hidden-samsungiap", editing.HiddenOnSamsungIap, value => _editing!.HiddenOnSamsungIap = value, L["HelpArticle_HiddenOnSamsungIap"]);
        AddCheckbox(builder, 50, "admin-help-article-hidden-openandroid", editing.HiddenOnOpenAndroid, value => _editing!.HiddenOnOpenAndroid = value, L["HelpArticle_HiddenOnOpenAndroid"]);
        builder.CloseElement();

        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(51, "p");
            builder.AddAttribute(52, "class", "admin-support__error");
            builder.AddContent(53, _error);
            builder.CloseElement();
        }

        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "admin-support__editor-actions");
        builder.OpenElement(56, "button");
        builder.AddAttribute(57, "class", "admin-support__primary");
        builder.AddAttribute(58, "data-testid", "admin-help-article-save-btn");
        builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        // Disabled while a save is in flight, so the request cannot be sent twice before the first
        // call returns.
        builder.AddAttribute(60, "disabled", _busy);
        builder.AddContent(61, _busy ? "Saving…" : "Save");
        builder.CloseElement();
        builder.OpenElement(62, "button");
        builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddContent(64, "Cancel");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Opens a region at the caller's sequence number, so the inner numbers 0 to 6 can be reused
    /// for every field. Binding is on onchange, so the request property updates when the field's
    /// value is committed, not on each keystroke.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string? testId, string? rows, string? value, Action<string?> setter)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddContent(1, label);
        builder.OpenElement(2, rows is null ? "input" : "textarea");
        if (testId is not null)
        {
            builder.AddAttribute(3, "data-testid", testId);
        }
        if (rows is not null)
        {
            builder.AddAttribute(4, "rows", rows);
        }
        builder.AddAttribute(5, "value", BindConverter.FormatValue(value));
        // SetUpdatesAttributeName tells the renderer that this event updates "value", which keeps
        // the DOM value and the bound value in step.
        builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Works like AddTextField, but binds the checkbox's checked attribute to a bool setter. It
    /// also appends the label text after the box, with a leading space.
    /// </summary>
    private void AddCheckbox(RenderTreeBuilder builder, int sequence, string? testId, bool value, Action<bool> setter, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "admin-support__check");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "checkbox");
        if (testId is not null)
        {
            builder.AddAttribute(4, "data-testid", testId);
        }
        builder.AddAttribute(5, "checked", BindConverter.FormatValue(value));
        builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddContent(7, " " + text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync()
    {
        _ = AuthState.IsLoggedIn;
        // Categories are awaited before the first Reload, so the filter dropdown and the default
        // category for a new article are ready by the time articles appear.
        _categories = await ApiClient.ListAdminHelpCategoriesAsync();
        await Reload();
    }

    private async Task Reload()
    {
        _ = AuthState.IsLoggedIn;
        _loading = true;
        // An empty or non-numeric filter fails the parse and gives null. For example, "" gives
        // null and "7" gives 7.
        int? cat = int.TryParse(_categoryFilter, out var v) ? v : null;
        // Suppose typing "a" then "ab" starts calls 1 and 2. If call 1 returns after call 2 has
        // started, 1 differs from 2, so the results for "a" are dropped.
        var version = ++_reloadVersion;
        // A blank or whitespace-only query is sent as null rather than as the raw text.
        var result = await ApiClient.SearchAdminHelpArticlesAsync(string.IsNullOrWhiteSpace(_query) ? null : _query, cat);
        // A stale response returns without changing _loading, because the newer call will clear
        // it.
        if (version != _reloadVersion) return;
        _articles = result;
        _loading = false;
    }

    private void StartCreate()
    {
        _editingId = null;
        // With no categories the new article gets category 0, and the editor's select then has no
        // options to change it.
        var firstCat = _categories.FirstOrDefault()?.Id ?? 0;
        // A new article starts published and not featured, with every hidden-on flag false. Its
        // optional German and summary fields start null.
        _editing = new UpsertHelpArticleRequest(
            helpCategoryId: firstCat, slug: "", slugDe: null, title: "", titleDe: null,
            summary: null, summaryDe: null, bodyMarkdown: "", bodyMarkdownDe: null,
            displayOrder: 0, isPublished: true, isFeatured: false,
            hiddenOnWeb: false,
            hiddenOnGooglePlay: false,
            hiddenOnAppleIos: false,
            hiddenOnAppleMac: false,
            hiddenOnWindows: false,
            hiddenOnNoPurchase: false,
            hiddenOnOpenAndroid: false,
            hiddenOnAmazonIap: false,
            hiddenOnSamsungIap: false);
    }

    private async Task StartEdit(int id)
    {
        _ = AuthState.IsLoggedIn;
        // Loads the full article by id. On null it only sets _error and returns, so _editing stays
        // null and the list keeps showing.
        var a = await ApiClient.GetAdminHelpArticleAsync(id);
        if (a is null) { _error = "Article not found."; return; }
        _editingId = id;
        // Copies the article into a new request, so edits change only this copy until Save. The
        // arguments are positional, so their order must match the constructor's parameters.
        _editing = new UpsertHelpArticleRequest(
            a.HelpCategoryId, a.Slug, a.SlugDe, a.Title, a.TitleDe,
            a.Summary, a.SummaryDe, a.BodyMarkdown, a.BodyMarkdownDe,
            a.DisplayOrder, a.IsPublished, a.IsFeatured,
            a.HiddenOnWeb,
            a.HiddenOnGooglePlay,
            a.HiddenOnAppleIos,
            a.HiddenOnAppleMac,
            a.HiddenOnWindows,
            a.HiddenOnNoPurchase,
            a.HiddenOnOpenAndroid,
            a.HiddenOnAmazonIap,
            a.HiddenOnSamsungIap);
    }

    /// <summary>
    /// Leaves the editor by clearing the request, the id and any error. Save also calls it after a
    /// successful write.
    /// </summary>
    private void Cancel()
    {
        _editing = null;
        _editingId = null;
        _error = null;
    }

    private async Task Save()
    {
        // Ignores the call when no editor is open.
        if (_editing is null) return;
        _busy = true; _error = null;
        try
        {
            _ = AuthState.IsLoggedIn;
            // Success is judged only by a non-null result from the update or create call; the
            // returned object itself is not used.
            bool ok = _editingId.HasValue
                ? (await ApiClient.UpdateAdminHelpArticleAsync(_editingId.Value, _editing)) is not null
                : (await ApiClient.CreateAdminHelpArticleAsync(_editing)) is not null;
            // On failure the editor stays open with its contents, so the user can try again. The
            // finally block still clears _busy.
            if (!ok) { _error = "Save failed."; return; }
            // Cancel runs before Reload, so the refreshed list shows as soon as the editor closes.
            Cancel();
            await Reload();
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task Delete(int id)
    {
        _ = AuthState.IsLoggedIn;
        // The delete call returns a bool. A false result leaves the list as it was and stores an
        // error message.
        if (!await ApiClient.DeleteAdminHelpArticleAsync(id))
        {
            _error = "Delete failed.";
            return;
        }
        await Reload();
    }
}
