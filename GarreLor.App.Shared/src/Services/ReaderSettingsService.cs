/*
 * Keeps the reader's display settings in memory and mirrors them to browser storage through JS
 * interop and, for a logged-in user, to the API under their author id. InitializeAsync loads the
 * local copy first, then lets the server copy win when it differs. SetAsync coerces the new value,
 * publishes it, then writes it locally and remotely. The author id is looked up from the current
 * user's Sub and cached; auth changes trigger a resync or clear that cache. Storage and API errors
 * are swallowed, so the in-memory value stays in use.
 */
using Microsoft.JSInterop;
using System.Text.Json;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

public class ReaderSettingsService : IReaderSettingsService, IDisposable
{
    private readonly IJSRuntime _js;
    private readonly IAuthState _authState;
    private readonly IGarreLorApiClient _api;

    /// <summary>
    /// Null until a lookup finds an author, and again after logout.
    /// </summary>
    private int? _authorId;
    private ReaderSettingsDto _current = ReaderSettingsDto.Default;
    /// <summary>
    /// Set before the first await, so a second call made while loading is still running returns at
    /// once.
    /// </summary>
    private bool _initialized;

    public ReaderSettingsService(IJSRuntime js, IAuthState authState, IGarreLorApiClient api)
    {
        _js = js;
        _authState = authState;
        _api = api;

        _authState.OnAuthChanged += HandleAuthChanged;
    }

    public ReaderSettingsDto Current => _current;

    public event Action? OnChanged;

    public async Task InitializeAsync()
    {
        if (_initialized) return;
        _initialized = true;

        await LoadFromLocalStorageAsync();

        if (_authState.IsLoggedIn)
        {
            await TrySyncFromApiAsync();
        }
    }

    public async Task SetAsync(ReaderSettingsDto settings)
    {
        // The in-memory value is updated and listeners notified before any await, so the UI
        // changes even when storage or the API call fails.
        var coerced = ReaderSettingsDto.Coerce(settings);
        _current = coerced;
        OnChanged?.Invoke();

        await SaveToLocalStorageAsync(coerced);

        if (_authState.IsLoggedIn)
        {
            // API failures are ignored; the setting still persists locally.
            try
            {
                var authorId = await ResolveAuthorIdAsync();
                if (authorId is int id)
                {
                    await _api.UpdateReaderSettingsAsync(id, coerced);
                }
            }
            catch
            {
            }
        }
    }

    private async Task LoadFromLocalStorageAsync()
    {
        try
        {
            var json = await _js.InvokeAsync<string?>("garreLorReaderSettings.load");
            if (string.IsNullOrWhiteSpace(json)) return;
            var parsed = JsonSerializer.Deserialize<ReaderSettingsDto>(json);
            // Invalid or null parsed data leaves the defaults in place; stored settings reach the
            // listeners that are already on screen.
            if (ReaderSettingsDto.IsValid(parsed))
            {
                _current = parsed!;
                OnChanged?.Invoke();
            }
        }
        catch
        {
        }
    }

    private async Task SaveToLocalStorageAsync(ReaderSettingsDto settings)
    {
        try
        {
            var json = JsonSerializer.Serialize(settings);
            await _js.InvokeVoidAsync("garreLorReaderSettings.save", json);
        }
        catch
        {
        }
    }

    private async Task TrySyncFromApiAsync()
    {
        try
        {
            var authorId = await ResolveAuthorIdAsync();
            if (authorId is not int id) return;

            var remote = await _api.GetReaderSettingsAsync(id);
            if (!ReaderSettingsDto.IsValid(remote)) return;
            // Only a differing server copy replaces the current one, is written back to local
            // storage and raises OnChanged.
            if (!Equals(remote, _current))
            {
                _current = remote;
                await SaveToLocalStorageAsync(remote);
                OnChanged?.Invoke();
            }
        }
        catch
        {
        }
    }

    private async Task<int?> ResolveAuthorIdAsync()
    {
        if (_authorId is int cached) return cached;

        var userId = _authState.CurrentUser?.Sub;
        if (string.IsNullOrEmpty(userId)) return null;

        try
        {
            var author = await _api.GetAuthorByUserIdAsync(userId);
            // With no author found the cache stays empty, so the next call tries the lookup again.
            if (author is not null) _authorId = author.Id;
        }
        catch
        {
            return null;
        }

        return _authorId;
    }

    /// <summary>
    /// An event handler, hence async void; TrySyncFromApiAsync catches its own errors.
    /// </summary>
    private async void HandleAuthChanged()
    {
        if (_authState.IsLoggedIn)
        {
            await TrySyncFromApiAsync();
        }
        else
        {
            // Cleared so a later login resolves the id for whoever signs in.
            _authorId = null;
        }
    }

    public void Dispose()
    {
        _authState.OnAuthChanged -= HandleAuthChanged;
    }
}
