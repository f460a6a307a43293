/*
 * Loads a story's audio versions once and keeps only the ready ones. It renders a select of their
 * voice names, and a change tells the shared player to switch to the chosen version. The list is
 * fetched in OnInitializedAsync with a token that Dispose cancels, so a fetch still running when
 * the component goes away is abandoned. The selected id is tracked locally and drives each
 * option's selected attribute.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using GarreLor.Domain.Entities;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Dropdown showing every <c>Ready</c> audio version of a story and
/// switching the global player to the selected one. Hidden when the story
/// has fewer than two ready versions.
/// </summary>
public class AudioVersionSwitcher : ComponentBase, IDisposable
{
    [Parameter] public int StoryId { get; set; }

    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAudioPlayerState PlayerState { get; set; } = default!;
    [Inject] private IStringLocalizer<AudioVersionSwitcherResource> Localizer { get; set; } = default!;

    /// <summary>
    /// Starts empty, so renders before the fetch returns produce nothing.
    /// </summary>
    private IReadOnlyList<AudioVersionDto> _readyVersions = Array.Empty<AudioVersionDto>();
    private int _selectedAudioId;
    private readonly CancellationTokenSource _cts = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Zero or one ready version renders nothing, since there is no choice to offer.
        if (_readyVersions.Count <= 1) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "audio-version-switcher");
        builder.AddAttribute(2, "data-testid", "audio-version-switcher");

        builder.OpenElement(3, "label");
        builder.AddAttribute(4, "class", "audio-version-switcher__label");
        builder.AddAttribute(5, "for", "audio-version-switcher-select");
        builder.AddContent(6, Localizer["Label"].Value);
        builder.CloseElement();

        builder.OpenElement(7, "select");
        builder.AddAttribute(8, "id", "audio-version-switcher-select");
        builder.AddAttribute(9, "class", "audio-version-switcher__select");
        builder.AddAttribute(10, "data-testid", "audio-version-select");
        builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnVersionChangedAsync));
        foreach (var version in _readyVersions)
        {
            builder.OpenElement(12, "option");
            builder.AddAttribute(13, "value", version.AudioId);
            builder.AddAttribute(14, "selected", version.AudioId == _selectedAudioId);
            builder.AddAttribute(15, "data-testid", "audio-version-option-" + version.AudioId);
            builder.AddContent(16, version.VoiceName);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        var versions = await ApiClient.GetAudioVersionsAsync(StoryId, _cts.Token);
        _readyVersions = versions
            .Where(v => v.Status == StoryAudioStatus.Ready)
            .ToList();
        var active = _readyVersions.FirstOrDefault(v => v.IsActive);
        // Example: ready ids 5 and 7 with 7 active select 7; with none active they select 5; with
        // no ready versions the result is 0, which matches no option.
        _selectedAudioId = active?.AudioId ?? _readyVersions.FirstOrDefault()?.AudioId ?? 0;
    }

    private async Task OnVersionChangedAsync(ChangeEventArgs e)
    {
        // The select posts its value as a string; a non-numeric value, or re-picking the current
        // version, does nothing.
        if (e.Value is string value && int.TryParse(value, out var audioId)
            && audioId != _selectedAudioId)
        {
            // Updated before awaiting the switch, so a render during the await already reflects
            // the new choice; it is not rolled back if the switch throws.
            _selectedAudioId = audioId;
            await PlayerState.SwitchVersionAsync(audioId);
        }
    }

    public void Dispose()
    {
        _cts.Cancel();
        _cts.Dispose();
    }
}
