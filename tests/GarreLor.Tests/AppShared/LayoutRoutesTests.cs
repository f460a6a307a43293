using Bunit;
using GarreLor.App.Shared;

namespace GarreLor.Tests.AppShared;

/// <summary>
/// <see cref="Routes"/> with the app shell, through GarreLor.App.Shared's own service implementations and the
/// GarreLor API client against a local handler; JS interop is bUnit's, in loose mode.
/// </summary>
public sealed class LayoutRoutesTests : IAsyncLifetime
{
    // No answers: the API stand-in with an empty data folder, 404 for everything.
    private readonly AppPageHost _app = new();

    public Task InitializeAsync() => Task.CompletedTask;

    public Task DisposeAsync() => _app.DisposeAsync().AsTask();

    [Fact]
    public void Routes_renders_the_app_shell_and_routes_to_a_page()
    {
        var cut = _app.RenderAt("/");

        cut.WaitForAssertion(() =>
        {
            Assert.NotNull(cut.Find(".app-layout .app-sidebar .side-nav"));
            Assert.NotNull(cut.Find(".app-main .top-header"));
            Assert.NotNull(cut.Find(".app-main .bottom-nav"));
            Assert.NotNull(cut.Find("main#main-content [data-testid=home-page]"));
        });
        Assert.Contains(_app._seen, p => p.Contains(" /api/"));
    }
}
