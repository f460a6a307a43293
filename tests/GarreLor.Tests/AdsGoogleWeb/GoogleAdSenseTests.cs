/*
 * Exercises the web AdSense provider through dependency injection. Settings under Ads:Google:Web
 * feed a scoped service that renders HTML carrying the client, slot, placement and test
 * attributes. Slot ids come from an IAdSenseRuntimeSource: either the options-backed one, or a
 * host-registered one whose test-mode override beats configuration. AdSenseImpressionInterop is
 * driven directly with FakeJs, which acts as both the JS runtime and the imported module and logs
 * every call. This checks how impression callbacks become ImpressionPayloads and how the tracker
 * module is imported, initialised and disposed.
 */
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Google.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;

namespace GarreLor.Tests.AdsGoogleWeb;

public class GoogleAdSenseTests
{
    /// <summary>
    /// Builds a root provider from in-memory settings. The optional callback runs before
    /// AddGoogleAdSenseAdProvider, so a test can put its own registrations in first.
    /// </summary>
    private static ServiceProvider Build(Dictionary<string, string?> settings, Action<IServiceCollection>? before = null)
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        var services = new ServiceCollection().AddLogging();
        before?.Invoke(services);
        return services.AddGoogleAdSenseAdProvider(config).BuildServiceProvider();
    }

    [Fact]
    public async Task Serves_an_AdSense_banner_from_configured_slots()
    {
        // The slot key is the lower-case storydetail, yet the StoryDetail placement is served, so
        // slot lookup ignores case.
        using var sp = Build(new()
        {
            ["Ads:Google:Web:PublisherId"] = "ca-pub-1",
            ["Ads:Google:Web:SlotIds:storydetail"] = "555",
            ["Ads:Google:Web:TestMode"] = "true",
        });
        using var scope = sp.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IDisplayAdService>();

        var ad = await service.GetBannerAsync(AdPlacement.StoryDetail, AdSize.Leaderboard);

        // Within one scope, the interface resolves to the same GoogleAdSenseAdService instance as
        // the concrete type.
        Assert.Same(scope.ServiceProvider.GetRequiredService<GoogleAdSenseAdService>(), service);
        Assert.Equal(AdRenderKind.Html, ad!.Kind);
        // Leaderboard is 728 by 90, and it appears as a fixed inline-block size in the style
        // attribute.
        Assert.Contains("display:inline-block;width:728px;height:90px\"", ad.Html);
        Assert.Contains("data-ad-client=\"ca-pub-1\" data-ad-slot=\"555\"", ad.Html);
        Assert.Contains("data-os-network=\"Google\" data-os-placement=\"StoryDetail\" data-adtest=\"on\"", ad.Html);
    }

    [Theory]
    [InlineData("", "555", AdPlacement.StoryDetail)]            // no publisher id: no-fill everywhere
    [InlineData("ca-pub-1", "  ", AdPlacement.StoryDetail)]      // blank slot: no ad
    [InlineData("ca-pub-1", "555", AdPlacement.HomeTop)]         // no slot for the placement
    public async Task No_fill_without_publisher_or_slot(string publisherId, string slotId, AdPlacement placement)
    {
        // InterstitialSlotId is set in every case, yet none gets an interstitial. The fallback to
        // it applies only to ReaderInterstitial, as the next test shows, and no case here asks for
        // that placement.
        using var sp = Build(new()
        {
            ["Ads:Google:Web:PublisherId"] = publisherId,
            ["Ads:Google:Web:SlotIds:StoryDetail"] = slotId,
            ["Ads:Google:Web:InterstitialSlotId"] = "999",
        });
        using var scope = sp.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IDisplayAdService>();

        Assert.Null(await service.GetBannerAsync(placement, AdSize.MediumRectangle));
        Assert.Null(await service.GetInterstitialAsync(placement));
    }

    [Theory]
    [InlineData(null, "888", "888")]
    [InlineData(" ", "888", "888")]
    [InlineData("777", "888", "777")]   // the reader interstitial's own slot wins
    [InlineData(null, null, null)]
    public void Reader_interstitial_falls_back_to_InterstitialSlotId(string? slot, string? interstitialSlot, string? expected)
    {
        // Only ReaderInterstitial falls back. A null or whitespace slot of its own defers to
        // InterstitialSlotId. AudioInterstitial still gets null even though a shared interstitial
        // slot is configured.
        var options = new GoogleAdSenseOptions { InterstitialSlotId = interstitialSlot };
        if (slot is not null) options.SlotIds["ReaderInterstitial"] = slot;
        var source = new OptionsAdSenseRuntimeSource(Options.Create(options));

        Assert.Equal(expected, source.GetSlotId(AdPlacement.ReaderInterstitial));
        Assert.Null(source.GetSlotId(AdPlacement.AudioInterstitial));
        // The options-backed source reports a null TestModeOverride.
        Assert.Null(source.TestModeOverride);
    }

    [Fact]
    public async Task A_host_runtime_source_wins_and_its_test_mode_overrides_options()
    {
        // Configuration turns test mode on and gives no slot ids. The host source supplies slot
        // 321 for every placement and turns test mode off.
        using var sp = Build(new()
        {
            ["Ads:Google:Web:PublisherId"] = "ca-pub-1",
            ["Ads:Google:Web:TestMode"] = "true",
        }, services => services.AddScoped<IAdSenseRuntimeSource>(_ => new HostSource("321", testMode: false)));
        using var scope = sp.CreateScope();

        var ad = await scope.ServiceProvider.GetRequiredService<IDisplayAdService>().GetInterstitialAsync(AdPlacement.ReaderInterstitial);

        Assert.Equal(AdRenderKind.Html, ad!.Kind);
        // An interstitial renders as a full-width, responsive block with the auto format instead
        // of a fixed size.
        Assert.Contains("display:block\" data-ad-format=\"auto\" data-full-width-responsive=\"true\" data-ad-client=\"ca-pub-1\" data-ad-slot=\"321\"", ad.Html);
        // The missing data-adtest attribute shows that the host's false override beat
        // TestMode=true from configuration.
        Assert.DoesNotContain("data-adtest", ad.Html);
    }

    [Fact]
    public async Task Impression_callback_reports_resolved_attribution_with_slot_context()
    {
        var reporter = new RecordingImpressionReporter();
        // ReportImpressionAsync is called directly, as script holding the DotNetObjectReference
        // passed to init would call it.
        var interop = new AdSenseImpressionInterop(new FakeJs(), NullLogger<AdSenseImpressionInterop>.Instance, reporter);

        // Story id 42 comes through as is. The lower-case placement still parses to StoryDetail,
        // and the slot id is wrapped into the JSON raw payload.
        await interop.ReportImpressionAsync(42, "storydetail", "123");
        // A story id of 0 is reported as null, and a null slot id leaves the raw payload unset.
        // HasStoryContext follows the placement: HomeTop has none, while ReaderSidebarLeft has it
        // even without an id.
        await interop.ReportImpressionAsync(0, "HomeTop", null);
        await interop.ReportImpressionAsync(0, "ReaderSidebarLeft", null);

        Assert.Equal(
            [
                new ImpressionPayload(42, "Google", AdPlacement.StoryDetail, "{\"slotId\":\"123\"}", HasStoryContext: true),
                new ImpressionPayload(null, "Google", AdPlacement.HomeTop),
                new ImpressionPayload(null, "Google", AdPlacement.ReaderSidebarLeft, HasStoryContext: true),
            ],
            reporter.Payloads);
    }

    [Theory]
    [InlineData("Nowhere")]   // not an AdPlacement name
    [InlineData("99")]        // parses as a number but is no AdPlacement value
    public async Task Impression_callback_drops_unknown_placements(string placement)
    {
        var reporter = new RecordingImpressionReporter();
        var interop = new AdSenseImpressionInterop(new FakeJs(), NullLogger<AdSenseImpressionInterop>.Instance, reporter);

        await interop.ReportImpressionAsync(42, placement, "1");

        Assert.Empty(reporter.Payloads);
    }

    [Fact]
    public async Task Impression_callback_swallows_a_failing_reporter()
    {
        // The reporter throws. The test passes only if ReportImpressionAsync completes without
        // that exception escaping.
        var interop = new AdSenseImpressionInterop(new FakeJs(), NullLogger<AdSenseImpressionInterop>.Instance, new RecordingImpressionReporter(fail: true));

        await interop.ReportImpressionAsync(42, "StoryDetail", "1");
    }

    [Fact]
    public async Task Tracker_loads_only_with_a_reporter_and_retries_after_a_JS_failure()
    {
        var withoutReporter = new FakeJs();
        // With no reporter, InitializeAsync makes no JS call at all.
        await new AdSenseImpressionInterop(withoutReporter, NullLogger<AdSenseImpressionInterop>.Instance).InitializeAsync();
        Assert.Empty(withoutReporter.Calls);

        // FailImports = 1 makes the first import throw a JSException and lets later imports
        // succeed.
        var js = new FakeJs { FailImports = 1 };
        await using var interop = new AdSenseImpressionInterop(js, NullLogger<AdSenseImpressionInterop>.Instance, new RecordingImpressionReporter());
        await interop.InitializeAsync();   // import throws: logged, not initialised
        await interop.InitializeAsync();   // retried and succeeds
        await interop.InitializeAsync();   // idempotent
        await interop.DisposeAsync();

        // The expected order is: the failed import, the retried import, and one init for the two
        // later InitializeAsync calls. On disposal comes the module's dispose function, then the
        // disposal of the module reference itself.
        Assert.Equal(
            ["import " + AdSenseImpressionInterop.ModulePath, "import " + AdSenseImpressionInterop.ModulePath, "init", "dispose", "module disposed"],
            js.Calls);
        // init receives a DotNetObjectReference to the interop, which lets the script call back
        // into it.
        Assert.IsType<DotNetObjectReference<AdSenseImpressionInterop>>(js.InitArgument);
    }

    /// <summary>
    /// A host runtime source that returns one slot id for every placement and a fixed test-mode
    /// override.
    /// </summary>
    private sealed class HostSource(string slotId, bool testMode) : IAdSenseRuntimeSource
    {
        public string? GetSlotId(AdPlacement placement) => slotId;
        public bool? TestModeOverride => testMode;
    }


    /// <summary>
    /// Import returns the fake itself, so module-level calls land in the same Calls list as runtime
    /// calls.
    /// </summary>
    private sealed class FakeJs : IJSRuntime, IJSObjectReference
    {
        public int FailImports { get; set; }
        public List<string> Calls { get; } = [];
        public object? InitArgument { get; private set; }

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) =>
            InvokeAsync<TValue>(identifier, CancellationToken.None, args);

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
        {
            // Imports are logged with their module path so the test can count retries.
            Calls.Add(identifier == "import" ? $"import {args![0]}" : identifier);
            if (identifier == "import")
            {
                // This is a post-decrement: with FailImports at 1, the first import throws and
                // leaves it at 0, so the next import passes.
                if (FailImports-- > 0) throw new JSException("module not found");
                return ValueTask.FromResult((TValue)(object)this);
            }
            // Captures the object handed to init for the type check.
            if (identifier == "init") InitArgument = args![0];
            return ValueTask.FromResult(default(TValue)!);
        }

        public ValueTask DisposeAsync()
        {
            Calls.Add("module disposed");
            return ValueTask.CompletedTask;
        }
    }
}
