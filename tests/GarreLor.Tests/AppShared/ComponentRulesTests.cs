/*
 * Renders shared components with bUnit and checks the rules each one keeps under typing, keys,
 * paste, late parameters and sign-in changes, while the pure helpers CategoryOrderer and
 * PageStylesheetSets are called directly without rendering. The constructor builds the services
 * every test uses, and both named API clients answer through NotFoundApi, so components see failed
 * loads instead of data. xUnit makes a new instance per test, so each test gets a fresh
 * BunitContext, and DisposeAsync releases it afterwards.
 */
using System.Net;
using Bunit;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AppShared;

/// <summary>Rules held by the shared components: category order, dedication placement,
/// page stylesheet links and the policy gate.</summary>
public sealed class ComponentRulesTests : IAsyncLifetime
{
    private readonly BunitContext _ctx = new();

    public ComponentRulesTests()
    {
        // Loose mode makes JS calls that no test sets up return default results instead of
        // throwing, so rendering continues past them.
        _ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var s = _ctx.Services;
        s.AddLogging();
        s.AddLocalization();
        // The base address is only a placeholder: NotFoundApi answers every request with 404
        // before any socket is opened.
        s.AddHttpClient<IGarreLorApiClient, GarreLorApiClient>(c => c.BaseAddress = new Uri("http://127.0.0.1:5999/"))
            .ConfigurePrimaryHttpMessageHandler(() => new NotFoundApi());
        s.AddHttpClient(AdsRuntimeConfigState.HttpClientName, c => c.BaseAddress = new Uri("http://127.0.0.1:5999/"))
            .ConfigurePrimaryHttpMessageHandler(() => new NotFoundApi());
        s.AddSingleton(TimeProvider.System);
        // The empty configuration goes both into the container and into the ads registration, so
        // every setting they read stays at its default.
        var config = new ConfigurationBuilder().Build();
        s.AddSingleton<IConfiguration>(config);
        s.AddGarreLorMobileAds(config);
        s.AddSingleton<IAuthState, AuthStateService>();
        s.AddScoped<IReaderSettingsService, ReaderSettingsService>();
        s.AddReaderOrnamentServices();
    }

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await _ctx.DisposeAsync();

    /// <summary>
    /// Passes the lowercased name as the third field and the optional German name, which the
    /// ordering uses for a German language.
    /// </summary>
    private static CategoryDto Cat(int id, string name, string? nameDe = null) =>
        new(id, name, name.ToLowerInvariant(), null, 1, NameDe: nameDe);

    /// <summary>
    /// Worked: the English names sort Adventure(2), Comedy(4), Mystery(1), Romance(3); in de-AT the
    /// German names sort Ärger(4), Liebe(3), Reise(2), Zauber(1), so Ä sorts with A and not after
    /// Z; with preferred {3,99,1}, ids 3 then 1 lead, 99 matches nothing, and 2 and 4 follow by
    /// English name.
    /// </summary>
    [Theory]
    // Preferred ids first in the user's order (unknown id 99 dropped), the rest by translated name.
    [InlineData("en", new[] { 3, 99, 1 }, new[] { 3, 1, 2, 4 })]
    [InlineData("en", new int[0], new[] { 2, 4, 1, 3 })]
    [InlineData("de-AT", new int[0], new[] { 4, 3, 2, 1 })]
    public void Categories_order_preferred_first_then_by_translated_name(string language, int[] top, int[] expected)
    {
        var categories = new[]
        {
            Cat(1, "Mystery", "Zauber"),
            Cat(2, "Adventure", "Reise"),
            Cat(3, "Romance", "Liebe"),
            Cat(4, "Comedy", "Ärger"),
        };

        var ordered = CategoryOrderer.Order(categories, top, language);

        Assert.Equal(expected, ordered.Select(c => c.Id));
    }

