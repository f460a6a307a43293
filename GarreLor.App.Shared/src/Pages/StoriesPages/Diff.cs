/*
 * Blazor page at /stories/{Slug}/diff that compares two versions of one story. It loads the
 * story's version numbers, picks a from/to pair from the query string or falls back to the two
 * newest, then calls ReloadAsync. ReloadAsync either records why no comparison can be shown or
 * fetches the diff from the API. CellClass and RowClass turn diff lines into CSS class strings for
 * the markup. The pair must be set in _fromVersion and _toVersion before ReloadAsync runs, because
 * it validates those fields.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Content;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.StoriesPages;

[Route("/stories/{Slug}/diff")]
public partial class Diff : ComponentBase
{
    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;
    [Inject] private IStringLocalizer<StoriesResource> L { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    [Parameter] public string Slug { get; set; } = string.Empty;

    /// <summary>
    /// Raw query value; it may be absent or name a version that does not exist, and is only used
    /// after OnInitializedAsync checks it against _availableVersions.
    /// </summary>
    [Microsoft.AspNetCore.Components.SupplyParameterFromQuery(Name = "from")]
    public int? FromQuery { get; set; }

    [Microsoft.AspNetCore.Components.SupplyParameterFromQuery(Name = "to")]
    public int? ToQuery { get; set; }

    [Microsoft.AspNetCore.Components.Inject]
    private Microsoft.Extensions.Logging.ILogger<Diff> Logger { get; set; } = null!;

    private bool _isLoading;
    /// <summary>
    /// Kept in ascending order, so index ^2 and ^1 are the two newest versions.
    /// </summary>
    private IReadOnlyList<int> _availableVersions = Array.Empty<int>();
    private StoryDiffDto? _diff;
    private int? _fromVersion;
    private int? _toVersion;

    /// <summary>
    /// Why the page shows a status message instead of a comparison; null when a diff was requested.
    /// </summary>
    private DiffUnavailability? _unavailable;

    private enum DiffUnavailability
    {
        NoVersions,
        SingleVersion,
        InvalidPair,
    }

    protected override async Task OnInitializedAsync()
    {
        var versions = await ApiClient.GetStoryVersionsAsync(Slug);
        // Example: versions returned as 3, 1, 2 become [1, 2, 3].
        _availableVersions = versions.Select(v => v.Version).OrderBy(v => v).ToList();

        if (_availableVersions.Count >= 2)
        {
            // Example: with [1, 2, 3] and from=5, 5 is not present, so from falls back to 2; to=3
            // is present and kept.
            var from = FromQuery is { } q && _availableVersions.Contains(q) ? q : _availableVersions[^2];
            var to = ToQuery is { } r && _availableVersions.Contains(r) ? r : _availableVersions[^1];
            // A pair like from=2, to=2 is replaced by the two newest versions as a whole, even
            // though each half was individually valid.
            if (from == to)
            {
                from = _availableVersions[^2];
                to = _availableVersions[^1];
            }

            // Only query values that were actually supplied and then changed count as clamped;
            // absent values never trigger the log.
            var clamped = (FromQuery.HasValue && FromQuery != from) || (ToQuery.HasValue && ToQuery != to);
            if (clamped)
                Logger.LogInformation(
                    "Story diff: clamped an out-of-range version pair to the newest valid one. slug={Slug} requestedFrom={RequestedFrom} requestedTo={RequestedTo} from={From} to={To} available={Available}",
                    Slug, FromQuery, ToQuery, from, to, _availableVersions.Count);
            _fromVersion = from;
            _toVersion = to;
        }
        else if (_availableVersions.Count == 1)
        {
            // With one version both ends are equal; ReloadAsync reports SingleVersion from the
            // count before it ever checks the pair.
            _fromVersion = _availableVersions[0];
            _toVersion = _availableVersions[0];
        }
        await ReloadAsync();
    }

    private async Task ReloadAsync()
    {
        _diff = null;
        if (_availableVersions.Count == 0)
        {
            _unavailable = DiffUnavailability.NoVersions;
            Logger.LogInformation(
                "Story diff not requested: no versions are available to this viewer (age gate, unknown slug, hidden import, or a failed /versions call — GetStoryVersionsAsync returns [] for all four). slug={Slug}",
                Slug);
            return;
        }
        else if (_availableVersions.Count == 1)
        {
            _unavailable = DiffUnavailability.SingleVersion;
            Logger.LogInformation("Story diff not requested: the story has a single version. slug={Slug} version={Version}", Slug, _availableVersions[0]);
            return;
        }
        // Re-validates the pair from the fields alone, independent of how they were set, so an
        // unknown or equal pair never reaches the API.
        if (_fromVersion is not { } from || _toVersion is not { } to
            || !_availableVersions.Contains(from) || !_availableVersions.Contains(to)
            || from == to)
        {
            _unavailable = DiffUnavailability.InvalidPair;
            Logger.LogWarning(
                "Story diff not requested: the selected pair is not comparable. slug={Slug} from={From} to={To} available={Available}",
                Slug, _fromVersion, _toVersion, _availableVersions.Count);
            return;
        }

        // Clears any earlier reason so the status message does not show alongside a fresh diff.
        _unavailable = null;
        _isLoading = true;
        // The finally block resets the loading flag even if the call throws; the exception still
        // propagates.
        try { _diff = await ApiClient.GetStoryDiffAsync(Slug, from, to); }
        finally { _isLoading = false; }
    }

    private void GoBackToStory() => Navigation.NavigateTo($"/stories/{Slug}");

    /// <summary>
    /// The side value becomes a class modifier; a scene-break marker line adds an extra class, and
    /// null text never does.
    /// </summary>
    private static string CellClass(string side, string? text) =>
        "story-diff-page__cell story-diff-page__cell--" + side
        + (text is { } t && SceneBreak.IsMarkerLine(t) ? " story-diff-page__cell--scene-break" : "");

    /// <summary>
    /// Any line type not listed falls back to the plain row class with no modifier.
    /// </summary>
    private static string RowClass(DiffLineType t) => t switch
    {
        DiffLineType.Inserted => "story-diff-page__row story-diff-page__row--inserted",
        DiffLineType.Deleted => "story-diff-page__row story-diff-page__row--deleted",
        DiffLineType.Modified => "story-diff-page__row story-diff-page__row--modified",
        DiffLineType.Imaginary => "story-diff-page__row story-diff-page__row--imaginary",
        _ => "story-diff-page__row",
    };
}
