/*
 * Renders the listen page through the app's router after signing in and starting playback of story
 * 7. That story's only audio track has null segments. The test checks that the page then shows the
 * chapter's content as its transcript, and that neither error boundary appears.
 */
using Bunit;
using GarreLor.App.Shared.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AppShared;

/// <summary>The read-along transcript, through the listen page as the app routes it.</summary>
public sealed class ReadAlongTests : IAsyncLifetime
{
    private readonly AppPageHost _app = new();

    public Task InitializeAsync() => Task.CompletedTask;

    public Task DisposeAsync() => _app.DisposeAsync().AsTask();

    [Fact]
    public async Task A_track_without_segments_shows_its_chapter_text()
    {
        const string story = """
            {"id":7,"title":"The Lantern","slug":"the-lantern","authorId":3,"description":"A walk.","chapterCount":1,"language":"en","chapters":[
              {"id":11,"storyId":7,"title":"Embers","content":"The lantern flickered.","orderIndex":1}]}
            """;
        // The same story JSON is served by id and by slug: the player loads story 7 by id, while
        // the listen route names it by slug.
        _app._answers["/api/stories/7"] = story;
        _app._answers["/api/stories/by-slug/the-lantern"] = story;
        _app._answers["/api/stories/7/audio"] = """
            {"storyId":7,"voiceName":"Ava","provider":0,"status":3,"tracks":[
              {"chapterId":11,"orderIndex":1,"blobUrl":"","durationSeconds":30,"status":2,"totalDurationSeconds":30,"segments":null}]}
            """;
        await _app.SignInAsync(); // the sample profile is a premium member
        // Playback is started before rendering, so the listen page finds a current story and track
        // already in the shared player state.
        await _app._ctx.Services.GetRequiredService<IAudioPlayerState>().LoadAndPlayAsync(7);

        var cut = _app.RenderAt("/stories/the-lantern/listen");

        cut.WaitForAssertion(() => Assert.Contains("The lantern flickered.", cut.Markup));
        // With no error boundary in the markup, the chapter text came from a normal render and not
        // from a page that failed partway.
        Assert.Empty(cut.FindAll("[data-testid=page-error-boundary], [data-testid=app-error-boundary]"));
    }
}
