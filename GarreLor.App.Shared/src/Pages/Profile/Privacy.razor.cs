namespace GarreLor.App.Shared.Pages.Profile;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Http;
using GarreLor.Domain.Entities.Legal;

/// <summary>
/// The self-service personal-data page. The
/// <see cref="GarreLor.App.Shared.Components.AdPrivacyPanel"/> already carries
/// the consent/privacy settings, so this page adds the GDPR Articles 15 / 17 /
/// 20 links and, for a signed-in reader, the download + erase actions.
/// </summary>
[Route("/profile/privacy")]
public partial class Privacy : IDisposable
{
    [Inject]
    private IDistributionChannelProvider DistributionChannel { get; set; } = default!;

    [Inject]
    private IFormFactor FormFactor { get; set; } = default!;

    [SupplyParameterFromQuery(Name = "export")]
    public string? ExportStatus { get; set; }

    private bool _disposed;
    private bool _isWebHost;
    private bool _isLoggedIn;
    private bool _isDownloading;
    private bool _isErasing;
    private bool _showEraseDialog;
    private StatusMessage? _downloadStatus;
    private StatusMessage? _eraseStatus;
    private DeletionStatusDto? _deletionStatus;
    private bool _deletionStatusProbed;

    // Cancels the in-flight download stream when the user navigates away, so a
    // large export cannot keep pulling from the API with nobody listening. Each
    // download run carries a bounded linked token cancelled at a timeout.
    private readonly CancellationTokenSource _lifetime = new();

    // Upper bound for one download run, including the JS interop save.
    internal static readonly TimeSpan DownloadInteropTimeout = TimeSpan.FromMinutes(10);

    /// <summary>
    /// A status line shown under the download or erase action.
    /// </summary>
    /// <param name="Message">The localized status text.</param>
    /// <param name="IsError">Whether the status is a failure.</param>
    private record StatusMessage(string Message, bool IsError);

