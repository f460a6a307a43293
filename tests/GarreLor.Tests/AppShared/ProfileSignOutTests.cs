/*
 * Drives a full sign-out from the profile page with the app head's Auth0-backed auth state and
 * offline store, inside a throwaway app data folder. The test writes a user file for the Auth0
 * client and layers the auth state, offline cache, two sign-out hooks and the coordinator over
 * AppPageHost's defaults. It signs in, then plants an offline database for that user. Clicking
 * sign-out must end the session, remove that user's offline folder, and land on the home route.
 */
using Auth0.OidcClient;
using Bunit;
using GarreLor.App.Services;
using GarreLor.App.Shared.Auth;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Offline;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GarreLor.Tests.AppShared;

/// <summary>
/// Sign-out from <c>/profile</c> with the app head's sign-in (<see cref="MauiAuth0StateService"/> over the Auth0
/// stand-in, Essentials installed as the runner does) and its sign-out hooks as MauiProgram registers them.
/// </summary>
[Collection("MAUI Essentials")]
public sealed class ProfileSignOutTests
{
    [Fact]
    public async Task Sign_out_from_profile_ends_the_session_runs_the_hooks_and_goes_home()
    {
        var appData = Directory.CreateTempSubdirectory("garrelor-signout-");
        try
        {
            // Essentials must be installed before any offline store path is resolved, so those
            // paths fall under the temporary folder.
            GarreLor.App.Runner.Essentials.Install(appData.FullName, AppContext.BaseDirectory);
            var userFile = Path.Combine(appData.FullName, "user.json");
            await File.WriteAllTextAsync(userFile, """{"sub":"auth0|reader1","name":"Ada Reader"}""");
            await using var app = new AppPageHost();
            var s = app._ctx.Services;
            // SignInUserFile names the JSON written above, whose sub "auth0|reader1" is the user
            // id used for the offline folder below.
            s.AddSingleton(new Auth0Client(new Auth0ClientOptions { Domain = "garrelor.example", ClientId = "app", SignInUserFile = userFile }));
            // Registered after AppPageHost's own IAuthState, so resolving IAuthState now yields
            // this service, since the last registration wins.
            s.AddSingleton<IAuthState>(sp => new MauiAuth0StateService(sp.GetRequiredService<Auth0Client>(),
                new ConfigurationBuilder().AddInMemoryCollection([new("Auth0:Domain", "garrelor.example")]).Build(),
                sp.GetRequiredService<ILogger<MauiAuth0StateService>>(), sp));
            s.AddSingleton<IOfflineStoryCache>(sp => new OfflineStoryCache(sp.GetRequiredService<IAuthState>(),
                new MauiOfflineStorePaths(), new SqliteOfflineStoreFactory(), new NoOpOfflineAudioStore()));
            // Two ISignOutHook registrations, so a consumer asking for every hook receives both of
            // them.
            s.AddSingleton<ISignOutHook, DraftSyncSignOutHook>();
            s.AddSingleton<ISignOutHook, OfflineSignOutPurger>();
            s.AddSingleton<SignOutCoordinator>();
            await app.SignInAsync();
            // The offline folder is created only after sign-in, so its later absence can only come
            // from the sign-out path.
            var offline = Directory.CreateDirectory(MauiOfflineStorePaths.RootFor("auth0|reader1"));
            File.WriteAllText(Path.Combine(offline.FullName, "offline.db"), "");

            var cut = app.RenderAt("/profile");
            cut.WaitForElement("[data-testid=profile-sign-out]").Click();

            var auth = s.GetRequiredService<IAuthState>();
            // Sign-out completes after the click's handlers finish, so the logged-out state is
            // polled. The folder and navigation checks run once it holds.
            cut.WaitForAssertion(() => Assert.False(auth.IsLoggedIn));
            Assert.False(Directory.Exists(offline.FullName));
            Assert.Equal("/", new Uri(s.GetRequiredService<NavigationManager>().Uri).AbsolutePath);
        }
        finally
        {
            // Removes the user file, the offline folders and anything else Essentials wrote under
            // the temporary root.
            appData.Delete(recursive: true);
        }
    }
}
