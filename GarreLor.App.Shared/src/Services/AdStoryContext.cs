/*
 * Tracks the current story id and ad placement, each stored as an int that is read and written
 * with Volatile so other threads see the latest value.
 */
using GarreLor.Ads.Abstractions;

namespace GarreLor.App.Shared.Services;

public sealed class AdStoryContext : IAdStoryContext
{
    private int _storyId;
    private int _placement;

    public int CurrentStoryId
    {
        get => Volatile.Read(ref _storyId);
        set => Volatile.Write(ref _storyId, value);
    }

    public AdPlacement CurrentPlacement
    {
        get => (AdPlacement)Volatile.Read(ref _placement);
        set => Volatile.Write(ref _placement, (int)value);
    }

    /// <summary>
    /// Two separate writes, not one atomic update.
    /// </summary>
    public void Set(AdPlacement placement, int storyId)
    {
        CurrentPlacement = placement;
        CurrentStoryId = storyId;
    }
}
