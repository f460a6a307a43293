/*
 * Drives the reader page of a two-chapter story through the router. It turns a page while the
 * browser's highlight clearing and the navigation to the new address are both held pending. It
 * then checks that the anonymous progress saved through JS interop names the chapter of the page
 * turned to.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AppShared;

/// <summary>The reader's saved resume point, through the reader page as the app routes it.</summary>
public sealed class ReaderResumeTests : IAsyncLifetime
{
    private readonly AppPageHost _app = new();

    public Task InitializeAsync() => Task.CompletedTask;

    public Task DisposeAsync() => _app.DisposeAsync().AsTask();

    [Fact]
    public void A_page_turn_saves_the_chapter_of_the_page_turned_to()
    {
        _app._answers["/api/stories/by-slug/the-lantern"] = """
            {"id":7,"title":"The Lantern","slug":"the-lantern","authorId":3,"description":"A walk.","chapterCount":2,"language":"en","chapters":[
              {"id":11,"storyId":7,"title":"Embers","content":"The lantern flickered.","orderIndex":1},
              {"id":12,"storyId":7,"title":"Ash","content":"Morning came grey.","orderIndex":2}]}
            """;
        // As in the app, the page turn waits on the browser (clearing a highlight), and the page's
        // new address arrives only later.
        var clear = _app._ctx.JSInterop.SetupModule("./_content/GarreLor.App.Shared/js/readerSelection.js")
            .SetupVoid("clearHighlight", _ => true);
        var cut = _app.RenderAt("/stories/the-lantern/read/1");
        cut.WaitForAssertion(() => Assert.Contains("The lantern flickered.", cut.Markup));
        // Registering a location-changing handler whose task stays pending holds the navigation
        // open, so the page's address still reads page 1 while the save happens.
        var browser = new TaskCompletionSource();
        using var urlLater = _app._ctx.Services.GetRequiredService<NavigationManager>()
            .RegisterLocationChangingHandler(_ => new ValueTask(browser.Task));

        cut.Find("[data-testid=reader-next-page]").Click();
        // Completing the clearHighlight call releases the page turn that was waiting on it.
        clear.SetVoidResult();

        // Exactly one save must occur, and its JSON must pair page 2 with chapter 12, the second
        // chapter, rather than with the chapter in the still-unchanged address.
        cut.WaitForAssertion(() => Assert.Contains("\"lastReadPage\":2,\"lastReadChapterId\":12",
            Assert.Single(_app._ctx.JSInterop.Invocations["garreLorAnonProgress.save"]).Arguments[0]!.ToString()));
        // Releases the held navigation once the assertion has passed.
        browser.SetResult();
    }
}
