/*
 * Unit tests for the shared helpers: chapter HTML sanitizing, text cleanup, Markdown rendering,
 * runtime and configured feature flags, profile URL and channel rules, cover design blobs and
 * JSON, contact detection and the retry rules for unsafe HTTP methods. Most tests call static
 * helpers or extension methods directly and share no state. The feature-flag and resilient-client
 * tests each build their own service provider and dispose it at the end.
 */
using System.Net;
using GarreLor.Domain.Entities.Legal;
using GarreLor.CoverDesign.Model;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.Content;
using GarreLor.Shared.Extensions;
using GarreLor.Shared.Http;
using GarreLor.Shared.Moderation;
using GarreLor.Shared.Profile;
using GarreLor.Shared.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http.Resilience;
using Microsoft.Extensions.Logging.Abstractions;

namespace GarreLor.Tests.Shared;

public class SharedRulesTests
{
    [Fact]
    public void Chapter_html_keeps_only_prose_formatting_and_plain_spaces()
    {
        // The input carries a style attribute, an entity space, a link, an image and a script, all
        // inside one paragraph followed by hr.
        var (html, replaced) = ChapterHtmlSanitizer.Sanitize(
            "<p style=\"color:red\">a&nbsp;<b>b</b><a href=\"https://x.example\">c</a><img src=\"x.png\"><script>alert(1)</script></p><hr>");

        // Only p, b and hr survive. The attribute, the link with its text, the image and the
        // script are all removed, and the entity becomes a plain space.
        Assert.Equal("<p>a <b>b</b></p><hr>", html);
        // One non-breaking space was replaced.
        Assert.Equal(1, replaced);
        // Differences only in attributes count as the same, while a change in the text does not.
        Assert.True(ChapterHtmlSanitizer.SameAsSaved("<p class=\"x\">Hi</p>", "<p>Hi</p>"));
        Assert.False(ChapterHtmlSanitizer.SameAsSaved("<p>Hi</p>", "<p>Hi!</p>"));
    }

    [Fact]
    public void Text_helpers_strip_markup_split_sentences_and_drop_reasoning()
    {
        // Tags are dropped and hr becomes *** set off by blank lines.
        Assert.Equal("One two\n\n***\n\nThree", HtmlPlaintext.Strip("<p>One <b>two</b></p><hr><p>Three</p>"));
        // Each sentence ends at . ! or ?, and the German quote marks stay with the question inside
        // them.
        Assert.Equal(["Er kam.", "Dann ging er!", "„Warum?“"], SentenceSplitter.Split("Er kam. Dann ging er! „Warum?“"));
        // The entity, U+202F and U+00A0 each become a plain space, which gives a count of 3.
        Assert.Equal(("a b c ", 3), NonBreakingSpaceNormalizer.NormalizeIncludingEntity("a&nbsp;b\u202Fc\u00A0"));
        // The think block is removed and the space after it is kept.
        Assert.Equal(" answer", "<think>plan</think> answer".RemoveThinking());
        // With custom tags and only the closing tag present, everything up to and including it is
        // removed.
        Assert.Equal("answer", "notes [[/r]]answer".RemoveThinking(new VsCodeMessageReasoningTags("[[r]]", "[[/r]]")));
        // The code fence and its language tag are stripped.
        Assert.Equal("code", "```csharp\ncode\n```".CleanAiContent());
    }

    [Fact]
    public void Markdown_renders_escaped_html_links_and_youtube_embeds()
    {
        // Mixes headings, a list, a link, emphasis, raw HTML and a youtu.be URL in one input.
        var html = "# Title\n\n- one\n- two\n\nSee [docs](https://docs.example/a_b) and *this* <b>x</b>\n\nhttps://youtu.be/dQw4w9WgXcQ"
            .ParseMarkdownToHtml();

        Assert.Contains("<h1>Title</h1>", html);
        Assert.Contains("<ul>\n<li>one</li>\n<li>two</li>\n</ul>", html);
        Assert.Contains("href=\"https://docs.example/a_b\"", html);
        Assert.Contains("<em class=\"italic\">this</em>", html);
        // Raw HTML is escaped, not passed through.
        Assert.Contains("&lt;b&gt;x&lt;/b&gt;", html);
        // The short YouTube URL is turned into a youtube-nocookie embed with the same video id.
        Assert.Contains("src=\"https://www.youtube-nocookie.com/embed/dQw4w9WgXcQ\"", html);
        Assert.Equal("see local", "see [local](http://127.0.0.1/admin)".ParseMarkdownToHtml().Replace("<p>", "").Replace("</p>", ""));
    }

