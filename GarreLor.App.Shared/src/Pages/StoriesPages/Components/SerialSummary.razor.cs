using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using System.Globalization;

namespace GarreLor.App.Shared.Pages.StoriesPages.Components;

/// <summary>
/// Reader-facing serial summary card on story detail. Renders nothing unless
/// <see cref="IsSerialized"/> is set; shows the released part count, the next expected
/// installment or ongoing state, and the subscribe controls.
/// </summary>
public partial class SerialSummary : ComponentBase
{
    private bool _isSubscribed;
    private bool _busy;
    private bool _failed;

    /// <summary>
    /// The story id whose subscription status is currently loaded &mdash; the
    /// <see cref="OnParametersSetAsync"/> guard against redundant fetches.
    /// </summary>
    private int? _statusLoadedForStoryId;

    /// <summary>
    /// Story-level <c>IsSerialized</c> flag. Defaults to <c>false</c>, in which case the
    /// component renders nothing.
    /// </summary>
    [Parameter]
    public bool IsSerialized { get; set; }

    /// <summary>
    /// Number of released parts shown in the count label.
    /// </summary>
    [Parameter]
    public int ReleasedPartCount { get; set; }

    /// <summary>
    /// Date the next installment is expected. <c>null</c> with
    /// <see cref="IsComplete"/> false shows the ongoing message instead.
    /// </summary>
    [Parameter]
    public DateTime? NextInstallmentExpectedAt { get; set; }

    /// <summary>
    /// Completion flag &mdash; when true, neither the next-installment nor the ongoing copy is shown.
    /// </summary>
    [Parameter]
    public bool IsComplete { get; set; }

    /// <summary>
    /// Story id &mdash; queries the reader's subscription status.
    /// </summary>
    [Parameter]
    public int StoryId { get; set; }

    /// <summary>
    /// Whether the reader may subscribe; false shows a sign-in hint instead of the subscribe controls.
    /// </summary>
    [Parameter]
    public bool CanSubscribe { get; set; }

    /// <summary>
    /// Whether subscriptions are available; false hides the whole subscribe section.
    /// </summary>
    [Parameter]
    public bool SubscriptionsAvailable { get; set; }

    [Inject]
    private IGarreLorApiClient ApiClient { get; set; } = null!;

    [Inject]
    private IAuthState AuthState { get; set; } = null!;

    [Inject]
    private IStringLocalizer<StoriesResource> L { get; set; } = null!;

    protected override async Task OnParametersSetAsync()
    {
        // Any earlier subscription error is cleared on every parameter set.
        _failed = false;

        // Without a signed-in reader, an enabled subscribe section and a valid story, no status
        // request is made and the cached story id is dropped so a later return refetches.
        if (!IsSerialized || !SubscriptionsAvailable || !CanSubscribe || StoryId <= 0)
        {
            _isSubscribed = false;
            _statusLoadedForStoryId = null;
            return;
        }

        // The status only needs refreshing for a different story.
        if (_statusLoadedForStoryId == StoryId)
        {
            return;
        }

        // Set before the await so a parameter set arriving mid-request for the same story does not
        // start a second fetch.
        _statusLoadedForStoryId = StoryId;

        _ = AuthState.IsLoggedIn;

        _isSubscribed = await ApiClient.IsSubscribedToStoryAsync(StoryId);
    }

    private async Task SetSubscriptionAsync(bool subscribe)
    {
        _ = AuthState.IsLoggedIn;

        // A second click during a request is dropped; the disabled attribute alone may not stop a
        // click already queued.
        if (_busy)
        {
            return;
        }

        var previous = _isSubscribed;
        // The button flips optimistically before the request completes and is restored from
        // previous on failure.
        _isSubscribed = subscribe;
        _busy = true;
        _failed = false;

        try
        {
            var ok = subscribe
                ? await ApiClient.SubscribeToStoryAsync(StoryId)
                : await ApiClient.UnsubscribeFromStoryAsync(StoryId);

            if (!ok)
            {
                _isSubscribed = previous;
                _failed = true;
            }
        }
        catch (Exception)
        {
            _isSubscribed = previous;
            _failed = true;
        }
        finally
        {
            // In finally so an exception from the API call does not leave both buttons disabled.
            _busy = false;
        }
    }

    private static string FormatPromisedDate(DateTime value)
        => value.Date.ToString("d", CultureInfo.CurrentUICulture);

    /// <summary>
    /// Exactly one part uses its own singular string; zero and larger counts use the plural string
    /// with a grouped number, e.g. 1200 in en-US shows as "1,200".
    /// </summary>
    private string ReleasedCountLabel
        => ReleasedPartCount == 1
            ? L["StoryDetail_SerialOnePartReleased"].Value
            : L["StoryDetail_SerialPartsReleased",
                ReleasedPartCount.ToString("N0", CultureInfo.CurrentUICulture)].Value;
}
