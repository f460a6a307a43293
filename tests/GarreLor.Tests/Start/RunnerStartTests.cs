/*
 * Starts the API stub with a one-story home catalogue, empty runtime flags and no house ads, and
 * points the app at it through appsettings.Local.json. It then starts the app runner and checks
 * that /home comes back as a Blazor Server page and that the API client reads the stub's
 * catalogue. It also checks that launch filled the flags snapshot and the house-ads cache.
 */
using GarreLor.App.Shared.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.Start;

[Collection("MAUI Essentials")]
public class RunnerStartTests
{
    // The app reads appsettings.Local.json from its package over appsettings.json: it points ApiBaseUrl at this
    // test's API stand-in.
    [Fact]
    public async Task App_starts_against_the_api_stand_in_and_serves_its_page_on_127_0_0_1()
    {
        var data = Directory.CreateTempSubdirectory("garrelor-api-data-");
        var appData = Directory.CreateTempSubdirectory("garrelor-runner-");
        var localSettings = Path.Combine(AppContext.BaseDirectory, "appsettings.Local.json");
        try
        {
            Directory.CreateDirectory(Path.Combine(data.FullName, "GET", "api"));
            await File.WriteAllTextAsync(Path.Combine(data.FullName, "GET", "api", "home.json"),
                """{"stories":[{"id":7,"title":"The Lantern Keeper"}],"trending":[7],"newReleases":[],"topRated":[],"completeStories":[]}""");
            await File.WriteAllTextAsync(Path.Combine(data.FullName, "GET", "api", "runtime-flags.json"), "{}");
            Directory.CreateDirectory(Path.Combine(data.FullName, "GET", "api", "admin", "ads"));
            await File.WriteAllTextAsync(Path.Combine(data.FullName, "GET", "api", "admin", "ads", "house-ads.json"), "[]");
            await using var api = GarreLor.Api.Stub.Program.Create(["--urls", "http://127.0.0.1:0", "--data", data.FullName]);
            await api.StartAsync();
            // This is written once the stub's port is known and before the runner starts, so the
            // app reads the stub URL.
            await File.WriteAllTextAsync(localSettings, $$"""{"ApiBaseUrl":"{{api.Urls.First()}}"}""");

            await using var running = await GarreLor.App.Runner.Program.StartAsync(appData.FullName, "http://127.0.0.1:0");
            using var http = new HttpClient { BaseAddress = running.Server.Address };
            var page = await http.GetStringAsync("/home");
            Assert.Contains("<div id=\"app\"><!--Blazor:{\"type\":\"server\"", page);

            using var scope = running.MauiApp.Services.CreateScope();
            var home = await scope.ServiceProvider.GetRequiredService<IGarreLorApiClient>().GetHomeCatalogueAsync("en");
            Assert.Equal("The Lantern Keeper", Assert.Single(home!.Stories).Title);

            // Launch fetched the runtime-flags snapshot and warmed the house-ads cache through the primer.
            var flags = running.MauiApp.Services.GetRequiredService<IRuntimeFlagsSnapshotProvider>();
            var primer = running.MauiApp.Services.GetRequiredService<IColdCachePrimer>();
            // Launch work finishes in the background, so this polls every 50 ms for at most 100
            // tries, about five seconds.
            for (var i = 0; i < 100 && (flags.Current is null || !primer.IsLive(ColdCacheNames.HouseAds)); i++) await Task.Delay(50);
            Assert.NotNull(flags.Current);
            Assert.True(primer.IsLive(ColdCacheNames.HouseAds));
        }
        finally
        {
            // The settings file sits in the shared output folder, and left there it would point
            // later app starts at a stopped stub.
            File.Delete(localSettings);
            data.Delete(recursive: true);
            appData.Delete(recursive: true);
        }
    }
}