    /// <summary>
    /// Footer mode puts the text in the footer ornament and shows no leaf; Page mode shows a leaf
    /// and no footer ornament; Page mode with no text shows no leaf at all.
    /// </summary>
    [Theory]
    [InlineData(DedicationRenderMode.Footer, "For Ana", ".story-reader__ornament-dedication-text", "[data-testid=dedication-leaf]")]
    [InlineData(DedicationRenderMode.Page, "For Ana", "[data-testid=dedication-leaf]", ".story-reader__ornament-dedication")]
    [InlineData(DedicationRenderMode.Page, null, null, "[data-testid=dedication-leaf]")]
    public void Dedication_renders_where_its_mode_says(DedicationRenderMode mode, string? text, string? shown, string hidden)
    {
        // Ads are off and only the dedication text and mode vary; the other ornamentation fields
        // are blank or null!, and text! lets the third case pass a null dedication through.
        var cut = _ctx.Render<StoryReader>(p => p
            .Add(r => r.AdsEnabled, false)
            .Add(r => r.Chapters, new[] { new ReaderChapter(1, "One", "Once upon a time.") })
            .Add(r => r.Ornamentation, new ReaderOrnamentation("", "", "", null!, text!, DedicationMode: mode)));

        // Retries until the async render settles; when shown is null, only the absence of the
        // hidden selector is checked.
        cut.WaitForAssertion(() =>
        {
            if (shown is not null) Assert.Contains("For Ana", cut.Find(shown).TextContent);
            Assert.Empty(cut.FindAll(hidden));
        });
    }

    [Fact]
    public void Reader_registers_text_selection_once_chapters_arrive_after_its_first_render()
    {
        // The module path must match the one the reader imports, or its register call would not be
        // recorded on this handle.
        var selection = _ctx.JSInterop.SetupModule("./_content/GarreLor.App.Shared/js/readerSelection.js");
        // The first render has no chapters, so there is no text to register selection on yet.
        var cut = _ctx.Render<StoryReader>(p => p.Add(r => r.AdsEnabled, false));

        cut.Render(p => p.Add(r => r.Chapters, new[] { new ReaderChapter(1, "One", "Once upon a time.") }));

        // Single fails if registration never follows the late chapters and also if it runs more
        // than once.
        cut.WaitForAssertion(() => Assert.Single(selection.Invocations["register"]));
    }

    [Fact]
    public void Tag_field_commits_a_tag_on_comma_and_leaves_the_box_empty()
    {
        IReadOnlyList<string> tags = [];
        var cut = _ctx.Render<TagInputField>(p => p.Add(f => f.TagsChanged, t => tags = t));

        cut.Find("input").Input(new ChangeEventArgs { Value = "fantasy" });
        cut.Find("input").KeyDown(new KeyboardEventArgs { Key = "," });
        // The browser still types the comma into the box, and reports it.
        cut.Find("input").Input(new ChangeEventArgs { Value = "fantasy," });

        // Exactly one tag, without its comma: the echoed "fantasy," after the commit must neither
        // add a second tag nor come back into the box.
        Assert.Equal(["fantasy"], tags);
        Assert.Equal("", cut.Find("input").GetAttribute("value"));
    }

    [Fact]
    public void Otp_input_spreads_a_code_pasted_into_its_first_box_over_the_boxes()
    {
        var value = "";
        var cut = _ctx.Render<OtpInput>(p => p.Add(o => o.ValueChanged, v => value = v));

        // The whole code arrives in the first box as one input event, as a paste does.
        cut.FindAll("input")[0].Input(new ChangeEventArgs { Value = "1234" });

        Assert.Equal("1234", value);
        // Each box holds one digit, in the pasted order, and ValueChanged reports the joined code.
        Assert.Equal(["1", "2", "3", "4"], cut.FindAll("input").Select(i => i.GetAttribute("value")));
    }