    [Fact]
    public void Markdown_links_each_web_url_once_and_renders_resolved_media()
    {
        // A bare URL before a comma, a quoted URL and a Markdown link.
        var html = "Visit https://example.com/page, \"https://example.org\" and [docs](https://docs.example.com/a)".ParseMarkdownToHtml();

        // Splitting on "<a " gives one more piece than there are anchors, so 3 means each URL is
        // linked once and the comma and quotes stay outside the links.
        Assert.Equal(3, html.Split("<a ").Length - 1);
        Assert.Contains("href=\"https://example.com/page\"", html);
        Assert.Contains("href=\"https://example.org\"", html);
        Assert.Contains("href=\"https://docs.example.com/a\"", html);
        // The resolver's HTML takes the place of the media token inside the paragraph.
        Assert.Equal("<p>Look <img src=\"https://cdn.example.com/a.png\"></p>",
            "Look <media:a>".ParseMarkdownToHtml(mediaResolver: _ => "<img src=\"https://cdn.example.com/a.png\">"));
    }

    [Theory]
    [InlineData("<news-shadow>S</news-shadow><news-intelligence>I</news-intelligence>")]
    [InlineData("<news-intelligence>I</news-intelligence>\n<news-shadow>S</news-shadow>")]
    public void Intelligence_report_reads_both_sections_in_either_order(string report) =>
        Assert.Equal(("S", "I"), report.ParseIntelligenceReport());

    [Theory]
    [InlineData(FlagState.Off, false, false, false, false)]
    [InlineData(FlagState.Preview, false, false, true, true)]
    [InlineData(FlagState.Preview, true, true, true, true)]
    [InlineData(FlagState.On, false, true, true, false)]
    public void Runtime_flag_state_maps_to_columns_and_is_on_only_for_its_audience(
        FlagState state, bool isPreview, bool effectivelyOn, bool isEnabled, bool previewOnly)
    {
        // Off is never on. Preview is on only for a preview viewer. On is on for everyone.
        Assert.Equal(effectivelyOn, RuntimeFlagResolution.IsEffectivelyOn(state, isPreview));
        // Off maps to (false, false), Preview to (true, true) and On to (true, false).
        Assert.Equal((isEnabled, previewOnly), RuntimeFlagResolution.ToColumns(state));
        // Mapping the columns back gives the original state.
        Assert.Equal(state, RuntimeFlagResolution.FromColumns(isEnabled, previewOnly));
    }

