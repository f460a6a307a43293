/*
 * Renders a side panel of threaded reader comments for the page currently shown in a chapter, and
 * lets signed-in users whose social features are enabled post, reply, like, edit and delete them.
 * Comments are fetched once per chapter and cached per chapter id. Every change replaces that
 * chapter's cached list and calls RecomputeVisible, which keeps the root comments whose paragraph
 * intersects the current page and builds a parent-id lookup for replies. BuildRenderTree draws the
 * header, the recursive thread and a composer whose form depends on login and the social gate. The
 * reader can attach a selected passage through SetPendingQuote, and hovering a quoted comment maps
 * its offsets back onto the page through OnQuoteFocus.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.AgeSignals;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Content;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// IDisposable lets Dispose remove the SocialGate.Changed handler added in OnInitializedAsync, so
/// the gate does not keep calling into a removed panel.
/// </summary>
public class PageCommentsPanel : ComponentBase, IDisposable
{
    /// <summary>
    /// Caps the --depth CSS variable written by RenderThread. Deeper replies still render
    /// recursively but are indented no further: depth 5 writes "--depth: 3".
    /// </summary>
    private const int MaxVisualDepth = 3;

    /// <summary>
    /// Source text for the per-chapter ParagraphPageMapper that GetMapper builds. If the page's
    /// chapter id is not in this list, no comments are shown and posting returns without a call.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<ChapterDto> Chapters { get; set; } = [];
    [Parameter] public int StoryAuthorId { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>Current reader page bounds. Used to filter visible threads and prefill paragraph refs.</summary>
    [Parameter] public ReaderPageContext? PageContext { get; set; }

    /// <summary>Fired when the reader should scroll/highlight a commented quote span. Optional.</summary>
    [Parameter] public EventCallback<QuoteHighlightRequest> OnQuoteFocus { get; set; }

    /// <summary>Fired when the reader should clear the active quote highlight.</summary>
    [Parameter] public EventCallback OnQuoteBlur { get; set; }

    [Inject] private ILogger<PageCommentsPanel> Logger { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IStringLocalizer<ReportResource> ReportL { get; set; } = default!;
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;
    /// <summary>
    /// The gate drives both CanCompose and the under-13 hint, and its Changed event triggers a
    /// re-render.
    /// </summary>
    [Inject] private ISocialFeatureGate SocialGate { get; set; } = default!;

    /// <summary>Composing and interacting is a person-to-person behaviour — age-restricted
    /// (social-disabled) accounts are read-only here.</summary>
    private bool CanCompose => AuthState.IsLoggedIn && SocialGate.SocialEnabled;

    // State
    private readonly Dictionary<int, List<PageCommentDto>> _byChapter = new();
    /// <summary>
    /// Holds one paragraph mapper per chapter id. Entries are added on first use and are not
    /// removed anywhere in this class.
    /// </summary>
    private readonly Dictionary<int, ParagraphPageMapper> _mappers = new();
    /// <summary>
    /// Root comments (no parent id) anchored to a paragraph on the current page, newest first. Only
    /// RecomputeVisible rebuilds it.
    /// </summary>
    private List<PageCommentDto> _visibleRoots = new();
    /// <summary>
    /// Starts as an empty lookup, so RenderThread's indexer can be used before any data loads. A
    /// missing key in an ILookup yields an empty sequence rather than throwing.
    /// </summary>
    private ILookup<int?, PageCommentDto> _repliesLookup = Array.Empty<PageCommentDto>().ToLookup(static c => c.ParentPageCommentId);
    /// <summary>
    /// While true, the body shows a spinner instead of either the thread or the empty message.
    /// </summary>
    private bool _isLoading;
    private string _draftText = string.Empty;
    /// <summary>
    /// Re-entry guard shared by PostAsync and PostReplyAsync, and passed to the composers as
    /// Posting. A top-level post and a reply cannot both be in flight.
    /// </summary>
    private bool _posting;
    /// <summary>
    /// Null for anonymous users and for users with no author record. RenderThread compares it with
    /// each comment's AuthorId to decide ownership and whether liking is allowed.
    /// </summary>
    private int? _currentUserAuthorId;
    /// <summary>
    /// Lets RenderThread offer edit and delete on any comment, not only the user's own.
    /// </summary>
    private bool _currentUserIsStaff;

    // ── Quote capture (set by parent via SetPendingQuote) ────────────────────
    private PendingQuote? _pendingQuote;
    /// <summary>
    /// Snapshot of PageContext taken when the quote was set. OnParametersSetAsync drops the quote
    /// once Equals reports a different context, so a quote never survives into another page.
    /// </summary>
    private ReaderPageContext? _pendingQuotePageContext;

    // ── Interaction state (§4d) ──────────────────────────────────────────────
    private bool _postError;
    /// <summary>
    /// StartReply, StartEdit and StartDelete each clear the other two ids, so at most one reply
    /// form, edit form or delete confirmation is open at a time when opened through them.
    /// </summary>
    private int? _replyingToId;
    private string _replyDraftText = string.Empty;
    private int? _editingId;
    private string _editDraft = string.Empty;
    private int? _confirmDeleteId;

    // ── Markup ───────────────────────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the renderer can match frames across renders;
        // each conditional branch uses its own numbers.
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "page-comments-panel");
        builder.AddAttribute(2, "data-testid", "reader-comments-panel");
        builder.AddAttribute(3, "role", "region");
        builder.AddAttribute(4, "aria-label", L["Reader_PageComments_Title"].Value);

        builder.OpenElement(5, "header");
        builder.AddAttribute(6, "class", "page-comments-panel__header");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "page-comments-panel__header-text");
        builder.OpenElement(9, "h2");
        builder.AddAttribute(10, "class", "page-comments-panel__title");
        builder.AddContent(11, L["Reader_PageComments_Title"].Value);
        builder.CloseElement();
        builder.OpenElement(12, "p");
        builder.AddAttribute(13, "class", "page-comments-panel__subtitle");
        builder.AddAttribute(14, "data-testid", "reader-comments-page-scope");
        builder.AddContent(15, L["Reader_PageComments_PageScope"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "page-comments-panel__close");
        // Forwards the close button click to the parent's OnClose; the panel does not hide itself.
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
        builder.AddAttribute(20, "data-testid", "reader-comments-close");
        builder.AddAttribute(21, "aria-label", L["Reader_PageComments_Close"].Value);
        builder.AddMarkupContent(22,
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\">" +
            "<line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line>" +
            "<line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "page-comments-panel__body");
        // Loading takes precedence, so the empty-page message never flashes during a fetch.
        if (_isLoading)
        {
            builder.AddMarkupContent(25, "<div class=\"page-comments-panel__loading\" role=\"status\"><div class=\"os-spinner\"></div></div>");
        }
        else if (_visibleRoots.Count == 0)
        {
            // Also shown when there is no chapter in PageContext or no mapper for it, because
            // RecomputeVisible leaves the root list empty in those cases.
            builder.OpenElement(26, "p");
            builder.AddAttribute(27, "class", "page-comments-panel__empty");
            builder.AddAttribute(28, "data-testid", "reader-comments-empty");
            builder.AddContent(29, L["Reader_PageComments_EmptyPage"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(30, "ul");
            builder.AddAttribute(31, "class", "page-comments-panel__thread");
            foreach (var root in _visibleRoots)
            {
                // Each root renders its whole reply subtree, starting at depth 0.
                builder.AddContent(32, RenderThread(root, 0));
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "page-comments-panel__composer");
        // Three outcomes: a composer for logged-in, social-enabled users; an age-restriction hint
        // for logged-in users known to be under 13; otherwise the sign-in hint. The sign-in hint
        // also covers logged-in users whose gate is off without being known under 13.
        if (CanCompose)
        {
            builder.OpenComponent<CommentComposer>(35);
            builder.AddComponentParameter(36, "Placeholder", L["Reader_PageComments_ComposePlaceholder"].Value);
            builder.AddComponentParameter(37, "Posting", _posting);
            builder.AddComponentParameter(38, "OnSubmit", EventCallback.Factory.Create(this, PostAsync));
            // Null when no quote is pending, so no chip is drawn.
            builder.AddComponentParameter(39, "QuoteChip", RenderQuoteChip());
            builder.AddComponentParameter(40, "TestId", "reader-comments-compose");
            builder.AddComponentParameter(41, "Value", _draftText);
            // Writes each edit back to _draftText, so PostAsync reads the current text rather than
            // the last rendered value.
            builder.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _draftText = value));
            builder.CloseComponent();

            // The error shows only inside the composer branch, so it disappears if the user loses
            // compose rights.
            if (_postError)
            {
                builder.OpenElement(43, "p");
                builder.AddAttribute(44, "class", "page-comments-panel__post-error");
                builder.AddAttribute(45, "data-testid", "reader-comments-post-error");
                builder.AddAttribute(46, "role", "alert");
                builder.AddContent(47, L["Reader_PageComments_PostFailed"].Value);
                builder.CloseElement();
            }
        }
        else if (AuthState.IsLoggedIn && SocialGate.KnownUnder13)
        {
            builder.OpenElement(48, "p");
            builder.AddAttribute(49, "class", "page-comments-panel__sign-in-hint");
            builder.AddContent(50, L["Reader_PageComments_AgeRestrictedHint"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(51, "p");
            builder.AddAttribute(52, "class", "page-comments-panel__sign-in-hint");
            builder.AddContent(53, L["Reader_PageComments_SignInHint"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    // ── Lifecycle ────────────────────────────────────────────────────────────

    protected override async Task OnInitializedAsync()
    {
        // Caller identity is resolved first, then the gate, and the Changed handler is attached
        // only after both awaits finish.
        await ResolveCallerAsync();
        // Resolve the per-user safety toggle before the composer is offered.
        await SocialGate.EnsureResolvedAsync();
        SocialGate.Changed += HandleSocialGateChanged;
    }

    /// <summary>
    /// Changed may be raised outside the renderer's context, so StateHasChanged is dispatched
    /// through InvokeAsync; the returned task is deliberately discarded.
    /// </summary>
    private void HandleSocialGateChanged() => _ = InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        SocialGate.Changed -= HandleSocialGateChanged;
    }

    /// <summary>
    /// Runs on every parameter change, such as a page turn. Only a chapter id not yet in the cache
    /// triggers a fetch; other changes just refilter the cache.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Invalidate stale quote state when page context changes
        if (_pendingQuote is not null && !Equals(_pendingQuotePageContext, PageContext))
        {
            _pendingQuote = null;
            _pendingQuotePageContext = null;
        }

        // With no chapter id, the page view is cleared and nothing is fetched.
        if (PageContext is not { ChapterId: { } cid }) { RecomputeVisible(); return; }

        if (!_byChapter.ContainsKey(cid))
        {
            // Loaded-for-anonymous-too: public read.
            _ = AuthState.IsLoggedIn;
            // The first await below lets Blazor render, so the spinner appears while the request
            // runs.
            _isLoading = true;
            try
            {
                var list = await ApiClient.GetPageCommentsAsync(cid);
                // Copied into a List because later changes replace this entry with new lists.
                _byChapter[cid] = list.ToList();
            }
            catch (System.Exception ex)
            {
                Logger.LogError(ex, "PageCommentsPanel load failed. ChapterId={ChapterId}", cid);
                // Caching an empty list after a failure means that chapter is not fetched again
                // while this panel lives; the page shows as empty.
                _byChapter[cid] = new();
            }
            finally { _isLoading = false; }
        }
        RecomputeVisible();
    }

    private async Task ResolveCallerAsync()
    {
        // Reset first, so anonymous users and early returns leave no identity from a previous
        // call.
        _currentUserAuthorId = null;
        _currentUserIsStaff  = false;

        if (!AuthState.IsLoggedIn) return;
        _ = AuthState.IsLoggedIn;

        var sub = AuthState.CurrentUser?.Sub;
        // Without a subject claim, no author lookup is made and the user can neither like nor own
        // comments.
        if (string.IsNullOrEmpty(sub)) return;

        var author = await ApiClient.GetAuthorByUserIdAsync(sub);
        // A null author leaves the id null, which RenderThread treats the same as not being logged
        // in for liking and ownership.
        _currentUserAuthorId = author?.Id;

        var roles = AuthState.CurrentUser?.Roles;
        // Staff is true if any of the three role names is present; a null role list means not
        // staff.
        _currentUserIsStaff = roles is not null &&
            (roles.Contains("Developer") || roles.Contains("Admin") || roles.Contains("Moderator"));
    }

    /// <summary>
    /// Builds the mapper lazily from the chapter content and caches it. A chapter that is missing
    /// returns null and is not cached, so a later Chapters value can still provide it.
    /// </summary>
    private ParagraphPageMapper? GetMapper(int chapterId)
    {
        if (_mappers.TryGetValue(chapterId, out var m)) return m;
        var chapter = Chapters.FirstOrDefault(c => c.Id == chapterId);
        if (chapter is null) return null;
        var fresh = ParagraphPageMapper.Build(chapter.Content);
        _mappers[chapterId] = fresh;
        return fresh;
    }

    private void RecomputeVisible()
    {
        // Both views are reset before the guards, so every early return leaves an empty thread
        // rather than one from a previous page.
        _visibleRoots = new();
        _repliesLookup = Array.Empty<PageCommentDto>().ToLookup(static c => c.ParentPageCommentId);

        if (PageContext is not { ChapterId: { } cid }) return;
        if (!_byChapter.TryGetValue(cid, out var all)) return;

        var mapper = GetMapper(cid);
        if (mapper is null) return;

        // Paragraph ids that overlap the page range given by the start offset and length.
        var visibleIds = new HashSet<string>(
            mapper.ParagraphIdsIntersecting(PageContext.PageStartOffset, PageContext.PageLength));
        // For chapters without paragraph annotations, comments anchored to "whole" count as
        // on-page for every page of that chapter.
        if (!mapper.HasAnnotations)
            visibleIds.Add("whole");

        // Built over every cached comment, not just visible ones, so replies appear under a
        // visible root wherever their own paragraph falls.
        _repliesLookup = all.ToLookup(static c => c.ParentPageCommentId);
        // Only roots are filtered by page. Roots are sorted newest first, while RenderThread sorts
        // replies oldest first.
        _visibleRoots = all
            .Where(c =>
                !c.ParentPageCommentId.HasValue &&
                visibleIds.Contains(c.ParagraphId))
            .OrderByDescending(c => c.CreatedAt)
            .ToList();
    }

    private async Task PostAsync()
    {
        _ = AuthState.IsLoggedIn;
        // Ignores a second submit while any post or reply is pending.
        if (_posting) return;

        // Whitespace-only drafts are ignored and left in the composer unchanged.
        var text = (_draftText ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(text)) return;

        if (PageContext is not { ChapterId: { } chapterId }) return;
        var mapper = GetMapper(chapterId);
        if (mapper is null) return;

        // A pending quote's paragraph wins; otherwise the mapper picks an anchor paragraph for the
        // current page.
        var paragraphId = _pendingQuote?.ParagraphId
            ?? mapper.AnchorForPage(PageContext.PageStartOffset, PageContext.PageLength);

        // Quote fields are all null when no quote is attached.
        var dto = new CreatePageCommentDto(paragraphId, text,
            QuoteText: _pendingQuote?.QuoteText,
            QuoteStartOffset: _pendingQuote?.Start,
            QuoteEndOffset: _pendingQuote?.End);

        _posting = true;
        _postError = false;
        try
        {
            var result = await ApiClient.AddPageCommentAsync(chapterId, dto);
            if (result is not null)
            {
                // A new list is built instead of adding to the cached one, matching the
                // replace-the-list pattern used by ReplaceComment and deletion.
                var existing = _byChapter.TryGetValue(chapterId, out var lst) ? lst : new List<PageCommentDto>();
                var updated = new List<PageCommentDto>(existing) { result };
                _byChapter[chapterId] = updated;
                RecomputeVisible();
                // Draft and quote are cleared only on success. On a null result they stay so the
                // user can resend.
                _draftText = string.Empty;
                _pendingQuote = null;
                _pendingQuotePageContext = null;
            }
            else
            {
                Logger.LogWarning("PageCommentsPanel post returned null chapterId={ChapterId} paragraph={ParagraphId}", chapterId, paragraphId);
                _postError = true;
            }
        }
        finally { _posting = false; }
    }

    // ── Public entry point for quote capture ─────────────────────────────────

    /// <summary>Called by the reader to pre-attach a selected text passage.</summary>
    public void SetPendingQuote(PendingQuote quote)
    {
        // Captures the current page context with the quote, so OnParametersSetAsync can drop the
        // quote after a page change.
        _pendingQuote = quote;
        _pendingQuotePageContext = PageContext;
        // Dispatched through InvokeAsync because the reader calls this directly rather than
        // through an event callback; the task is not awaited.
        InvokeAsync(StateHasChanged);
    }

    private void RemovePendingQuote()
    {
        // Runs from the chip's remove button; the event callback re-renders afterwards, which
        // removes the chip.
        _pendingQuote = null;
        _pendingQuotePageContext = null;
    }

    private RenderFragment? RenderQuoteChip()
    {
        if (_pendingQuote is null) return null;
        // The fragment uses this captured local, so it renders the quote present when the fragment
        // was built even if the field changes later.
        var quote = _pendingQuote;
        return builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page-comments-panel__quote-chip");
            builder.AddAttribute(2, "data-testid", "panel-quote-chip");
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "page-comments-panel__quote-chip-text");
            builder.AddContent(5, Truncate(quote.QuoteText, 120));
            builder.CloseElement();
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "class", "page-comments-panel__quote-chip-remove");
            builder.AddAttribute(9, "aria-label", L["Reader_PageComments_QuoteRemove"].Value);
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemovePendingQuote));
            builder.AddMarkupContent(11, "&times;");
            builder.CloseElement();
            builder.CloseElement();
        };
    }

    /// <summary>
    /// Text longer than the limit is cut and given an ellipsis: a 150-character quote with limit
    /// 120 becomes 120 characters plus "…".
    /// </summary>
    private static string Truncate(string text, int maxLength)
        => text.Length <= maxLength ? text : text[..maxLength] + "…";

    // ── Interaction handlers (§4d) ───────────────────────────────────────────

    private void StartReply(int parentId)
    {
        // Opening a reply starts from an empty draft and closes any edit or delete confirmation.
        _replyingToId = parentId;
        _replyDraftText = string.Empty;
        _editingId = null;
        _confirmDeleteId = null;
    }

    private void CancelReply()
    {
        _replyingToId = null;
        _replyDraftText = string.Empty;
    }

    private async Task PostReplyAsync(int parentId)
    {
        _ = AuthState.IsLoggedIn;
        if (_posting) return;
        var text = (_replyDraftText ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(text)) return;

        if (PageContext is not { ChapterId: { } chapterId }) return;

        // Find parent to get paragraphId (child inherits parent's paragraph)
        if (!_byChapter.TryGetValue(chapterId, out var existing)) return;
        // The parent is looked up in the cached chapter list. If it is not there, nothing is
        // posted and the draft stays.
        var parent = existing.FirstOrDefault(c => c.Id == parentId);
        if (parent is null) return;

        // A reply carries its parent's paragraph id and no quote, so it is filed under the same
        // anchor.
        var dto = new CreatePageCommentDto(parent.ParagraphId, text, ParentPageCommentId: parentId);
        _posting = true;
        try
        {
            var result = await ApiClient.AddPageCommentAsync(chapterId, dto);
            if (result is not null)
            {
                // On a null result nothing changes and no error is shown; the reply form and draft
                // stay open.
                _byChapter[chapterId] = new List<PageCommentDto>(existing) { result };
                RecomputeVisible();
                _replyDraftText = string.Empty;
                _replyingToId = null;
            }
        }
        finally { _posting = false; }
    }

    private async Task ToggleLikeAsync(PageCommentDto c)
    {
        _ = AuthState.IsLoggedIn;
        if (PageContext is not { ChapterId: { } chapterId }) return;

        // Like state and count come from the server's result rather than being toggled locally, so
        // the shown count matches the server after each click.
        var result = await ApiClient.TogglePageCommentLikeAsync(chapterId, c.Id);
        if (result is null) return;

        ReplaceComment(chapterId, c.Id, existing => existing with
        {
            IsLikedByMe = result.IsLiked,
            Likes = result.Likes,
        });
    }

    private void StartEdit(PageCommentDto c)
    {
        _editingId = c.Id;
        _editDraft = c.Text;
        _replyingToId = null;
        _confirmDeleteId = null;
    }

    private void CancelEdit()
    {
        _editingId = null;
        _editDraft = string.Empty;
    }

    private async Task SubmitEditAsync(int commentId)
    {
        _ = AuthState.IsLoggedIn;
        // An empty edit is ignored and the edit form stays open.
        var text = (_editDraft ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(text)) return;

        if (PageContext is not { ChapterId: { } chapterId }) return;

        var updated = await ApiClient.UpdatePageCommentAsync(chapterId, commentId, text);
        if (updated is not null)
        {
            // The whole comment is replaced with the server's copy, which also brings updated
            // flags such as IsEdited.
            ReplaceComment(chapterId, commentId, _ => updated);
            _editingId = null;
            _editDraft = string.Empty;
        }
    }

    private void StartDelete(int commentId)
    {
        // Only opens the confirmation; the delete request is sent in ConfirmDeleteAsync.
        _confirmDeleteId = commentId;
        _replyingToId = null;
        _editingId = null;
    }

    private void CancelDelete() => _confirmDeleteId = null;

    private async Task ConfirmDeleteAsync(int commentId)
    {
        _ = AuthState.IsLoggedIn;
        if (PageContext is not { ChapterId: { } chapterId }) return;

        var result = await ApiClient.DeletePageCommentAsync(chapterId, commentId);
        // On failure the confirmation stays open and the cache is untouched.
        if (result == CommentDeleteResult.Failed) return;
        // HardDeleted drops the comment from the cache entirely. Any other non-failed result keeps it
        // as a deleted placeholder. That presumably keeps existing replies attached, since lookup
        // by parent id still finds it.
        if (result == CommentDeleteResult.HardDeleted)
        {
            if (_byChapter.TryGetValue(chapterId, out var existing))
                _byChapter[chapterId] = existing.Where(c => c.Id != commentId).ToList();
        }
        else
        {
            ReplaceComment(chapterId, commentId, c => c with { IsDeleted = true });
        }

        // Refilters after either branch, then closes the confirmation.
        RecomputeVisible();
        _confirmDeleteId = null;
    }

    /// <summary>
    /// Replaces one comment with a new list, not in place. A missing chapter or comment id does
    /// nothing, so a like or edit result for a comment removed meanwhile is dropped.
    /// </summary>
    private void ReplaceComment(int chapterId, int commentId, Func<PageCommentDto, PageCommentDto> update)
    {
        if (!_byChapter.TryGetValue(chapterId, out var existing)) return;
        var idx = existing.FindIndex(c => c.Id == commentId);
        if (idx < 0) return;
        var copy = new List<PageCommentDto>(existing);
        copy[idx] = update(copy[idx]);
        _byChapter[chapterId] = copy;
        RecomputeVisible();
    }

    /// <summary>
    /// Quote offsets are stored relative to their paragraph. They are converted to chapter
    /// positions through the mapper and then rebased onto the page. Example: a paragraph at 400
    /// with a quote at 10–30 gives 410–430; on a page starting at 380 with length 500 that becomes
    /// 30–50.
    /// </summary>
    private Task RaiseQuoteFocus(PageCommentDto c)
    {
        // Comments without a complete quote never raise a highlight.
        if (string.IsNullOrEmpty(c.QuoteText) || c.QuoteStartOffset is null || c.QuoteEndOffset is null)
            return Task.CompletedTask;
        if (PageContext is not { ChapterId: { } chapterId })
            return Task.CompletedTask;

        // Resolve quote chapter-relative absolutes, then rebase onto the page
        var mapper = GetMapper(chapterId);
        var paraRange = mapper?.RangeFor(c.ParagraphId);
        // An unknown paragraph id or missing mapper leaves the highlight untouched.
        if (paraRange is null) return Task.CompletedTask;

        var abs0 = paraRange.Start + c.QuoteStartOffset.Value;
        var abs1 = paraRange.Start + c.QuoteEndOffset.Value;
        var pageStart = PageContext.PageStartOffset;
        var pageEnd = pageStart + PageContext.PageLength;

        // Skip if the quote is off-page
        if (abs1 <= pageStart || abs0 >= pageEnd) return Task.CompletedTask;

        // Clamping handles quotes that straddle a page edge: chapter 370–390 on a page starting at
        // 380 becomes 0–10.
        var rel0 = Math.Clamp(abs0 - pageStart, 0, PageContext.PageLength);
        var rel1 = Math.Clamp(abs1 - pageStart, 0, PageContext.PageLength);

        return OnQuoteFocus.InvokeAsync(new QuoteHighlightRequest(rel0, rel1));
    }

    // ── Comment thread renderer (§4d.5) ───────────────────────────────────────

    private RenderFragment RenderThread(PageCommentDto c, int depth) => builder =>
    {
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "page-comments-panel__item");
        // Deeper replies keep indenting only up to MaxVisualDepth.
        builder.AddAttribute(2, "style", "--depth: " + Math.Min(depth, MaxVisualDepth));
        builder.AddAttribute(3, "data-testid", $"reader-comments-item-{c.Id}");
        builder.AddAttribute(4, "data-comment-id", c.Id);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "page-comments-panel__bubble");

        // Avatar sidebar
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "page-comments-panel__avatar");
        builder.AddAttribute(9, "aria-hidden", "true");
        // Deleted comments hide avatar and name behind a placeholder but keep their place in the
        // thread.
        if (!c.IsDeleted)
        {
            builder.OpenComponent<AuthorAvatar>(10);
            builder.AddComponentParameter(11, "Name", c.AuthorName);
            builder.AddComponentParameter(12, "Id", c.AuthorId);
            builder.AddComponentParameter(13, "AvatarUrl", c.AvatarUrl);
            builder.AddComponentParameter(14, "Size", "sm");
            builder.CloseComponent();
        }
        else
        {
            builder.AddMarkupContent(15, "<span class=\"page-comments-panel__avatar-fallback\">?</span>");
        }
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "page-comments-panel__bubble-body");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "page-comments-panel__bubble-meta");
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "page-comments-panel__author");
        builder.AddContent(22, c.IsDeleted ? "—" : c.AuthorName);
        builder.CloseElement();
        // The staff badge takes precedence; a staff member who is also the story author gets only
        // the staff badge.
        if (!c.IsDeleted && c.IsStaff)
        {
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "comment-section__badge comment-section__badge--staff");
            builder.AddAttribute(25, "title", L["Component_CommentStaffBadgeTitle"].Value);
            builder.AddContent(26, L["Component_CommentStaffBadge"].Value);
            builder.CloseElement();
        }
        else if (!c.IsDeleted && c.IsStoryAuthor)
        {
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "comment-section__badge comment-section__badge--author");
            builder.AddAttribute(29, "title", L["Component_CommentAuthorBadgeTitle"].Value);
            builder.AddContent(30, L["Reader_PageComments_AuthorBadge"].Value);
            builder.CloseElement();
        }
        builder.OpenElement(31, "time");
        builder.AddAttribute(32, "class", "page-comments-panel__timestamp");
        // The machine-readable attribute uses the round-trip format, while the visible text uses
        // the local short date and time.
        builder.AddAttribute(33, "datetime", c.CreatedAt.ToString("o"));
        builder.AddContent(34, c.CreatedAt.ToLocalTime().ToString("g"));
        builder.CloseElement();
        if (!c.IsDeleted && c.IsEdited)
        {
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "class", "comment-section__edited");
            builder.AddContent(37, L["Component_CommentEdited"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (!c.IsDeleted && !string.IsNullOrEmpty(c.QuoteText))
        {
            builder.OpenElement(38, "blockquote");
            builder.AddAttribute(39, "class", "page-comments-panel__quote");
            builder.AddAttribute(40, "data-testid", $"reader-comments-quote-{c.Id}");
            // Hover and click both request the highlight, and leaving clears it through
            // OnQuoteBlur.
            builder.AddAttribute(41, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => RaiseQuoteFocus(c)));
            builder.AddAttribute(42, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, OnQuoteBlur));
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RaiseQuoteFocus(c)));
            builder.AddContent(44, c.QuoteText);
            builder.CloseElement();
        }

        // Display order: deleted placeholder, then report-hidden text, then the edit form, then
        // the normal text.
        if (c.IsDeleted)
        {
            builder.OpenElement(45, "p");
            builder.AddAttribute(46, "class", "page-comments-panel__text");
            builder.OpenElement(47, "em");
            builder.AddContent(48, L["Reader_PageComments_DeletedText"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (c.IsReportDisabled)
        {
            builder.OpenElement(49, "p");
            builder.AddAttribute(50, "class", "page-comments-panel__text comment-section__text--hidden");
            builder.AddContent(51, ReportL["Report_HiddenComment_Body"].Value);
            builder.CloseElement();
        }
        else if (_editingId == c.Id)
        {
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "comment-section__edit-form");
            builder.OpenComponent<CommentComposer>(54);
            builder.AddComponentParameter(55, "OnSubmit", EventCallback.Factory.Create(this, () => SubmitEditAsync(c.Id)));
            builder.AddComponentParameter(56, "OnCancel", EventCallback.Factory.Create(this, CancelEdit));
            builder.AddComponentParameter(57, "AriaLabel", L["Reader_PageComments_Edit"].Value);
            builder.AddComponentParameter(58, "Rows", 2);
            builder.AddComponentParameter(59, "Value", _editDraft);
            builder.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editDraft = value));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(61, "p");
            builder.AddAttribute(62, "class", "page-comments-panel__text");
            builder.AddAttribute(63, "data-testid", $"reader-comments-text-{c.Id}");
            // The result of CommentMarkup.Render is inserted as HTML; wrapping it in MarkupString
            // stops Blazor from encoding it.
            builder.AddContent(64, (MarkupString)CommentMarkup.Render(c.Text));
            builder.CloseElement();
        }

        // Actions are hidden on deleted comments and on the comment being edited.
        if (!c.IsDeleted && _editingId != c.Id)
        {
            // Ownership is by author id, so a user without an author record owns nothing and
            // cannot like. Staff can edit and delete any comment.
            var isAuthor = _currentUserAuthorId.HasValue && _currentUserAuthorId.Value == c.AuthorId;
            var canLike = _currentUserAuthorId.HasValue && !isAuthor;
            var canModify = _currentUserIsStaff || isAuthor;
            var likeLabel = c.IsLikedByMe ? L["Component_CommentUnlike"] : L["Reader_PageComments_Like"];

            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "comment-section__actions");
            // Users who cannot like see the count in a plain div instead of a button.
            if (canLike)
            {
                builder.OpenElement(67, "button");
                builder.AddAttribute(68, "type", "button");
                builder.AddAttribute(69, "class", "comment-section__likes comment-section__likes--button" + (c.IsLikedByMe ? " comment-section__likes--active" : ""));
                builder.AddAttribute(70, "aria-label", likeLabel.Value);
                builder.AddAttribute(71, "aria-pressed", c.IsLikedByMe ? "true" : "false");
                builder.AddAttribute(72, "data-testid", $"reader-comments-like-{c.Id}");
                builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleLikeAsync(c)));
                builder.OpenElement(74, "span");
                builder.AddContent(75, c.Likes);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "comment-section__likes");
                builder.AddAttribute(78, "aria-label", likeLabel.Value);
                builder.OpenElement(79, "span");
                builder.AddContent(80, c.Likes);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Reply uses the same rule as the main composer, so age-restricted and anonymous
            // readers get no reply button.
            if (CanCompose)
            {
                builder.OpenElement(81, "button");
                builder.AddAttribute(82, "type", "button");
                builder.AddAttribute(83, "class", "comment-section__reply-btn");
                builder.AddAttribute(84, "data-testid", $"reader-comments-reply-{c.Id}");
                builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartReply(c.Id)));
                builder.AddContent(86, L["Reader_PageComments_Reply"].Value);
                builder.CloseElement();
            }

            if (canModify)
            {
                builder.OpenElement(87, "button");
                builder.AddAttribute(88, "type", "button");
                builder.AddAttribute(89, "class", "comment-section__action-btn");
                builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartEdit(c)));
                builder.AddContent(91, L["Reader_PageComments_Edit"].Value);
                builder.CloseElement();
                builder.OpenElement(92, "button");
                builder.AddAttribute(93, "type", "button");
                builder.AddAttribute(94, "class", "comment-section__action-btn comment-section__action-btn--danger");
                builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartDelete(c.Id)));
                builder.AddContent(96, L["Reader_PageComments_Delete"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The confirmation is tied to one comment id and closes when StartReply or StartEdit runs,
        // or after a successful delete.
        if (_confirmDeleteId == c.Id)
        {
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "comment-section__delete-confirm");
            builder.AddAttribute(99, "role", "alertdialog");
            builder.AddAttribute(100, "aria-label", L["Component_CommentDeleteConfirm"].Value);
            builder.OpenElement(101, "span");
            builder.AddContent(102, L["Component_CommentDeleteConfirm"].Value);
            builder.CloseElement();
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "comment-section__delete-confirm-actions");
            builder.OpenElement(105, "button");
            builder.AddAttribute(106, "type", "button");
            builder.AddAttribute(107, "class", "os-btn os-btn--ghost");
            builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDelete));
            builder.AddContent(109, L["Reader_PageComments_Cancel"].Value);
            builder.CloseElement();
            builder.OpenElement(110, "button");
            builder.AddAttribute(111, "type", "button");
            builder.AddAttribute(112, "class", "os-btn os-btn--danger");
            builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDeleteAsync(c.Id)));
            builder.AddContent(114, L["Component_CommentDeleteConfirmBtn"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // The reply form renders directly under the comment being answered, above its existing
        // replies.
        if (_replyingToId == c.Id)
        {
            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "comment-section__reply-form");
            builder.OpenComponent<CommentComposer>(117);
            builder.AddComponentParameter(118, "Placeholder", L["Reader_PageComments_ComposePlaceholder"].Value);
            builder.AddComponentParameter(119, "Posting", _posting);
            builder.AddComponentParameter(120, "OnSubmit", EventCallback.Factory.Create(this, () => PostReplyAsync(c.Id)));
            builder.AddComponentParameter(121, "OnCancel", EventCallback.Factory.Create(this, CancelReply));
            builder.AddComponentParameter(122, "Rows", 2);
            builder.AddComponentParameter(123, "TestId", $"reader-comments-reply-compose-{c.Id}");
            builder.AddComponentParameter(124, "Value", _replyDraftText);
            builder.AddComponentParameter(125, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _replyDraftText = value));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Replies come from the full chapter lookup and are sorted oldest first. Recursion
        // continues beneath deleted placeholders, so their replies stay visible.
        var replies = _repliesLookup[c.Id].OrderBy(static r => r.CreatedAt).ToList();
        if (replies.Count > 0)
        {
            builder.OpenElement(126, "ul");
            builder.AddAttribute(127, "class", "page-comments-panel__replies");
            foreach (var reply in replies)
            {
                builder.AddContent(128, RenderThread(reply, depth + 1));
            }
            builder.CloseElement();
        }

        // Closes bubble-body, bubble and the list item, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };
}
