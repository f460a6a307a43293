/*
 * Renders writer, voice, speaker, earnings, account and moderation screens through the router. It
 * uses AppPageHost with credits and voice sharing enabled and checks both what is rendered and
 * which requests appear in `_seen`. Entries in `_seen` read like "PUT /api/stories/drafts/5", with
 * method and path. Several tests render a page before `SignInAsync` and then check that the
 * already rendered page reacts to the sign-in without being rendered again. `Unreachable` makes
 * every PUT fail in transport, for the test that leaves the editor with unsaved edits.
 */
using Bunit;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AppShared;

/// <summary>
/// Writer, voice and speaker screens rendered through the router with GarreLor.App.Shared's own services,
/// the app's dev-mock sign-in and the GarreLor API client against a local JSON handler.
/// </summary>
public sealed class WriterVoiceAndSpeakerPagesTests : IAsyncLifetime
{
    /// <summary>
    /// Every test in this class runs with credits and voice sharing turned on.
    /// </summary>
    private readonly AppPageHost _app = new(new StaticFeatureFlags(creditsEnabled: true, voiceSharingEnabled: true));

    public Task InitializeAsync() => Task.CompletedTask;

    public Task DisposeAsync() => _app.DisposeAsync().AsTask();

    [Fact]
    public async Task Voices_marketplace_lists_the_shared_voices_for_a_writer()
    {
        // Listing 4 has a demo and listing 5 does not, so exactly one demo element with id 4 is
        // expected.
        _app._answers["/api/shared-voices/marketplace"] = """
            [{"listingId":4,"displayName":"Warm Alto","language":"en","hasDemo":true,"creditsPerUse":3},
             {"listingId":5,"displayName":"Deep Bass","language":"de","hasDemo":false,"creditsPerUse":5}]
            """;
        // Signs in after seeding but before rendering, so the page opens signed in.
        await _app.SignInAsync();

        var cut = _app.RenderAt("/voices/marketplace");

        cut.WaitForAssertion(() =>
        {
            Assert.Equal(new[] { "Warm Alto", "Deep Bass" }, cut.FindAll(".vm-page__card-name").Select(h => h.TextContent));
            Assert.Single(cut.FindAll("[data-testid=marketplace-demo-4]"));
        });
    }

    [Fact]
    public async Task Voices_marketplace_opened_before_the_sign_in_lists_the_shared_voices_after_it()
    {
        // A single listing without a demo.
        _app._answers["/api/shared-voices/marketplace"] = """[{"listingId":4,"displayName":"Warm Alto","language":"en","hasDemo":false,"creditsPerUse":3}]""";
        // Rendered while signed out, the marketplace shows its not-available state first.
        var cut = _app.RenderAt("/voices/marketplace");
        cut.WaitForElement("[data-testid=voice-marketplace-not-available]");

        // The sign-in happens after the page is on screen, and the same rendered page must then
        // list the voice.
        await _app.SignInAsync();

        cut.WaitForAssertion(() => Assert.Equal("Warm Alto", cut.Find(".vm-page__card-name").TextContent));
    }