    [Fact]
    public void Feature_flags_bind_live_from_configuration_and_gate_imported_content()
    {
        // Imported stories are hidden generally but allowed for signed-in viewers, and the cover
        // designer is on.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["FeatureFlags:RohtextStoriesVisible"] = "false",
            ["FeatureFlags:RohtextStoriesSignedInOnly"] = "true",
            ["FeatureFlags:CoverDesignerEnabled"] = "true",
        }).Build();
        // Builds a provider holding only the feature-flag registration.
        using var sp = new ServiceCollection().AddGarreLorFeatureFlags(config).BuildServiceProvider();
        var flags = sp.GetRequiredService<IFeatureFlags>();

        Assert.True(flags.CoverDesignerEnabled);
        // With those settings a signed-in viewer gets imported content and a signed-out viewer
        // does not.
        Assert.True(flags.ResolveIncludeImported(viewerIsSignedIn: true));
        Assert.False(flags.ResolveIncludeImported(viewerIsSignedIn: false));
        // Static flags with imported stories hidden exclude them even for a signed-in viewer.
        Assert.False(new StaticFeatureFlags(rohtextStoriesVisible: false).ResolveIncludeImported(true));
    }

    /// <summary>
    /// Surrounding spaces are accepted. Script URLs, relative paths and empty input are refused.
    /// </summary>
    [Theory]
    [InlineData("https://example.com/me", true)]
    [InlineData("  http://example.com  ", true)]
    [InlineData("javascript:alert(1)", false)]
    [InlineData("/about", false)]
    [InlineData("", false)]
    public void Profile_links_must_be_absolute_http_urls(string value, bool allowed) =>
        Assert.Equal(allowed, ProfileUrlValidator.IsAllowed(value));

    /// <summary>
    /// Matching ignores case and surrounding spaces. Unknown and empty channels fall back to Web.
    /// </summary>
    [Theory]
    [InlineData(" googleplay ", LegalContentPolicyGroup.GooglePlay)]
    [InlineData("iPadOS", LegalContentPolicyGroup.AppleIos)]
    [InlineData("SAMSUNG", LegalContentPolicyGroup.NoPurchase)]
    [InlineData("unknown", LegalContentPolicyGroup.Web)]
    [InlineData("", LegalContentPolicyGroup.Web)]
    public void Distribution_channels_map_to_their_policy_group(string channel, LegalContentPolicyGroup group) =>
        Assert.Equal(group, DistributionChannelGroups.GroupFor(channel));

    [Fact]
    public void An_image_layer_on_a_shared_platform_cover_is_referenced_but_never_owned()
    {
        // The image is marked Inherited, not uploaded for this design.
        var document = new CoverDesignDocument
        {
            Layers = [new CoverImageLayer { BlobName = "catcover-generic-1.png", Source = CoverImageSource.Inherited }],
        };

        // An inherited image is counted as referenced, so it is kept, but it is not owned by this
        // design.
        Assert.Contains("catcover-generic-1.png", CoverDesignBlobs.ExtractReferenced(document));
        Assert.Empty(CoverDesignBlobs.ExtractOwned(document));
    }

    [Fact]
    public void A_cover_layer_of_an_unknown_type_binds_as_a_plain_layer_and_the_document_loads()
    {
        // "sticker" is an unknown layer type, next to a text layer.
        var document = CoverDesignJson.Deserialize("""{"v":2,"layers":[{"type":"sticker","x":0.2},{"type":"text","text":"Hi"}]}""");

        // The unknown layer binds as the base CoverLayer and still keeps its x of 0.2.
        Assert.Equal(0.2, Assert.IsType<CoverLayer>(document.Layers[0]).X);
        // A layer without an id is given one.
        Assert.NotEmpty(document.Layers[0].Id);
        Assert.Equal("Hi", Assert.IsType<CoverTextLayer>(document.Layers[1]).Text);
    }

    [Fact]
    public void A_foreign_domain_ending_in_the_site_name_is_flagged() =>
        Assert.Equal(ContactDetailKinds.Domain, ContactDetailsDetector.Detect("Read more on mygarrelor.com"));

    [Fact]
    public void Unsafe_verbs_are_retried_only_when_opted_in_or_never_delivered()
    {
        // A GET is a safe method whatever the error.
        Assert.Equal(UnsafeRetryDecision.SafeMethod, UnsafeHttpMethodRetry.Decide(new(HttpMethod.Get, "/x"), null));
        // A POST that timed out may have reached the server, so it is not retried.
        Assert.Equal(UnsafeRetryDecision.Suppressed, UnsafeHttpMethodRetry.Decide(new(HttpMethod.Post, "/x"), new TaskCanceledException()));
        // A connection error means the POST never left, so a retry is allowed.
        Assert.Equal(UnsafeRetryDecision.NotDelivered, UnsafeHttpMethodRetry.Decide(
            new(HttpMethod.Post, "/x"), new HttpRequestException(HttpRequestError.ConnectionError)));
        // An explicit Allow with a reason lets a DELETE be retried.
        Assert.Equal(UnsafeRetryDecision.OptedIn, UnsafeHttpMethodRetry.Decide(
            UnsafeHttpMethodRetry.Allow(new(HttpMethod.Delete, "/x"), "server dedups"), null));
        // Allow refuses a blank reason.
        Assert.Throws<ArgumentException>(() => UnsafeHttpMethodRetry.Allow(new(HttpMethod.Post, "/x"), " "));
    }

    [Fact]
    public async Task Resilient_client_repeats_a_failed_get_but_not_a_failed_post()
    {
        var handler = new CountingHandler();
        var services = new ServiceCollection();
        // The counting handler is the primary handler, under the standard resilience pipeline.
        services.AddHttpClient("api", c => c.BaseAddress = new Uri("http://127.0.0.1/"))
            .ConfigurePrimaryHttpMessageHandler(() => handler)
            .AddStandardResilienceHandler()
            .Configure((opts, _) =>
            {
                // No delay between attempts, and at most 2 retries.
                opts.Retry.Delay = TimeSpan.Zero;
                opts.Retry.MaxRetryAttempts = 2;
                // Adds the unsafe-method rules to the retry options of the "api" client.
                UnsafeHttpMethodRetry.Apply(opts.Retry, "api", NullLogger.Instance);
            });
        using var sp = services.BuildServiceProvider();
        var client = sp.GetRequiredService<IHttpClientFactory>().CreateClient("api");

        // The POST's 503 is returned after one call, so it is not retried.
        Assert.Equal(HttpStatusCode.ServiceUnavailable, (await client.PostAsync("stories", null)).StatusCode);
        Assert.Equal(1, handler.Calls);
        // The GET takes 1 attempt plus 2 retries, so 3 more calls bring the count to 4.
        await client.GetAsync("stories");
        Assert.Equal(4, handler.Calls);
    }

    private sealed class CountingHandler : HttpMessageHandler
    {
        /// <summary>
        /// Counted with Interlocked, because the pipeline may call the handler from other threads.
        /// </summary>
        public int Calls;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            Interlocked.Increment(ref Calls);
            // Every call answers 503, which is a status the retry strategy treats as failed.
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.ServiceUnavailable) { RequestMessage = request });
        }
    }
}
