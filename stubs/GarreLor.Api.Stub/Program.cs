// Stand-in for the GarreLor API server, which is not in this repository. It answers every request from a data folder
// given at its start and holds no answers of its own:
//
//   dotnet run --project stubs/GarreLor.Api.Stub -- --data <folder> [--urls http://127.0.0.1:5180 | --port 5180]
//
// Mapping: a request METHOD /a/b answers with the file <folder>/METHOD/a/b.json (the path "/" is
// <folder>/METHOD/index.json); the query string is ignored, and so is a trailing slash.
// - GET: the file's content (application/json) with 200, or 404 when there is none.
// - POST, PUT, PATCH: the sent body is kept, in memory, as the answer to a later GET of the same path (the folder's own
//   files are never changed). The write answers with <folder>/METHOD/a/b.json when that file exists, else with the
//   body it kept (204 when the body was empty).
// - DELETE: a later GET of the path answers 404. The delete answers with <folder>/DELETE/a/b.json when that file
//   exists, else 204 when the path held something, else 404.
// - Any other method answers from its own folder like GET.
// Every request is logged to the console as "METHOD /path -> status".
using System.Collections.Concurrent;

namespace GarreLor.Api.Stub;

public static class Program
{
    private const string DefaultUrl = "http://127.0.0.1:5180";

    public static async Task Main(string[] args)
    {
        var app = Create(args);
        await app.RunAsync();
    }

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var dataFolder = builder.Configuration["data"] is { Length: > 0 } data
            ? Path.GetFullPath(data)
            : throw new ArgumentException("Give the data folder: --data <folder>.");
        if (!Directory.Exists(dataFolder))
            throw new DirectoryNotFoundException($"The data folder '{dataFolder}' does not exist.");
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls(builder.Configuration["port"] is { Length: > 0 } port
                ? $"http://127.0.0.1:{port}"
                : DefaultUrl);
        }

        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        var store = new DataFolder(dataFolder);
        app.Logger.LogInformation("GarreLor API stand-in answering from {DataFolder}", dataFolder);

        app.Run(async context =>
        {
            var request = context.Request;
            try
            {
                await store.AnswerAsync(context);
            }
            finally
            {
                Console.WriteLine($"{request.Method} {request.Path}{request.QueryString} -> {context.Response.StatusCode}");
            }
        });
        return app;
    }

    private sealed class DataFolder(string root)
    {
        // What writes sent (path -> body and content type) and what deletes removed (path -> null), over the folder.
        private readonly ConcurrentDictionary<string, Written?> _overlay = new(StringComparer.Ordinal);

        public async Task AnswerAsync(HttpContext context)
        {
            var method = context.Request.Method.ToUpperInvariant();
            var path = context.Request.Path.Value?.Trim('/') is { Length: > 0 } p ? p : "index";

            switch (method)
            {
                case "POST" or "PUT" or "PATCH":
                    using (var body = new MemoryStream())
                    {
                        await context.Request.Body.CopyToAsync(body, context.RequestAborted);
                        var written = new Written(body.ToArray(), context.Request.ContentType ?? "application/json");
                        _overlay[path] = written;
                        if (!await TrySendFileAsync(context, method, path))
                            await SendAsync(context, written);
                    }

                    break;
                case "DELETE":
                    var held = Holds(path);
                    _overlay[path] = null;
                    if (!await TrySendFileAsync(context, method, path))
                        context.Response.StatusCode = held ? StatusCodes.Status204NoContent : StatusCodes.Status404NotFound;
                    break;
                case "GET" when _overlay.TryGetValue(path, out var kept):
                    if (kept is null)
                        context.Response.StatusCode = StatusCodes.Status404NotFound;
                    else
                        await SendAsync(context, kept);
                    break;
                default:
                    if (!await TrySendFileAsync(context, method, path))
                        context.Response.StatusCode = StatusCodes.Status404NotFound;
                    break;
            }
        }

        private bool Holds(string path) =>
            _overlay.TryGetValue(path, out var kept) ? kept is not null : FileFor("GET", path) is not null;

        private string? FileFor(string method, string path)
        {
            var methodFolder = Path.Combine(root, method);
            var file = Path.GetFullPath(Path.Combine(methodFolder, path + ".json"));
            // A path that climbs out of the method's folder ("..") holds nothing.
            return file.StartsWith(methodFolder + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(file)
                ? file
                : null;
        }

        private async Task<bool> TrySendFileAsync(HttpContext context, string method, string path)
        {
            if (FileFor(method, path) is not { } file)
                return false;
            context.Response.StatusCode = StatusCodes.Status200OK;
            context.Response.ContentType = "application/json";
            await context.Response.SendFileAsync(file, context.RequestAborted);
            return true;
        }

        private static async Task SendAsync(HttpContext context, Written written)
        {
            if (written.Body.Length == 0)
            {
                context.Response.StatusCode = StatusCodes.Status204NoContent;
                return;
            }

            context.Response.StatusCode = StatusCodes.Status200OK;
            context.Response.ContentType = written.ContentType;
            await context.Response.Body.WriteAsync(written.Body, context.RequestAborted);
        }
    }

    private sealed record Written(byte[] Body, string ContentType);
}
