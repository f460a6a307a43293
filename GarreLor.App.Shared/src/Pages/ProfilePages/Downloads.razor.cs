/*
 * Shows the user's offline stories, loading them only when the download manager reports support
 * and the user is signed in and premium. Initialisation reads the sign-in and premium flags from
 * the auth state and subscribes to its change event, which then reloads or clears the list.
 * ReloadAsync rebuilds the story list, per-story audio and size lookups, and the header total from
 * the offline cache and audio store. Removal takes two steps: ShowRemoveDialog records the pending
 * id, then HandleRemoveConfirmAsync deletes that story through the download manager, drops it from
 * the list and recomputes the total.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.ProfilePages;

/// <summary>
/// Profile → Downloads page (P3).
///
/// Lists every story the user has downloaded for offline listening with
/// size, cover and a per-row Remove action. Total storage used is shown
/// in the header. Premium-gated.
/// </summary>
[Route("/profile/downloads")]
public partial class Downloads : IDisposable
{
    [Inject] private IStringLocalizer<DownloadsResource> L { get; set; } = default!;
    [Inject] private IOfflineAudioStore Audio { get; set; } = default!;
    [Inject] private IOfflineStoryCache Cache { get; set; } = default!;
    [Inject] private IOfflineDownloadManager DownloadManager { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    private List<StoryDetailDto> _stories = new();
    private readonly Dictionary<int, long> _bytesByStory = new();
    private readonly Dictionary<int, bool> _hasAudioByStory = new();
    private string _storageText = string.Empty;
    private bool _isLoggedIn;
    private bool _isPremium;
    private bool _isLoading;
    private bool _showRemove;
    private int? _pendingRemoveId;

    protected override async Task OnInitializedAsync()
    {
        // When downloads aren't supported the page stays empty and no auth handler is subscribed.
        if (!DownloadManager.IsSupported)
        {
            return;
        }

        _isLoggedIn = AuthState.IsLoggedIn;
        _isPremium = AuthState.CurrentUser?.IsPremium ?? false;
        // Lets later sign-in or premium changes refresh the page; Dispose removes the handler.
        AuthState.OnAuthChanged += HandleAuthChanged;

        if (_isLoggedIn && _isPremium)
        {
            await ReloadAsync();
        }
    }

    /// <summary>
    /// Reload the list from offline storage. Pass showSkeleton=false from
    /// pull-to-refresh so the list stays visible while the reload completes.
    /// </summary>
    private async Task ReloadAsync(bool showSkeleton = true)
    {
        if (showSkeleton)
        {
            _isLoading = true;
            // Renders before the awaits so the skeleton shows while storage is read.
            StateHasChanged();
        }

        try
        {
            var downloaded = await Cache.ListDownloadedAsync();
            // Both lookups are rebuilt from scratch so stories no longer downloaded keep no stale
            // entries.
            _bytesByStory.Clear();
            _hasAudioByStory.Clear();

            foreach (var story in downloaded)
            {
                var hasAudio = await Audio.HasAudioAsync(story.Id);
                _hasAudioByStory[story.Id] = hasAudio;

                // Size is queried only for stories with audio; the others read as 0 through
                // BytesFor.
                if (hasAudio)
                {
                    _bytesByStory[story.Id] = await Audio.GetStoryBytesAsync(story.Id);
                }
            }

            _stories = downloaded.ToList();

            // The header total comes straight from the audio store rather than from summing
            // per-story sizes.
            var totalBytes = await Audio.GetTotalBytesAsync();
            _storageText = HumanizeBytes(totalBytes);
        }
        finally
        {
            // Reset in finally so a failed read still clears the loading state, while the
            // exception still propagates.
            _isLoading = false;
        }
    }

    private bool HasAudio(int storyId)
    {
        // Ids missing from the lookup count as having no audio.
        return _hasAudioByStory.TryGetValue(storyId, out var has) && has;
    }

    private void ShowRemoveDialog(int storyId)
    {
        _pendingRemoveId = storyId;
        _showRemove = true;
    }

    private void HideRemoveDialog()
    {
        _showRemove = false;
        _pendingRemoveId = null;
    }

    private async Task HandleRemoveConfirmAsync()
    {
        // The dialog closes before the id check, so a confirm with no pending id still dismisses
        // it.
        _showRemove = false;
        if (_pendingRemoveId is not { } storyId)
        {
            return;
        }

        _pendingRemoveId = null;
        await DownloadManager.RemoveAsync(storyId, CancellationToken.None);
        // Filters the story out locally instead of reloading every story from storage.
        _stories = _stories.Where(s => s.Id != storyId).ToList();

        var totalBytes = await Audio.GetTotalBytesAsync();
        _storageText = HumanizeBytes(totalBytes);
    }

    private async void HandleAuthChanged()
    {
        _isLoggedIn = AuthState.IsLoggedIn;
        _isPremium = AuthState.CurrentUser?.IsPremium ?? false;

        if (_isLoggedIn && _isPremium)
        {
            // InvokeAsync runs the reload on the component's dispatcher.
            await InvokeAsync(() => ReloadAsync());
        }
        else
        {
            // Signing out or losing premium empties the visible list and header total.
            _stories = new List<StoryDetailDto>();
            _storageText = string.Empty;
        }

        await InvokeAsync(StateHasChanged);
    }

    private long BytesFor(int storyId)
    {
        return _bytesByStory.TryGetValue(storyId, out var bytes) ? bytes : 0;
    }

    /// <summary>
    /// Convert a byte count to a short MB string. Keep at one decimal place
    /// until we cross the 100 MB mark, after which we round to a whole
    /// number so the UI stays readable.
    /// </summary>
    private static string HumanizeBytes(long bytes)
    {
        // Zero and negative counts both give "0 MB".
        if (bytes <= 0)
        {
            return "0 MB";
        }

        const double mb = 1024.0 * 1024.0;
        var mbValue = bytes / mb;
        // For example, 157,286,400 bytes is 150 MB, giving "150 MB". 1,572,864 bytes gives "1.5
        // MB", and exactly 2,097,152 bytes gives "2 MB" because "0.#" drops a zero decimal.
        if (mbValue >= 100)
        {
            return $"{Math.Round(mbValue)} MB";
        }
        // Invariant culture keeps a dot as the decimal separator whatever the user's locale.
        return mbValue.ToString("0.#", CultureInfo.InvariantCulture) + " MB";
    }

    public void Dispose()
    {
        AuthState.OnAuthChanged -= HandleAuthChanged;
    }
}
