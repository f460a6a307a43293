/*
 * Code-behind for a Blazor component that renders one comment in a threaded discussion and exposes
 * reply, edit, delete and like actions. The parent owns which comment is being replied to, edited
 * or confirmed for deletion, passing those ids in and receiving user actions back through the
 * event callbacks. The component keeps only a local edit draft, seeded from the comment text when
 * editing starts. Direct replies are looked up in the shared flat comment list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Content;

namespace GarreLor.App.Shared.Components;

public partial class CommentItem
{
    [Parameter, EditorRequired]
    public CommentDto Comment { get; set; } = null!;

    [Parameter, EditorRequired]
    public IReadOnlyList<CommentDto> AllComments { get; set; } = Array.Empty<CommentDto>();

    [Parameter]
    public int Depth { get; set; } = 0;

    [Parameter]
    public bool CanReply { get; set; } = false;

    [Parameter]
    public bool SocialEnabled { get; set; } = true;

    [Parameter]
    public int? CurrentUserAuthorId { get; set; }

    [Parameter]
    public bool CurrentUserIsStaff { get; set; }

    [Parameter]
    public int? ReplyingToId { get; set; }

    [Parameter]
    public int? EditingId { get; set; }

    [Parameter]
    public int? ConfirmDeleteId { get; set; }

    [Parameter]
    public EventCallback<int> OnStartReply { get; set; }

    [Parameter]
    public EventCallback<(int CommentId, string CurrentText)> OnStartEdit { get; set; }

    [Parameter]
    public EventCallback OnCancelEdit { get; set; }

    [Parameter]
    public EventCallback<(int CommentId, string Text)> OnSubmitEdit { get; set; }

    [Parameter]
    public EventCallback<int> OnStartDelete { get; set; }

    [Parameter]
    public EventCallback OnCancelDelete { get; set; }

    [Parameter]
    public EventCallback<int> OnConfirmDelete { get; set; }

    [Parameter]
    public EventCallback<int> OnToggleLike { get; set; }

    [Parameter]
    public RenderFragment<int>? ReplyFormBuilder { get; set; }

    private const int MaxVisualDepth = 3;

    /// <summary>
    /// Seeded from <see cref="CommentDto.Text"/> once per edited comment id.
    /// </summary>
    private string _editDraft = string.Empty;
    /// <summary>
    /// Id the draft was last seeded for, so later parameter updates while editing do not overwrite
    /// what the user has typed.
    /// </summary>
    private int? _seededForId;

    protected override void OnParametersSet()
    {
        // Seeding happens once: if EditingId becomes 5 for comment 5, the draft takes its text,
        // and further renders with EditingId 5 leave it alone.
        if (EditingId is not null && EditingId == Comment.Id)
        {
            if (_seededForId != Comment.Id)
            {
                _editDraft = Comment.Text;
                _seededForId = Comment.Id;
            }
        }
        else if (_seededForId == Comment.Id)
        {
            // Clearing lets a later edit of the same comment re-seed from its current text instead
            // of the stale draft.
            _seededForId = null;
        }
    }

    private Task SubmitEditAsync()
    {
        var trimmed = _editDraft.Trim();
        // A blank or whitespace-only draft raises no callback, so the edit simply stays open.
        if (string.IsNullOrEmpty(trimmed))
        {
            return Task.CompletedTask;
        }

        return OnSubmitEdit.InvokeAsync((Comment.Id, trimmed));
    }

    private List<CommentDto> GetDirectReplies() =>
        AllComments.Where(c => c.ParentCommentId == Comment.Id).OrderBy(c => c.Date).ToList();

    private string FormatDate(DateTime date)
    {
        // For example, a 90-second gap gives minutes-ago with 1, 30 hours gives days-ago with 1,
        // and eight days or more falls through to the absolute date.
        var diff = DateTime.UtcNow - date.ToUniversalTime();
        if (diff.TotalSeconds < 60) return L["Component_TimeJustNow"];
        if (diff.TotalMinutes < 60) return L["Component_TimeMinutesAgo", (int)diff.TotalMinutes];
        if (diff.TotalHours < 24) return L["Component_TimeHoursAgo", (int)diff.TotalHours];
        if (diff.TotalDays < 7) return L["Component_TimeDaysAgo", (int)diff.TotalDays];
        return date.ToString("dd MMM yyyy");
    }

    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = null!;
    [Inject] private IStringLocalizer<ReportResource> ReportL { get; set; } = null!;
}
