/*
 * Fetches tester challenge submissions once when the component starts, groups them by app version
 * and renders them with direct RenderTreeBuilder calls. OnInitializedAsync fills _byVersion and
 * _total and then clears _loading. BuildRenderTree wraps BuildPage in an AuthGate, and BuildPage
 * reads those fields to show either a loading line, an empty-state line or the full listing.
 * Within each version the rows are regrouped by challenge, and each submission becomes a details
 * element: its summary holds identity, platforms and time, and its expanded body holds the
 * feedback and machine fields.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.DeveloperPages;

/// <summary>
/// Tester agreement / feedback rendered in a collapsible, three-level
/// drill-down hierarchy:
///
///   <c>AppVersion</c> ──▶ <c>ChallengeCode</c> ──▶ individual submission rows
///   (collapsed by default — name, email, platform pills, and
///    timestamp only; expanding a row reveals free-text feedback + the
///    full device/runtime/IP envelope).
///
/// Access is limited to the developer policy by
/// <see cref="GarreLor.App.Shared.Components.AuthGate"/>.
/// </summary>
[Route("/developer/test-feedback")]
public class TestFeedback : ComponentBase
{
    /// <summary>
    /// Every element opened here gets Scope as a valueless attribute, and the same token is typed
    /// by hand inside each raw markup string, so the constant and those literals must be changed
    /// together.
    /// </summary>
    private const string Scope = "b-fzmszw7l80";
    /// <summary>
    /// Shown in place of machine fields that are null; only null triggers it, so an empty string
    /// renders an empty dd instead of the dash.
    /// </summary>
    private const string Missing = "—";

    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;

    /// <summary>
    /// Starts true because Blazor can render while the fetch below is still awaited, so that first
    /// render shows "Loading feedback…" rather than the empty-state message.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Keyed by AppVersion, with each list holding that version's rows in the order the API
    /// returned them; BuildPage regroups each list by challenge on every render rather than storing
    /// that level.
    /// </summary>
    private Dictionary<string, List<TestChallengeAttemptAdminDto>> _byVersion = new();
    /// <summary>
    /// Counts the rows actually returned by the single fetch, not any larger total held elsewhere.
    /// </summary>
    private int _total;

    protected override async Task OnInitializedAsync()
    {
        _ = AuthState.IsLoggedIn;

        // The one data load for the page; nothing refetches later, so new submissions appear only
        // when the component is created again.
        var rows = await ApiClient.GetTestChallengeAdminFeedbackAsync(take: 1000);
        _total = rows.Count;

        // Versions are ordered newest-first by plain character comparison, not numeric parts, so
        // "1.9.0" sorts ahead of "1.10.0" because '9' > '1' at the third character; BuildPage
        // walks the dictionary built in this order.
        _byVersion = rows
            .GroupBy(a => a.AppVersion)
            .OrderByDescending(g => g.Key, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.ToList());

        // Cleared last, after both fields are set, so no render sees the listing branch with
        // half-filled data.
        _loading = false;
    }

    /// <summary>
    /// Returns the suffix for English counts: 1 gives "" ("1 submission"), while 0 or 2 give "s"
    /// ("0 submissions", "2 submissions").
    /// </summary>
    private static string Plural(int count) => count == 1 ? "" : "s";

    /// <summary>
    /// Sequence numbers are literal constants per call site, and loops reuse the same numbers on
    /// each iteration; the renderer's diff matches elements between renders by them, so new calls
    /// need their own unused, increasing numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets the document title through the PageTitle component, whose ChildContent is a
        // one-line fragment.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddMarkupContent(2, "Tester feedback — Developer")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        // BuildPage goes in as the gate's ChildContent, so the page body is built only when
        // AuthGate renders its child content for the "Platform.Developer" policy.
        builder.OpenComponent<AuthGate>(4);
        builder.AddComponentParameter(5, "Policy", "Platform.Developer");
        builder.AddComponentParameter(6, "DeniedTestId", "developer-gate-denied");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the whole page body in one tree. Every OpenElement is matched by a CloseElement in
    /// the same branch or loop iteration, so any added or moved element must keep that pairing or
    /// later siblings end up nested wrongly.
    /// </summary>
    private void BuildPage(RenderTreeBuilder page)
    {
        page.OpenElement(8, "div");
        page.AddAttribute(9, "class", "os-page test-feedback-page");
        page.AddAttribute(10, "data-testid", "developer-test-feedback");
        page.AddAttribute(11, Scope);

        page.OpenElement(12, "header");
        page.AddAttribute(13, "class", "os-page__header");
        page.AddAttribute(14, Scope);
        page.OpenElement(15, "button");
        page.AddAttribute(16, "class", "os-page__back-btn");
        page.AddAttribute(17, "type", "button");
        // The handler is created with this component as receiver, so the click is dispatched
        // through the component and simply navigates back to "/developer".
        page.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/developer")));
        page.AddAttribute(19, "aria-label", "Back to Developer");
        page.AddAttribute(20, Scope);
        // Raw markup is inserted unencoded, which is why the scope token is spelled out inside the
        // SVG string instead of being added through Scope.
        page.AddMarkupContent(21, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-fzmszw7l80><path d=\"M19 12H5M12 5l-7 7 7 7\" b-fzmszw7l80></path></svg>");
        page.CloseElement();
        page.AddMarkupContent(22, "\r\n            ");
        page.AddMarkupContent(23, "<div class=\"os-page__header-text\" b-fzmszw7l80><h1 class=\"os-page__title\" b-fzmszw7l80>Tester feedback</h1>\r\n                <p class=\"os-page__subtitle\" b-fzmszw7l80>\r\n                    Every <code b-fzmszw7l80>/profile/tester</code> submission grouped by app\r\n                    version, then by challenge. Machine-data envelope\r\n                    (browser / OS / device / IP) collapses under each row so a\r\n                    fast scroll surfaces feedback content first; expand the\r\n                    row to read the full debug envelope.\r\n                </p></div>");
        page.CloseElement();
        page.AddMarkupContent(24, "\r\n\r\n        ");

        page.OpenElement(25, "div");
        page.AddAttribute(26, "class", "os-page__content");
        page.AddAttribute(27, Scope);

        // Three exclusive states: still loading, loaded with zero versions (which also covers zero
        // rows, since an empty fetch yields no groups), or the listing.
        if (_loading)
        {
            page.AddMarkupContent(28, "<p b-fzmszw7l80>Loading feedback…</p>");
        }
        else if (_byVersion.Count == 0)
        {
            page.AddMarkupContent(29, "<p b-fzmszw7l80>No tester submissions yet.</p>");
        }
        else
        {
            // Produces a sentence such as "3 submissions across 1 version." by pairing each number
            // with Plural of that same number.
            page.OpenElement(30, "p");
            page.AddAttribute(31, "class", "test-feedback-page__count");
            page.AddAttribute(32, Scope);
            page.OpenElement(33, "strong");
            page.AddAttribute(34, Scope);
            page.AddContent(35, _total);
            page.CloseElement();
            page.AddContent(36, " submission");
            page.AddContent(37, Plural(_total));
            page.AddMarkupContent(38, "\r\n                    across ");
            page.OpenElement(39, "strong");
            page.AddAttribute(40, Scope);
            page.AddContent(41, _byVersion.Count);
            page.CloseElement();
            page.AddContent(42, " version");
            page.AddContent(43, Plural(_byVersion.Count));
            page.AddMarkupContent(44, ".\r\n                ");
            page.CloseElement();

            // One section per version, in the order held by _byVersion.
            foreach (var versionGroup in _byVersion)
            {
                page.OpenElement(45, "section");
                page.AddAttribute(46, "class", "os-page__section test-feedback-page__version");
                page.AddAttribute(47, Scope);
                page.OpenElement(48, "h2");
                page.AddAttribute(49, "class", "test-feedback-page__version-title");
                page.AddAttribute(50, Scope);
                // The version key is joined into a raw markup string, which is not encoded
                // automatically, so it is HTML-encoded first; text passed through AddContent
                // elsewhere is encoded by the renderer.
                page.AddMarkupContent(51, "<span class=\"test-feedback-page__version-tag\" b-fzmszw7l80>v" + WebUtility.HtmlEncode(versionGroup.Key) + "</span>\r\n                            ");
                page.OpenElement(52, "span");
                page.AddAttribute(53, "class", "test-feedback-page__version-count");
                page.AddAttribute(54, Scope);
                page.AddContent(55, versionGroup.Value.Count);
                page.AddContent(56, " submission");
                page.AddContent(57, Plural(versionGroup.Value.Count));
                page.CloseElement();
                page.CloseElement();

                // Groups on the full code, title and category tuple, so two rows with the same
                // code but a different title or category form separate groups; groups are sorted
                // by category, then title, with the default string comparer.
                var challengeGroups = versionGroup.Value
                    .GroupBy(a => (Code: a.ChallengeCode, Title: a.ChallengeTitle, Category: a.ChallengeCategory))
                    .OrderBy(g => g.Key.Category)
                    .ThenBy(g => g.Key.Title);

                foreach (var challengeGroup in challengeGroups)
                {
                    // Counted once here because the group is enumerated again below for the header
                    // and the attempt rows.
                    var challengeCount = challengeGroup.Count();

                    page.OpenElement(58, "div");
                    page.AddAttribute(59, "class", "test-feedback-page__challenge");
                    page.AddAttribute(60, Scope);
                    page.OpenElement(61, "header");
                    page.AddAttribute(62, "class", "test-feedback-page__challenge-head");
                    page.AddAttribute(63, Scope);
                    page.OpenElement(64, "span");
                    page.AddAttribute(65, "class", "test-feedback-page__category-pill");
                    page.AddAttribute(66, Scope);
                    page.AddContent(67, challengeGroup.Key.Category);
                    page.CloseElement();
                    page.AddMarkupContent(68, "\r\n                                    ");
                    page.OpenElement(69, "h3");
                    page.AddAttribute(70, "class", "test-feedback-page__challenge-title");
                    page.AddAttribute(71, Scope);
                    page.AddContent(72, challengeGroup.Key.Title);
                    page.CloseElement();
                    page.AddMarkupContent(73, "\r\n                                    ");
                    page.OpenElement(74, "code");
                    page.AddAttribute(75, "class", "test-feedback-page__challenge-code");
                    page.AddAttribute(76, Scope);
                    page.AddContent(77, challengeGroup.Key.Code);
                    page.CloseElement();
                    page.AddMarkupContent(78, "\r\n                                    ");
                    page.OpenElement(79, "span");
                    page.AddAttribute(80, "class", "test-feedback-page__challenge-count");
                    page.AddAttribute(81, Scope);
                    page.AddContent(82, challengeCount);
                    page.AddContent(83, " submission");
                    page.AddContent(84, Plural(challengeCount));
                    page.CloseElement();
                    page.CloseElement();

                    // Submissions within a challenge appear newest first by UpdatedAt.
                    foreach (var attempt in challengeGroup.OrderByDescending(a => a.UpdatedAt))
                    {
                        // A details element with no open attribute starts collapsed, so only the
                        // summary row shows until the reader expands it.
                        page.OpenElement(85, "details");
                        page.AddAttribute(86, "class", "test-feedback-page__attempt");
                        page.AddAttribute(87, Scope);

                        page.OpenElement(88, "summary");
                        page.AddAttribute(89, "class", "test-feedback-page__attempt-summary");
                        page.AddAttribute(90, Scope);
                        page.OpenElement(91, "span");
                        page.AddAttribute(92, "class", "test-feedback-page__attempt-name");
                        page.AddAttribute(93, Scope);
                        // Falls back to UserId when Name is null, empty or whitespace, so every
                        // row shows some identity.
                        page.AddContent(94, string.IsNullOrWhiteSpace(attempt.Name) ? attempt.UserId : attempt.Name);
                        page.CloseElement();
                        // The email link is skipped entirely for a blank address rather than
                        // rendering an empty mailto.
                        if (!string.IsNullOrWhiteSpace(attempt.Email))
                        {
                            page.OpenElement(95, "a");
                            page.AddAttribute(96, "class", "test-feedback-page__attempt-email");
                            page.AddAttribute(97, "href", "mailto:" + attempt.Email);
                            page.AddAttribute(98, Scope);
                            page.AddContent(99, attempt.Email);
                            page.CloseElement();
                        }
                        page.OpenElement(100, "span");
                        page.AddAttribute(101, "class", "test-feedback-page__attempt-platforms");
                        page.AddAttribute(102, Scope);
                        // Null becomes an empty string, and empty or blank pieces are dropped
                        // after trimming, so "web, ios,," yields two pills, "web" and "ios", and
                        // null yields none while the wrapper span still renders.
                        var platforms = (attempt.Platforms ?? string.Empty)
                            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                        foreach (var platform in platforms)
                        {
                            page.OpenElement(103, "span");
                            page.AddAttribute(104, "class", "test-feedback-page__platform-pill");
                            page.AddAttribute(105, Scope);
                            page.AddContent(106, platform);
                            page.CloseElement();
                        }
                        page.CloseElement();
                        page.AddMarkupContent(107, "\r\n                                            ");
                        page.OpenElement(108, "time");
                        page.AddAttribute(109, "class", "test-feedback-page__attempt-time");
                        // The datetime attribute gets the round-trip "o" form, while the visible
                        // text is a minute-precision string with a literal "UTC" label appended;
                        // no time-zone conversion happens here.
                        page.AddAttribute(110, "datetime", attempt.UpdatedAt.ToString("o"));
                        page.AddAttribute(111, Scope);
                        page.AddContent(112, attempt.UpdatedAt.ToString("yyyy-MM-dd HH:mm 'UTC'"));
                        page.CloseElement();
                        page.CloseElement();
                        page.AddMarkupContent(113, "\r\n\r\n                                        ");

                        page.OpenElement(114, "div");
                        page.AddAttribute(115, "class", "test-feedback-page__attempt-body");
                        page.AddAttribute(116, Scope);
                        // Blank feedback is treated as a plain pass and shows the fixed note
                        // instead; non-blank text goes in a pre element so the tester's line
                        // breaks and spacing are kept.
                        if (!string.IsNullOrWhiteSpace(attempt.FeedbackText))
                        {
                            page.OpenElement(117, "div");
                            page.AddAttribute(118, "class", "test-feedback-page__feedback");
                            page.AddAttribute(119, Scope);
                            page.AddMarkupContent(120, "<h4 b-fzmszw7l80>Feedback</h4>\r\n                                                    ");
                            page.OpenElement(121, "pre");
                            page.AddAttribute(122, "class", "test-feedback-page__feedback-text");
                            page.AddAttribute(123, Scope);
                            page.AddContent(124, attempt.FeedbackText);
                            page.CloseElement();
                            page.CloseElement();
                        }
                        else
                        {
                            page.AddMarkupContent(125, "<p class=\"test-feedback-page__no-feedback\" b-fzmszw7l80><em b-fzmszw7l80>(No written feedback — tester confirmed the challenge passed.)</em></p>");
                        }

                        // Definition list of machine fields, each rendered as a dt/dd pair; the
                        // first five use the Missing dash for null values.
                        page.OpenElement(126, "dl");
                        page.AddAttribute(127, "class", "test-feedback-page__machine");
                        page.AddAttribute(128, Scope);
                        page.AddMarkupContent(129, "<dt b-fzmszw7l80>Source platform</dt>");
                        page.OpenElement(130, "dd");
                        page.AddAttribute(131, Scope);
                        page.AddContent(132, attempt.SourcePlatform ?? Missing);
                        page.CloseElement();
                        page.AddMarkupContent(133, "\r\n                                                ");
                        page.AddMarkupContent(134, "<dt b-fzmszw7l80>Operating system</dt>");
                        page.OpenElement(135, "dd");
                        page.AddAttribute(136, Scope);
                        page.AddContent(137, attempt.OperatingSystem ?? Missing);
                        page.CloseElement();
                        page.AddMarkupContent(138, "\r\n                                                ");
                        page.AddMarkupContent(139, "<dt b-fzmszw7l80>App version</dt>");
                        page.OpenElement(140, "dd");
                        page.AddAttribute(141, Scope);
                        page.AddContent(142, attempt.AppVersionDetail ?? Missing);
                        page.CloseElement();
                        page.AddMarkupContent(143, "\r\n                                                ");
                        page.AddMarkupContent(144, "<dt b-fzmszw7l80>Runtime</dt>");
                        page.OpenElement(145, "dd");
                        page.AddAttribute(146, Scope);
                        page.AddContent(147, attempt.RuntimeVersion ?? Missing);
                        page.CloseElement();
                        page.AddMarkupContent(148, "\r\n                                                ");
                        page.AddMarkupContent(149, "<dt b-fzmszw7l80>IP</dt>");
                        page.OpenElement(150, "dd");
                        page.AddAttribute(151, Scope);
                        page.AddContent(152, attempt.Ip ?? Missing);
                        page.CloseElement();
                        page.AddMarkupContent(153, "\r\n                                                ");
                        // The subject row always renders and shows UserId as-is, with no blank
                        // check, unlike the optional rows around it.
                        page.AddMarkupContent(154, "<dt b-fzmszw7l80>Auth0 sub</dt>");
                        page.OpenElement(155, "dd");
                        page.AddAttribute(156, Scope);
                        page.OpenElement(157, "code");
                        page.AddAttribute(158, Scope);
                        page.AddContent(159, attempt.UserId);
                        page.CloseElement();
                        page.CloseElement();
                        // The user-agent pair is added only when there is non-blank text, so the
                        // list can end after the subject row.
                        if (!string.IsNullOrWhiteSpace(attempt.UserAgent))
                        {
                            page.AddMarkupContent(160, "<dt b-fzmszw7l80>User agent</dt>");
                            page.OpenElement(161, "dd");
                            page.AddAttribute(162, Scope);
                            page.OpenElement(163, "code");
                            page.AddAttribute(164, "class", "test-feedback-page__ua");
                            page.AddAttribute(165, Scope);
                            page.AddContent(166, attempt.UserAgent);
                            page.CloseElement();
                            page.CloseElement();
                        }
                        page.CloseElement();

                        // ExtraJson is shown verbatim as text in its own nested, collapsed
                        // details; it is not parsed or reformatted here.
                        if (!string.IsNullOrWhiteSpace(attempt.ExtraJson))
                        {
                            page.OpenElement(167, "details");
                            page.AddAttribute(168, "class", "test-feedback-page__extra");
                            page.AddAttribute(169, Scope);
                            page.AddMarkupContent(170, "<summary b-fzmszw7l80>Extra debug envelope</summary>\r\n                                                    ");
                            page.OpenElement(171, "pre");
                            page.AddAttribute(172, "class", "test-feedback-page__extra-json");
                            page.AddAttribute(173, Scope);
                            page.AddContent(174, attempt.ExtraJson);
                            page.CloseElement();
                            page.CloseElement();
                        }
                        // These two closes end the attempt body div and then the attempt's details
                        // element, in that order.
                        page.CloseElement();
                        page.CloseElement();
                    }
                    // Closes the challenge wrapper div opened at the top of this challenge
                    // iteration.
                    page.CloseElement();
                }
                // Closes the version section opened at the top of this version iteration.
                page.CloseElement();
            }
        }
        // The final two closes end the content div and then the outer page div, balancing the
        // first two opens in BuildPage.
        page.CloseElement();
        page.CloseElement();
    }
}