    [Fact]
    public async Task Speaker_screens_show_the_gate_to_a_user_without_the_speaker_role()
    {
        // The user signed in here has no speaker role.
        await _app.SignInAsync();

        var cut = _app.RenderAt("/speaker");

        // The gate is shown instead of any speaker content.
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("[data-testid=speaker-gate-denied]")));
        // The gate must stop the speaker screens before they call any /api/speaker path, whatever
        // its case.
        Assert.DoesNotContain(_app._seen, p => p.Contains("/api/speaker", StringComparison.OrdinalIgnoreCase));
    }

    [Theory]
    [InlineData("/stories/the-lantern/diff", "from=3&to=7")]
    [InlineData("/stories/the-lantern/diff?from=1&to=9", "from=1&to=7")]
    public void Diff_compares_the_newest_pair_unless_the_query_names_existing_versions(string path, string expected)
    {
        // Three versions: 1, 3 and 7, with 7 the latest.
        _app._answers["/api/stories/by-slug/the-lantern/versions"] = """
            [{"id":1,"slug":"the-lantern","title":"The Lantern","version":1,"isLatestVersion":false},
             {"id":2,"slug":"the-lantern","title":"The Lantern","version":3,"isLatestVersion":false},
             {"id":3,"slug":"the-lantern","title":"The Lantern","version":7,"isLatestVersion":true}]
            """;

        // Case one has no query, so the newest pair 3 and 7 is compared. Case two asks for
        // from=1&to=9. Version 1 exists and is kept, but 9 does not exist and is replaced by the
        // latest, 7, which gives from=1&to=7.
        var cut = _app.RenderAt(path);

        // Only the diff request's query is checked, through the request log.
        cut.WaitForAssertion(() => Assert.Contains(_app._seen, p => p.EndsWith("/api/stories/by-slug/the-lantern/diff?" + expected)));
    }

    [Theory]
    [InlineData("", false)]
    [InlineData("A walk in the rain.", true)]
    public async Task Publish_details_step_gates_on_required_fields_before_saving_and_moving_to_the_cover(string description, bool passes)
    {
        // Categories are answered so the details form can show its category choices.
        _app._answers["/api/categories"] = """[{"id":2,"name":"Fantasy","slug":"fantasy","description":null,"storyCount":1}]""";
        // __DESC__ is replaced by the JSON-serialized description. An empty string becomes "" and
        // text is quoted, so the payload stays valid JSON in both cases.
        _app._answers["/api/stories/drafts/5"] = """
            {"id":5,"title":"The Lantern","slug":"the-lantern","authorName":"Mara Quill","authorId":3,"coverUrl":"","description":__DESC__,
             "category":"Fantasy","categoryId":2,"rating":0,"reviewCount":0,"chapterCount":1,"publishedDate":"2026-01-02T00:00:00Z","isComplete":false,
             "language":"en","isAiGenerated":false,"minAge":12,"version":1,
             "chapters":[{"id":11,"storyId":5,"title":"Embers","content":"Rain.","orderIndex":1,"wordCount":1}]}
            """.Replace("__DESC__", System.Text.Json.JsonSerializer.Serialize(description));
        await _app.SignInAsync();

        var cut = _app.RenderAt("/write/5/publish");
        // Waits for the continue button to render before clicking it.
        cut.WaitForElement("[data-testid=publish-continue-cover]").Click();

        var nav = _app._ctx.Services.GetRequiredService<NavigationManager>();
        if (passes)
        {
            // A valid form moves on to the cover step.
            cut.WaitForAssertion(() => Assert.EndsWith("/write/5/publish/cover", nav.Uri));
            // The draft is saved with a PUT before the step changes.
            Assert.Contains("PUT /api/stories/drafts/5", _app._seen);
        }
        else
        {
            // An empty description shows the validation message, the page stays on the details
            // step, and no PUT is sent.
            cut.WaitForAssertion(() => Assert.Contains("Please add a description.", cut.Markup));
            Assert.EndsWith("/write/5/publish", nav.Uri);
            Assert.DoesNotContain("PUT /api/stories/drafts/5", _app._seen);
        }
    }

    [Fact]
    public async Task Write_save_now_puts_the_open_chapter_to_its_draft()
    {
        _app._answers["/api/categories"] = """[{"id":2,"name":"Fantasy","slug":"fantasy","description":null,"storyCount":1}]""";
        _app._answers["/api/stories/drafts/5"] = """
            {"id":5,"title":"The Lantern","slug":"the-lantern","authorName":"Mara Quill","authorId":3,"coverUrl":"","description":"d",
             "category":"Fantasy","categoryId":2,"rating":0,"reviewCount":0,"chapterCount":1,"publishedDate":"2026-01-02T00:00:00Z","isComplete":false,
             "language":"en","isAiGenerated":false,"minAge":12,"version":1,
             "chapters":[{"id":11,"storyId":5,"title":"Embers","content":"Rain fell.","orderIndex":1,"wordCount":2}]}
            """;
        // The chapter PUT is answered with an empty object so the save succeeds.
        _app._answers["/api/stories/drafts/5/chapters/11"] = "{}";
        await _app.SignInAsync();

        var cut = _app.RenderAt("/write/5");
        // Save now is clicked once the editor has rendered.
        cut.WaitForElement("[data-testid=write-save-now]").Click();

        // The save targets the open chapter, id 11, under draft 5.
        cut.WaitForAssertion(() => Assert.Contains("PUT /api/stories/drafts/5/chapters/11", _app._seen));
    }

    [Fact]
    public async Task Write_left_with_unsaved_edits_while_the_api_is_unreachable_keeps_the_app_running()
    {
        _app._answers["/api/categories"] = """[{"id":2,"name":"Fantasy","slug":"fantasy","description":null,"storyCount":1}]""";
        _app._answers["/api/stories/drafts/5"] = """
            {"id":5,"title":"The Lantern","slug":"the-lantern","authorName":"Mara Quill","authorId":3,"coverUrl":"","description":"d",
             "category":"Fantasy","categoryId":2,"chapterCount":1,"publishedDate":"2026-01-02T00:00:00Z","isComplete":false,
             "language":"en","isAiGenerated":false,"minAge":12,"version":1,
             "chapters":[{"id":11,"storyId":5,"title":"Embers","content":"Rain fell.","orderIndex":1,"wordCount":2}]}
            """;
        // Registered before any render, so the page's API client goes through Unreachable. Every
        // PUT then throws, and other methods are passed on to the inner handler.
        _app._ctx.Services.AddHttpClient<IGarreLorApiClient, GarreLorApiClient>().AddHttpMessageHandler(() => new Unreachable());
        await _app.SignInAsync();

        var cut = _app.RenderAt("/write/5");
        // Changing the chapter title leaves the editor with unsaved edits.
        cut.WaitForElement("[data-testid=write-chapter-title]").Input("Embers at dawn");
        // Leaving the editor while a PUT can only fail must not stop the app. Reaching the
        // my-stories page shows that navigation still completed.
        _app._ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/my-stories");

        cut.WaitForElement("[data-testid=my-stories-page]");
    }

    [Fact]
    public async Task Earnings_statement_pdf_is_fetched_through_the_api_client_and_handed_to_the_browser()
    {
        // Previous UTC month formatted as yyyy-MM. It names both the JSON and PDF statement paths
        // and the expected file name.
        var month = $"{DateTime.UtcNow.AddMonths(-1):yyyy-MM}";
        // The author lookup returns id 9, and every revenue-share path below is keyed by that id.
        _app._answers["/api/authors/by-userid/auth0%7C000000000000000000000000"] = """{"id":9,"name":"Jordan Sample"}""";
        _app._answers["/api/revenueshare/authors/9/balance"] = """{"authorId":9,"totalBalanceCents":1200}""";
        _app._answers["/api/revenueshare/authors/9/stories/earnings"] = "[]";
        // In the $$ raw string, double braces interpolate. The year is the first four characters
        // of month, and the month number is parsed from characters 5 onward, so "03" becomes 3.
        _app._answers[$"/api/revenueshare/authors/9/statements/{month}.json"] =
            $$"""{"authorId":9,"year":{{month[..4]}},"month":{{int.Parse(month[5..])}},"lines":[]}""";
        // The PDF answer body is the text "%PDF-1.4". The bytes handed to the browser must equal
        // its UTF-8 encoding.
        _app._answers[$"/api/revenueshare/authors/9/statements/{month}.pdf"] = "%PDF-1.4";
        // Stubs the browser download call so it returns true and records its arguments.
        var save = _app._ctx.JSInterop.Setup<bool>("garrelorDownload.fromBytes", _ => true);
        save.SetResult(true);
        await _app.SignInAsync();

        var cut = _app.RenderAt("/profile/earnings");
        cut.WaitForElement("[data-testid=earnings-statement-download]").Click();

        // Exactly one download call is expected, with the file name, the application/pdf type and
        // the fetched bytes, in that order.
        cut.WaitForAssertion(() => Assert.Equal(new object?[] { $"{month}.pdf", "application/pdf", "%PDF-1.4"u8.ToArray() },
            Assert.Single(save.Invocations).Arguments));
        // The PDF is fetched by a GET through the API client before being handed to the browser.
        Assert.Contains($"GET /api/revenueshare/authors/9/statements/{month}.pdf", _app._seen);
        // A successful download shows no alert.
        Assert.Empty(cut.FindAll("[role=alert]"));
    }

    [Fact]
    public async Task Earnings_pulled_to_refresh_after_a_failed_load_drops_the_error_strip()
    {
        // The balance path is left unanswered, so its 404 makes the first load fail and show the
        // error strip.
        _app._answers["/api/authors/by-userid/auth0%7C000000000000000000000000"] = """{"id":9,"name":"Jordan Sample"}""";
        _app._answers["/api/revenueshare/authors/9/stories/earnings"] = "[]";
        await _app.SignInAsync();
        var cut = _app.RenderAt("/profile/earnings");
        cut.WaitForElement(".earnings__error-strip");

        // The balance is answered only now, so the refresh is the load that succeeds.
        _app._answers["/api/revenueshare/authors/9/balance"] = """{"authorId":9,"totalBalanceCents":1200}""";
        // Runs the pull-to-refresh handler on the renderer's dispatcher, as a real pull would.
        await cut.InvokeAsync(() => cut.FindComponent<PullToRefresh>().Instance.OnPullToRefreshAsync());

        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".earnings__error-strip")));
        // Two balance GETs: the failed first load and the refresh.
        Assert.Equal(2, _app._seen.Count(p => p == "GET /api/revenueshare/authors/9/balance"));
    }

    [Fact]
    public async Task Favorites_opened_signed_out_lists_the_favorites_after_signing_in()
    {
        _app._answers["/api/favorites"] = """
            [{"id":7,"title":"The Lantern","slug":"the-lantern","authorName":"Mara Quill","authorId":3,"coverUrl":"","description":"d",
              "category":"Fantasy","chapterCount":2,"publishedDate":"2026-01-02T00:00:00Z","isComplete":true,"language":"en"}]
            """;
        // Rendered signed out, the favorites page itself still appears.
        var cut = _app.RenderAt("/profile/favorites");
        cut.WaitForElement("[data-testid=favorites-page]");

        // After the sign-in, the same rendered page loads and lists the favorites.
        await _app.SignInAsync();

        cut.WaitForAssertion(() => Assert.Contains("The Lantern", cut.Find("[data-testid=favorites-grid]").TextContent));
    }

    [Theory]
    [InlineData("", true)]
    [InlineData("A new bio.", false)]
    public async Task My_account_save_puts_a_cleared_bio_and_shows_a_refused_bio_as_an_error(string bio, bool accepted)
    {
        // Author 9 has an old bio, and the names and completion endpoints are answered so that
        // only the bio save decides the outcome.
        _app._answers["/api/authors/by-userid/auth0%7C000000000000000000000000"] = """{"id":9,"name":"Jordan Sample","bio":"Old bio.","slug":"jordan"}""";
        _app._answers["/api/profile/completion-status"] = """{"isComplete":true,"missingFields":[],"firstName":"Jordan","lastName":"Sample"}""";
        _app._answers["/api/profile/names"] = "{}";
        // Only the accepted case answers the bio PUT. The other case gets a 404, which the page
        // must show as a field error.
        if (accepted) _app._answers["/api/authors/9/bio"] = "{}";
        await _app.SignInAsync();

        var cut = _app.RenderAt("/profile/account");
        // The bio field is changed through its change event, and the form is then submitted.
        cut.WaitForElement("#account-bio-v2").Change(bio);
        cut.Find("form").Submit();

        // Exactly one success marker or one field error, depending on the case.
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(accepted ? "[data-testid=account-save-success]" : ".my-account-page__field-error")));
        // The PUT is sent in both cases, including the one that clears the bio to an empty string.
        Assert.Contains("PUT /api/authors/9/bio", _app._seen);
        // The outcome that was not expected must not appear alongside the one that was.
        Assert.Empty(cut.FindAll(accepted ? ".my-account-page__field-error" : "[data-testid=account-save-success]"));
    }

    /// <summary>The API cannot be reached for a write: every PUT fails in transport.</summary>
    private sealed class Unreachable : DelegatingHandler
    {
        /// <summary>
        /// A PUT throws HttpRequestException. Any other method is passed to the inner handler.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            request.Method == HttpMethod.Put ? throw new HttpRequestException("unreachable") : base.SendAsync(request, ct);
    }

    [Fact]
    public async Task My_stories_shows_the_drafts_list_after_switching_to_it_inside_the_app()
    {
        _app._answers["/api/stories/my-stories"] = """
            [{"id":7,"title":"The Lantern","slug":"the-lantern","authorName":"Mara Quill","authorId":3,"coverUrl":"","description":"d",
              "category":"Fantasy","chapterCount":2,"publishedDate":"2026-01-02T00:00:00Z","isComplete":true,"language":"en"}]
            """;
        // The drafts list has its own path, separate from published stories.
        _app._answers["/api/stories/drafts"] = """[{"id":5,"title":"Unfinished Draft","updatedAt":"2026-01-01T00:00:00Z","chapterCount":1}]""";
        await _app.SignInAsync();

        var cut = _app.RenderAt("/my-stories");
        cut.WaitForAssertion(() => Assert.Contains("The Lantern", cut.Markup));
        // Switches to the drafts route within the already rendered app, without a new render.
        _app._ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/my-stories/drafts");

        cut.WaitForAssertion(() => Assert.Contains("Unfinished Draft", cut.Markup));
    }

    [Fact]
    public async Task Moderation_tickets_list_loads_and_shows_its_rows()
    {
        // A paged ticket result with items, total, skip and take. The list shows each row's
        // reference.
        _app._answers["/api/moderation/tickets"] = """
            {"items":[{"id":9,"reference":"T-0009","authorId":null,"authorDisplayName":null,"guestEmail":"a@b.example","guestName":"Ann",
              "topic":"billing","subject":"Charged twice","status":"Open","priority":"High","lastActivityAt":"2026-12-01T00:00:00Z"}],
             "total":1,"skip":0,"take":50}
            """;
        await _app.SignInAsync();

        var cut = _app.RenderAt("/moderation/tickets");

        cut.WaitForAssertion(() => Assert.Contains("T-0009", cut.Markup));
    }
}
