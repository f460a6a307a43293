/*
 * Renders one story row in the user's library: a cover, a title link, metadata, a reading track,
 * an optional listening track and action controls. Computed properties derive links, labels and
 * progress text from `Row` on every render, and `BuildRenderTree` reads them while building the
 * markup. `AddTrack` draws each track in its own region, showing a done badge, a progress bar or a
 * hint. The listen button only raises `OnListenRequested` with the story id, and the parent
 * decides what that does. `Row` must be set before rendering.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components;

public partial class LibraryStoryRow : ComponentBase
{
    /// <summary>
    /// Separator placed before each optional metadata item. The trailing newline adds whitespace
    /// after it.
    /// </summary>
    private const string DotMarkup = """<span class="lib-row__dot" aria-hidden="true"></span>""" + "\n";

    private const string BookGlyphMarkup =
        """<svg class="lib-track__glyph" width="14" height="14" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round" stroke-linejoin="round" aria-hidden="true"><path d="M4 19.5A2.5 2.5 0 0 1 6.5 17H20"></path><path d="M6.5 2H20v20H6.5A2.5 2.5 0 0 1 4 19.5v-15A2.5 2.5 0 0 1 6.5 2z"></path></svg>""";

    private const string HeadphonesGlyphMarkup =
        """<svg class="lib-track__glyph" width="14" height="14" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round" stroke-linejoin="round" aria-hidden="true"><path d="M3 18v-6a9 9 0 0 1 18 0v6"></path><path d="M21 19a2 2 0 0 1-2 2h-1a2 2 0 0 1-2-2v-3a2 2 0 0 1 2-2h3z"></path><path d="M3 19a2 2 0 0 0 2 2h1a2 2 0 0 0 2-2v-3a2 2 0 0 0-2-2H3z"></path></svg>""";

    /// <summary>
    /// The trailing newline separates the check icon from the done text that follows it.
    /// </summary>
    private const string CheckGlyphMarkup =
        """<svg width="12" height="12" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="3" stroke-linecap="round" stroke-linejoin="round" aria-hidden="true"><polyline points="20 6 9 17 4 12"></polyline></svg>""" + "\n";

    [Inject]
    private IStringLocalizer<MyLibraryResource> L { get; set; } = default!;

    [Parameter, EditorRequired]
    public StoryWithProgressDto Row { get; set; } = default!;

    /// <summary>
    /// Receives `Row.Story.Id`. When no delegate is bound, `InvokeAsync` completes without doing
    /// anything.
    /// </summary>
    [Parameter]
    public EventCallback<int> OnListenRequested { get; set; }

    /// <summary>
    /// Uses the slug when it has non-blank text, and otherwise falls back to the id. For example, a
    /// blank slug with id 42 gives "/stories/42".
    /// </summary>
    private string StoryHref =>
        string.IsNullOrWhiteSpace(Row.Story.Slug)
            ? $"/stories/{Row.Story.Id}"
            : $"/stories/{Row.Story.Slug}";

    /// <summary>
    /// `is not &gt; 1` is true for a null page and for pages 1 or lower. A completed story or one
    /// that was never paged past page 1 goes to the story page. For example, page 5 with slug
    /// "tide" gives "/stories/tide/read/5".
    /// </summary>
    private string ResumeHref =>
        Row.IsCompleted || Row.LastReadPage is not > 1
            ? StoryHref
            : $"{StoryHref}/read/{Row.LastReadPage!.Value}";

    /// <summary>
    /// Either signal counts as started. Page 1 at 0% counts as not started.
    /// </summary>
    private bool HasStartedReading => Row.PercentComplete > 0 || Row.LastReadPage is > 1;

    /// <summary>
    /// Completion wins over progress, so a finished story shows "read again" even though it also
    /// has progress.
    /// </summary>
    private string ResumeLabel =>
        Row.IsCompleted ? L["MyLibrary_Action_ReadAgain"].Value :
        HasStartedReading ? L["MyLibrary_Action_KeepReading"].Value :
        L["MyLibrary_Action_StartReading"].Value;

    /// <summary>
    /// Listening counts as started once any audio progress or a listen timestamp is recorded.
    /// </summary>
    private bool HasListened => Row.AudioPercentComplete > 0 || Row.LastListenedAt is not null;

    /// <summary>
    /// The plain "listen" label covers both never-listened and completed audio. "Keep listening"
    /// shows only while listening is in progress.
    /// </summary>
    private string ListenActionLabel =>
        !HasListened || Row.IsAudioCompleted ? L["MyLibrary_Action_Listen"].Value :
        L["MyLibrary_Action_KeepListening"].Value;

    /// <summary>
    /// Untouched stories show the not-started text instead of 0%. The percent string needs a `{0}`
    /// placeholder.
    /// </summary>
    private string ReadValueText =>
        HasStartedReading
            ? string.Format(L["MyLibrary_Read_Percent"].Value, Row.PercentComplete)
            : L["MyLibrary_Read_NotStarted"].Value;

    /// <summary>
    /// Always formatted, even at 0. `AddTrack` shows this value only in its progress branch.
    /// </summary>
    private string ListenValueText =>
        string.Format(L["MyLibrary_Listen_Percent"].Value, Row.AudioPercentComplete);

    /// <summary>
    /// Becomes the progress bar's `aria-label`, because the visible value span is hidden from
    /// assistive technology.
    /// </summary>
    private string ReadLabel => $"{L["MyLibrary_Read_Label"].Value}: {ReadValueText}";

    private string ListenLabel => $"{L["MyLibrary_Listen_Label"].Value}: {ListenValueText}";

    private string CoverAlt =>
        string.Format(L["MyLibrary_CoverAlt"].Value, Row.Story.Title);

    private Task OnListen() => OnListenRequested.InvokeAsync(Row.Story.Id);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "article");
        builder.AddAttribute(1, "class", "lib-row");
        builder.AddAttribute(2, "data-testid", "library-row");
        builder.AddAttribute(3, "data-story-id", Row.Story.Id);

        builder.OpenElement(4, "a");
        builder.AddAttribute(5, "class", "lib-row__cover");
        builder.AddAttribute(6, "href", StoryHref);
        // `tabindex` -1 removes the cover link from keyboard focus. The title link to the same
        // address stays the single tab stop.
        builder.AddAttribute(7, "tabindex", "-1");
        builder.OpenElement(8, "img");
        builder.AddAttribute(9, "src", Row.Story.CoverUrl);
        builder.AddAttribute(10, "alt", CoverAlt);
        builder.AddAttribute(11, "width", "72");
        builder.AddAttribute(12, "height", "108");
        builder.AddAttribute(13, "loading", "lazy");
        builder.AddAttribute(14, "decoding", "async");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "lib-row__body");

        builder.OpenElement(17, "h2");
        builder.AddAttribute(18, "class", "lib-row__title");
        builder.OpenElement(19, "a");
        builder.AddAttribute(20, "href", StoryHref);
        builder.AddAttribute(21, "data-testid", "library-row-title");
        builder.AddContent(22, Row.Story.Title);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "p");
        builder.AddAttribute(24, "class", "lib-row__meta");
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "lib-row__author");
        builder.AddContent(27, Row.Story.AuthorName);
        builder.CloseElement();
        // Author always comes first, so each optional item can add a dot before itself and no dot
        // ever leads. Sequence numbers inside the conditionals stay fixed, which lets diffing
        // match the elements across renders.
        if (!string.IsNullOrWhiteSpace(Row.Story.Category))
        {
            builder.AddMarkupContent(28, DotMarkup);
            builder.OpenElement(29, "span");
            builder.AddContent(30, Row.Story.Category);
            builder.CloseElement();
        }

        if (Row.Story.IsSerialized)
        {
            builder.AddMarkupContent(31, DotMarkup);
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "lib-row__serial");
            builder.AddContent(34, L["MyLibrary_Serial"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "lib-row__tracks");
        // The read track is always rendered and uses the "not-started" hint. The listen track, and
        // the listen button further down, appear only when the story has audio.
        AddTrack(builder, 37, "read", BookGlyphMarkup, Row.IsCompleted, HasStartedReading,
            Row.PercentComplete, ReadLabel, ReadValueText,
            L["MyLibrary_Read_Done"].Value, "not-started", L["MyLibrary_Read_NotStarted"].Value);
        if (Row.Story.HasAudio)
        {
            AddTrack(builder, 38, "listen", HeadphonesGlyphMarkup, Row.IsAudioCompleted, HasListened,
                Row.AudioPercentComplete, ListenLabel, ListenValueText,
                L["MyLibrary_Listen_Done"].Value, "available", L["MyLibrary_Listen_Available"].Value);
        }

        builder.CloseElement();

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "lib-row__actions");
        builder.OpenElement(41, "a");
        builder.AddAttribute(42, "class", "os-btn os-btn--primary lib-row__action");
        builder.AddAttribute(43, "href", ResumeHref);
        builder.AddAttribute(44, "data-testid", "library-row-resume");
        builder.AddContent(45, ResumeLabel);
        builder.CloseElement();
        if (Row.Story.HasAudio)
        {
            builder.OpenElement(46, "button");
            builder.AddAttribute(47, "type", "button");
            builder.AddAttribute(48, "class", "os-btn os-btn--outline lib-row__action");
            builder.AddAttribute(49, "data-testid", "library-row-listen-action");
            // Creating the callback with `this` as the receiver makes the component re-render
            // after the handler's task completes.
            builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnListen));
            builder.AddContent(51, ListenActionLabel);
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// `isDone` takes priority over `hasProgress`, and with neither set the hint is shown.
    /// `percent` fills both `aria-valuenow` and the fill width. For example, 40 yields "width:
    /// 40%".
    /// </summary>
    private static void AddTrack(
        RenderTreeBuilder builder,
        int sequence,
        string kind,
        string glyphMarkup,
        bool isDone,
        bool hasProgress,
        object percent,
        string progressLabel,
        string valueText,
        string doneText,
        string hintKind,
        string hintText)
    {
        // The region isolates the inner sequence numbers, so the read track (37) and listen track
        // (38) can reuse them.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"lib-track lib-track--{kind}");
        builder.AddAttribute(2, "data-testid", $"library-row-{kind}");
        builder.AddMarkupContent(3, glyphMarkup);

        if (isDone)
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "lib-track__done");
            builder.AddAttribute(6, "data-testid", $"library-row-{kind}-done");
            builder.AddMarkupContent(7, CheckGlyphMarkup);
            builder.AddContent(8, doneText);
            builder.CloseElement();
        }
        else if (hasProgress)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "lib-track__rail");
            builder.AddAttribute(11, "role", "progressbar");
            builder.AddAttribute(12, "aria-valuenow", percent);
            builder.AddAttribute(13, "aria-valuemin", "0");
            builder.AddAttribute(14, "aria-valuemax", "100");
            builder.AddAttribute(15, "aria-label", progressLabel);
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "lib-track__fill");
            builder.AddAttribute(18, "style", $"width: {percent}%");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(19, "\n");
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "lib-track__value");
            // Hidden from assistive technology because the progress bar's label already includes
            // this value.
            builder.AddAttribute(22, "aria-hidden", "true");
            builder.AddContent(23, valueText);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "lib-track__hint");
            // Produces test ids such as "library-row-read-not-started" or
            // "library-row-listen-available".
            builder.AddAttribute(26, "data-testid", $"library-row-{kind}-{hintKind}");
            builder.AddContent(27, hintText);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }
}
