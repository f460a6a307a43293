/*
 * Drives whole management, admin, moderation, insights, speaker and legal pages through
 * AppPageHost's router; the tests put JSON into the _answers map keyed by API path and read _seen,
 * which holds the requests sent as method-plus-path strings. Each test registers the answers its
 * page needs, usually signs in, renders a route and waits for the page's async loads before
 * asserting on markup, navigation or which requests went out. xUnit builds a new instance per
 * test, so each test gets its own host, which DisposeAsync releases.
 */
using System.Globalization;
using Bunit;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AppShared;

/// <summary>
/// Management, admin FAQ, moderation settings, story insights and speaker delivery screens
/// rendered through the router with credits and voice sharing on, GarreLor.App.Shared's own services and a local JSON API.
/// </summary>
public sealed class ManagementAndAdminPagesTests : IAsyncLifetime
{
    private readonly AppPageHost _app = new(new StaticFeatureFlags(creditsEnabled: true, voiceSharingEnabled: true));

    public Task InitializeAsync() => Task.CompletedTask;

    public Task DisposeAsync() => _app.DisposeAsync().AsTask();

    [Fact]
    public async Task Ads_management_loads_the_settings_and_lists_the_adsense_slots()
    {
        // Of the two slots, the first has slot id 123 and is enabled while the second has an empty
        // id and is disabled, so the page must show Top as set and Footer as unset.
        _app._answers["/api/admin/ads/runtime-config"] = """{"webDisplay":"AdSense","webAutoAdsEnabled":true}""";
        _app._answers["/api/admin/ads/adsense-slots"] = """
            [{"id":1,"placement":"Top","slotId":"123","description":"","enabled":true,"sortOrder":1},
             {"id":2,"placement":"Footer","slotId":"","description":"","enabled":false,"sortOrder":2}]
            """;
        await _app.SignInAsync();

        var cut = _app.RenderAt("/management/ads");

        cut.WaitForAssertion(() =>
        {
            Assert.Single(cut.FindAll("[data-testid=adsense-set-top]"));
            Assert.Single(cut.FindAll("[data-testid=adsense-unset-footer]"));
        });
    }