    protected override void OnInitialized()
    {
        // On the web host the download is a plain link to the server export endpoint. That
        // endpoint reports failure by returning here with ?export=failed, which the check below
        // turns into the error status.
        _isWebHost = FormFactor.GetFormFactor() == "Web";
        _isLoggedIn = AuthState.IsLoggedIn;
        AuthState.OnAuthChanged += HandleAuthChanged;

        // A failed server-side export comes back with ?export=failed.
        if (string.Equals(ExportStatus, "failed", StringComparison.Ordinal))
        {
            _downloadStatus = new StatusMessage(L["Privacy_DownloadFailed"].Value, IsError: true);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Probing after the first render at which the user is signed in, and only once, keeps the
        // deletion-status call to once per page instance; guests never see the banner. A sign-in
        // after the first render re-renders the page through HandleAuthChanged.
        if (AuthState.IsLoggedIn && !_deletionStatusProbed)
        {
            _deletionStatusProbed = true;
            _ = AuthState.IsLoggedIn;
            // Best-effort probe for a pending-deletion banner.
            // A failure here must not blank the page, so the panel just stays
            // hidden.
            try
            {
                var status = await ApiClient.GetDeletionStatusAsync();
                _deletionStatus = status;
                if (status is not null)
                {
                    // A null status already matches the hidden banner, so a re-render is needed
                    // only when data arrived.
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Privacy page: deletion-status fetch failed. Banner will stay hidden; the page is still functional.");
            }
        }
    }

    private void HandleAuthChanged()
    {
        _isLoggedIn = AuthState.IsLoggedIn;
        // The auth event can be raised outside the renderer's context, so the render is marshalled
        // through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Picks the credits description key matching the build's distribution
    /// channel; other channels fall back to the generic description.
    /// </summary>
    private string CreditsDescriptionKey =>
        DistributionChannel.Group switch
        {
            LegalContentPolicyGroup.GooglePlay => "Privacy_Credits_Desc_GooglePlay",
            LegalContentPolicyGroup.AppleIos => "Privacy_Credits_Desc_AppleIos",
            LegalContentPolicyGroup.AppleMac => "Privacy_Credits_Desc_AppleMac",
            LegalContentPolicyGroup.NoPurchase => "Privacy_Credits_Desc_NoPurchase",
            LegalContentPolicyGroup.AmazonIap => "Privacy_Credits_Desc_AmazonIap",
            LegalContentPolicyGroup.SamsungIap => "Privacy_Credits_Desc_SamsungIap",
            _ => "Privacy_Credits_Desc",
        };

    /// <summary>
    /// Builds the inline GDPR-article link from the localized label and URL.
    /// </summary>
    private string BuildArticleLink(string article)
    {
        var label = L[$"Privacy_GdprArticle{article}Label"].Value;
        var url = L[$"Privacy_GdprArticle{article}Url"].Value;
        // The result is rendered as a MarkupString, so the localized label and URL enter the HTML
        // exactly as the resource gives them.
        return $"<a href=\"{url}\" target=\"_blank\" rel=\"noopener noreferrer\">{label}</a>";
    }

    /// <summary>
    /// Downloads the personal-data export and saves it via the JS bridge. Any
    /// failure gets an actionable message.
    /// </summary>
    private async Task HandleDownloadAsync()
    {
        // A second click while a run is active, or any click after disposal, is ignored. This
        // keeps a single export stream per page.
        if (_isDownloading || _disposed)
        {
            return;
        }

        _ = AuthState.IsLoggedIn;

        _isDownloading = true;
        _downloadStatus = null;
        StateHasChanged();

        // The linked source ends a run when the page is disposed or after DownloadInteropTimeout
        // (ten minutes), whichever comes first. The same token bounds both the API stream and the
        // JS save, and it is disposed when this method returns.
        using var stopAfterTimeout = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        stopAfterTimeout.CancelAfter(DownloadInteropTimeout);
        var downloadToken = stopAfterTimeout.Token;

        try
        {
            await using var stream = await ApiClient.OpenPersonalDataExportAsync(downloadToken);

            if (stream is null)
            {
                if (!_disposed)
                {
                    _downloadStatus = new StatusMessage(L["Privacy_DownloadFailed"].Value, IsError: true);
                }

                Logger.LogWarning("DSAR personal-data export UI: API returned no payload.");
                return;
            }

            // The file name is derived from the current UTC time.
            var fileName = PersonalDataExportDownload.FileName(DateTime.UtcNow);
            var ok = false;
            try
            {
                // The browser reads the export off a stream reference rather than
                // a JSON array.
                using var streamRef = new DotNetStreamReference(stream, leaveOpen: true);
                // The browser side reports success as a bool. If interop throws, including on
                // cancellation, ok stays false, so the reader sees the failed message rather than
                // no status.
                ok = await JS.InvokeAsync<bool>(
                    "garrelorDownload.fromStream",
                    downloadToken,
                    fileName,
                    "application/json",
                    streamRef);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "DSAR personal-data export download JS interop failed.");
            }

            if (!ok)
            {
                Logger.LogWarning("DSAR personal-data export UI: the browser did not save the file.");
            }

            // After Dispose the component must not change state or render. Every status write and
            // StateHasChanged here is gated on _disposed.
            if (!_disposed)
            {
                _downloadStatus = ok
                    ? new StatusMessage(L["Privacy_DownloadSuccess"].Value, IsError: false)
                    : new StatusMessage(L["Privacy_DownloadFailed"].Value, IsError: true);
            }
        }
        finally
        {
            _isDownloading = false;
            // _isDownloading is always reset so the button re-enables, but the render is skipped
            // once the page is gone.
            if (!_disposed)
            {
                StateHasChanged();
            }
        }
    }

    /// <summary>Opens the shared <see cref="Components.ConfirmDialog"/> for erasure.</summary>
    private void ShowEraseDialog() => _showEraseDialog = true;

    private void HideEraseDialog() => _showEraseDialog = false;

    private async Task HandleEraseConfirmAsync()
    {
        // The dialog closes on every confirm, even when the early return below skips a repeat
        // erase.
        _showEraseDialog = false;

        if (_isErasing)
        {
            return;
        }

        _ = AuthState.IsLoggedIn;

        _isErasing = true;
        _eraseStatus = null;
        StateHasChanged();

        try
        {
            var result = await ApiClient.ErasePersonalDataAsync();

            if (result is null)
            {
                _eraseStatus = new StatusMessage(L["Privacy_EraseFailed"].Value, IsError: true);
                Logger.LogWarning("DSAR personal-data erasure UI: API returned no payload.");
                return;
            }

            // The total mixes anonymised and deleted row counts into one number for the message.
            // For example, 4 sessions anonymised and 2 favorites deleted, with everything else
            // zero, shows 6.
            var totalRows =
                result.AnalyticsSessionsAnonymised
                + result.AnalyticsEventsAnonymised
                + result.RecommendationsDeleted
                + result.ReadingProgressDeleted
                + result.FavoritesDeleted
                + result.CommentLikesDeleted
                + result.PageCommentLikesDeleted
                + result.ChapterRatingsDeleted
                + result.StoryRatingsDeleted
                + result.SearchHistoryDeleted
                + result.FollowingDeleted
                + result.FollowersDeleted
                + result.NotificationRecipientsDeleted
                + result.NotificationsAnonymised
                + result.NotificationPreferencesDeleted
                + result.NewsletterSubscriptionsDeleted
                + result.SupportTicketsAnonymised
                + result.TestChallengeAttemptsDeleted
                + result.ReportsAnonymised
                + result.AdminBlockEventsAnonymised;
            // Privacy_EraseSuccess takes the total as its {0} placeholder.
            _eraseStatus = new StatusMessage(string.Format(L["Privacy_EraseSuccess"], totalRows), IsError: false);
        }
        finally
        {
            _isErasing = false;
            StateHasChanged();
        }
    }

    public void Dispose()
    {
        _disposed = true;
        // Unsubscribing stops the auth service from calling into a disposed page. Cancelling
        // _lifetime ends any download still running.
        AuthState.OnAuthChanged -= HandleAuthChanged;
        // Stops any in-flight download.
        _lifetime.Cancel();
    }
}
