using System.Text.Json;

namespace GarreLor.App.Shared.Services;

/// <summary>Audio resume snapshot: position plus enough metadata to rebuild the mini-player on
/// cold start, even after all in-memory state is gone.</summary>
public sealed record AudioResumeState(
    int StoryId,
    string Slug,
    int ChapterId,     // PK of the track being played + the resume target on cold-start
    double PositionSeconds,
    string Title,      // chapter title (shown in the mini-player)
    string? CoverUrl,
    string AuthorName,
    DateTime UpdatedUtc);

/// <summary><see cref="IAudioResumeStore"/> implementation. Stores the state as a JSON payload via
/// <see cref="IResumeStateStorage"/>; all read/write/delete exceptions are swallowed — a broken store
/// silently loses the resume state, never crashes.</summary>
public sealed class AudioResumeStore : IAudioResumeStore
{
    /// <summary>
    /// Web defaults give camelCase, case-insensitive property names, so a payload written here
    /// reads back even if member casing is changed later; renaming a record member still drops that
    /// field.
    /// </summary>
    private static readonly JsonSerializerOptions s_json = new(JsonSerializerDefaults.Web);

    private readonly IResumeStateStorage _storage;

    public AudioResumeStore(IResumeStateStorage storage) => _storage = storage;

    /// <inheritdoc/>
    public Task SaveAsync(AudioResumeState state)
    {
        try { _storage.Write(JsonSerializer.Serialize(state, s_json)); } catch { /* swallowed */ }
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task<AudioResumeState?> GetAsync()
    {
        try
        {
            var json = _storage.Read();
            // A missing or blank payload means nothing was saved yet and yields null without
            // touching the deserializer.
            if (string.IsNullOrWhiteSpace(json)) return Task.FromResult<AudioResumeState?>(null);
            // A payload that parses but lacks fields comes back with default members rather than
            // null, so callers should still check ChapterId and Slug.
            return Task.FromResult<AudioResumeState?>(JsonSerializer.Deserialize<AudioResumeState>(json, s_json));
        }
        catch { return Task.FromResult<AudioResumeState?>(null); }
    }

    /// <inheritdoc/>
    public Task ClearAsync()
    {
        try { _storage.Delete(); } catch { /* swallowed */ }
        return Task.CompletedTask;
    }
}
