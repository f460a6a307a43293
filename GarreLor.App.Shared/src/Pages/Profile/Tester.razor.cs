/*
 * Builds a tester page by hand in a render tree: a hero and intro, the running app version, and
 * then either a loading line, a login prompt, an empty notice, or one collapsible section per
 * challenge category holding one feedback card per challenge. Data loads once after the first
 * render. The challenge list is sorted, each challenge gets a mutable form-state entry keyed by
 * its Id, and the list is then grouped by category for rendering. Input events write straight into
 * that per-card state, which rendering reads back. A successful submit stores the returned attempt
 * on a copy of the challenge and regroups the list, so the card shows as done without reloading.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Markup;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// Tester hub at <c>/profile/tester</c>.
///
/// Lists <see cref="GarreLor.Shared.DTOs.TestChallengeDto"/> rows grouped
/// by category. For each challenge the tester can open its target page,
/// select which platforms they used, leave their name, email and feedback,
/// and submit. A prior attempt by the same user (<c>MyAttempt</c>) marks the
/// card as done and pre-fills its form.
/// </summary>
[Route("/profile/tester")]
public class Tester : ComponentBase
{
    /// <summary>
    /// Inline SVG markup, inserted raw through AddMarkupContent rather than escaped as text. The
    /// wrapping span and the aria-hidden attribute keep the icon decorative for screen readers.
    /// </summary>
    private const string ChevronMarkup =
        "<span class=\"tester-page__category-chevron\" aria-hidden=\"true\">"
        + "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\">"
        + "<polyline points=\"9 18 15 12 9 6\"></polyline></svg></span>";

    /// <summary>
    /// Raw SVG for the done pill on a card. It is sized at 16 pixels and is aria-hidden, so the
    /// pill's aria-label carries the meaning instead.
    /// </summary>
    private const string CheckMarkup =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">"
        + "<polyline points=\"20 6 9 17 4 12\"></polyline></svg>";

    /// <summary>
    /// Raw SVG placed before the "open page" label inside the target link. The trailing space in
    /// the string separates the icon from the label span.
    /// </summary>
    private const string ExternalLinkMarkup =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">"
        + "<path d=\"M18 13v6a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2V8a2 2 0 0 1 2-2h6\"></path>"
        + "<polyline points=\"15 3 21 3 21 9\"></polyline>"
        + "<line x1=\"10\" y1=\"14\" x2=\"21\" y2=\"3\"></line></svg> ";

    /// <summary>
    /// Starts true so the first render, which happens before LoadAsync runs, shows the loading
    /// paragraph instead of the empty-state text.
    /// </summary>
    private bool _loading = true;
    private bool _isLoggedIn;
    /// <summary>
    /// Stays "unknown" when the user is not signed in, because LoadAsync returns before resolving
    /// the version.
    /// </summary>
    private string _appVersion = "unknown";
    /// <summary>
    /// Challenges sorted by Category and then DisplayOrder. SubmitAsync replaces entries in this
    /// list and regroups it.
    /// </summary>
    private List<TestChallengeDto> _all = new();
    /// <summary>
    /// Built from _all with GroupBy, which keeps the sorted order, so cards within a category
    /// follow DisplayOrder. When this is empty and the user is signed in, the empty-state paragraph
    /// is rendered.
    /// </summary>
    private Dictionary<string, List<TestChallengeDto>> _grouped = new();

    // Per-card form state keyed by challenge Id.
    private readonly Dictionary<int, ChallengeFormState> _state = new();

    [Inject] private IServiceProvider Services { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed literals per source position, as the diffing algorithm expects.
    /// The category loop reuses 40–55 on every pass, and RenderCard starts at 100 so its frames
    /// never collide with these.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddContent(2, L["Tester_PageTitle"].Value)));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "os-page tester-page");
        builder.AddAttribute(5, "data-testid", "tester-page");

        builder.OpenComponent<PageHero>(6);
        builder.AddComponentParameter(7, "Title", L["Tester_Title"].Value);
        builder.AddComponentParameter(8, "Description", L["Tester_Subtitle"].Value);
        builder.AddAttribute(9, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenElement(10, "a");
            crumb.AddAttribute(11, "class", "page-hero__back");
            crumb.AddAttribute(12, "href", "/profile");
            crumb.AddAttribute(13, "data-testid", "tester-back");
            crumb.AddMarkupContent(14, "← ");
            crumb.AddContent(15, L["Tester_Back"].Value);
            crumb.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "os-page__content");

        builder.OpenElement(18, "p");
        builder.AddAttribute(19, "class", "tester-page__intro");
        builder.AddContent(20, L["Tester_Intro"].Value);
        builder.CloseElement();

        builder.OpenElement(21, "p");
        builder.AddAttribute(22, "class", "tester-page__version");
        builder.OpenElement(23, "strong");
        builder.AddContent(24, L["Tester_Version"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(25, " ");
        builder.OpenElement(26, "code");
        builder.AddAttribute(27, "class", "tester-page__version-tag");
        builder.AddContent(28, _appVersion);
        builder.CloseElement();
        builder.CloseElement();

        // The branches are exclusive and checked in order: loading wins, then signed-out, then no
        // challenges, and only then the category sections.
        if (_loading)
        {
            builder.OpenElement(29, "p");
            builder.AddAttribute(30, "class", "tester-page__loading");
            builder.AddContent(31, L["Tester_Loading"].Value);
            builder.CloseElement();
        }
        else if (!_isLoggedIn)
        {
            builder.OpenComponent<LoginPrompt>(32);
            builder.AddComponentParameter(33, "Message", L["Tester_Subtitle"].Value);
            builder.CloseComponent();
        }
        else if (_grouped.Count == 0)
        {
            builder.OpenElement(34, "p");
            builder.AddAttribute(35, "class", "tester-page__empty");
            builder.AddContent(36, L["Tester_Empty"].Value);
            builder.CloseElement();
        }
        else
        {
            foreach (var group in _grouped)
            {
                // Only the group whose key equals the first key of _grouped gets open set to true.
                // Every other category renders collapsed.
                var isFirst = string.Equals(group.Key, _grouped.Keys.FirstOrDefault(), StringComparison.Ordinal);
                // Counts the cards that carry a prior attempt. For example, a group of 5 with 2
                // attempts shows "2 / 5", and the same two numbers fill the localized aria-label
                // format string.
                var doneCount = group.Value.Count(c => c.MyAttempt is not null);
                var totalCount = group.Value.Count;

                builder.OpenElement(40, "details");
                builder.AddAttribute(41, "class", "os-page__section tester-page__category");
                builder.AddAttribute(42, "data-category", group.Key);
                // The boolean value makes the open attribute render only when it is true, so a
                // false value leaves the details element closed.
                builder.AddAttribute(43, "open", isFirst);

                builder.OpenElement(44, "summary");
                builder.AddAttribute(45, "class", "tester-page__category-summary");
                builder.AddMarkupContent(46, ChevronMarkup);
                builder.OpenElement(47, "h2");
                builder.AddAttribute(48, "class", "tester-page__category-title");
                builder.AddContent(49, LocalizeCategory(group.Key));
                builder.CloseElement();
                builder.OpenElement(50, "span");
                builder.AddAttribute(51, "class", "tester-page__category-progress");
                builder.AddAttribute(52, "aria-label",
                    string.Format(L["Tester_Category_Progress_AriaLabel"].Value, doneCount, totalCount));
                builder.AddContent(53, doneCount);
                builder.AddContent(54, " / ");
                builder.AddContent(55, totalCount);
                builder.CloseElement();
                builder.CloseElement();

                foreach (var challenge in group.Value)
                {
                    RenderCard(builder, challenge);
                }

                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Reads this card's form state from _state by challenge Id. The indexer throws if the entry is
    /// missing, which is safe only because LoadAsync fills _state for every challenge before
    /// building _grouped.
    /// </summary>
    private void RenderCard(RenderTreeBuilder builder, TestChallengeDto challenge)
    {
        var state = _state[challenge.Id];
        var isDone = challenge.MyAttempt is not null;

        builder.OpenElement(100, "article");
        // When the card is not done, the concatenation leaves a trailing space after the base
        // class instead of a modifier class.
        builder.AddAttribute(101, "class", "tester-page__card " + (isDone ? "tester-page__card--done" : null));
        builder.AddAttribute(102, "data-testid", "tester-card-" + challenge.Code);

        builder.OpenElement(103, "header");
        builder.AddAttribute(104, "class", "tester-page__card-head");
        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "tester-page__card-titleblock");
        builder.OpenElement(107, "h3");
        builder.AddAttribute(108, "class", "tester-page__card-title");
        builder.AddContent(109, challenge.Title);
        builder.CloseElement();
        if (!string.IsNullOrEmpty(challenge.RequiredRoles))
        {
            // RequiredRoles is a pipe-separated list. For example, "Admin| beta||" yields the
            // badges "Admin" and "beta", because entries are trimmed and empty ones dropped.
            // data-role gets the lowercased form, and the label comes from a localizer key built
            // from the role as written.
            foreach (var role in challenge.RequiredRoles
                .Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                builder.OpenElement(110, "span");
                builder.AddAttribute(111, "class", "tester-page__role-badge");
                builder.AddAttribute(112, "data-role", role.ToLowerInvariant());
                builder.AddContent(113, LocalizeRole(role));
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        if (isDone)
        {
            builder.OpenElement(114, "span");
            builder.AddAttribute(115, "class", "tester-page__done-pill");
            builder.AddAttribute(116, "aria-label", L["Tester_Section_AlreadyTested"].Value);
            builder.AddMarkupContent(117, CheckMarkup);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(118, "p");
        builder.AddAttribute(119, "class", "tester-page__card-desc");
        builder.AddContent(120, challenge.Description);
        builder.CloseElement();

        if (!string.IsNullOrEmpty(challenge.TargetUrl))
        {
            builder.OpenElement(121, "a");
            builder.AddAttribute(122, "class", "tester-page__open-page");
            builder.AddAttribute(123, "href", challenge.TargetUrl);
            // The target value comes from InAppLink.NewTabTarget with the injected service
            // provider. rel="noopener" goes with it whenever the link opens in another browsing
            // context.
            builder.AddAttribute(124, "target", InAppLink.NewTabTarget(Services));
            builder.AddAttribute(125, "rel", "noopener");
            builder.AddAttribute(126, "data-testid", "tester-open-" + challenge.Code);
            builder.AddMarkupContent(127, ExternalLinkMarkup);
            builder.OpenElement(128, "span");
            builder.AddContent(129, L["Tester_OpenPage"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(130, "fieldset");
        builder.AddAttribute(131, "class", "tester-page__platforms");
        builder.OpenElement(132, "legend");
        builder.AddAttribute(133, "class", "tester-page__platforms-label");
        builder.AddContent(134, L["Tester_PlatformsLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(135, "p");
        builder.AddAttribute(136, "class", "tester-page__platforms-hint");
        builder.AddContent(137, L["Tester_PlatformsHint"].Value);
        builder.CloseElement();
        builder.OpenElement(138, "div");
        builder.AddAttribute(139, "class", "tester-page__platforms-grid");
        // One checkbox per token in TestChallengePlatformCodes.All. Each one's checked state
        // mirrors the card's case-insensitive Platforms set.
        foreach (var token in TestChallengePlatformCodes.All)
        {
            builder.OpenElement(140, "label");
            builder.AddAttribute(141, "class", "tester-page__platform");
            builder.OpenElement(142, "input");
            builder.AddAttribute(143, "type", "checkbox");
            builder.AddAttribute(144, "checked", state.Platforms.Contains(token));
            builder.AddAttribute(145, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => TogglePlatform(challenge.Id, token, e.Value is true)));
            builder.CloseElement();
            builder.AddMarkupContent(146, " ");
            builder.OpenElement(147, "span");
            builder.AddContent(148, LocalizePlatform(token));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(150, "div");
        builder.AddAttribute(151, "class", "tester-page__row");

        builder.OpenElement(152, "div");
        builder.AddAttribute(153, "class", "tester-page__field");
        builder.OpenElement(154, "label");
        builder.AddAttribute(155, "class", "tester-page__label");
        // The challenge Id goes into the input id and the label's for attribute, so the labels
        // stay unique when many cards share the page.
        builder.AddAttribute(156, "for", $"tester-name-{challenge.Id}");
        builder.AddContent(157, L["Tester_NameLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(158, "input");
        builder.AddAttribute(159, "id", $"tester-name-{challenge.Id}");
        builder.AddAttribute(160, "type", "text");
        builder.AddAttribute(161, "maxlength", "200");
        builder.AddAttribute(162, "class", "tester-page__input");
        builder.AddAttribute(163, "value", state.Name);
        builder.AddAttribute(164, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => _state[challenge.Id].Name = e.Value?.ToString()));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(165, "div");
        builder.AddAttribute(166, "class", "tester-page__field");
        builder.OpenElement(167, "label");
        builder.AddAttribute(168, "class", "tester-page__label");
        builder.AddAttribute(169, "for", $"tester-email-{challenge.Id}");
        builder.AddContent(170, L["Tester_EmailLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(171, "input");
        builder.AddAttribute(172, "id", $"tester-email-{challenge.Id}");
        builder.AddAttribute(173, "type", "email");
        // 254 matches the usual maximum length of an email address. The type="email" check is done
        // only by the browser; nothing here validates the format.
        builder.AddAttribute(174, "maxlength", "254");
        builder.AddAttribute(175, "class", "tester-page__input");
        builder.AddAttribute(176, "value", state.Email);
        builder.AddAttribute(177, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => _state[challenge.Id].Email = e.Value?.ToString()));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(180, "div");
        builder.AddAttribute(181, "class", "tester-page__field");
        builder.OpenElement(182, "label");
        builder.AddAttribute(183, "class", "tester-page__label");
        builder.AddAttribute(184, "for", $"tester-feedback-{challenge.Id}");
        builder.AddContent(185, L["Tester_FeedbackLabel"].Value);
        builder.CloseElement();
        // The textarea's initial text is set as child content, which is how a prior attempt's
        // feedback is shown when the card first renders.
        builder.OpenElement(186, "textarea");
        builder.AddAttribute(187, "id", $"tester-feedback-{challenge.Id}");
        builder.AddAttribute(188, "rows", "3");
        builder.AddAttribute(189, "maxlength", "8000");
        builder.AddAttribute(190, "class", "tester-page__textarea");
        builder.AddAttribute(191, "placeholder", L["Tester_FeedbackPlaceholder"].Value);
        builder.AddAttribute(192, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => _state[challenge.Id].Feedback = e.Value?.ToString()));
        builder.AddContent(193, state.Feedback);
        builder.CloseElement();
        builder.CloseElement();

        // Validation holds either the missing-platform message or the submit error. SubmitAsync
        // clears it at the start of every attempt.
        if (!string.IsNullOrEmpty(state.Validation))
        {
            builder.OpenElement(194, "p");
            builder.AddAttribute(195, "class", "tester-page__error");
            builder.AddAttribute(196, "role", "alert");
            builder.AddContent(197, state.Validation);
            builder.CloseElement();
        }

        if (state.Saved)
        {
            builder.OpenElement(198, "p");
            builder.AddAttribute(199, "class", "tester-page__saved");
            builder.AddAttribute(200, "role", "status");
            builder.AddAttribute(201, "aria-live", "polite");
            builder.AddContent(202, L["Tester_Submit_Saved"].Value);
            builder.CloseElement();
        }

        builder.OpenElement(203, "button");
        builder.AddAttribute(204, "type", "button");
        builder.AddAttribute(205, "class", "tester-page__submit");
        // The button is disabled while a submit is in flight, which blocks a second click from
        // sending a duplicate attempt for the same card.
        builder.AddAttribute(206, "disabled", state.Busy);
        builder.AddAttribute(207, "data-testid", "tester-submit-" + challenge.Code);
        builder.AddAttribute(208, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => SubmitAsync(challenge)));
        builder.AddContent(209, state.Busy ? L["Tester_Submit_Busy"].Value : L["Tester_Submit"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Loading is deferred to after the first render and runs only once. OnAfterRenderAsync does
    /// not re-render by itself, so LoadAsync calls StateHasChanged explicitly.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        await LoadAsync();
    }

    /// <summary>
    /// The order matters: form state for every challenge must exist before _grouped is assigned,
    /// because rendering any grouped card indexes _state directly.
    /// </summary>
    private async Task LoadAsync()
    {
        // Read the auth state from the async frame before using it.
        _ = AuthState.IsLoggedIn;
        _isLoggedIn = AuthState.IsLoggedIn;
        // A signed-out visitor gets the login prompt. No API call is made and _state stays empty.
        if (!_isLoggedIn)
        {
            _loading = false;
            await InvokeAsync(StateHasChanged);
            return;
        }

        // Resolve the running app's version once per page visit for display.
        _appVersion = AppVersionService.Get().AppVersion;

        var challenges = await ApiClient.GetTestChallengesAsync();
        // GroupBy below keeps this order, so the sort here decides both the category order and the
        // card order inside each category.
        _all = challenges
            .OrderBy(c => c.Category)
            .ThenBy(c => c.DisplayOrder)
            .ToList();

        // A signed-in user should normally see at least one challenge; log
        // an empty result so the empty-state UI can be traced to its cause.
        if (_all.Count == 0)
        {
            Logger.LogWarning(
                "Tester challenges returned empty for a signed-in user — "
                + "either the catalogue is empty or GetTestChallengesAsync hit a "
                + "401 and the client returned []. See the GetTestChallengesAsync "
                + "log line for the cause (Sentry GARRELOR-WEB-43).");
        }

        // Pre-fill the per-card platform selection from the prior attempt
        // when there is one, otherwise from the platform this page is
        // currently rendering on.
        var currentPlatform = Platform.CurrentPlatform;

        // Name / email defaults: prefer what the user has already filled
        // in on a prior attempt; otherwise use the signed-in user's account
        // details. They can still overwrite either field per-card.
        var defaultName = AuthState.CurrentUser?.Name ?? string.Empty;
        var defaultEmail = AuthState.CurrentUser?.Email ?? string.Empty;

        // If two challenges share an Id, the later one overwrites the earlier one's form state,
        // and both cards then edit the same entry.
        foreach (var c in _all)
        {
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (c.MyAttempt is not null)
            {
                // Carry over the previously submitted platforms.
                foreach (var p in c.MyAttempt.Platforms
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    set.Add(p);
                }
            }
            else
            {
                // A card with no prior attempt starts with only the platform the page is currently
                // running on.
                set.Add(currentPlatform);
            }

            _state[c.Id] = new ChallengeFormState
            {
                Platforms = set,
                Feedback = c.MyAttempt?.FeedbackText,
                Name = c.MyAttempt?.Name ?? defaultName,
                Email = c.MyAttempt?.Email ?? defaultEmail,
            };
        }

        _grouped = _all
            .GroupBy(c => c.Category)
            .ToDictionary(g => g.Key, g => g.ToList());

        _loading = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// HashSet Add and Remove are idempotent, so a repeated change event for the same state leaves
    /// the set unchanged. The set's case-insensitive comparer means "WEB" and "web" count as one
    /// token.
    /// </summary>
    private void TogglePlatform(int challengeId, string token, bool isChecked)
    {
        var state = _state[challengeId];
        if (isChecked)
        {
            state.Platforms.Add(token);
        }
        else
        {
            state.Platforms.Remove(token);
        }
    }

    /// <summary>
    /// Runs as an event callback. When the task yields, the component re-renders, so Busy shows on
    /// the button during the awaits, and again when the task completes.
    /// </summary>
    private async Task SubmitAsync(TestChallengeDto challenge)
    {
        _ = AuthState.IsLoggedIn;

        var state = _state[challenge.Id];
        // Clearing both flags first removes any message left from the previous attempt before the
        // new outcome is decided.
        state.Validation = null;
        state.Saved = false;

        // The missing-platform check runs before Busy is set, so a rejected submit never disables
        // the button or calls the API.
        if (state.Platforms.Count == 0)
        {
            state.Validation = L["Tester_Validation_PlatformsRequired"].Value;
            return;
        }

        state.Busy = true;
        try
        {
            // Send a runtime platform snapshot as JSON alongside the attempt.
            var debugInfo = await Platform.GetDebugInfoAsync();
            var debugInfoJson = System.Text.Json.JsonSerializer.Serialize(debugInfo);

            var result = await ApiClient.SubmitTestChallengeAttemptAsync(
                new SubmitTestChallengeAttemptRequest(
                    ChallengeId: challenge.Id,
                    Platforms: string.Join(',', state.Platforms),
                    FeedbackText: state.Feedback,
                    Name: string.IsNullOrWhiteSpace(state.Name) ? null : state.Name,
                    Email: string.IsNullOrWhiteSpace(state.Email) ? null : state.Email,
                    ExtraJson: debugInfoJson));

            // A null result is treated as a failed save. The card keeps its form values and shows
            // the error paragraph, and the finally block still clears Busy.
            if (result is null)
            {
                state.Validation = L["Tester_Submit_Error"].Value;
                return;
            }

            state.Saved = true;

            // Refresh this card's MyAttempt locally so the card shows as
            // done without reloading the list.
            var idx = _all.FindIndex(c => c.Id == challenge.Id);
            if (idx >= 0)
            {
                // Replaces the list entry with a copy carrying the returned attempt, then regroups
                // so the done pill and the category count update. The card's form state is kept,
                // so the entered values stay on screen.
                _all[idx] = challenge with { MyAttempt = result };
                _grouped = _all
                    .GroupBy(c => c.Category)
                    .ToDictionary(g => g.Key, g => g.ToList());
            }
        }
        finally
        {
            state.Busy = false;
        }
    }

    /// <summary>
    /// The category value is inserted into the resource key as it is. For example, a category
    /// "Auth" looks up "Tester_Category_Auth".
    /// </summary>
    private string LocalizeCategory(string key)
        => L[$"Tester_Category_{key}"].Value;

    private string LocalizeRole(string role)
        => L[$"Tester_RoleBadge_{role}"].Value;

    /// <summary>
    /// Maps the known platform tokens to localized labels. Any other token is shown as its raw
    /// text.
    /// </summary>
    private string LocalizePlatform(string token)
        => token switch
        {
            "web"           => L["Tester_Platform_Web"].Value,
            "maui-android"  => L["Tester_Platform_Android"].Value,
            "maui-ios"      => L["Tester_Platform_Ios"].Value,
            "maui-ipados"   => L["Tester_Platform_IpadOs"].Value,
            "maui-macos"    => L["Tester_Platform_MacOs"].Value,
            "maui-windows"  => L["Tester_Platform_Windows"].Value,
            _ => token,
        };

    [Inject] private ILogger<Tester> Logger { get; set; } = default!;
    [Inject] private IStringLocalizer<TesterResource> L { get; set; } = default!;
    [Inject] private IAppVersionService AppVersionService { get; set; } = default!;
    [Inject] private IPlatformInfoService Platform { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Mutable per-card state that the input handlers write and rendering reads. One instance
    /// exists per challenge Id, created in LoadAsync.
    /// </summary>
    private sealed class ChallengeFormState
    {
        /// <summary>
        /// The case-insensitive comparer lets a token stored in different casing match the
        /// lowercase checkbox tokens when the checked state is computed.
        /// </summary>
        public HashSet<string> Platforms { get; set; } =
            new(StringComparer.OrdinalIgnoreCase);

        public string? Feedback { get; set; }

        /// <summary>Tester's self-declared name. Pre-filled from
        /// <see cref="IAuthState.CurrentUser"/>; editable in the per-card
        /// form.</summary>
        public string? Name { get; set; }

        /// <summary>Tester's self-declared email. Same prefill + override
        /// semantics as <see cref="Name"/>.</summary>
        public string? Email { get; set; }

        /// <summary>
        /// Non-null text renders as an alert paragraph under the card's fields.
        /// </summary>
        public string? Validation { get; set; }

        /// <summary>
        /// True from just after validation until the submit call ends, whether it succeeds, fails
        /// or throws.
        /// </summary>
        public bool Busy { get; set; }

        /// <summary>
        /// Set only after a non-null submit result. It shows the polite status line until the next
        /// submit attempt clears it.
        /// </summary>
        public bool Saved { get; set; }
    }
}
