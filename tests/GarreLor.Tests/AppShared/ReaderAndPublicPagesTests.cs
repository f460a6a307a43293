/*
 * Renders the reader and public pages through AppPageHost and checks what each page shows and
 * which links it builds. Each test seeds `_answers` with JSON bodies keyed by API path, renders a
 * route with `RenderAt`, and then waits with `WaitForAssertion` because pages load their data
 * asynchronously. `_seen` logs the requests the pages made, so tests can check query strings and
 * fallbacks. The `Story` constant embeds `Chapters`, so the story and its chapters stay consistent
 * across tests.
 */
using Bunit;
using GarreLor.App.Shared.Services.Offline;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AppShared;

/// <summary>
/// Reader, account and public screens rendered through GarreLor.App.Shared's own services and the GarreLor API
/// client against a local handler that answers JSON by path (404 for anything else).
/// </summary>
public sealed class ReaderAndPublicPagesTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit creates a new class instance per test, so each test gets its own host, answer table
    /// and request log.
    /// </summary>
    private readonly AppPageHost _app = new();

    /// <summary>
    /// The host is ready once constructed, so there is nothing to set up asynchronously.
    /// </summary>
    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>
    /// Releases the host and its rendering context after every test.
    /// </summary>
    public Task DisposeAsync() => _app.DisposeAsync().AsTask();

    /// <summary>
    /// Two chapters with orderIndex 1 and 2. The first one's content holds two paragraphs split by
    /// a blank line, and the detail test checks that both reach the prose block.
    /// </summary>
    private const string Chapters = """
        [{"id":11,"storyId":7,"title":"Embers","content":"The lantern flickered in the rain.\n\nMara walked on.","orderIndex":1,"wordCount":460},
         {"id":12,"storyId":7,"title":"Ash","content":"Morning came grey.","orderIndex":2,"wordCount":300}]
        """;

    /// <summary>
    /// The JSON is left open after "chapters": and closed by appending Chapters and "}", so the
    /// story payload always carries the same two chapters.
    /// </summary>
    private const string Story = """
        {"id":7,"title":"The Lantern","slug":"the-lantern","authorName":"Mara Quill","authorId":3,"coverUrl":"","description":"A walk in the rain.",
         "category":"Fantasy","categoryId":2,"rating":4.5,"reviewCount":2,"chapterCount":2,"publishedDate":"2026-01-02T00:00:00Z","isComplete":true,
         "language":"en","authorSlug":"mara-quill","chapters":
        """ + Chapters + "}";

    [Fact]
    public void Story_detail_shows_the_story_its_chapter_one_prose_and_reader_links()
    {
        // Only the by-slug path is answered, so any other request the page makes gets a 404.
        _app._answers["/api/stories/by-slug/the-lantern"] = Story;

        var cut = _app.RenderAt("/stories/the-lantern");

        // Retries the whole block until the asynchronous load has rendered, or the wait times out.
        cut.WaitForAssertion(() =>
        {
            Assert.Contains("The Lantern", cut.Markup);
            var prose = cut.Find("[data-testid=story-detail-chapter-one-prose]");
            Assert.Contains("The lantern flickered in the rain.", prose.TextContent);
            Assert.Contains("Mara walked on.", prose.TextContent);
            // Chapter one takes reader page 1, so chapter two, and the excerpt's "continue" link,
            // point at page 2; the share links carry the story's own URL.
            Assert.Equal(
                new[] { "/stories/the-lantern/read/1", "/stories/the-lantern/read/2" },
                cut.FindAll("[data-testid=story-chapter-link]").Select(a => a.GetAttribute("href")));
            Assert.Equal("/stories/the-lantern/read/2", cut.Find("[data-testid=story-detail-chapter-one-continue]").GetAttribute("href"));
            // Only checks that the share link contains the slug, not its full form.
            Assert.Contains("the-lantern", cut.Find("[data-testid=share-x]").GetAttribute("href"));
        });
    }

    [Fact]
    public void Reader_renders_the_chapter_in_the_reader_layout()
    {
        // The reader route fetches the same by-slug payload as the detail page.
        _app._answers["/api/stories/by-slug/the-lantern"] = Story;

        var cut = _app.RenderAt("/stories/the-lantern/read/1");

        cut.WaitForAssertion(() =>
        {
            Assert.Equal("The Lantern", cut.Find("[data-testid=reader-layout-title]").TextContent);
            Assert.Equal("/stories/the-lantern", cut.Find("[data-testid=reader-layout-back]").GetAttribute("href"));
            Assert.Contains("The lantern flickered in the rain.", cut.Markup);
        });
        // The chapters button is clicked after the first wait, so the layout has rendered before
        // the button is looked up.
        cut.Find("[data-testid=reader-layout-chapters-btn]").Click();
        // Chapter two's title must appear in the panel, so the instalment list is filled from the
        // same story payload.
        cut.WaitForAssertion(() => Assert.Contains("Ash", cut.Find("[data-testid=reader-instalments-panel]").TextContent));
    }

    [Fact]
    public async Task Reader_loader_serves_the_pinned_version_of_a_story_asked_for_by_id()
    {
        // The id lookup returns the unversioned title.
        _app._answers["/api/stories/7"] = Story;
        // The same story is retitled only on the version-2 slug path, so the asserted title shows
        // that the pinned version was fetched after the id lookup.
        _app._answers["/api/stories/by-slug/the-lantern/v/2"] = Story.Replace("\"title\":\"The Lantern\"", "\"title\":\"The Lantern, second edition\"");

        // Calls the loader service straight from the container, without rendering any page.
        var result = await _app._ctx.Services.GetRequiredService<OfflineStoryLoader>().LoadAsync(7, null, 2);

        Assert.Equal("The Lantern, second edition", result.Story?.Title);
    }

    [Fact]
    public void Categories_lists_the_stories_of_the_category_feed()
    {
        // One category, so the page can label the feed items with its name.
        _app._answers["/api/categories"] = """[{"id":2,"name":"Fantasy","slug":"fantasy","description":null,"storyCount":1}]""";
        // The category page is answered with the "all" feed, which is paged with page, pageSize
        // and totalCount.
        _app._answers["/api/stories/by-category/all"] = """
            {"items":[{"id":7,"title":"The Lantern","slug":"the-lantern","authorName":"Mara Quill","authorId":3,"coverUrl":"","description":"d",
              "category":"Fantasy","rating":4.5,"reviewCount":2,"chapterCount":2,"publishedDate":"2026-01-02T00:00:00Z","isComplete":true,"language":"en"}],
             "page":1,"pageSize":24,"totalCount":1}
            """;

        var cut = _app.RenderAt("/category");

        cut.WaitForAssertion(() =>
        {
            Assert.Contains("The Lantern", cut.Markup);
            Assert.Contains("Fantasy", cut.Markup);
        });
    }

    [Fact]
    public void Search_links_a_found_category_to_its_own_page()
    {
        // The category slug holds a slash, and the expected href keeps it unescaped after
        // /category/.
        _app._answers["/api/search"] = """{"stories":[],"authors":[],"categories":[{"id":2,"name":"Urban","slug":"fantasy/urban","description":null,"storyCount":1}]}""";

        var cut = _app.RenderAt("/search");
        // Input fires the input event with the query text. The wait below allows five seconds for
        // the search request and render.
        cut.Find("[data-testid=search-input]").Input("urban");

        cut.WaitForAssertion(() => Assert.Equal("/category/fantasy/urban", cut.Find("a.category-card").GetAttribute("href")), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void Authors_lists_names_last_name_first_and_pages_on()
    {
        // totalCount 30 with pageSize 24 gives two pages, which is why a page=2 link is expected.
        _app._answers["/api/authors/page"] = """
            {"items":[{"id":3,"name":"Mara Quill","slug":"mara-quill","bio":"Rain.","storyCount":1,"followerCount":0,"languages":["en"],"firstName":"Mara","lastName":"Quill"}],
             "page":1,"pageSize":24,"totalCount":30}
            """;

        var cut = _app.RenderAt("/authors");

        cut.WaitForAssertion(() => Assert.Equal("Quill, Mara", cut.Find("[data-testid=author-name]").TextContent.Trim()));
        // The request log shows that the list asks for page 1, 24 per page, sorted by last name.
        Assert.Contains(_app._seen, p => p.Contains("/api/authors/page?page=1&pageSize=24&sort=lastname"));
        Assert.Contains("href=\"/authors?page=2\"", cut.Markup);
    }

    [Fact]
    public void Author_detail_shows_the_author_and_bio()
    {
        // An author payload without firstName or lastName, so the page shows the plain name.
        _app._answers["/api/authors/by-slug/mara-quill"] = """
            {"id":3,"name":"Mara Quill","slug":"mara-quill","bio":"Writes about rain.","storyCount":1,"followerCount":5,"languages":["en"]}
            """;

        var cut = _app.RenderAt("/authors/mara-quill");

        cut.WaitForAssertion(() =>
        {
            Assert.Contains("Mara Quill", cut.Markup);
            Assert.Contains("Writes about rain.", cut.Markup);
        });
    }

    [Fact]
    public void Help_and_contests_show_what_the_api_holds()
    {
        // Help categories and contests are answered up front, and both pages are rendered in the
        // same test.
        _app._answers["/api/help/categories"] = """[{"id":1,"name":"Getting started","slug":"getting-started","articleCount":3}]""";
        _app._answers["/api/contests"] = """[{"id":4,"title":"Winter Tales","slug":"winter-tales","year":2026}]""";

        var help = _app.RenderAt("/help");
        help.WaitForAssertion(() => Assert.Contains("Getting started", help.Markup));

        var contests = _app.RenderAt("/contests");
        contests.WaitForAssertion(() => Assert.Contains("Winter Tales", contests.Markup));
    }

    [Fact]
    public async Task Help_article_opened_after_another_falls_back_to_the_staff_path_for_a_signed_in_user()
    {
        // Signs in before rendering, so the article page runs as a signed-in user.
        await _app.SignInAsync();
        _app._answers["/api/help/articles/first-steps"] = """
            {"id":1,"helpCategoryId":1,"categorySlug":"start","categoryName":"Start","slug":"first-steps","title":"First steps",
             "summary":null,"bodyHtml":"<p>Welcome.</p>","updatedAt":"2026-01-02T00:00:00Z","isFeatured":false}
            """;
        // Only the staff path is answered for the second slug, and its public path gets a 404.
        // Seeing its body therefore shows the staff fallback was taken.
        _app._answers["/api/help/staff/articles/moderation-queue"] = """
            {"id":2,"helpCategoryId":2,"categorySlug":"staff","categoryName":"Staff","slug":"moderation-queue","title":"Moderation queue",
             "summary":null,"bodyHtml":"<p>Work the queue.</p>","updatedAt":"2026-01-02T00:00:00Z","isFeatured":false}
            """;

        var cut = _app.RenderAt("/help/articles/first-steps");
        cut.WaitForAssertion(() => Assert.Contains("Welcome.", cut.Markup));

        // Navigates within the already rendered app, so the same article component loads a second
        // slug.
        _app._ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/help/articles/moderation-queue");

        cut.WaitForAssertion(() => Assert.Contains("Work the queue.", cut.Markup));
    }
}
