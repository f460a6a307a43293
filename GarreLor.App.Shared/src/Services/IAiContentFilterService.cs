namespace GarreLor.App.Shared.Services;

public interface IAiContentFilterService
{
    bool HideAiContent { get; }
    /// <summary>
    /// The event carries no arguments, so handlers read HideAiContent to get the new value.
    /// </summary>
    event Action? OnChanged;
    Task InitializeAsync(CancellationToken ct = default);
    Task SetAsync(bool hideAiContent, CancellationToken ct = default);
}
