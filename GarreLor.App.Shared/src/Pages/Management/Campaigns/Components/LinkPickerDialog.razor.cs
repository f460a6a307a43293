/*
 * Renders a modal link chooser that lets the user pick a URL from fixed legal and about routes, a
 * category tree or a story search, and hands the choice back to its parent. The parent owns
 * visibility through IsVisible; the markup stays mounted, and after each render the native dialog
 * is shown or closed through JavaScript interop to match that flag. Tab clicks change the tab
 * field; the categories tab loads once from the API and flattens the parent/child rows into an
 * indented list. Picking a row raises OnPicked and then OnClose, and Escape or a backdrop click
 * raises OnClose as well.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.Management.Campaigns.Components;

public class LinkPickerDialog : ComponentBase, IAsyncDisposable
{
    // Static leaf routes offered on the Legal and About tabs.
    private static readonly LinkEntry[] _legalLinks =
    [
        new("Link_Home", "/"),
        new("Link_Legal_CommunityRules", "/legal/community-rules"),
        new("Link_Legal_MemberTerms", "/legal/member-terms"),
        new("Link_Legal_WriterTerms", "/legal/writer-terms"),
        new("Link_Legal_Privacy", "/legal/privacy"),
        new("Link_Legal_Notice", "/legal/notice"),
        new("Link_Legal_Youth", "/legal/youth-protection"),
        new("Link_Legal_Ai", "/legal/ai"),
        new("Link_Legal_RevenueShare", "/legal/revenue-share"),
        new("Link_Legal_Contests", "/legal/contests"),
    ];

    private static readonly LinkEntry[] _aboutLinks =
    [
        new("Link_About_Index", "/about"),
        new("Link_About_Writers", "/about/writers"),
        new("Link_About_Publishers", "/about/publishers"),
        new("Link_About_Company", "/about/company"),
        new("Link_About_Team", "/about/team"),
        new("Link_About_Partners", "/about/partners"),
        new("Link_About_Apps", "/about/apps"),
    ];

    // Scope attribute shared with the component's isolated stylesheet.
    private const string CssScope = "b-1y4iv3n9l6";

    /// <summary>
    /// LabelKey is a localizer key, resolved to display text only at render time.
    /// </summary>
    private sealed record LinkEntry(string LabelKey, string Url);

    /// <summary>
    /// Depth is the nesting level from the category walk; it sets the row's left indent, 16px per
    /// level.
    /// </summary>
    private sealed record CategoryRow(string Name, string Url, int Depth);

    private enum Tab
    {
        Legal,
        About,
        Categories,
        Stories,
    }

    /// <summary>
    /// Set by the parent; the dialog element is rendered either way and only its inner content
    /// depends on this flag.
    /// </summary>
    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>Fires with the chosen URL — a leaf route literal, a category page URL,
    /// or a story page URL. The caller writes it into the link input's bound value.</summary>
    [Parameter] public EventCallback<string> OnPicked { get; set; }

    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IStringLocalizer<CampaignsResource> L { get; set; } = default!;
    [Inject] private ILogger<LinkPickerDialog> Logger { get; set; } = default!;

    /// <summary>
    /// Filled by the category walk and kept for later visits to the tab, so the API is not called
    /// again after a successful load.
    /// </summary>
    private readonly List<CategoryRow> _categoryRows = [];
    private string _storyQuery = "";
    private List<GarreLor.Shared.DTOs.StoryDto> _storyResults = [];

    private Tab _tab = Tab.Legal;
    private ElementReference _dialogRef;
    /// <summary>
    /// True only after the interop show call has succeeded; a failed show leaves it false so the
    /// next render tries again.
    /// </summary>
    private bool _modalOpen;
    /// <summary>
    /// Visibility seen at the previous parameter set, used to spot the hidden-to-visible change.
    /// </summary>
    private bool _wasVisible;
    private bool _categoriesLoading;
    private bool _categoriesLoaded;
    private bool _storySearching;
    /// <summary>
    /// Set after a search attempt, including one rejected as too short, so the no-results hint
    /// shows only after the user has searched.
    /// </summary>
    private bool _storySearched;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", "link-picker-native");
        // The native close event comes from Escape or from the interop close call;
        // HandleNativeClose tells these apart by IsVisible.
        builder.AddAttribute(2, "onclose", EventCallback.Factory.Create<EventArgs>(this, HandleNativeClose));
        // A click reaching the dialog element itself means the backdrop was clicked, because the
        // inner panel stops click propagation.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackdropClick));
        builder.AddAttribute(4, "data-testid", "campaign-link-picker");
        builder.AddAttribute(5, CssScope);
        // The captured reference is what the interop show and close calls receive, so it must
        // exist before OnAfterRenderAsync runs.
        builder.AddElementReferenceCapture(6, element => _dialogRef = element);

        if (IsVisible)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "link-picker");
            // Keeps clicks inside the panel from bubbling to the dialog's backdrop handler, which
            // would otherwise close the picker on every click.
            builder.AddEventStopPropagationAttribute(9, "onclick", true);
            builder.AddAttribute(10, CssScope);

            // Header: title and close button.
            builder.OpenElement(11, "header");
            builder.AddAttribute(12, "class", "link-picker__header");
            builder.AddAttribute(13, CssScope);
            builder.OpenElement(14, "h2");
            builder.AddAttribute(15, "class", "link-picker__title");
            builder.AddAttribute(16, CssScope);
            builder.AddContent(17, L["Link_Title"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(18, "\n");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "link-picker__close");
            builder.AddAttribute(22, "aria-label", L["Link_Close"].Value);
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.AddAttribute(24, CssScope);
            builder.AddMarkupContent(25, "×");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(26, "\n");

            // Tab strip.
            builder.OpenElement(27, "nav");
            builder.AddAttribute(28, "class", "link-picker__tabs");
            builder.AddAttribute(29, "role", "tablist");
            builder.AddAttribute(30, CssScope);
            // Each tab button gets its own outer sequence number, with gaps left for the helper's
            // region, so the diff matches each button to itself across renders.
            AddTabButton(builder, 31, Tab.Legal, "Link_Tab_Legal",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => _tab = Tab.Legal));
            builder.AddMarkupContent(38, "\n");
            AddTabButton(builder, 39, Tab.About, "Link_Tab_About",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => _tab = Tab.About));
            builder.AddMarkupContent(46, "\n");
            // Unlike the other tabs, this one also starts the lazy category load.
            AddTabButton(builder, 47, Tab.Categories, "Link_Tab_Categories",
                EventCallback.Factory.Create<MouseEventArgs>(this, ShowCategoriesAsync));
            builder.AddMarkupContent(54, "\n");
            AddTabButton(builder, 55, Tab.Stories, "Link_Tab_Stories",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => _tab = Tab.Stories));
            builder.CloseElement();
            builder.AddMarkupContent(62, "\n");

            // Body of the active tab.
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "link-picker__body");
            builder.AddAttribute(65, CssScope);

            if (_tab == Tab.Legal)
            {
                AddLinkList(builder, 66, _legalLinks);
            }
            else if (_tab == Tab.About)
            {
                AddLinkList(builder, 86, _aboutLinks);
            }
            else if (_tab == Tab.Categories)
            {
                // Loading wins over the empty check, so an unfinished fetch shows the loading hint
                // instead of the empty-state hint.
                if (_categoriesLoading)
                {
                    AddHint(builder, 106, "Link_Loading");
                }
                else if (_categoryRows.Count == 0)
                {
                    AddHint(builder, 110, "Link_Categories_Empty");
                }
                else
                {
                    builder.OpenElement(114, "ul");
                    builder.AddAttribute(115, "class", "link-picker__list");
                    builder.AddAttribute(116, CssScope);
                    foreach (var row in _categoryRows)
                    {
                        // Every row shares sequence 117 inside its own region; for example a
                        // depth-2 row gets an extra 32px of left padding.
                        AddPickItem(builder, 117, row.Name, row.Url,
                            $"padding-left: calc(var(--os-space-md) + {row.Depth * 16}px)");
                    }

                    builder.CloseElement();
                }
            }
            else if (_tab == Tab.Stories)
            {
                builder.OpenElement(135, "input");
                builder.AddAttribute(136, "class", "os-input link-picker__search");
                builder.AddAttribute(137, "type", "search");
                builder.AddAttribute(138, "placeholder", L["Link_Stories_SearchPlaceholder"].Value);
                builder.AddAttribute(139, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnStorySearchKeyUp));
                // Value, oninput binder and SetUpdatesAttributeName together form a two-way
                // binding, so _storyQuery follows each keystroke before a search reads it.
                builder.AddAttribute(140, "value", BindConverter.FormatValue(_storyQuery));
                builder.AddAttribute(141, "oninput",
                    EventCallback.Factory.CreateBinder(this, (string value) => _storyQuery = value, _storyQuery));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(142, CssScope);
                builder.CloseElement();
                builder.AddMarkupContent(143, "\n");

                builder.OpenElement(144, "button");
                builder.AddAttribute(145, "type", "button");
                builder.AddAttribute(146, "class", "os-btn os-btn-outline link-picker__search-btn");
                builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchStoriesAsync));
                // Disabling the button during a request prevents a second overlapping search from
                // a click; Enter in the box is not blocked by this.
                builder.AddAttribute(148, "disabled", _storySearching);
                builder.AddAttribute(149, CssScope);
                builder.AddContent(150, _storySearching ? L["Link_Searching"].Value : L["Link_Search"].Value);
                builder.CloseElement();

                // Before any search this falls to the else branch and renders an empty list rather
                // than a hint.
                if (_storyResults.Count == 0 && _storySearched && !_storySearching)
                {
                    AddHint(builder, 151, "Link_Stories_NoResults");
                }
                else
                {
                    builder.OpenElement(155, "ul");
                    builder.AddAttribute(156, "class", "link-picker__list");
                    builder.AddAttribute(157, CssScope);
                    foreach (var story in _storyResults)
                    {
                        // Story rows point at the story page built from the slug; the title is the
                        // label.
                        AddPickItem(builder, 158, story.Title, "/stories/" + story.Slug, null);
                    }

                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Opening a region lets the helper number its own frames from 0 no matter where it is called
    /// from.
    /// </summary>
    private void AddTabButton(RenderTreeBuilder builder, int sequence, Tab tab, string labelKey, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "role", "tab");
        // The active tab gets the is-active class; the others keep a trailing space in their class
        // string.
        builder.AddAttribute(3, "class", "link-picker__tab " + (_tab == tab ? "is-active" : ""));
        builder.AddAttribute(4, "onclick", onClick);
        builder.AddAttribute(5, CssScope);
        builder.AddContent(6, L[labelKey].Value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddLinkList(RenderTreeBuilder builder, int sequence, LinkEntry[] entries)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "link-picker__list");
        builder.AddAttribute(2, CssScope);
        foreach (var entry in entries)
        {
            // Labels are resolved through the localizer here, while the URL is shown as written.
            AddPickItem(builder, 3, L[entry.LabelKey].Value, entry.Url, null);
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddHint(RenderTreeBuilder builder, int sequence, string textKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "link-picker__hint");
        builder.AddAttribute(2, CssScope);
        builder.AddContent(3, L[textKey].Value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>One pickable row: label on top, target URL beneath; clicking hands the URL back.</summary>
    private void AddPickItem(RenderTreeBuilder builder, int sequence, string label, string url, string? style)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "link-picker__item");
        builder.AddAttribute(2, CssScope);
        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "type", "button");
        builder.AddAttribute(5, "class", "link-picker__pick");
        // Style is emitted only when given, which happens for category rows and their depth
        // indent.
        if (style is not null)
        {
            builder.AddAttribute(6, "style", style);
        }

        // The lambda captures this row's url, so each button hands back its own target.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(url)));
        builder.AddAttribute(8, CssScope);
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "link-picker__pick-label");
        builder.AddAttribute(11, CssScope);
        builder.AddContent(12, label);
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n");
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "link-picker__pick-url");
        builder.AddAttribute(16, CssScope);
        builder.AddContent(17, url);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Runs on each parameter update from the parent; comparing with _wasVisible means only the
    /// hidden-to-visible change resets the tab, not every re-render while open.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Reset to the first tab each time the dialog goes from hidden to visible.
        if (IsVisible && !_wasVisible)
        {
            _tab = Tab.Legal;
        }

        _wasVisible = IsVisible;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Open/close via the native <dialog>. The overlay stays mounted between openings
        // (IsVisible toggles), so the modal presentation is driven here: showModal() once IsVisible
        // is true and we haven't yet, close() when IsVisible drops. By the time the parent's
        // OnClose/OnPicked handler re-renders with IsVisible=false, the second branch closes it.
        if (IsVisible && !_modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.show", _dialogRef);
                // Set only after the call returns, so a JSException leaves the dialog marked
                // closed and the show is retried after the next render.
                _modalOpen = true;
            }
            catch (JSException ex)
            {
                Logger.LogWarning(ex, "LinkPickerDialog: show interop failed.");
            }
        }
        else if (!IsVisible && _modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
            }
            catch (JSException)
            {
                // Best effort — fall back to just dropping the markup.
            }

            // Cleared even when the close call fails, so a failing close is not repeated on every
            // later render.
            _modalOpen = false;
        }
    }

    /// <summary>Categories tab activate: lazy-load on <c>_tab == Categories</c> only,
    /// gated by <c>_categoriesLoaded</c> so a second visit doesn't re-fetch.</summary>
    private async Task ShowCategoriesAsync()
    {
        _tab = Tab.Categories;
        // Switching tabs happens before this check, so revisits and clicks during a running load
        // only change the tab.
        if (_categoriesLoaded || _categoriesLoading)
        {
            return;
        }

        _ = AuthState.IsLoggedIn;
        // Rendering now shows the loading hint while the request is awaited.
        _categoriesLoading = true;
        StateHasChanged();
        try
        {
            var categories = await Api.GetCategoriesAsync();
            BuildCategoryTree(categories);
            // Set only on success; after a failure the next visit to the tab tries the API again.
            _categoriesLoaded = true;
        }
        catch (Exception ex)
        {
            // Silent fallback — the tab just shows the empty-state hint instead of the list.
            Logger.LogWarning(ex, "LinkPickerDialog: category load failed.");
        }
        finally
        {
            _categoriesLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>Builds a flat, depth-first ordered category list with /category/{path} URLs.
    /// The API returns a flat list with nullable ParentCategoryId; walking parent → children
    /// keeps the picked URL correct regardless of the order the API returns rows in.</summary>
    private void BuildCategoryTree(IReadOnlyList<GarreLor.Shared.DTOs.CategoryDto> cats)
    {
        _categoryRows.Clear();
        // Grouping by parent id lets Walk look up each level's children directly; rows with a null
        // parent are the roots.
        var byParent = cats.ToLookup(c => c.ParentCategoryId);

        void Walk(int? parentId, int depth, string slugPath)
        {
            // Siblings are sorted by DisplayOrder with Name breaking ties, so the list order is
            // fixed whatever order the API used.
            var siblings = byParent[parentId].OrderBy(c => c.DisplayOrder).ThenBy(c => c.Name).ToList();
            if (siblings.Count == 0)
            {
                return;
            }

            foreach (var c in siblings)
            {
                // Slugs build up along the path: a root "fiction" with child "fantasy" yields
                // /category/fiction at depth 0, then /category/fiction/fantasy at depth 1.
                var path = string.IsNullOrEmpty(slugPath) ? c.Slug : $"{slugPath}/{c.Slug}";
                _categoryRows.Add(new CategoryRow(c.Name, $"/category/{path}", depth));
                // Recursing before the next sibling puts each category's whole subtree directly
                // under it.
                Walk(c.Id, depth + 1, path);
            }
        }

        // Starts at the roots; a category whose parent id matches no category is never reached and
        // does not appear.
        Walk(null, 0, "");
    }

    /// <summary>Enter in the search box fires the search.</summary>
    private async Task OnStorySearchKeyUp(KeyboardEventArgs e)
    {
        // Only Enter starts a search; other keys just update the bound query through oninput.
        if (e.Key == "Enter")
        {
            await SearchStoriesAsync();
        }
    }

    /// <summary>Stories tab search. Empty/too-short input clears
    /// the results rather than firing a search.</summary>
    private async Task SearchStoriesAsync()
    {
        // Trimming first means "  a " counts as one character and is rejected below.
        var query = _storyQuery.Trim();
        if (query.Length < 2)
        {
            // A short query still marks the search as done, so the no-results hint appears instead
            // of an empty list.
            _storyResults = new List<GarreLor.Shared.DTOs.StoryDto>();
            _storySearched = true;
            return;
        }

        _ = AuthState.IsLoggedIn;
        _storySearching = true;
        StateHasChanged();
        try
        {
            var hits = await Api.SearchStoriesAsync(query);
            // The results are copied into a new list that replaces the old one, so the render loop
            // never sees a list being filled.
            _storyResults = hits.ToList();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "LinkPickerDialog: story search failed.");
            _storyResults = new List<GarreLor.Shared.DTOs.StoryDto>();
        }
        finally
        {
            _storySearching = false;
            // Marked in finally so a failed request also ends in the no-results hint.
            _storySearched = true;
            StateHasChanged();
        }
    }

    private async Task PickAsync(string url)
    {
        // The parent receives the URL before OnClose, so it can store the value before it hides
        // the picker.
        await OnPicked.InvokeAsync(url);
        await CloseAsync();
    }

    private async Task CloseAsync() => await OnClose.InvokeAsync();

    /// <summary>Escape fires the dialog's <c>close</c> event, which must propagate to the parent
    /// as <c>OnClose</c>.</summary>
    private async Task HandleNativeClose()
    {
        _modalOpen = false;
        if (IsVisible)
        {
            await OnClose.InvokeAsync();
        }
    }

    /// <summary>
    /// Goes through the same path as the close button, leaving the parent to set IsVisible to
    /// false.
    /// </summary>
    private async Task HandleBackdropClick() => await CloseAsync();

    public async ValueTask DisposeAsync()
    {
        // Only a dialog that this component opened is closed through interop on disposal.
        if (_modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
            }
            catch
            {
                // Circuit may already be torn down; nothing to release.
            }
        }
    }
}
