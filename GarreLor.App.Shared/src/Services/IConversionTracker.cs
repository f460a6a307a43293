#nullable enable
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Revenue / install conversion tracking, distinct from diagnostics.
/// </summary>
public interface IConversionTracker
{
    /// <summary>
    /// Only eventName is required. The value, currency and dedupe key are all optional, so a bare
    /// event name is a valid call.
    /// </summary>
    Task TrackAsync(string eventName, decimal? value = null, string? currency = null, string? dedupeKey = null);

    /// <summary>
    /// Track a conversion attributed to a specific piece of content. The
    /// default implementation forwards to <see cref="TrackAsync(string, decimal?, string?, string?)"/>
    /// with the content id as the dedupe key.
    /// </summary>
    async Task TrackContentAsync(string eventName, ConversionContent content)
    {
        // Value and currency are not passed, so a content conversion carries no revenue.
        // ContentType is dropped here as well.
        await TrackAsync(eventName, dedupeKey: content.ContentId);
    }
}

/// <summary>
/// Attribution for a conversion naming the specific content (today: a story)
/// it bought/unlocked. <paramref name="ContentType"/> is a caller-supplied classification.
/// </summary>
public sealed record ConversionContent(string ContentId, string ContentType)
{
    /// <summary>
    /// Stories are tagged with this generic classification rather than a story-specific one.
    /// </summary>
    public const string StoryContentType = "product";

    /// <summary>
    /// The invariant culture keeps the id free of culture-specific formatting, so the dedupe key
    /// stays stable. For example, 12345 always becomes "12345".
    /// </summary>
    public static ConversionContent ForStory(int storyId) =>
        new(storyId.ToString(System.Globalization.CultureInfo.InvariantCulture), StoryContentType);
}

/// <summary>
/// Default for builds with no conversion-tracking SDK. Implements both
/// methods directly, so it does not rely on the interface's default implementation.
/// </summary>
public sealed class NoOpConversionTracker : IConversionTracker
{
    /// <inheritdoc />
    public Task TrackAsync(string eventName, decimal? value = null, string? currency = null,
        string? dedupeKey = null) => Task.CompletedTask;

    /// <inheritdoc />
    public Task TrackContentAsync(string eventName, ConversionContent content) => Task.CompletedTask;
}
