/*
 * Renders a page that lists the signed-in user's personal narrations, plays their chapter audio,
 * and lets the owner create or revoke public share links. BuildRenderTree chooses between a
 * sign-in gate, a feature-unavailable notice, and the rendition list, using AuthState, the feature
 * flag and the private fields below. The rendition list itself has loading, empty and populated
 * forms. Data arrives through LoadAsync, which runs after the first render or when the auth state
 * changes. The per-row handlers change the list, the expanded row and the busy/error sets, then
 * call StateHasChanged to re-render. The auth subscription made in OnInitialized is removed in
 * Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using GarreLor.Domain.Entities;

namespace GarreLor.App.Shared.Pages.StoriesPages
{
    /// <summary>
    /// IDisposable lets Dispose detach HandleAuthChanged from AuthState; without it the handler
    /// would stay attached after the page is gone.
    /// </summary>
    [Route("/my-renditions")]
    public class MyRenditions : ComponentBase, IDisposable
    {
        // Scope attribute matching the component's isolated stylesheet.
        private const string ScopeAttribute = "b-h3jtfsa0dq";

        /// <summary>
        /// Every call made through ApiClient is wrapped in try/catch at its call site, so a
        /// throwing request is logged and shown as a failed state rather than propagated to the
        /// renderer.
        /// </summary>
        [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
        /// <summary>
        /// AuthState decides which top-level branch renders, and its OnAuthChanged event triggers
        /// either a load or a wipe of the loaded rows.
        /// </summary>
        [Inject] private IAuthState AuthState { get; set; } = default!;
        [Inject] private IStringLocalizer<MyRenditionsResource> L { get; set; } = default!;
        [Inject] private ILogger<MyRenditions> Logger { get; set; } = default!;
        /// <summary>
        /// OwnVoiceNarrationEnabled gates both the list markup and the network load; when it is
        /// false, GetMyRenditionsAsync is never called.
        /// </summary>
        [Inject] private IFeatureFlags Flags { get; set; } = default!;
        // Share controls — JS share/copy + link builder.
        [Inject] private IJSRuntime JS { get; set; } = default!;
        /// <summary>
        /// Turns the relative /n/{token} path into the absolute URL that is both displayed and
        /// copied to the clipboard.
        /// </summary>
        [Inject] private IShareUrlService ShareUrls { get; set; } = default!;

        /// <summary>
        /// Rows shown in the list. LoadAsync replaces the whole list, logout resets it to empty,
        /// and the share handlers swap single entries for with-copies instead of editing them in
        /// place.
        /// </summary>
        private List<PersonalNarrationDto> _renditions = new();
        /// <summary>
        /// Set after any load attempt, successful or not, so the first-render and auth-change paths
        /// do not load twice; logout resets it so the next login loads again.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Starts true so the skeleton shows until the first load settles. OnInitialized and
        /// OnAfterRenderAsync clear it on paths where no load will run.
        /// </summary>
        private bool _isLoading = true;
        /// <summary>
        /// At most one row's player is open at a time; null means none is expanded.
        /// </summary>
        private int? _expandedId;
        /// <summary>
        /// Tracks for the expanded row only. The render checks that its Id matches the row, so a
        /// late result for a row the user has already left is not shown under another row.
        /// </summary>
        private PersonalNarrationPlaybackDto? _playback;
        /// <summary>
        /// True while GetPersonalNarrationAsync is in flight; the expanded row then shows a spinner
        /// instead of tracks or the error text.
        /// </summary>
        private bool _playbackLoading;

        // Per-row share state. _shareBusyIds tracks in-flight mint/
        // revoke calls (debounce); _shareErrorIds surfaces a no-silent-fallback
        // alert when a share+store action fails; _copiedId briefly flashes the
        // "Copied" confirmation next to a row's Copy control.
        private readonly HashSet<int> _shareBusyIds = new();
        private readonly HashSet<int> _shareErrorIds = new();
        /// <summary>
        /// Only one row can show "Copied" at a time. CopyShareLinkAsync clears the value after two
        /// seconds unless another row has claimed it since.
        /// </summary>
        private int? _copiedId;

        /// <summary>
        /// Rebuilds the page from current state. The outer div is always emitted. Login is tested
        /// before the feature flag, so a logged-out user sees the sign-in gate even when the
        /// feature is off.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle receives the localized title as child content and sets the document title.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, L["MyRenditions_PageTitle"].Value);
            }));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "my-renditions-page");
            builder.AddAttribute(6, "data-testid", "my-renditions-page");
            // Added as a valueless attribute on every element built here, so the component's
            // scoped styles match.
            builder.AddAttribute(7, ScopeAttribute);

            // Logged-out branch: title plus a LoginPrompt carrying the localized sign-in message;
            // no list or loader is built.
            if (!AuthState.IsLoggedIn)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "my-renditions-page__auth-gate");
                builder.AddAttribute(10, ScopeAttribute);
                builder.OpenElement(11, "h1");
                builder.AddAttribute(12, "class", "my-renditions-page__title");
                builder.AddAttribute(13, ScopeAttribute);
                builder.AddContent(14, L["MyRenditions_Title"].Value);
                builder.CloseElement();
                builder.OpenComponent<LoginPrompt>(16);
                builder.AddComponentParameter(17, "Message", L["MyRenditions_SignInMessage"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (!Flags.OwnVoiceNarrationEnabled)
            {
                builder.OpenElement(18, "header");
                builder.AddAttribute(19, "class", "my-renditions-page__header");
                builder.AddAttribute(20, ScopeAttribute);
                builder.OpenElement(21, "h1");
                builder.AddAttribute(22, "class", "my-renditions-page__title");
                builder.AddAttribute(23, ScopeAttribute);
                builder.AddContent(24, L["MyRenditions_Title"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "data-testid", "my-renditions-unavailable");
                builder.AddAttribute(28, ScopeAttribute);
                builder.OpenComponent<EmptyState>(29);
                builder.AddComponentParameter(30, "Title", L["MyRenditions_Unavailable_Title"].Value);
                builder.AddComponentParameter(31, "Description", L["MyRenditions_Unavailable_Body"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(32, "header");
                builder.AddAttribute(33, "class", "my-renditions-page__header");
                builder.AddAttribute(34, ScopeAttribute);
                builder.OpenElement(35, "h1");
                builder.AddAttribute(36, "class", "my-renditions-page__title");
                builder.AddAttribute(37, ScopeAttribute);
                builder.AddContent(38, L["MyRenditions_Title"].Value);
                builder.CloseElement();
                builder.CloseElement();

                // Loading takes precedence over the list, so rows from an earlier load are hidden
                // behind a three-block skeleton while a reload runs.
                if (_isLoading)
                {
                    builder.OpenComponent<LoadingSkeleton>(39);
                    builder.AddComponentParameter(40, "Variant", "block");
                    builder.AddComponentParameter(41, "Count", 3);
                    builder.CloseComponent();
                }
                else if (_renditions.Count == 0)
                {
                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "data-testid", "my-renditions-empty");
                    builder.AddAttribute(44, ScopeAttribute);
                    builder.OpenComponent<EmptyState>(45);
                    builder.AddComponentParameter(46, "Title", L["MyRenditions_Empty_Title"].Value);
                    builder.AddComponentParameter(47, "Description", L["MyRenditions_Empty_Body"].Value);
                    // The EmptyState action slot gets a primary link back to the site root for
                    // browsing stories.
                    builder.AddAttribute(48, "Action", (RenderFragment)(action =>
                    {
                        action.OpenElement(49, "a");
                        action.AddAttribute(50, "class", "os-btn os-btn-primary");
                        action.AddAttribute(51, "href", "/");
                        action.AddAttribute(52, "data-testid", "my-renditions-browse-stories");
                        action.AddAttribute(53, ScopeAttribute);
                        action.AddContent(54, L["MyRenditions_BrowseStories"].Value);
                        action.CloseElement();
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(55, "ul");
                    builder.AddAttribute(56, "class", "my-renditions-page__list");
                    builder.AddAttribute(57, "aria-label", L["MyRenditions_Title"].Value);
                    builder.AddAttribute(58, "data-testid", "my-renditions-list");
                    builder.AddAttribute(59, ScopeAttribute);

                    // Each row is an li holding an info column and, for ready rows only, an
                    // actions column. rendition is a fresh variable on every iteration, so the
                    // click lambdas below bind to this row.
                    foreach (var rendition in _renditions)
                    {
                        var id = rendition.Id;
                        // isReady gates both the player area and the action buttons; rows in any
                        // other status show only title, badge, date and any existing share link.
                        var isReady = rendition.Status == StoryAudioStatus.Ready;

                        builder.OpenElement(60, "li");
                        builder.AddAttribute(61, "class", "my-renditions-page__item");
                        builder.AddAttribute(62, "data-testid", "my-renditions-row-" + id);
                        builder.AddAttribute(63, ScopeAttribute);

                        builder.OpenElement(64, "div");
                        builder.AddAttribute(65, "class", "my-renditions-page__info");
                        builder.AddAttribute(66, ScopeAttribute);

                        builder.OpenElement(67, "p");
                        builder.AddAttribute(68, "class", "my-renditions-page__story-title");
                        builder.AddAttribute(69, ScopeAttribute);
                        builder.AddContent(70, rendition.StoryTitle);
                        builder.CloseElement();

                        builder.OpenElement(72, "div");
                        builder.AddAttribute(73, "class", "my-renditions-page__meta");
                        builder.AddAttribute(74, ScopeAttribute);
                        builder.OpenElement(75, "span");
                        builder.AddAttribute(76, "class", "os-badge " + StatusBadgeClass(rendition.Status));
                        builder.AddAttribute(77, ScopeAttribute);
                        builder.AddContent(78, StatusLabel(rendition.Status));
                        builder.CloseElement();
                        builder.AddMarkupContent(79, " ");
                        builder.OpenElement(80, "span");
                        builder.AddAttribute(81, "class", "my-renditions-page__date");
                        builder.AddAttribute(82, ScopeAttribute);
                        // The creation time is converted to local time and printed with the short
                        // date pattern of the current culture.
                        builder.AddContent(83, rendition.CreatedAt.ToLocalTime().ToString("d"));
                        builder.CloseElement();
                        builder.CloseElement();

                        // The player area appears only for the expanded ready row, in one of three
                        // states: spinner while fetching, tracks when the fetched playback matches
                        // this row, otherwise an unavailable message.
                        if (isReady && _expandedId == id)
                        {
                            if (_playbackLoading)
                            {
                                // Raw markup is used here, so the scope attribute is spliced into
                                // the string by hand to keep the scoped style applying.
                                builder.AddMarkupContent(84, "<span class=\"os-spinner os-spinner-inline\" aria-hidden=\"true\" " + ScopeAttribute + "></span>");
                            }
                            else if (_playback is not null && _playback.Id == id)
                            {
                                builder.OpenElement(85, "div");
                                builder.AddAttribute(86, "class", "my-renditions-page__tracks");
                                builder.AddAttribute(87, "data-testid", "my-renditions-tracks-" + id);
                                builder.AddAttribute(88, ScopeAttribute);
                                // Tracks are sorted by OrderIndex and labelled with OrderIndex +
                                // 1, so an OrderIndex of 0 is passed as 1 to the chapter label
                                // format.
                                foreach (var track in _playback.Tracks.OrderBy(t => t.OrderIndex))
                                {
                                    builder.OpenElement(89, "div");
                                    builder.AddAttribute(90, "class", "my-renditions-page__track");
                                    builder.AddAttribute(91, ScopeAttribute);
                                    builder.OpenElement(92, "span");
                                    builder.AddAttribute(93, "class", "my-renditions-page__track-label");
                                    builder.AddAttribute(94, ScopeAttribute);
                                    builder.AddContent(95, L["MyRenditions_ChapterLabel", track.OrderIndex + 1].Value);
                                    builder.CloseElement();
                                    builder.AddMarkupContent(96, " ");
                                    // preload=metadata makes the browser fetch only duration and
                                    // similar details until the user presses play.
                                    builder.OpenElement(97, "audio");
                                    builder.AddAttribute(98, "controls");
                                    builder.AddAttribute(99, "preload", "metadata");
                                    builder.AddAttribute(100, "src", track.BlobUrl);
                                    builder.AddAttribute(101, ScopeAttribute);
                                    builder.CloseElement();
                                    builder.CloseElement();
                                }
                                builder.CloseElement();
                            }
                            else
                            {
                                // Reached when the fetch threw, returned null, or returned
                                // playback for a different id.
                                builder.OpenElement(102, "span");
                                builder.AddAttribute(103, "class", "my-renditions-page__play-error");
                                builder.AddAttribute(104, "data-testid", "my-renditions-play-error-" + id);
                                builder.AddAttribute(105, ScopeAttribute);
                                builder.AddContent(106, L["MyRenditions_PlaybackUnavailable"].Value);
                                builder.CloseElement();
                            }
                        }

                        // The alert stays for a row whose last share or unshare failed, and is
                        // cleared when the next attempt on that row starts.
                        if (_shareErrorIds.Contains(id))
                        {
                            builder.OpenElement(107, "p");
                            builder.AddAttribute(108, "class", "my-renditions-page__share-error");
                            builder.AddAttribute(109, "role", "alert");
                            builder.AddAttribute(110, "data-testid", "my-renditions-share-error-" + id);
                            builder.AddAttribute(111, ScopeAttribute);
                            builder.AddContent(112, L["MyRenditions_ShareFailed"].Value);
                            builder.CloseElement();
                        }

                        // The link row is shown whenever IsShared is set, whatever the status.
                        // With a null token BuildShareLink yields an empty string, and the copy
                        // handler returns without acting.
                        if (rendition.IsShared)
                        {
                            var shareLink = BuildShareLink(rendition.ShareToken);
                            builder.OpenElement(113, "div");
                            builder.AddAttribute(114, "class", "my-renditions-page__share-row");
                            builder.AddAttribute(115, ScopeAttribute);
                            builder.OpenElement(116, "a");
                            builder.AddAttribute(117, "class", "my-renditions-page__share-link");
                            builder.AddAttribute(118, "href", shareLink);
                            builder.AddAttribute(119, "target", "_blank");
                            builder.AddAttribute(120, "rel", "noopener noreferrer");
                            builder.AddAttribute(121, "data-testid", "my-renditions-share-link-" + id);
                            builder.AddAttribute(122, ScopeAttribute);
                            builder.AddContent(123, shareLink);
                            builder.CloseElement();
                            builder.AddMarkupContent(124, " ");
                            builder.OpenElement(125, "button");
                            builder.AddAttribute(126, "class", "os-btn os-btn-outline os-btn-sm");
                            builder.AddAttribute(127, "type", "button");
                            builder.AddAttribute(128, "data-testid", "my-renditions-copy-" + id);
                            // The token passed is the one captured in this render; the handler
                            // rebuilds the link from it rather than reading the list again.
                            builder.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyShareLinkAsync(rendition.Id, rendition.ShareToken)));
                            builder.AddAttribute(130, ScopeAttribute);
                            // The label switches to "Copied" only on the row held in _copiedId.
                            builder.AddContent(131, _copiedId == id ? L["MyRenditions_Copied"].Value : L["MyRenditions_CopyLink"].Value);
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        // Closes the info column; the actions column below is a sibling inside the
                        // same li.
                        builder.CloseElement();

                        // Share and unshare buttons exist only for ready rows, so a shared row in
                        // another status shows its link but has no unshare control.
                        if (isReady)
                        {
                            builder.OpenElement(132, "div");
                            builder.AddAttribute(133, "class", "my-renditions-page__actions");
                            builder.AddAttribute(134, ScopeAttribute);

                            builder.OpenElement(135, "button");
                            builder.AddAttribute(136, "class", "os-btn os-btn-outline os-btn-sm");
                            builder.AddAttribute(137, "type", "button");
                            builder.AddAttribute(138, "data-testid", "my-renditions-play-" + id);
                            builder.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TogglePlayAsync(rendition.Id)));
                            builder.AddAttribute(140, ScopeAttribute);
                            builder.AddContent(141, _expandedId == id ? L["MyRenditions_HidePlayer"].Value : L["MyRenditions_Play"].Value);
                            builder.CloseElement();

                            // The button toggles between Unshare and Share from IsShared. Both are
                            // disabled while the row is busy; the handlers also check the busy set
                            // because the disabled state only reflects the last render.
                            if (rendition.IsShared)
                            {
                                builder.OpenElement(142, "button");
                                builder.AddAttribute(143, "class", "os-btn os-btn-outline os-btn-sm");
                                builder.AddAttribute(144, "type", "button");
                                // A false boolean makes Blazor omit the disabled attribute
                                // entirely, so the button is enabled.
                                builder.AddAttribute(145, "disabled", _shareBusyIds.Contains(id));
                                builder.AddAttribute(146, "data-testid", "my-renditions-unshare-" + id);
                                builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UnshareAsync(rendition.Id)));
                                builder.AddAttribute(148, ScopeAttribute);
                                builder.AddContent(149, L["MyRenditions_Unshare"].Value);
                                builder.CloseElement();
                            }
                            else
                            {
                                builder.OpenElement(150, "button");
                                builder.AddAttribute(151, "class", "os-btn os-btn-outline os-btn-sm");
                                builder.AddAttribute(152, "type", "button");
                                builder.AddAttribute(153, "disabled", _shareBusyIds.Contains(id));
                                builder.AddAttribute(154, "data-testid", "my-renditions-share-" + id);
                                builder.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShareAsync(rendition.Id)));
                                builder.AddAttribute(156, ScopeAttribute);
                                builder.AddContent(157, L["MyRenditions_Share"].Value);
                                builder.CloseElement();
                            }

                            builder.CloseElement();
                        }

                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Subscribes to auth changes for the page's lifetime. A logged-out user gets the sign-in
        /// gate at once instead of a skeleton.
        /// </summary>
        protected override void OnInitialized()
        {
            AuthState.OnAuthChanged += HandleAuthChanged;
            // Logged-out users get the sign-in gate, not a loader.
            if (!AuthState.IsLoggedIn)
            {
                _isLoading = false;
            }
        }

        /// <summary>
        /// Runs the initial fetch once, after the first render, so the first paint shows the
        /// skeleton. OnAfterRenderAsync does not run during server prerendering, so the fetch
        /// happens only when the page is interactive.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender || _loaded) return;
            // Storage-read path (/api/me/renditions) is gated on login + the
            // OwnVoiceNarration feature flag: when disabled (or logged out),
            // the unavailable / sign-in state renders without a network call.
            if (!AuthState.IsLoggedIn || !Flags.OwnVoiceNarrationEnabled)
            {
                _isLoading = false;
                return;
            }
            _ = AuthState.IsLoggedIn;
            await LoadAsync();
        }

        /// <summary>
        /// The auth event may fire outside the renderer's context, so the work is marshalled
        /// through InvokeAsync. As an async void handler its exceptions could not be awaited by the
        /// event's raiser; LoadAsync catches its own errors.
        /// </summary>
        private async void HandleAuthChanged()
        {
            await InvokeAsync(async () =>
            {
                // Logging in with the feature on triggers a load only if nothing has been loaded
                // yet; when already loaded, the existing rows are kept.
                if (AuthState.IsLoggedIn && Flags.OwnVoiceNarrationEnabled && !_loaded)
                {
                    _ = AuthState.IsLoggedIn;
                    await LoadAsync();
                }
                else if (!AuthState.IsLoggedIn)
                {
                    // Logged out: drop any loaded rendition rows so login state never
                    // bleeds between accounts. Reset _loaded so a later login reloads.
                    _renditions = new List<PersonalNarrationDto>();
                    _loaded = false;
                }
            });
            // Re-renders after either branch, so a logout immediately drops the rows from the
            // screen.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Shows the skeleton, fetches, and copies the result into a list. On an exception the
        /// previous list is kept and the error logged. The finally block marks the page loaded even
        /// after a failure, so no automatic retry happens until a logout resets _loaded.
        /// </summary>
        private async Task LoadAsync()
        {
            _isLoading = true;
            StateHasChanged();
            try
            {
                _ = AuthState.IsLoggedIn;
                var result = await ApiClient.GetMyRenditionsAsync();
                _renditions = result.ToList();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "MyRenditions: GetMyRenditionsAsync threw");
            }
            finally
            {
                _isLoading = false;
                _loaded = true;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Clicking the open row collapses it and drops its playback. Clicking any other row moves
        /// the expansion there and fetches playback again each time, with no cache.
        /// </summary>
        private async Task TogglePlayAsync(int id)
        {
            if (_expandedId == id)
            {
                _expandedId = null;
                _playback = null;
                StateHasChanged();
                return;
            }

            _ = AuthState.IsLoggedIn;
            _expandedId = id;
            _playback = null;
            // The loading flag is set and rendered before the first await, so the spinner appears
            // while the request runs.
            _playbackLoading = true;
            StateHasChanged();

            try
            {
                // A null result or a thrown call both leave _playback null, which renders the
                // unavailable message once loading ends.
                _playback = await ApiClient.GetPersonalNarrationAsync(id);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "MyRenditions: GetPersonalNarrationAsync threw id={Id}", id);
            }
            finally
            {
                _playbackLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Ignores clicks while this row is busy, clears its earlier error, then asks the server to
        /// create a share token. The row only becomes shared with the token the server returned; a
        /// null token, whether returned or left by an exception, marks the row as failed.
        /// </summary>
        private async Task ShareAsync(int id)
        {
            if (_shareBusyIds.Contains(id)) return;
            _ = AuthState.IsLoggedIn;

            _shareBusyIds.Add(id);
            _shareErrorIds.Remove(id);
            StateHasChanged();

            string? token = null;
            try
            {
                token = await ApiClient.ShareRenditionAsync(id);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "MyRenditions: ShareRenditionAsync threw id={Id}", id);
            }

            // Apply the server-minted token BEFORE clearing the busy flag — the
            // share link is server-derived only (no predicted client token).
            var idx = _renditions.FindIndex(x => x.Id == id);
            // idx is -1 if the list was replaced during the await, for example by a logout, and
            // the row is then not updated.
            if (token is not null)
            {
                if (idx >= 0)
                {
                    _renditions[idx] = _renditions[idx] with
                    {
                        IsShared = true,
                        ShareToken = token,
                    };
                }
            }
            else
            {
                Logger.LogWarning("MyRenditions: ShareRenditionAsync returned null id={Id} — showing can't-share message", id);
                // The row id joins _shareErrorIds, which makes the render show the share-failed
                // alert for that row.
                _shareErrorIds.Add(id);
            }
            // Busy is cleared on both outcomes and only after the row is updated, so the button
            // re-enables together with the new state.
            _shareBusyIds.Remove(id);
            StateHasChanged();
        }

        /// <summary>
        /// Clicks on a busy row are ignored, and an id no longer in the list returns before any
        /// state changes.
        /// </summary>
        private async Task UnshareAsync(int id)
        {
            if (_shareBusyIds.Contains(id)) return;
            _ = AuthState.IsLoggedIn;

            // Optimistic update for the immediate toggle, but REVERT if the
            // server call fails (no-silent-fallback: a failed unshare
            // would otherwise leave a live public /n/{token} link the owner
            // believes is gone).
            var idx = _renditions.FindIndex(x => x.Id == id);
            if (idx < 0) return;
            // The untouched row is kept so it can be restored if the server does not confirm the
            // unshare.
            var previous = _renditions[idx];
            _renditions[idx] = previous with { IsShared = false, ShareToken = null };

            _shareBusyIds.Add(id);
            _shareErrorIds.Remove(id);
            StateHasChanged();

            // Starts false so a thrown call counts as a failure and takes the revert path.
            bool succeeded = false;
            try
            {
                succeeded = await ApiClient.UnshareRenditionAsync(id);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "MyRenditions: UnshareRenditionAsync threw id={Id}", id);
            }

            if (!succeeded)
            {
                Logger.LogWarning("MyRenditions: UnshareRenditionAsync failed id={Id} — reverting the toggle", id);
                // The index is looked up again because the list may have changed during the await.
                // If the row is gone, nothing is restored, but the error flag is still set.
                var revert = _renditions.FindIndex(x => x.Id == id);
                if (revert >= 0)
                {
                    _renditions[revert] = previous;
                }
                _shareErrorIds.Add(id);
            }
            _shareBusyIds.Remove(id);
            StateHasChanged();
        }

        /// <summary>
        /// Copies the absolute link through the garrelorShare.copy JS function, which returns
        /// whether it succeeded. On success the row shows "Copied" for 2000 ms. The check after the
        /// delay keeps an older copy from clearing a newer one: copy row 5 at 0 s and row 7 at 1 s,
        /// and at 2 s row 5 sees 7 and leaves it, while row 7 clears at 3 s.
        /// </summary>
        private async Task CopyShareLinkAsync(int id, string? token)
        {
            if (string.IsNullOrEmpty(token)) return;
            try
            {
                var link = BuildShareLink(token);
                var copied = await JS.InvokeAsync<bool>("garrelorShare.copy", link);
                if (copied)
                {
                    _copiedId = id;
                    StateHasChanged();
                    await Task.Delay(2000);
                    if (_copiedId == id)
                    {
                        _copiedId = null;
                        StateHasChanged();
                    }
                }
            }
            catch
            {
                // Clipboard/JS unavailable — the share row still shows the
                // full public URL as text, so manual copy remains possible.
            }
        }

        /// <summary>
        /// A null or empty token gives an empty string; otherwise a token of abc becomes the path
        /// /n/abc, which ShareUrls turns into an absolute URL.
        /// </summary>
        private string BuildShareLink(string? token)
        {
            if (string.IsNullOrEmpty(token)) return string.Empty;
            return ShareUrls.BuildAbsoluteUrl($"/n/{token}");
        }

        /// <summary>
        /// Ready and Failed have their own labels; every other status, including values not listed
        /// here, shows the preparing label. Each LocalizedString converts implicitly to its string
        /// value.
        /// </summary>
        private string StatusLabel(StoryAudioStatus status) => status switch
        {
            StoryAudioStatus.Ready => L["MyRenditions_StatusReady"],
            StoryAudioStatus.Failed => L["MyRenditions_StatusFailed"],
            _ => L["MyRenditions_StatusPreparing"]
        };

        /// <summary>
        /// The badge colour follows the same three-way split as StatusLabel, with warning as the
        /// fallback.
        /// </summary>
        private string StatusBadgeClass(StoryAudioStatus status) => status switch
        {
            StoryAudioStatus.Ready => "os-badge-success",
            StoryAudioStatus.Failed => "os-badge-error",
            _ => "os-badge-warning"
        };

        /// <summary>
        /// Detaches the handler attached in OnInitialized, so auth changes after disposal no longer
        /// reach this page.
        /// </summary>
        public void Dispose()
        {
            AuthState.OnAuthChanged -= HandleAuthChanged;
        }
    }
}
