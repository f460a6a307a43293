/*
 * Loads the playback data for a shared narration whenever parameters are set, with a loading flag
 * that the markup can read. A blank token skips the API call and yields null, and a missing result
 * is logged without the token.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Narrations;

public partial class SharedNarration : ComponentBase
{
    [Parameter]
    public string Token { get; set; } = string.Empty;

    private PersonalNarrationPlaybackDto? _playback;
    private bool _loading = true;

    protected override async Task OnParametersSetAsync()
    {
        _loading = true;
        // A null, empty or whitespace token never reaches the API, so `_playback` stays null.
        _playback = string.IsNullOrWhiteSpace(Token)
            ? null
            : await ApiClient.GetSharedNarrationAsync(Token);

        if (_playback is null)
        {
            // Only the token's length is logged, so the token itself does not appear in logs.
            Logger.LogDebug(
                "SharedNarration: no playback for token (redacted, len={Length})",
                Token.Length);
        }

        _loading = false;
    }
}
