/*
 * Renders a comment thread: a composer for the current user, or a hint when commenting is not
 * allowed, followed by the root comments newest first. Each root is handed to a CommentItem along
 * with the full comment list and this section's reply, edit and delete state, and CommentItem
 * reports user actions back through the handlers here. Starting any of the three modes clears the
 * other two, so at most one of reply, edit or pending delete is set at a time. Adds, edits and
 * deletes go out through the parent's callbacks under a single _posting flag, and local text or
 * mode is cleared only after the callback returns without throwing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components;

public class CommentSection : ComponentBase
{
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = null!;

    [Parameter, EditorRequired]
    public IReadOnlyList<CommentDto> Comments { get; set; } = Array.Empty<CommentDto>();

    [Parameter] public bool CanComment { get; set; }
    [Parameter] public bool SocialRestricted { get; set; }
    [Parameter] public int? CurrentUserAuthorId { get; set; }
    [Parameter] public bool CurrentUserIsStaff { get; set; }
    [Parameter] public string? CurrentUserName { get; set; }
    [Parameter] public string? CurrentUserAvatarUrl { get; set; }
    [Parameter] public EventCallback<CreateCommentDto> OnAddComment { get; set; }
    [Parameter] public EventCallback<(int Id, string Text)> OnEditComment { get; set; }
    [Parameter] public EventCallback<int> OnDeleteComment { get; set; }
    [Parameter] public EventCallback<int> OnToggleLike { get; set; }

    /// <summary>
    /// Each of these holds a comment id, and null means that mode is inactive; every Handle*Start
    /// method sets one and nulls the other two.
    /// </summary>
    private int? _replyingToId;
    private int? _editingId;
    private int? _confirmDeleteId;
    private string _newCommentText = "";
    private string _replyText = "";
    private string _editText = "";
    /// <summary>
    /// Shared by add, edit and delete, so while any of these callbacks is awaited, a second submit
    /// of any kind returns without doing anything.
    /// </summary>
    private bool _posting;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "comment-section");
        builder.AddAttribute(2, "aria-label", L["Component_CommentsSectionLabel"].Value);

        if (CanComment)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "comment-section__compose");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "comment-section__compose-avatar");
            builder.AddAttribute(7, "aria-hidden", "true");
            if (!string.IsNullOrEmpty(CurrentUserAvatarUrl))
            {
                builder.OpenElement(8, "img");
                builder.AddAttribute(9, "src", CurrentUserAvatarUrl);
                builder.AddAttribute(10, "alt", "");
                builder.AddAttribute(11, "loading", "lazy");
                builder.AddAttribute(12, "width", "36");
                builder.AddAttribute(13, "height", "36");
                builder.CloseElement();
            }
            else
            {
                // Without an avatar URL the circle shows the user's initials, or "?" when there is
                // no usable name.
                builder.AddContent(14, GetInitials(CurrentUserName));
            }
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "comment-section__compose-body");
            builder.OpenComponent<CommentComposer>(17);
            builder.AddComponentParameter(18, "Placeholder", L["Component_WriteComment"].Value);
            builder.AddComponentParameter(19, "Posting", _posting);
            // The composer's submit reads _newCommentText rather than a value passed in, so the
            // ValueChanged binding below must keep that field current.
            builder.AddComponentParameter(20, "OnSubmit", EventCallback.Factory.Create(this, PostTopLevelAsync));
            builder.AddComponentParameter(21, "TestId", "comment-section-input");
            builder.AddComponentParameter(22, "PostTestId", "comment-section-post-btn");
            builder.AddComponentParameter(23, "Value", _newCommentText);
            builder.AddComponentParameter(24, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => _newCommentText = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "comment-section__sign-in-hint");
            // Signed-in users who cannot comment because of the social restriction see the age
            // notice; everyone else sees the sign-in prompt.
            builder.AddContent(27, (SocialRestricted
                ? L["Component_AgeRestrictedSocial"]
                : L["Component_SignInToComment"]).Value);
            builder.CloseElement();
        }

        // The empty message depends on the whole list, so a list that holds only replies still
        // renders the ul, which then has no items.
        if (Comments.Count == 0)
        {
            builder.OpenElement(28, "p");
            builder.AddAttribute(29, "class", "comment-section__empty");
            builder.AddContent(30, L["Component_NoComments"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(31, "ul");
            builder.AddAttribute(32, "class", "comment-section__list");
            builder.AddAttribute(33, "aria-label", "Comment list");
            // Only roots are rendered here; replies reach each item through AllComments, with
            // Depth starting at 0.
            foreach (var comment in GetRootComments())
            {
                builder.OpenComponent<CommentItem>(34);
                builder.AddComponentParameter(35, "Comment", comment);
                builder.AddComponentParameter(36, "AllComments", Comments);
                builder.AddComponentParameter(37, "Depth", 0);
                // Both replying and social features follow CanComment, so a user who cannot
                // comment also gets SocialEnabled false.
                builder.AddComponentParameter(38, "CanReply", CanComment);
                builder.AddComponentParameter(39, "SocialEnabled", CanComment);
                builder.AddComponentParameter(40, "CurrentUserAuthorId", CurrentUserAuthorId);
                builder.AddComponentParameter(41, "CurrentUserIsStaff", CurrentUserIsStaff);
                builder.AddComponentParameter(42, "ReplyingToId", _replyingToId);
                builder.AddComponentParameter(43, "EditingId", _editingId);
                builder.AddComponentParameter(44, "ConfirmDeleteId", _confirmDeleteId);
                builder.AddComponentParameter(45, "OnStartReply", EventCallback.Factory.Create<int>(this, HandleStartReply));
                builder.AddComponentParameter(46, "OnStartEdit", EventCallback.Factory.Create<(int Id, string Text)>(this, HandleStartEdit));
                builder.AddComponentParameter(47, "OnCancelEdit", EventCallback.Factory.Create(this, HandleCancelEdit));
                builder.AddComponentParameter(48, "OnSubmitEdit", EventCallback.Factory.Create<(int Id, string Text)>(this, HandleSubmitEdit));
                builder.AddComponentParameter(49, "OnStartDelete", EventCallback.Factory.Create<int>(this, HandleStartDelete));
                builder.AddComponentParameter(50, "OnCancelDelete", EventCallback.Factory.Create(this, HandleCancelDelete));
                builder.AddComponentParameter(51, "OnConfirmDelete", EventCallback.Factory.Create<int>(this, HandleConfirmDelete));
                // The like callback is passed straight through, so likes bypass the _posting guard
                // and this section's state.
                builder.AddComponentParameter(52, "OnToggleLike", OnToggleLike);
                builder.AddComponentParameter(53, "ReplyFormBuilder", ReplyFormBuilder);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A comment is a root when ParentCommentId is null; for example, dates of 1 May and 3 May
    /// yield the 3 May comment first.
    /// </summary>
    private IEnumerable<CommentDto> GetRootComments()
        => Comments.Where(c => c.ParentCommentId == null).OrderByDescending(c => c.Date);

    // Builder for replies — captures the parent id at the render site
    // so the composer can call back into PostReplyAsync without knowing
    // which comment it's responding to.
    private RenderFragment<int> ReplyFormBuilder => parentId => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "comment-section__reply-form");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "comment-section__compose");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "comment-section__compose-avatar");
        builder.AddAttribute(6, "aria-hidden", "true");
        if (!string.IsNullOrEmpty(CurrentUserAvatarUrl))
        {
            builder.OpenElement(7, "img");
            builder.AddAttribute(8, "src", CurrentUserAvatarUrl);
            builder.AddAttribute(9, "alt", "");
            builder.AddAttribute(10, "loading", "lazy");
            builder.AddAttribute(11, "width", "36");
            builder.AddAttribute(12, "height", "36");
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(13, GetInitials(CurrentUserName));
        }
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "comment-section__compose-body");
        builder.OpenComponent<CommentComposer>(16);
        builder.AddComponentParameter(17, "Placeholder", L["Component_WriteReply"].Value);
        builder.AddComponentParameter(18, "Posting", _posting);
        // The lambda captures parentId for the comment this form was built for, so the submitted
        // reply names that parent.
        builder.AddComponentParameter(19, "OnSubmit", EventCallback.Factory.Create(this, () => PostReplyAsync(parentId)));
        builder.AddComponentParameter(20, "OnCancel", EventCallback.Factory.Create(this, CancelReply));
        builder.AddComponentParameter(21, "Rows", 2);
        builder.AddComponentParameter(22, "TestId", "comment-section-reply-input");
        builder.AddComponentParameter(23, "PostTestId", "comment-section-reply-post-btn");
        // One _replyText backs the reply composer whatever parentId it is built for;
        // HandleStartReply empties it when a new reply starts.
        builder.AddComponentParameter(24, "Value", _replyText);
        builder.AddComponentParameter(25, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => _replyText = value));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Clears any edit or pending delete and starts the reply with empty text.
    /// </summary>
    private void HandleStartReply(int parentId)
    {
        _replyingToId = parentId;
        _replyText = "";
        _editingId = null;
        _confirmDeleteId = null;
    }

    /// <summary>
    /// Leaves edit and delete state as they are and drops only the reply.
    /// </summary>
    private void CancelReply()
    {
        _replyingToId = null;
        _replyText = "";
    }

    private void HandleStartEdit((int Id, string Text) args)
    {
        _editingId = args.Id;
        _editText = args.Text;
        _replyingToId = null;
        _confirmDeleteId = null;
    }

    private void HandleCancelEdit()
    {
        _editingId = null;
        _editText = "";
    }

    /// <summary>
    /// If OnEditComment throws, the finally still resets _posting, but the edit stays open so the
    /// text is not lost.
    /// </summary>
    private async Task HandleSubmitEdit((int Id, string Text) args)
    {
        if (_posting) return;
        _posting = true;
        try
        {
            await OnEditComment.InvokeAsync(args);
            _editingId = null;
            _editText = "";
        }
        finally
        {
            _posting = false;
        }
    }

    private void HandleStartDelete(int commentId)
    {
        _confirmDeleteId = commentId;
        _replyingToId = null;
        _editingId = null;
    }

    private void HandleCancelDelete() => _confirmDeleteId = null;

    /// <summary>
    /// As with edits, the confirmation stays open when the delete callback throws, and _posting is
    /// reset either way.
    /// </summary>
    private async Task HandleConfirmDelete(int commentId)
    {
        if (_posting) return;
        _posting = true;
        try
        {
            await OnDeleteComment.InvokeAsync(commentId);
            _confirmDeleteId = null;
        }
        finally
        {
            _posting = false;
        }
    }

    private async Task PostTopLevelAsync()
    {
        // Posts the trimmed text, so input of only whitespace is ignored, and "  hi " is sent as
        // "hi".
        var text = _newCommentText.Trim();
        if (string.IsNullOrEmpty(text) || _posting) return;
        _posting = true;
        try
        {
            // A null parent id marks the new comment as top level.
            await OnAddComment.InvokeAsync(new CreateCommentDto(text, null));
            _newCommentText = "";
        }
        finally
        {
            _posting = false;
        }
    }

    private async Task PostReplyAsync(int parentId)
    {
        var text = _replyText.Trim();
        if (string.IsNullOrEmpty(text) || _posting) return;
        _posting = true;
        try
        {
            await OnAddComment.InvokeAsync(new CreateCommentDto(text, parentId));
            _replyText = "";
            // A successful reply also closes the reply form.
            _replyingToId = null;
        }
        finally
        {
            _posting = false;
        }
    }

    /// <summary>
    /// One word gives its first two letters in upper case, so "alpha" gives "AL" and "a" gives "A";
    /// several words give the first letters of the first and last words, so "alpha beta gamma"
    /// gives "AG"; null or whitespace gives "?".
    /// </summary>
    private static string GetInitials(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return "?";
        // Splits only on spaces, so words separated by tabs or newlines count as one word.
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length == 1
            ? parts[0][..Math.Min(2, parts[0].Length)].ToUpperInvariant()
            : $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant();
    }
}
