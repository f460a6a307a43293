/*
 * Backs an author profile page. On each parameter set it resolves the author by slug or id,
 * fetches stories, profile details, highlights and the following preview in parallel, then reads
 * the viewer's follow state. The three profile fetches run only when enrichment is enabled and the
 * author is not a pseudonym, and each catches its own errors, so a failure hides one section
 * rather than the page. Derived properties turn the loaded fields into the meta description, page
 * URL and sameAs links. Handlers attached in OnInitializedAsync re-render or reload on auth,
 * AI-filter and social-gate changes; Dispose detaches them, and the follow button updates
 * optimistically with rollback.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Ga4;
using GarreLor.Shared.DTOs;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs.Profile;

namespace GarreLor.App.Shared.Pages.HomePages
{
    public partial class AuthorDetail
    {
        /// <summary>
        /// Route values. When Slug is non-blank it takes precedence over Id for both the author
        /// lookup and the stories fetch; Id is used only when Slug is null, empty or whitespace.
        /// </summary>
        [Parameter] public int Id { get; set; }
        [Parameter] public string? Slug { get; set; }

        [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
        [Inject] private IAuthState AuthState { get; set; } = default!;
        [Inject] private IAiContentFilterService AiFilter { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        /// <summary>
        /// SocialEnabled on this gate must be true for the follow toggle to act, and its Changed
        /// event triggers a re-render.
        /// </summary>
        [Inject] private GarreLor.App.Shared.Services.AgeSignals.ISocialFeatureGate SocialGate { get; set; } = default!;
        [Inject] private ILogger<AuthorDetail> Logger { get; set; } = default!;
        [Inject] private IGa4EventTracker Ga4 { get; set; } = default!;
        [Inject] private IShareUrlService ShareUrls { get; set; } = default!;
        /// <summary>
        /// ProfileEnrichmentEnabled decides whether the details, highlights and following fetches
        /// run at all.
        /// </summary>
        [Inject] private GarreLor.Shared.Configuration.IFeatureFlags Flags { get; set; } = default!;
        [Inject] private IToastService Toast { get; set; } = default!;

        /// <summary>
        /// L supplies the author-page strings and LG the shared meta-title templates read by
        /// AuthorMetaTitle.
        /// </summary>
        [Inject] private IStringLocalizer<AuthorsResource> L { get; set; } = default!;
        [Inject] private IStringLocalizer<ReportResource> LR { get; set; } = default!;
        [Inject] private IStringLocalizer<OfflineResource> LO { get; set; } = default!;
        [Inject] private IStringLocalizer<GeneralResource> LG { get; set; } = default!;

        private AuthorDto? _author;
        private IReadOnlyList<StoryDto> _authorStories = Array.Empty<StoryDto>();
        /// <summary>
        /// Starts true so the first render shows the loading state before OnParametersSetAsync
        /// finishes; LoadAsync clears it in its finally block on every path.
        /// </summary>
        private bool _isLoading = true;
        private bool _isLoggedIn;
        private bool _isFollowing;
        /// <summary>
        /// Seeded from the author record, then overwritten by the follow-state call and by each
        /// follow toggle result.
        /// </summary>
        private int _followerCount;
        /// <summary>
        /// Set while a follow request is pending so a second click cannot start an overlapping
        /// request.
        /// </summary>
        private bool _followInFlight;
        private bool _isOwnAuthor;
        /// <summary>
        /// Set only when loading fails with a transient network error; reset by a successful or
        /// not-found load.
        /// </summary>
        private bool _isOffline;

        // Per-author Featured highlights. Empty when the
        // API endpoint is unavailable; the page simply hides that section in
        // that case.
        private IReadOnlyList<ProfileHighlightDto> _highlights = Array.Empty<ProfileHighlightDto>();

        // Full profile dto for cover/pronouns/headline/
        // location/website/social links/intro. Null when the API surface is
        // unavailable; the page hides those blocks while keeping the
        // hero-only surface intact.
        private ProfileDetailsDto? _profileDetails;

        // Following preview block.
        private ProfileFollowingDto? _following;
        /// <summary>
        /// Page size for the Following preview, sent as the take argument with skip 0.
        /// </summary>
        private const int FollowingPreviewTake = 8;

        // Dicebear default-avatar prefix for JSON-LD image suppression.
        private const string DiceBearFallbackPrefix = "https://api.dicebear.com/";
        // placehold.co placeholder avatars are suppressed too.
        private const string PlaceholdCoFallbackPrefix = "https://placehold.co/";

        // Returns null for generated fallback avatars (Dicebear, placehold.co)
        // so the og:image meta tag and the JSON-LD `image` property are
        // suppressed instead of pointing at a placeholder.
        private static string? FirstPartyAvatarUrlOrEmpty(string? avatarUrl)
        {
            // Null, empty or whitespace-only URLs count as no avatar. The prefix checks ignore
            // case, so an upper-case host still matches the generated-avatar prefixes.
            if (string.IsNullOrWhiteSpace(avatarUrl))
                return null;
            if (avatarUrl!.StartsWith(DiceBearFallbackPrefix, StringComparison.OrdinalIgnoreCase))
                return null;
            if (avatarUrl.StartsWith(PlaceholdCoFallbackPrefix, StringComparison.OrdinalIgnoreCase))
                return null;
            return avatarUrl;
        }

        /// <summary>
        /// True when the profile details carry at least one intro block
        /// (about me, location, website, social links or interests).
        /// </summary>
        private bool HasIntroContent
            => _profileDetails is not null
                && (!string.IsNullOrEmpty(_profileDetails.AboutMe)
                    || !string.IsNullOrEmpty(_profileDetails.Location)
                    || !string.IsNullOrEmpty(_profileDetails.WebsiteUrl)
                    || _profileDetails.SocialLinks.Count > 0
                    || _profileDetails.Interests.Count > 0);

        // The title ladders pivot on the author's name
        // and the dominant genre of their stories.
        private string AuthorMetaTitle
            => _author is null
                ? L["AuthorDetail_MetaTitleFallback"].Value
                : DetailPageSeoText.BuildTitle(
                    _author.Name,
                    AuthorDominantGenre,
                    new[] { LG["Meta_AuthorTitle_GenreFull"].Value, LG["Meta_AuthorTitle_GenreShort"].Value },
                    new[]
                    {
                        LG["Meta_AuthorTitle_Full"].Value,
                        LG["Meta_AuthorTitle_Mid"].Value,
                        LG["Meta_AuthorTitle_Short"].Value,
                        LG["Meta_AuthorTitle_Tiny"].Value,
                        LG["Meta_AuthorTitle_Bare"].Value,
                    });

        /// <summary>
        /// Dominant genre across the author's loaded stories.
        /// </summary>
        private string? AuthorDominantGenre
            => DetailPageSeoText.ResolveDominantGenre(_authorStories.Select(story => story.Category));

        /// <summary>
        /// Uses the trimmed bio when there is one; otherwise it builds a sentence from the name,
        /// story count and dominant genre, picked from localized variants by the length ladder.
        /// </summary>
        private string AuthorMetaDescription
        {
            get
            {
                if (_author is null) return L["AuthorDetail_MetaDescriptionFallback"].Value;
                var bio = _author.Bio?.Trim() ?? string.Empty;
                // Fallback when there is no bio — build from name + story count + dominant genre.
                if (string.IsNullOrEmpty(bio))
                {
                    // The count follows the AI filter. With AI content hidden it uses
                    // NonAiStoryCount, so an author whose stories are all AI-flagged gets the
                    // no-stories text.
                    var storyCount = AiFilter.HideAiContent ? _author.NonAiStoryCount : _author.StoryCount;
                    if (storyCount <= 0) return L["AuthorDetail_MetaDescriptionNoStories", _author.Name].Value;
                    // Dominant story genre of the author.
                    var dominantGenre = AuthorDominantGenre;
                    if (!string.IsNullOrEmpty(dominantGenre))
                    {
                        var noBioCandidates = new List<string>
                        {
                            L["AuthorDetail_MetaDescriptionNoBioFull", _author.Name, storyCount, dominantGenre].Value,
                            L["AuthorDetail_MetaDescriptionNoBioMid", _author.Name, storyCount, dominantGenre].Value,
                            L["AuthorDetail_MetaDescriptionNoBio", _author.Name, storyCount, dominantGenre].Value,
                        };
                        // The candidates run Full, Mid, then the base key. A null result means
                        // none qualified, and the code falls through to LongestThatFits.
                        var noBioFirst = SeoTextLadder.FirstInBand(noBioCandidates);
                        if (noBioFirst is not null) return noBioFirst;

                        // Fall back to the longest
                        // candidate that fits, else the shortest variant.
                        var noBioLongest = SeoTextLadder.LongestThatFits(noBioCandidates);
                        // An empty string from LongestThatFits means nothing fit, so the last
                        // candidate (the base key) is returned whatever its length.
                        return noBioLongest.Length > 0 ? noBioLongest : noBioCandidates[^1];
                    }

                    // Genre-less variant when there is
                    // no dominant genre.
                    {
                        // Same ladder without the genre argument; reached when AuthorDominantGenre
                        // is null or empty.
                        var noBioNoGenreCandidates = new List<string>
                        {
                            L["AuthorDetail_MetaDescriptionNoBioNoGenreFull", _author.Name, storyCount].Value,
                            L["AuthorDetail_MetaDescriptionNoBioNoGenreMid", _author.Name, storyCount].Value,
                            L["AuthorDetail_MetaDescriptionNoBioNoGenre", _author.Name, storyCount].Value,
                        };
                        var noBioNoGenreFirst = SeoTextLadder.FirstInBand(noBioNoGenreCandidates);
                        if (noBioNoGenreFirst is not null) return noBioNoGenreFirst;

                        var noBioNoGenreLongest = SeoTextLadder.LongestThatFits(noBioNoGenreCandidates);
                        return noBioNoGenreLongest.Length > 0 ? noBioNoGenreLongest : noBioNoGenreCandidates[^1];
                    }
                }
                // Bios of up to 160 characters are used whole. Longer bios are cut at a clause
                // boundary with maxLen 159, leaving room for the single appended ellipsis
                // character.
                if (bio.Length <= 160) return bio;
                var truncated = SeoTextTruncation.ToCompleteClause(bio, maxLen: 159);
                // If truncation yields nothing, the generic fallback is used rather than a lone
                // ellipsis.
                return truncated.Length > 0 ? truncated + "…" : L["AuthorDetail_MetaDescriptionFallback"].Value;
            }
        }

        /// <summary>
        /// Before the author is loaded, or after a failed load, the URL is built from the route:
        /// e.g. Slug null and Id 42 gives /authors/42. Once loaded, the author's own slug is used,
        /// which can differ from the route value.
        /// </summary>
        private string AuthorPageUrl
            => _author is null
                ? ShareUrls.BuildAbsoluteUrl(!string.IsNullOrWhiteSpace(Slug) ? $"/authors/{Slug}" : $"/authors/{Id}")
                : ShareUrls.BuildAuthorUrl(_author.Slug);

        /// <summary>
        /// External identity links we already host on this page (website + every
        /// validated social handle). Threaded into the Person JSON-LD
        /// <c>sameAs</c> so knowledge-graph signals get richer.
        /// </summary>
        private IReadOnlyList<string>? AuthorSameAs
        {
            get
            {
                // Null (not an empty list) when profile details are absent; an empty list when
                // details exist but hold no links.
                if (_profileDetails is null) return null;
                var list = new List<string>();
                if (!string.IsNullOrWhiteSpace(_profileDetails.WebsiteUrl))
                    list.Add(_profileDetails.WebsiteUrl!);
                // Only non-blank social link values are kept, added as-is in collection order
                // after the website.
                list.AddRange(
                    _profileDetails.SocialLinks
                        .Select(l => l.Value)
                        .Where(v => !string.IsNullOrWhiteSpace(v)));
                return list;
            }
        }

        /// <summary>
        /// Runs on first render and on every later parameter set, each time showing the loading
        /// state.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await LoadAsync(showSkeleton: true);
        }

        /// <summary>
        /// showSkeleton is false only for the AI-filter reload, so the current content stays on
        /// screen while the data refreshes.
        /// </summary>
        private async Task LoadAsync(bool showSkeleton = true)
        {
            if (showSkeleton)
                _isLoading = true;
            // Re-read on every load so a reload picks up a sign-in or sign-out since
            // initialization.
            _isLoggedIn = AuthState.IsLoggedIn;
            // Passed as false when AI content is hidden, otherwise null; the same value goes to
            // both stories endpoints.
            var includeAi = AiFilter.HideAiContent ? (bool?)false : null;
            try
            {
                // A non-blank slug selects the slug lookup even when Id is also set.
                _author = !string.IsNullOrWhiteSpace(Slug)
                    ? await ApiClient.GetAuthorBySlugAsync(Slug!)
                    : await ApiClient.GetAuthorAsync(Id);

                // A missing author clears every section so nothing from a previously shown author
                // survives, then signals not found. The early return still runs the finally block,
                // clearing _isLoading.
                if (_author is null)
                {
                    _authorStories = Array.Empty<StoryDto>();
                    _profileDetails = null;
                    _highlights = Array.Empty<ProfileHighlightDto>();
                    _following = null;
                    _isOffline = false;
                    Navigation.NotFound();
                    return;
                }

                var authorId = _author.Id;

                // Fan out the four
                // independent fetches in parallel.
                var storiesTask = string.IsNullOrWhiteSpace(Slug)
                    ? ApiClient.GetStoriesByAuthorAsync(Id, includeAi: includeAi)
                    : ApiClient.GetStoriesByAuthorSlugAsync(Slug!, includeAi: includeAi);

                // For pseudonyms or with the flag off, the three profile tasks are
                // already-completed null or empty results, so WhenAll still gets four tasks.
                var v2Active = Flags.ProfileEnrichmentEnabled && !_author.IsPseudonym;

                var detailsTask = v2Active
                    ? TryLoadProfileDetailsAsync(authorId)
                    : Task.FromResult<ProfileDetailsDto?>(null);
                var highlightsTask = v2Active
                    ? TryLoadHighlightsAsync(authorId)
                    : Task.FromResult<IReadOnlyList<ProfileHighlightDto>>(Array.Empty<ProfileHighlightDto>());
                var followingTask = v2Active
                    ? TryLoadFollowingAsync(authorId)
                    : Task.FromResult<ProfileFollowingDto?>(null);

                // The three Try helpers catch their own exceptions, so only the stories task can
                // fault here. A transient failure lands in the catch below; any other exception
                // propagates after the finally runs.
                await Task.WhenAll(storiesTask, detailsTask, highlightsTask, followingTask);

                // All four tasks are complete, so these awaits only unwrap results.
                _authorStories = await storiesTask;
                _profileDetails = await detailsTask;
                // The null-coalesce keeps _highlights non-null even if the client returns null
                // instead of an empty list.
                _highlights = (await highlightsTask) ?? Array.Empty<ProfileHighlightDto>();
                _following = await followingTask;

                _followerCount = _author.FollowerCount;
                // Own profile requires a signed-in viewer whose subject exactly equals the
                // author's UserId (ordinal, case-sensitive). An author with no UserId is never
                // treated as the viewer's own.
                _isOwnAuthor = _isLoggedIn
                    && !string.IsNullOrEmpty(_author.UserId)
                    && string.Equals(AuthState.CurrentUser?.Sub, _author.UserId, StringComparison.Ordinal);

                // Runs after the fetches because it needs _author. It has no try of its own, so a
                // transient failure here also puts the page into the offline state.
                await LoadFollowStateAsync();
                _isOffline = false;
            }
            catch (Exception ex) when (TransientNetworkFailure.IsTransient(ex))
            {
                // The `finally` clears the loader.
                Logger.LogInformation(ex, "Author profile could not reach the API; rendering the offline state (id={Id} slug={Slug}).", Id, Slug);
                // The offline branch drops the author and every section, mirroring the not-found
                // branch, so no stale author data remains.
                _isOffline = true;
                _author = null;
                _authorStories = Array.Empty<StoryDto>();
                _profileDetails = null;
                _highlights = Array.Empty<ProfileHighlightDto>();
                _following = null;
            }
            finally
            {
                _isLoading = false;
            }
        }

        /// <summary>
        /// Fetches the per-author highlights list. Empty
        /// when the endpoint is missing or the author has not yet pinned
        /// anything.
        /// </summary>
        private async Task<IReadOnlyList<ProfileHighlightDto>> TryLoadHighlightsAsync(int authorId)
        {
            // Any exception, not only a transient one, is logged at information level and becomes
            // an empty list, so the page load continues without highlights.
            try
            {
                return await ApiClient.GetAuthorHighlightsAsync(authorId);
            }
            catch (Exception ex)
            {
                Logger.LogInformation(ex, "Highlights fetch failed for authorId={AuthorId}; hiding the Featured strip.", authorId);
                return Array.Empty<ProfileHighlightDto>();
            }
        }

        /// <summary>
        /// Fetches the full profile bundle. Null when
        /// the endpoint is unavailable; the page surface degrades to the
        /// hero-only layout.
        /// </summary>
        private async Task<ProfileDetailsDto?> TryLoadProfileDetailsAsync(int authorId)
        {
            try
            {
                return await ApiClient.GetProfileDetailsAsync(authorId);
            }
            catch (Exception ex)
            {
                // Promoted from LogWarning: a details-fetch failure
                // silently degrades the page to hero-only, which is invisible
                // to ops. Keep it out of Error triage noise.
                Logger.LogInformation(ex, "Profile details fetch failed for authorId={AuthorId}; hiding the intro/cover blocks.", authorId);
                return null;
            }
        }

        /// <summary>
        /// Fetches the Following preview
        /// block (first 8). Null when the endpoint is unavailable.
        /// </summary>
        private async Task<ProfileFollowingDto?> TryLoadFollowingAsync(int authorId)
        {
            try
            {
                // Skip 0 with FollowingPreviewTake requests only the first page of followed
                // authors.
                return await ApiClient.GetAuthorFollowingAsync(authorId, 0, FollowingPreviewTake);
            }
            catch (Exception ex)
            {
                // Promoted from LogWarning: hides the Following block
                // silently; not paged anywhere. Info keeps it visible without
                // inflating Error counts.
                Logger.LogInformation(ex, "Following fetch failed for authorId={AuthorId}; hiding the Following section.", authorId);
                return null;
            }
        }

        /// <summary>
        /// Picks the pseudonym or author endpoint to match the author kind. A null state leaves the
        /// values seeded from the author record untouched.
        /// </summary>
        private async Task LoadFollowStateAsync()
        {
            if (_author is null) return;

            var state = _author.IsPseudonym
                ? await ApiClient.GetPseudonymFollowStateAsync(_author.Id)
                : await ApiClient.GetAuthorFollowStateAsync(_author.Id);

            if (state is not null)
            {
                _isFollowing = state.IsFollowing;
                _followerCount = state.FollowerCount;
            }
        }

        /// <summary>
        /// The AI-filter handler is attached before InitializeAsync, so a change raised while it
        /// initializes would trigger a reload through HandleAiFilterChanged. All three handlers are
        /// removed in Dispose.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Initialize from the CACHED value (no await) so
            // SSR + first WASM render use the user's actual auth state.
            _isLoggedIn = AuthState.IsLoggedIn;
            AuthState.OnAuthChanged += HandleAuthChanged;
            AiFilter.OnChanged += HandleAiFilterChanged;
            await AiFilter.InitializeAsync();
            await SocialGate.EnsureResolvedAsync();
            SocialGate.Changed += HandleSocialGateChanged;
        }

        /// <summary>
        /// Re-rendering is marshalled through InvokeAsync because the event may fire outside the
        /// renderer's context; the returned task is discarded.
        /// </summary>
        private void HandleSocialGateChanged()
            => _ = InvokeAsync(StateHasChanged);

        /// <summary>
        /// An event handler, hence async void. The reload runs on the renderer's context without
        /// the loading state, then re-renders explicitly because the change came from outside the
        /// component's own event flow.
        /// </summary>
        private async void HandleAiFilterChanged()
        {
            await InvokeAsync(async () =>
            {
                await LoadAsync(showSkeleton: false);
                StateHasChanged();
            });
        }

        /// <summary>
        /// Signing out clears _isFollowing locally. Signing in does not refetch follow state, so
        /// the button keeps its value until the next load.
        /// </summary>
        private void HandleAuthChanged()
        {
            _isLoggedIn = AuthState.IsLoggedIn;
            if (!_isLoggedIn)
            {
                _isFollowing = false;
            }
            _ = InvokeAsync(StateHasChanged);
        }

        private async Task ToggleFollowAsync()
        {
            // No author, the viewer's own profile, a pending request or social features turned off
            // by the gate each make the click a no-op.
            if (_author is null || _isOwnAuthor || _followInFlight || !SocialGate.SocialEnabled) return;

            // Read CACHED state + write a client-local
            // breadcrumb so we can correlate "clicked button" → "POST fired"
            // → "server UPSERT outcome" without round-tripping the session
            // endpoint on every interaction (which adds tens of ms of latency
            // for no functional benefit).
            var liveIsLoggedIn = AuthState.IsLoggedIn;
            Logger.LogInformation(
                "Follow toggle clicked authorId={AuthorId} fromState={Current} cachedLoggedIn={Cached} liveLoggedIn={Live}",
                _author.Id, _isFollowing, _isLoggedIn, liveIsLoggedIn);

            // A sign-out since the last render aborts before any state changes, so there is
            // nothing to roll back.
            if (!liveIsLoggedIn)
            {
                Logger.LogWarning(
                    "Follow toggle aborted — AuthState reports anonymous at click time for authorId={AuthorId}",
                    _author.Id);
                return;
            }

            // Optimistic update with the prior values kept for rollback. E.g. following at 10
            // shows 11 at once; unfollowing at 0 stays at 0 because of Math.Max.
            _followInFlight = true;
            var previousIsFollowing = _isFollowing;
            var previousFollowerCount = _followerCount;

            _isFollowing = !previousIsFollowing;
            _followerCount = Math.Max(0, _followerCount + (previousIsFollowing ? -1 : 1));
            // Re-render now so the flipped button shows while the request is pending.
            StateHasChanged();

            try
            {
                // The endpoint is chosen by author kind and by the state before the click:
                // previously following means unfollow.
                var result = _author.IsPseudonym
                    ? previousIsFollowing
                        ? await ApiClient.UnfollowPseudonymAsync(_author.Id)
                        : await ApiClient.FollowPseudonymAsync(_author.Id)
                    : previousIsFollowing
                        ? await ApiClient.UnfollowAuthorAsync(_author.Id)
                        : await ApiClient.FollowAuthorAsync(_author.Id);

                // A non-null result is authoritative and replaces the optimistic values, even when
                // it differs from the guess.
                if (result is not null)
                {
                    _isFollowing = result.IsFollowing;
                    _followerCount = result.FollowerCount;
                    Logger.LogInformation(
                        "Follow toggle succeeded authorId={AuthorId} isFollowing={IsFollowing} followers={Followers}",
                        _author.Id, result.IsFollowing, result.FollowerCount);
                    // Optimistic GA4 follow_author on
                    // confirmed-new follow. unfollow deliberately not tracked.
                    if (result.IsFollowing && !previousIsFollowing)
                    {
                        // Sent only when the server confirms a new follow, not when the viewer was
                        // already following.
                        await Ga4.TrackFollowAuthorAsync(source: "author-profile");
                    }
                }
                else
                {
                    // A null result restores both prior values and shows an error toast.
                    _isFollowing = previousIsFollowing;
                    _followerCount = previousFollowerCount;
                    // The GarreLorApiClient already logged the HTTP-level
                    // status + body; this is the UI-side trail confirming
                    // why the toggle reverted.
                    Logger.LogError(
                        "Follow toggle API returned null for signed-in user authorId={AuthorId} — see preceding GarreLorApiClient log for HTTP status. UI rolled back.",
                        _author.Id);
                    // The UTC tick count gives each failure a distinct toast Id, even when the
                    // same author fails repeatedly.
                    Toast.Show(new ToastNotification(
                        Id: $"author-follow-failed-{_author.Id}-{DateTime.UtcNow.Ticks}",
                        Title: L["Author_Follow_Toast_FailedTitle"],
                        Body: L["Author_Follow_Toast_FailedBody"],
                        ActionUrl: null,
                        Type: "error"));
                }
            }
            catch (Exception ex)
            {
                // An exception rolls back the same way as a null result, with the exception
                // logged.
                _isFollowing = previousIsFollowing;
                _followerCount = previousFollowerCount;
                Logger.LogError(ex, "Follow toggle threw for authorId={AuthorId}", _author.Id);
                Toast.Show(new ToastNotification(
                    Id: $"author-follow-failed-{_author.Id}-{DateTime.UtcNow.Ticks}",
                    Title: L["Author_Follow_Toast_FailedTitle"],
                    Body: L["Author_Follow_Toast_FailedBody"],
                    ActionUrl: null,
                    Type: "error"));
            }
            finally
            {
                // Cleared in finally so the button unlocks on success, null result and exception
                // alike.
                _followInFlight = false;
            }
        }

        /// <summary>
        /// Known language codes map to fixed symbol strings. Any other code, including a different
        /// casing such as EN, gets the shared default.
        /// </summary>
        private static string GetFlag(string lang) => lang switch
        {
            "en" => "\U0001F1EC\U0001F1E7",
            "de" => "\U0001F1E9\U0001F1EA",
            "fr" => "\U0001F1EB\U0001F1F7",
            "es" => "\U0001F1EA\U0001F1F8",
            "it" => "\U0001F1EE\U0001F1F9",
            "ja" => "\U0001F1EF\U0001F1F5",
            _ => "\U0001F310",
        };

        /// <summary>
        /// Same code set as GetFlag, matched case-sensitively. Unknown codes are displayed as the
        /// raw code.
        /// </summary>
        private string GetLanguageName(string lang) => lang switch
        {
            "en" => L["Authors_LangEnglish"],
            "de" => L["Authors_LangGerman"],
            "fr" => L["Authors_LangFrench"],
            "es" => L["Authors_LangSpanish"],
            "it" => L["Authors_LangItalian"],
            "ja" => L["Authors_LangJapanese"],
            _ => lang,
        };

        /// <summary>
        /// Below 1000 the plain number; otherwise thousands with one decimal, e.g. 1234 becomes
        /// 1.2k and 999999 becomes 1000.0k. F1 follows the current culture, so the decimal
        /// separator can be a comma.
        /// </summary>
        private static string FormatCount(int count)
        {
            if (count < 1000) return count.ToString();
            return $"{count / 1000.0:F1}k";
        }

        /// <summary>
        /// Detaches the three handlers attached in OnInitializedAsync so the injected services stop
        /// calling back into a disposed page.
        /// </summary>
        public void Dispose()
        {
            AuthState.OnAuthChanged -= HandleAuthChanged;
            AiFilter.OnChanged -= HandleAiFilterChanged;
            SocialGate.Changed -= HandleSocialGateChanged;
        }
    }
}
