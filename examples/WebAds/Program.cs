// The web host's part for AddGarreLorWebAds and no more: settings from appsettings.json beside the program (any key
// can be given on the command line too, e.g. --ApiBaseUrl http://127.0.0.1:5180), logging, the ads runtime client
// pointed at the GarreLor API (here its stand-in) and the reader's advertising consent; then, as a page does, the
// display ad and the audio ad for a placement, with the network that the API's ads runtime configuration names.
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.PropellerAds.Web;
using GarreLor.App.Shared.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

var configuration = new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
    .AddEnvironmentVariables()
    .AddCommandLine(args)
    .Build();

var services = new ServiceCollection();
services.AddLogging(logging => logging.AddConfiguration(configuration.GetSection("Logging")).AddConsole());
services.AddHttpClient(AdsRuntimeConfigState.HttpClientName, client => client.BaseAddress = new Uri(configuration["ApiBaseUrl"]!));
services.AddScoped<IAdvertisingConsent>(_ => new ReaderConsent(configuration.GetValue<bool>("AdvertisingConsent")));
services.AddGarreLorWebAds(configuration);

await using var provider = services.BuildServiceProvider();
// The web host warms these caches at its start; the runtime sources read them as they stand.
await provider.GetRequiredService<IAdSenseSlotState>().GetAsync();
await provider.GetRequiredService<IAdverticaSlotState>().GetAsync();
await provider.GetRequiredService<IHouseAdState>().GetAsync();

await using var page = provider.CreateAsyncScope();
var placement = configuration.GetValue("Placement", AdPlacement.HomeTop);
var runtime = await page.ServiceProvider.GetRequiredService<IAdsRuntimeConfigState>().GetAsync();
var banner = await page.ServiceProvider.GetRequiredService<IDisplayAdService>().GetBannerAsync(placement, AdSize.Leaderboard);
// PropellerAds serves no banner: the host puts its in-page push snippet on the page instead.
var snippet = string.Equals(runtime.WebDisplay, PropellerAdsAdService.NetworkName, StringComparison.OrdinalIgnoreCase)
    ? page.ServiceProvider.GetRequiredService<PropellerAdsAdService>().IppSnippet : null;
Console.WriteLine($"Display ad ({runtime.WebDisplay}) for {placement}: {banner?.Html ?? banner?.ImageUrl ?? snippet ?? "none"}");
var audio = await page.ServiceProvider.GetRequiredService<IAudioAdService>().GetAudioAdAsync(AdPlacement.AudioInterstitial);
Console.WriteLine($"Audio ad ({runtime.AudioProvider}): {audio?.AudioUrl ?? "none"}");

// The reader's answer to the host's consent prompt, here from the settings.
internal sealed record ReaderConsent(bool HasAdvertisingConsent, string? TcString = null) : IAdvertisingConsent;
