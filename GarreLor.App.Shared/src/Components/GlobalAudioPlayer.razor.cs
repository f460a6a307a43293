/*
 * Renders the now-playing bar for the shared audio player state. It renders nothing when no audio
 * is loaded; otherwise it shows the cover, title, installment label, a narrator or synthetic-voice
 * note, a version switcher, transport buttons, a seek bar, and read-along and close actions.
 * Playback data is read from IAudioPlayerState at render time, and the transport, seek and close
 * controls forward to that state's async methods instead of keeping local playback state.
 * OnInitialized subscribes to the state's OnChanged event and re-renders through InvokeAsync.
 * Dispose removes that same handler, so the two must stay paired.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Audio;

namespace GarreLor.App.Shared.Components;

public class GlobalAudioPlayer : ComponentBase, IDisposable
{
    /// <summary>
    /// Valueless marker attribute added to the elements rendered here, and also written literally
    /// inside the SVG markup strings, so that stylesheet rules scoped to this component match them.
    /// Changing it means changing those strings too.
    /// </summary>
    private const string Scope = "b-5vjdwdlzl7";

    [Inject] private IStringLocalizer<Resources.ComponentsResource> L { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private GarreLor.Shared.Configuration.IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IAudioPlayerState Player { get; set; } = default!;

    /// <summary>
    /// Whether to render the "Read along" button. Defaults to <c>true</c>.
    /// </summary>
    [Parameter] public bool ShowReadAlongButton { get; set; } = true;

    /// <summary>
    /// A missing user counts as not premium, so signed-out listeners get the locked read-along
    /// button that leads to the subscription page.
    /// </summary>
    private bool IsReadAlongPremium => AuthState.CurrentUser?.IsPremium ?? false;

    /// <summary>
    /// Pagraštis „N sk.“ arba serialo „N dalis“ pagal <see cref="StoryDto.IsSerialized"/>.
    /// </summary>
    private string InstallmentLabel
    {
        get
        {
            var audio = Player.CurrentAudio;
            var idx = Player.CurrentChapterIndex;
            // Guards against having no audio and against a chapter index outside Tracks, such as
            // -1 or an index equal to Tracks.Count. Either case yields an empty label instead of
            // an exception.
            if (audio is null || idx < 0 || idx >= audio.Tracks.Count)
                return string.Empty;

            // Shows the track's OrderIndex, not its zero-based position. If the current track has
            // OrderIndex 3 out of 10 tracks, a non-serialized story's format receives 3 and 10,
            // while a serialized story's format receives only 3.
            var order = audio.Tracks[idx].OrderIndex;
            return Player.CurrentStory?.IsSerialized == true
                ? string.Format(L["AudioPlayer_ChapterNumberFormat"].Value, order)
                : string.Format(L["AudioPlayer_ChapterFormat"].Value, order, audio.Tracks.Count);
        }
    }

    /// <summary>
    /// Builds the markup by hand. The integer passed with each call is a sequence number that must
    /// stay unique and fixed per call site, because the renderer diffs by it. Branch alternatives,
    /// such as the play and pause icons, use different numbers so the diff treats them as distinct
    /// content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var audio = Player.CurrentAudio;
        // With no current audio the component renders nothing, so the bar stays hidden until the
        // player state holds something to show.
        if (audio is null)
            return;

        // The story can be null while audio exists. In that case the cover is skipped, the title
        // is empty and read-along falls back to the audio's StoryId.
        var story = Player.CurrentStory;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "global-audio-player");
        builder.AddAttribute(2, "role", "region");
        builder.AddAttribute(3, "aria-label", L["AudioPlayer_NowPlaying"].Value);
        builder.AddAttribute(4, "data-testid", "audio-player");
        builder.AddAttribute(5, Scope);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "global-audio-player__inner");
        builder.AddAttribute(8, Scope);

        // The cover renders only when a non-empty URL exists. The URL goes through
        // MediaUrlResolver before it is used as src, and the alt text is localized with the title
        // as its argument.
        if (story is not null && !string.IsNullOrEmpty(story.CoverUrl))
        {
            builder.OpenElement(9, "img");
            builder.AddAttribute(10, "class", "global-audio-player__cover");
            builder.AddAttribute(11, "src", MediaUrlResolver.Resolve(story.CoverUrl));
            builder.AddAttribute(12, "alt", L["Component_CoverAlt", story.Title].Value);
            builder.AddAttribute(13, Scope);
            builder.CloseElement();
        }

        // Title, installment and narrator
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "global-audio-player__meta");
        builder.AddAttribute(16, Scope);

        builder.OpenElement(17, "p");
        builder.AddAttribute(18, "class", "global-audio-player__title");
        builder.AddAttribute(19, "data-testid", "audio-player-title");
        builder.AddAttribute(20, Scope);
        builder.AddContent(21, story?.Title ?? "");
        builder.CloseElement();
        builder.AddMarkupContent(22, "\r\n                ");

        builder.OpenElement(23, "p");
        builder.AddAttribute(24, "class", "global-audio-player__chapter");
        builder.AddAttribute(25, "data-testid", "audio-player-chapter");
        builder.AddAttribute(26, Scope);
        builder.AddContent(27, InstallmentLabel);
        builder.CloseElement();

        // Synthetic-voice disclosure takes precedence: when the provider requires it, the narrator
        // name is not shown even if VoiceName is set. Otherwise the narrator line appears only for
        // a non-blank VoiceName.
        if (NarrationDisclosure.RequiresSyntheticVoiceDisclosure(audio.Provider))
        {
            builder.OpenElement(28, "p");
            builder.AddAttribute(29, "class", "global-audio-player__ai-voice");
            builder.AddAttribute(30, "data-testid", "audio-player-ai-voice");
            builder.AddAttribute(31, "title", L["AudioPlayer_AiVoiceTitle"].Value);
            builder.AddAttribute(32, Scope);
            builder.AddMarkupContent(33, "\r\n                        🤖 ");
            builder.AddContent(34, L["AudioPlayer_AiVoice"].Value);
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(audio.VoiceName))
        {
            builder.OpenElement(35, "p");
            builder.AddAttribute(36, "class", "global-audio-player__narrator");
            builder.AddAttribute(37, Scope);
            builder.AddContent(38, string.Format(L["AudioPlayer_NarratedBy"].Value, audio.VoiceName));
            builder.CloseElement();
        }

        // Closes the meta block opened for the title, installment and narrator.
        builder.CloseElement();
        builder.AddMarkupContent(39, "\r\n\r\n            ");

        builder.OpenComponent<AudioVersionSwitcher>(40);
        builder.AddComponentParameter(41, "StoryId", audio.StoryId);
        // Keying the switcher by StoryId makes the renderer dispose and recreate it when a
        // different story starts, instead of reusing the instance with only a new parameter value.
        builder.SetKey(audio.StoryId);
        builder.CloseComponent();
        builder.AddMarkupContent(42, "\r\n\r\n            ");

        // Transport controls
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "global-audio-player__controls");
        builder.AddAttribute(45, Scope);

        builder.OpenElement(46, "button");
        builder.AddAttribute(47, "type", "button");
        builder.AddAttribute(48, "class", "global-audio-player__btn");
        // Creating the callback with this component as receiver makes it re-render after the
        // handler's task completes, on top of any OnChanged notification.
        builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousAsync));
        // A false value for a boolean attribute is left out of the DOM, so the button is enabled
        // exactly when the player reports a previous chapter.
        builder.AddAttribute(50, "disabled", !Player.HasPrevious);
        builder.AddAttribute(51, "aria-label", L["AudioPlayer_Previous"].Value);
        builder.AddAttribute(52, "data-testid", "audio-player-previous");
        builder.AddAttribute(53, Scope);
        builder.AddMarkupContent(54, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"currentColor\" b-5vjdwdlzl7><path d=\"M6 6h2v12H6zm3.5 6 8.5 6V6z\" b-5vjdwdlzl7></path></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(55, "\r\n                ");

        // Read once so that the label, the data-playing flag and the icon all describe the same
        // state within one render.
        var playing = Player.IsPlaying;
        builder.OpenElement(56, "button");
        builder.AddAttribute(57, "type", "button");
        builder.AddAttribute(58, "class", "global-audio-player__btn global-audio-player__btn--play");
        builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePlayAsync));
        builder.AddAttribute(60, "aria-label", playing ? L["AudioPlayer_Pause"].Value : L["AudioPlayer_Play"].Value);
        builder.AddAttribute(61, "data-testid", "audio-player-play");
        builder.AddAttribute(62, "data-playing", playing ? "true" : "false");
        builder.AddAttribute(63, Scope);
        if (playing)
            builder.AddMarkupContent(64, "<svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"currentColor\" b-5vjdwdlzl7><path d=\"M6 4h4v16H6zm8 0h4v16h-4z\" b-5vjdwdlzl7></path></svg>");
        else
            builder.AddMarkupContent(65, "<svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"currentColor\" b-5vjdwdlzl7><path d=\"M8 5v14l11-7z\" b-5vjdwdlzl7></path></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(66, "\r\n                ");

        builder.OpenElement(67, "button");
        builder.AddAttribute(68, "type", "button");
        builder.AddAttribute(69, "class", "global-audio-player__btn");
        builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextAsync));
        builder.AddAttribute(71, "disabled", !Player.HasNext);
        builder.AddAttribute(72, "aria-label", L["AudioPlayer_Next"].Value);
        builder.AddAttribute(73, "data-testid", "audio-player-next");
        builder.AddAttribute(74, Scope);
        builder.AddMarkupContent(75, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"currentColor\" b-5vjdwdlzl7><path d=\"M16 6h2v12h-2zM6 18l8.5-6L6 6z\" b-5vjdwdlzl7></path></svg>");
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(76, "\r\n\r\n            ");

        // Progress bar
        builder.OpenElement(77, "div");
        builder.AddAttribute(78, "class", "global-audio-player__progress");
        builder.AddAttribute(79, Scope);

        builder.OpenElement(80, "span");
        builder.AddAttribute(81, "class", "global-audio-player__time");
        builder.AddAttribute(82, Scope);
        builder.AddContent(83, FormatTime(Player.Position));
        builder.CloseElement();
        builder.AddMarkupContent(84, "\r\n                ");

        builder.OpenElement(85, "input");
        builder.AddAttribute(86, "type", "range");
        builder.AddAttribute(87, "min", "0");
        // Duration and Position are written with the invariant culture so the range input always
        // gets a dot decimal, for example 12.5 rather than 12,5 under a comma-decimal culture.
        // OnSeekAsync parses with the same culture.
        builder.AddAttribute(88, "max", Player.Duration.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(89, "step", "0.5");
        builder.AddAttribute(90, "value", Player.Position.ToString(CultureInfo.InvariantCulture));
        // Seeking uses onchange, so the player seeks when the user commits a value rather than on
        // each intermediate drag step. The step of 0.5 lets positions land on half seconds.
        builder.AddAttribute(91, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSeekAsync));
        builder.AddAttribute(92, "aria-label", L["AudioPlayer_Seek"].Value);
        builder.AddAttribute(93, "data-testid", "audio-player-seek");
        builder.AddAttribute(94, Scope);
        builder.CloseElement();
        builder.AddMarkupContent(95, "\r\n                ");

        builder.OpenElement(96, "span");
        builder.AddAttribute(97, "class", "global-audio-player__time");
        builder.AddAttribute(98, Scope);
        builder.AddContent(99, FormatTime(Player.Duration));
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(100, "\r\n\r\n            ");

        // Read-along and close
        builder.OpenElement(101, "div");
        builder.AddAttribute(102, "class", "global-audio-player__actions");
        builder.AddAttribute(103, Scope);

        // The read-along slot needs both the parameter and the feature flag. Premium users get a
        // button to the read-along page; everyone else gets a lock-marked button to the
        // subscription page.
        if (ShowReadAlongButton && Flags.ReadAlongEnabled)
        {
            if (IsReadAlongPremium)
            {
                builder.OpenElement(104, "button");
                builder.AddAttribute(105, "type", "button");
                builder.AddAttribute(106, "class", "global-audio-player__read-along");
                builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToReadAlong));
                builder.AddAttribute(108, "aria-label", L["ReadAlong_Open"].Value);
                builder.AddAttribute(109, Scope);
                builder.AddMarkupContent(110, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"currentColor\" aria-hidden=\"true\" b-5vjdwdlzl7><path d=\"M4 6h16v2H4zm0 5h16v2H4zm0 5h16v2H4z\" b-5vjdwdlzl7></path></svg>");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(111, "button");
                builder.AddAttribute(112, "type", "button");
                builder.AddAttribute(113, "class", "global-audio-player__read-along global-audio-player__read-along--premium");
                builder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToSubscription));
                builder.AddAttribute(115, "aria-label", L["ReadAlong_OpenPremium"].Value);
                builder.AddAttribute(116, Scope);
                builder.AddMarkupContent(117, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"currentColor\" aria-hidden=\"true\" b-5vjdwdlzl7><path d=\"M4 6h16v2H4zm0 5h16v2H4zm0 5h16v2H4z\" b-5vjdwdlzl7></path></svg>\r\n                            ");
                builder.AddMarkupContent(118, "<svg class=\"global-audio-player__read-along-lock\" width=\"10\" height=\"10\" viewBox=\"0 0 24 24\" fill=\"currentColor\" aria-hidden=\"true\" b-5vjdwdlzl7><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm-6 9c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2zm3.1-9H8.9V6c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2z\" b-5vjdwdlzl7></path></svg>");
                builder.CloseElement();
            }
        }

        builder.OpenElement(119, "button");
        builder.AddAttribute(120, "type", "button");
        builder.AddAttribute(121, "class", "global-audio-player__close");
        builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddAttribute(123, "aria-label", L["AudioPlayer_Close"].Value);
        builder.AddAttribute(124, "data-testid", "audio-player-close");
        builder.AddAttribute(125, Scope);
        builder.AddMarkupContent(126, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"currentColor\" b-5vjdwdlzl7><path d=\"M19 6.41 17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\" b-5vjdwdlzl7></path></svg>");
        builder.CloseElement();

        // These three closes end the actions block, the inner wrapper and the outer region, in
        // that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Subscribed once per component instance; Dispose removes the same handler.
        Player.OnChanged += HandleChanged;
    }

    /// <summary>
    /// OnChanged can be raised outside the renderer's dispatcher, so StateHasChanged is marshalled
    /// through InvokeAsync.
    /// </summary>
    private void HandleChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Prefers the story slug for the URL and falls back to the audio's StoryId when the slug is
    /// null, empty or whitespace. For example, a slug gives /stories/some-slug/listen, while an id
    /// of 42 gives /stories/42/listen.
    /// </summary>
    private void NavigateToReadAlong()
    {
        var slug = Player.CurrentStory?.Slug;
        var href = string.IsNullOrWhiteSpace(slug)
            ? $"/stories/{Player.CurrentAudio?.StoryId}/listen"
            : $"/stories/{slug}/listen";
        Nav.NavigateTo(href);
    }

    private void NavigateToSubscription() => Nav.NavigateTo("/subscription");

    private Task TogglePlayAsync() => Player.TogglePlayPauseAsync();

    private Task NextAsync() => Player.NextChapterAsync();

    private Task PreviousAsync() => Player.PreviousChapterAsync();

    private Task CloseAsync() => Player.CloseAsync();

    private async Task OnSeekAsync(ChangeEventArgs e)
    {
        // The range value arrives as text. Parsing with the invariant culture matches how value
        // and max were written, so 42.5 seeks to 42.5 seconds, and a value that does not parse is
        // ignored with no seek.
        if (double.TryParse(e.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
            await Player.SeekAsync(seconds);
    }

    private static string FormatTime(double seconds)
    {
        // NaN, infinities and negative values are displayed as 0:00.
        if (!double.IsFinite(seconds) || seconds < 0)
            seconds = 0;
        var ts = TimeSpan.FromSeconds(seconds);
        // Hours appear only from one hour up, and minutes are not padded below that: 75 seconds
        // gives 1:15, 605 gives 10:05, and 3725 gives 1:02:05.
        return ts.TotalHours >= 1 ? ts.ToString(@"h\:mm\:ss") : ts.ToString(@"m\:ss");
    }

    public void Dispose()
    {
        // Removing the handler stops the player state from invoking this component's handler, and
        // from referencing this instance, after disposal.
        Player.OnChanged -= HandleChanged;
    }
}