    [Fact]
    public async Task Autocomplete_pick_by_Enter_is_not_undone_by_a_search_still_running()
    {
        // running signals that the second search has started; later keeps that search pending
        // until the test resolves it after the pick.
        var running = new TaskCompletionSource();
        var later = new TaskCompletionSource<IReadOnlyList<string>>();
        var picked = "";
        var cut = _ctx.Render<EntityAutocomplete<string>>(p => p
            .Add(a => a.TestId, "ac")
            .Add(a => a.SearchFunc, (q, _) =>
            {
                // Query "ab" answers at once with two options; every other query waits on later.
                if (q == "ab") return Task.FromResult<IReadOnlyList<string>>(["abe", "abby"]);
                running.TrySetResult();
                return later.Task;
            })
            .Add(a => a.OptionTemplate, s => b => b.AddContent(0, s))
            .Add(a => a.OnSelected, s => picked = s));
        cut.Find("input").Input(new ChangeEventArgs { Value = "ab" });
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("[data-testid=ac-option]").Count));
        cut.Find("input").Input(new ChangeEventArgs { Value = "abb" });
        // The timeout turns a search that never starts into a test failure instead of a hang.
        await running.Task.WaitAsync(TimeSpan.FromSeconds(5));

        // Enter picks from the list still shown for "ab" while the "abb" search is pending, so
        // "abe" is chosen.
        await cut.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = "Enter" });
        later.SetResult(["abbot"]);
        // The empty dispatcher call lets the renderer handle the late "abbot" result before the
        // asserts.
        await cut.InvokeAsync(() => { });

        Assert.Equal("abe", picked);
        // The late result must neither replace the pick nor reopen the option list.
        Assert.Empty(cut.FindAll("[data-testid=ac-option]"));
    }

    [Fact]
    public void Page_stylesheets_link_each_sheet_in_order_skipping_blanks_and_encoding_hrefs()
    {
        // The identity resolver returns each key unchanged; the Comments entry ends up as
        // comments.css under the shared package's content path, the blank entry is dropped, and
        // the query href gets a leading slash with & encoded as &amp;.
        var markup = PageStylesheetSets.BuildLinkMarkup(
            [PageStylesheetSets.Comments, " ", "x.css?a=1&b=2"], key => key);

        Assert.Equal(
            "<link rel=\"stylesheet\" href=\"/_content/GarreLor.App.Shared/css/comments.css\" />" +
            "<link rel=\"stylesheet\" href=\"/x.css?a=1&amp;b=2\" />",
            markup);
        // Pins the reader set at four sheets.
        Assert.Equal(4, PageStylesheetSets.Reader.Length);
    }

    [Fact]
    public async Task Auth_gate_shows_content_only_to_a_signed_in_user_the_policy_admits()
    {
        // The container's AuthStateService, so LoginAsync and LogoutAsync here change what both
        // gates see.
        var auth = _ctx.Services.GetRequiredService<IAuthState>();
        RenderFragment secret = b => b.AddMarkupContent(0, "<p id=\"secret\">ok</p>");
        var gate = _ctx.Render<AuthGate>(p => p.Add(g => g.Policy, "User.Manage").Add(g => g.ChildContent, secret));
        // A second gate whose policy name matches no policy must stay closed even after sign-in.
        var unknownPolicy = _ctx.Render<AuthGate>(p => p.Add(g => g.Policy, "No.Such.Policy").Add(g => g.ChildContent, secret));

        // Before sign-in the gate shows its denied marker instead of the content.
        Assert.NotNull(gate.Find("[data-testid=auth-gate-denied]"));

        await auth.LoginAsync();
        gate.WaitForAssertion(() => Assert.NotNull(gate.Find("#secret")));
        Assert.Empty(unknownPolicy.FindAll("#secret"));

        await auth.LogoutAsync();
        // After logout the content disappears from the admitted gate as well.
        gate.WaitForAssertion(() => Assert.Empty(gate.FindAll("#secret")));
    }

    /// <summary>
    /// Answers every request with 404 without touching a network, so any load in these tests fails.
    /// </summary>
    private sealed class NotFoundApi : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
    }
}
