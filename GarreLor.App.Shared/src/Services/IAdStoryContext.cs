using GarreLor.Ads.Abstractions;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Both properties have public setters, so Set is not the only way to change them.
/// </summary>
public interface IAdStoryContext
{
    int CurrentStoryId { get; set; }
    AdPlacement CurrentPlacement { get; set; }
    void Set(AdPlacement placement, int storyId);
}