    [Theory]
    [InlineData("/management/ads", "/api/admin/ads/adsense-slots")]
    [InlineData("/management/auth0-orphans", "/api/admin/auth0-orphans")]
    [InlineData("/management/blg-articles", "/api/admin/blg-articles")]
    public void Management_screens_show_the_gate_and_load_nothing_for_a_signed_out_user(string path, string pageApi)
    {
        // Only the ads runtime config is answered; the gate must stop the page before it asks for
        // its own data.
        _app._answers["/api/admin/ads/runtime-config"] = "{}";

        var cut = _app.RenderAt(path);

        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("[data-testid=management-gate-denied]")));
        // No request to the page's own endpoint may go out while the gate is shown.
        Assert.DoesNotContain(_app._seen, p => p.Contains(pageApi, StringComparison.OrdinalIgnoreCase));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("""{"authorId":777,"authorName":"","authorSlug":"","ledgerEntryCount":0,"payoutCount":0,"auditLogCount":0}""")]
    public async Task Account_closure_says_not_found_for_an_unknown_author_and_offers_no_confirm(string? answer)
    {
        // With null, nothing answers the lookup; otherwise the answer is an author with an empty
        // name and zero counts, and both must read as not found.
        if (answer is not null) _app._answers["/api/admin/revenueshare/authors/777"] = answer;
        await _app.SignInAsync();

        var cut = _app.RenderAt("/management/revenue-share/account-closure");
        // Change sets the id box, then the lookup button queries author 777.
        cut.WaitForElement("[data-testid=closure-author-id]").Change("777");
        cut.Find("[data-testid=closure-lookup]").Click();

        // The empty state appears in place of a preview, and no confirm button is offered.
        cut.WaitForElement(".reconciliation-admin__empty");
        Assert.Empty(cut.FindAll("[data-testid=closure-confirm]"));
    }

    [Fact]
    public async Task Account_closure_closes_the_previewed_author_even_when_the_id_box_changed_since()
    {
        _app._answers["/api/admin/revenueshare/authors/777"] = """
            {"authorId":777,"authorName":"Mara Quill","authorSlug":"mara","lockedBalanceCents":1250,"ledgerEntryCount":3,"payoutCount":0,"auditLogCount":0}
            """;
        await _app.SignInAsync();

        var cut = _app.RenderAt("/management/revenue-share/account-closure");
        cut.WaitForElement("[data-testid=closure-author-id]").Change("777");
        cut.Find("[data-testid=closure-lookup]").Click();
        // Confirm appears only once a preview has loaded.
        cut.WaitForElement("[data-testid=closure-confirm]");
        // Editing the box after the preview must not retarget the close: the POST has to use the
        // previewed 777, not the 778 now in the box.
        cut.Find("[data-testid=closure-author-id]").Change("778");
        cut.Find("[data-testid=closure-confirm]").Click();

        cut.WaitForAssertion(() => Assert.Contains("POST /api/admin/revenueshare/authors/777/close", _app._seen));
        Assert.DoesNotContain("POST /api/admin/revenueshare/authors/778/close", _app._seen);
    }

    [Fact]
    public async Task New_campaign_save_posts_the_draft_and_moves_to_its_edit_route()
    {
        // The answer to the save carries id 42, which the page must use for its edit route.
        _app._answers["/api/admin/campaigns"] = """
            {"id":42,"name":"Spring","subject":"New stories","contentLanguage":"en","contentJson":"{}","audienceJson":"{}",
             "status":"Draft","createdAt":"2026-03-01T00:00:00Z"}
            """;
        await _app.SignInAsync();

        var cut = _app.RenderAt("/management/campaigns/new");
        cut.WaitForElement("[data-testid=campaign-name]").Change("Spring");
        cut.Find("[data-testid=campaign-subject]").Change("New stories");
        cut.Find("[data-testid=campaign-save]").Click();

        var nav = _app._ctx.Services.GetRequiredService<NavigationManager>();
        cut.WaitForAssertion(() => Assert.EndsWith("/management/campaigns/42/edit", nav.Uri));
        Assert.Contains("POST /api/admin/campaigns", _app._seen);
    }

    [Fact]
    public async Task Faq_edit_save_puts_the_entry_back()
    {
        _app._answers["/api/admin/faq/categories"] = """[{"id":3,"name":"Billing"}]""";
        _app._answers["/api/admin/faq/entries"] = """
            [{"id":7,"faqCategoryId":3,"question":"How do I pay?","answerMarkdown":"By card.","displayOrder":1,"isPublished":true}]
            """;
        // The entry's own path answers the save, so the PUT for entry 7 succeeds.
        _app._answers["/api/admin/faq/entries/7"] = """{"id":7,"faqCategoryId":3,"question":"How do I pay?","answerMarkdown":"By card."}""";
        await _app.SignInAsync();

        var cut = _app.RenderAt("/admin/faqs");
        // Edit opens entry 7's form, and saving it unchanged must still send a PUT for that entry.
        cut.WaitForElement("[data-testid=admin-faq-edit-btn]").Click();
        cut.Find("[data-testid=admin-faq-save-btn]").Click();

        cut.WaitForAssertion(() => Assert.Contains("PUT /api/admin/faq/entries/7", _app._seen));
    }

    [Theory]
    [InlineData("4", "2", true)]
    [InlineData("2", "4", false)]
    public async Task Moderation_settings_save_a_content_safety_row_only_when_flag_stays_at_or_below_block(string block, string flag, bool saves)
    {
        // One Comment/Hate row starts at block 6 and flag 2.
        _app._answers["/api/admin/content-safety-thresholds"] = """
            [{"surface":"Comment","category":"Hate","blockSeverity":6,"flagSeverity":2,"updatedAt":"2026-01-01T00:00:00Z","updatedByUserId":""}]
            """;
        _app._answers["/api/admin/content-safety-thresholds/Comment/Hate"] = "{}";
        await _app.SignInAsync();

        var cut = _app.RenderAt("/moderation/settings");
        // Block 4 with flag 2 keeps flag at or below block and saves; block 2 with flag 4 puts
        // flag above block, so no PUT may be sent.
        cut.WaitForElement("[data-testid=cs-block-Comment-Hate]").Input(block);
        cut.Find("[data-testid=cs-flag-Comment-Hate]").Input(flag);
        cut.Find("[data-testid=cs-save-Comment-Hate]").Click();

        if (saves)
        {
            cut.WaitForAssertion(() => Assert.Contains("PUT /api/admin/content-safety-thresholds/Comment/Hate", _app._seen));
        }
        else
        {
            Assert.DoesNotContain("PUT /api/admin/content-safety-thresholds/Comment/Hate", _app._seen);
        }
    }

    [Fact]
    public async Task Story_insights_show_this_storys_earnings_and_premium_to_its_author()
    {
        _app._answers["/api/stories/by-slug/the-lantern"] = """
            {"id":5,"title":"The Lantern","slug":"the-lantern","authorName":"Mara Quill","authorId":3,"chapters":[]}
            """;
        _app._answers["/api/authors/3"] = """{"id":3,"name":"Mara Quill","slug":"mara","userId":"auth0|000000000000000000000000","languages":[]}""";
        _app._answers["/api/authors/3/insights"] = """
            [{"storyId":5,"slug":"the-lantern","title":"The Lantern","views":1200,"uniqueReaders":300,"dwellMs":90000,"finishes":40,"finishRate":0.4}]
            """;
        // Story 5 earned 1250 cents, shown as €12.50 on the earnings tile.
        _app._answers["/api/revenueshare/authors/3/stories/earnings"] = """
            [{"storyId":5,"storyTitle":"The Lantern","storySlug":"the-lantern","estimatedAdNetEurCents":1250}]
            """;
        _app._answers["/api/revenueshare/authors/3/stories/5/earnings"] = """[{"year":2026,"month":3,"estimatedAdNetEurCents":700}]""";
        // Story 5 has 150 cents in the first month and 250 in the second, so the premium tile sums
        // 400, €4.00; story 8's 999 belongs to another story and must not be counted; the first
        // monthly row shows €1.50.
        _app._answers["/api/revenueshare/authors/3/earnings/story-premium-split"] = """
            {"authorId":3,"months":[
              {"year":2026,"month":3,"premiumTotalEurCents":2000,"measured":true,
               "stories":[{"rootStoryId":5,"premiumEurCents":150},{"rootStoryId":8,"premiumEurCents":999}]},
              {"year":2026,"month":4,"premiumTotalEurCents":900,"measured":true,"stories":[{"rootStoryId":5,"premiumEurCents":250}]}]}
            """;
        await _app.SignInAsync();

        var cut = _app.RenderAt("/stories/the-lantern/insights");

        cut.WaitForAssertion(() =>
        {
            Assert.Contains("€12.50", cut.Find("[data-testid=story-insights-earnings-tile]").TextContent);
            Assert.Contains("€4.00", cut.Find("[data-testid=story-insights-premium-tile]").TextContent);
            Assert.Contains("€1.50", cut.Find("[data-testid=story-insights-monthly-row]").TextContent);
        });
    }

    [Fact]
    public void Speaker_delivery_uploads_each_chapter_mp3_after_reading_its_length()
    {
        // The later registration wins when IAuthState is resolved, so the page sees a signed-in
        // speaker without any LoginAsync.
        _app._ctx.Services.AddSingleton<IAuthState>(new SignedInSpeaker());
        // Uploads go through their own named client, which is routed to the same local API so the
        // deliver POST lands in _seen.
        _app._ctx.Services.AddHttpClient(GarreLorApiClient.UploadClientName, c => c.BaseAddress = new Uri("http://127.0.0.1:5999/"))
            .ConfigurePrimaryHttpMessageHandler(() => new AppPageHost.LocalApi(_app._answers, _app._seen));
        // Offer 3 lists one chapter, 11, which gives the deliver-input-11 field the file is
        // uploaded to.
        _app._answers["/api/voice-offers/3"] = """
            {"id":3,"storyId":5,"briefStoryTitle":"The Lantern","briefChapterCount":1,"briefWordCount":900,"briefLanguage":"en","briefTone":"calm",
             "authorContactName":"Mara","speakerId":2,"speakerDisplayName":"Sam","status":9,"currency":"EUR","commissionBps":1500,"messages":[],
             "createdAtUtc":"2026-03-01T00:00:00Z","chapters":[{"chapterId":11,"orderIndex":1,"title":"Embers"}]}
            """;
        _app._answers["/api/voice-offers/3/deliver"] = """{"id":1,"version":1,"notes":"","tracks":[],"createdAtUtc":"2026-03-02T00:00:00Z"}""";

        var cut = _app.RenderAt("/speaker/offers/3");
        cut.WaitForElement("[data-testid=deliver-input-11]");
        // Forty frames of silence give a file whose length can be read; no deliver error is
        // allowed, so reading it must succeed before the POST.
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(SilentMp3(frames: 40), "embers.mp3", contentType: "audio/mpeg"));
        cut.Find("[data-testid=offer-deliver-submit]").Click();

        cut.WaitForAssertion(() => Assert.Contains("POST /api/voice-offers/3/deliver", _app._seen));
        Assert.Empty(cut.FindAll("[data-testid=deliver-error]"));
    }

    [Fact]
    public async Task Analytics_overview_loads_when_the_user_signs_in_after_the_page_rendered()
    {
        var cut = _app.RenderAt("/management/analytics");
        cut.WaitForElement("[data-testid=management-gate-denied]");

        // Sign-in runs on the renderer's dispatcher after the gate has already rendered, so the
        // page has to load on the auth change, not only on its first render.
        await cut.InvokeAsync(_app.SignInAsync);

        cut.WaitForAssertion(() => Assert.Contains(_app._seen, p => p.StartsWith("GET /api/admin/analytics/overview", StringComparison.Ordinal)));
    }

    [Fact]
    public async Task Audience_loads_when_the_user_signs_in_after_the_page_rendered()
    {
        var cut = _app.RenderAt("/management/analytics/audience");
        cut.WaitForElement("[data-testid=management-gate-denied]");

        await cut.InvokeAsync(_app.SignInAsync);

        cut.WaitForAssertion(() => Assert.Contains(_app._seen, p => p.StartsWith("GET /api/admin/analytics/platform-mix", StringComparison.Ordinal)));
    }

    [Fact]
    public async Task Audio_regenerate_asks_again_when_the_story_id_changes_after_the_first_click()
    {
        await _app.SignInAsync();

        var cut = _app.RenderAt("/management/analytics/audio");
        // The first click with id 5 only asks for confirmation; after the id changes to 6, the
        // second click must ask again for 6 instead of confirming 5, and no regenerate request
        // goes out.
        cut.WaitForElement("#regen-story-id").Change("5");
        cut.Find(".audio-regen__btn").Click();
        cut.Find("#regen-story-id").Change("6");
        cut.Find(".audio-regen__btn").Click();

        Assert.Contains("confirm regenerating story 6", cut.Find(".audio-regen__result").TextContent);
        Assert.DoesNotContain(_app._seen, p => p.Contains("/regenerate", StringComparison.Ordinal));
    }

    [Fact]
    public async Task Campaign_edit_offers_no_save_when_the_draft_fails_to_load()
    {
        await _app.SignInAsync();

        // No answer is registered for draft 42, so its load fails and the page stays read-only.
        var cut = _app.RenderAt("/management/campaigns/42/edit");

        cut.WaitForElement("[data-testid=campaign-edit-readonly]");
        Assert.Empty(cut.FindAll("[data-testid=campaign-save]"));
    }

    [Fact]
    public async Task Reports_pager_shows_the_error_strip_when_the_next_page_fails_to_load()
    {
        // Sixty reports at 25 per page give 3 pages.
        _app._answers["/api/admin/reports"] = """
            {"items":[{"id":1,"targetKind":"Story","targetId":5,"reason":"Spam","status":"Open","createdAt":"2026-03-01T00:00:00Z"}],
             "page":1,"pageSize":25,"totalCount":60}
            """;
        await _app.SignInAsync();

        var cut = _app.RenderAt("/moderation/reports");
        var next = cut.WaitForElement(".moderation-page__pager button:last-child");
        // Removing the answer makes the next-page request fail.
        _app._answers.Remove("/api/admin/reports");
        next.Click();

        cut.WaitForElement(".moderation-page__error-strip");
        // After the failed load the pager still shows page 1 of 3.
        Assert.Contains("1 / 3", cut.Find(".moderation-page__pager").TextContent);
    }

    [Fact]
    public async Task Social_followers_keep_an_accounts_last_count_on_a_day_only_another_account_reported()
    {
        // Connection 1 reports all three days; connection 2 skips the middle day.
        _app._answers["/api/admin/analytics/social/follower-series"] = """
            [{"connectionId":1,"network":"telegram","locale":"en","points":[
               {"day":"2026-03-01","followers":100},{"day":"2026-03-02","followers":110},{"day":"2026-03-03","followers":120}]},
             {"connectionId":2,"network":"instagram","locale":"de","points":[
               {"day":"2026-03-01","followers":500},{"day":"2026-03-03","followers":520}]}]
            """;
        _app._answers["/api/admin/analytics/social/channels"] = "[]";
        _app._answers["/api/admin/analytics/social/post-activity"] = """{"days":[],"failureReasons":[],"inboundByNetwork":[]}""";
        await _app.SignInAsync();

        var cut = _app.RenderAt("/management/analytics/social");

        cut.WaitForAssertion(() =>
        {
            // Takes the last followers-chart call whose data names the second network, so the
            // assertion sees the chart built from all series.
            var chart = _app._ctx.JSInterop.Invocations.Last(i => i.Identifier.StartsWith("garreLorAnalyticsCharts.", StringComparison.Ordinal)
                && Equals(i.Arguments[0], "social-followers") && ((string)i.Arguments[1]!).Contains("instagram", StringComparison.Ordinal));
            var series = System.Text.Json.Nodes.JsonNode.Parse((string)chart.Arguments[1]!)!["series"]!;
            // Series 1 is connection 2: on the middle day, which only connection 1 reported, it
            // repeats its last count, so 500, 500, 520 and no gap or zero.
            Assert.Equal("[500,500,520]", series[1]!["data"]!.ToJsonString());
        });
    }

    [Theory]
    [InlineData("en-US", "Last updated: May 2026.")]
    [InlineData("de-DE", "Stand: Mai 2026.")]
    public void Revenue_share_policy_shows_its_revision_month_not_the_current_one(string culture, string stamp)
    {
        // The culture is saved and restored in finally so later tests on this thread keep their
        // own culture.
        var before = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = new CultureInfo(culture);
        try
        {
            var cut = _app.RenderAt("/legal/revenue-share");

            // The stamp is the policy's fixed revision month in that culture's wording, so it does
            // not follow today's date.
            Assert.Contains(stamp, cut.WaitForElement("[data-testid=legal-revenue-share-page]").TextContent);
        }
        finally
        {
            CultureInfo.CurrentUICulture = before;
        }
    }

    /// <summary>MPEG-1 Layer III frames (128 kbps, 44.1 kHz) with empty audio data: a valid MP3 of silence.</summary>
    private static byte[] SilentMp3(int frames)
    {
        var frame = new byte[417];
        frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90;
        // Repeats the same frame array frames times and flattens it; 40 frames give 40 × 417 =
        // 16680 bytes.
        return Enumerable.Repeat(frame, frames).SelectMany(f => f).ToArray();
    }

    /// <summary>
    /// Always signed in with the Speaker and Member roles; the change event drops subscribers and
    /// login, logout and init do nothing, so the state never changes during a test.
    /// </summary>
    private sealed class SignedInSpeaker : IAuthState
    {
        public bool IsLoggedIn => true;
        public UserProfileDto? CurrentUser { get; } = new("auth0|speaker", "Sam", "sam@mail.example", "", "", "", "", false, null, Roles: ["Speaker", "Member"]);
        public event Action? OnAuthChanged { add { } remove { } }
        public Task LoginAsync(string? screenHint = null) => Task.CompletedTask;
        public Task LoginWithConnectionAsync(string connection, string? screenHint = null) => Task.CompletedTask;
        public Task LogoutAsync() => Task.CompletedTask;
        public Task InitializeAsync() => Task.CompletedTask;
    }
}
