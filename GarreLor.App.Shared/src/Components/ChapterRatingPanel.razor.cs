using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Lists every chapter of the story with a 1–5 star rating slot. Logged-in readers can rate
/// any chapter; readers who are not logged in see the rows read-only via this same panel.
/// The author of the story — identified by matching <c>AuthState.CurrentUser</c>'s
/// <c>sub</c> claim against the author returned by
/// <see cref="IGarreLorApiClient.GetAuthorByUserIdAsync"/> — is blocked from rating their
/// own work.
///
/// Submission goes through <see cref="IGarreLorApiClient.SubmitChapterRatingAsync"/>
/// (value 1..5) and <see cref="IGarreLorApiClient.ClearChapterRatingAsync"/>.
/// Both return a fresh <see cref="ChapterRatingDto"/> with the updated aggregate,
/// so the panel only ever needs to apply the returned row in place — no second roundtrip
/// before redrawing.
/// </summary>
public partial class ChapterRatingPanel : ComponentBase
{
    [Inject] private ILogger<ChapterRatingPanel> Logger { get; set; } = default!;
    [Inject] private IReviewPromptCoordinator ReviewPrompt { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    /// <summary>
    /// Story-level chapter list the panel renders one row per chapter from. Pass every chapter
    /// of the story; the panel does not paginate and will fetch one rating per chapter.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<ChapterDto> Chapters { get; set; } = Array.Empty<ChapterDto>();

    /// <summary>
    /// AuthorId of the story this panel is decorating. Used alongside the API's
    /// <see cref="IGarreLorApiClient.GetAuthorByUserIdAsync"/> to compare the current identity
    /// against the author and, on a match, render the panel as read-only.
    /// </summary>
    [Parameter] public int StoryAuthorId { get; set; }

    /// <summary>EventCallback the host fires to dismiss the panel (typically the close button).</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    private bool _isLoading = true;
    private bool _busy;
    private bool _isAuthor;
    private List<RatingRow> _rows = new();

    protected override async Task OnInitializedAsync()
    {
        // Authorship is resolved before rows load so the first render after loading already picks
        // the read-only author branch.
        await ResolveAuthorshipAsync();
        await ReloadAsync();
    }

    /// <summary>
    /// Resolve "is the current user the author of this story?" by looking up the author
    /// linked to the current user's <c>sub</c> claim through
    /// <see cref="IGarreLorApiClient.GetAuthorByUserIdAsync"/> and comparing it with
    /// <see cref="StoryAuthorId"/>.
    /// </summary>
    private async Task ResolveAuthorshipAsync()
    {
        _isAuthor = false;
        if (!AuthState.IsLoggedIn) return;
        string? userId = AuthState.CurrentUser?.Sub;
        if (string.IsNullOrEmpty(userId)) return;

        var author = await ApiClient.GetAuthorByUserIdAsync(userId);
        // A StoryAuthorId of zero or less never matches, so a host that omits the parameter leaves
        // the author able to rate.
        _isAuthor = author is not null && StoryAuthorId > 0 && author.Id == StoryAuthorId;
    }

    /// <summary>
    /// Refetch the per-chapter state. For authenticated readers we call
    /// <see cref="IGarreLorApiClient.GetMyChapterRatingAsync"/> once per chapter, one after
    /// the other. For anonymous viewers there is no per-user state to fetch, so their rows
    /// start with an empty aggregate. Any failure clears the list.
    /// </summary>
    private async Task ReloadAsync()
    {
        _isLoading = true;
        try
        {
            var rows = new List<RatingRow>();
            // Rows are built in OrderIndex order regardless of how Chapters arrives, so the panel
            // lists chapters in reading order. Fetches run one at a time, so load time grows with
            // the chapter count.
            foreach (var ch in Chapters.OrderBy(c => c.OrderIndex))
            {
                ChapterRatingDto? my = null;
                // Guests get no fetch at all, so their rows show a zero average and zero count
                // rather than the real aggregate.
                if (AuthState.IsLoggedIn)
                    my = await ApiClient.GetMyChapterRatingAsync(ch.Id);

                rows.Add(new RatingRow
                {
                    ChapterId = ch.Id,
                    ChapterTitle = ch.Title,
                    OrderIndex = ch.OrderIndex,
                    MyRating = my?.MyRating,
                    Average = my?.Average ?? 0,
                    RatingCount = my?.RatingCount ?? 0
                });
            }
            // The list is swapped in only after every chapter has loaded; one failing fetch leaves
            // the catch to empty it instead of showing a partial list.
            _rows = rows;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "ChapterRatingPanel reload failed. ChapterCount={ChapterCount}", Chapters.Count);
            _rows = new List<RatingRow>();
        }
        finally
        {
            _isLoading = false;
        }
    }

    private async Task SubmitAsync(RatingRow row, int value)
    {
        // One flag guards every row, so a second submit or clear anywhere in the panel is ignored
        // while a call is pending, not queued.
        if (_busy) return;
        // Block the author from rating their own chapters. The panel already renders read-only
        // for them (the `_isAuthor` branch), so this guard is defence-in-depth.
        if (_isAuthor || !AuthState.IsLoggedIn) return;
        _busy = true;
        try
        {
            // No catch here: a thrown call still resets _busy in finally, but the exception
            // escapes to the event handler.
            var snap = await ApiClient.SubmitChapterRatingAsync(row.ChapterId, value);
            // A null result leaves the row's previous values in place, so the stars stay as they
            // were.
            if (snap is not null)
            {
                // The returned snapshot replaces all three values in place; the server's average
                // and count are used rather than recomputing them locally.
                row.MyRating = snap.MyRating;
                row.Average = snap.Average;
                row.RatingCount = snap.RatingCount;
                Logger.LogInformation("ChapterRatingPanel submit chapterId={ChapterId} value={Value}", row.ChapterId, value);
                // Only ratings of 4 or 5 signal the review prompt. The call is not awaited, so the
                // prompt never delays the busy reset and its failures are not observed here.
                if (value >= 4)
                    _ = ReviewPrompt.SignalPositiveEventAsync(ReviewTrigger.HighRatingOrFavourite);
            }
            else
            {
                Logger.LogWarning(
                    "ChapterRatingPanel submit returned null chapterId={ChapterId} value={Value}",
                    row.ChapterId, value);
            }
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task ClearAsync(RatingRow row)
    {
        if (_busy) return;
        // With no rating to clear, nothing is sent; the clear button only renders when MyRating
        // has a value anyway.
        if (!row.MyRating.HasValue) return;
        _busy = true;
        try
        {
            var snap = await ApiClient.ClearChapterRatingAsync(row.ChapterId);
            // Unlike submit, a null result here is dropped without a log entry.
            if (snap is not null)
            {
                row.MyRating = snap.MyRating;
                row.Average = snap.Average;
                row.RatingCount = snap.RatingCount;
                Logger.LogInformation("ChapterRatingPanel clear chapterId={ChapterId}", row.ChapterId);
            }
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>One per-chapter slot in the panel: title + my snapshot + aggregate.</summary>
    private sealed class RatingRow
    {
        public int ChapterId { get; set; }
        public string ChapterTitle { get; set; } = string.Empty;
        public int OrderIndex { get; set; }
        public int? MyRating { get; set; }
        public double Average { get; set; }
        public int RatingCount { get; set; }
    }
}
