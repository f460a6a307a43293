namespace GarreLor.App.Shared.Services;

public interface ICultureService
{
    string CurrentCulture { get; }
    string[] SupportedCultures { get; }
    event Action? OnCultureChanged;
    /// <summary>
    /// Neither InitializeAsync nor SetCultureAsync takes a cancellation token.
    /// </summary>
    Task InitializeAsync();
    Task SetCultureAsync(string culture);
}
