/*
 * Checks the API stub against a temporary data folder, where a file at METHOD/path.json answers
 * that request. It also checks that a POSTed body is kept, so a later GET on the same path returns
 * it, and that a path with no file gets 404.
 */
using System.Net;
using System.Text;

namespace GarreLor.Tests.Start;

public class ApiStubTests
{
    [Fact]
    public async Task Api_stand_in_answers_from_its_data_folder_keeps_writes_and_404s_the_rest()
    {
        var data = Directory.CreateTempSubdirectory("garrelor-api-stub-");
        try
        {
            Directory.CreateDirectory(Path.Combine(data.FullName, "GET", "api"));
            var stories = """[{"id":1,"title":"First light"}]""";
            await File.WriteAllTextAsync(Path.Combine(data.FullName, "GET", "api", "stories.json"), stories);

            // Port 0 lets the OS pick a free port; app.Urls holds the bound address only after
            // StartAsync.
            await using var app = GarreLor.Api.Stub.Program.Create(["--urls", "http://127.0.0.1:0", "--data", data.FullName]);
            await app.StartAsync();
            using var http = new HttpClient { BaseAddress = new Uri(app.Urls.First()) };

            // The query string plays no part in the lookup, so /api/stories?page=1 still gets
            // stories.json.
            Assert.Equal(stories, await http.GetStringAsync("/api/stories?page=1"));

            var rating = """{"storyId":1,"stars":5}""";
            using (var posted = await http.PostAsync("/api/stories/1/rating", new StringContent(rating, Encoding.UTF8, "application/json")))
                Assert.True(posted.IsSuccessStatusCode);
            Assert.Equal(rating, await http.GetStringAsync("/api/stories/1/rating"));

            using var unknown = await http.GetAsync("/api/unknown");
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        }
        finally
        {
            data.Delete(recursive: true);
        }
    }
}
