using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using System;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Ga4;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Authorization;
using Microsoft.JSInterop;

namespace GarreLor.App.Shared.Pages.Settings
{
    /// <summary>
    /// Per-user notification preferences — toggle in-app, push, email
    /// for each event family we surface to readers.
    ///
    /// Layout:
    ///   * Section-grouped table with a header row (Event · Toast · Push · Email).
    ///     Sections come from <see cref="NotificationPreferenceLayout"/>;
    ///     mandatory events are hidden, staff-only events are hidden
    ///     from non-staff users.
    ///   * Localised event labels + section titles.
    ///
    /// JS interop:
    ///   1. <c>window.garreLorPush.getPermissionStatus()</c> returns
    ///      one of <c>granted | denied | default | unsupported*</c>.
    ///      The page paints the appropriate UI:
    ///        <c>granted</c>            = success message + Enable hidden
    ///        <c>denied</c>             = denied message
    ///        <c>default</c>/<c>null</c> = Enable button visible
    ///        <c>unsupported*</c>       = "not supported" notice
    ///   2. Preferences are saved when the user submits the form.
    ///
    /// Diagnostics: every push branch logs to <c>ILogger</c>; log lines
    /// are tagged with the "NotificationPreferences:" prefix.
    /// </summary>
    public partial class NotificationPreferencesPage : ComponentBase
    {
        [Microsoft.AspNetCore.Components.Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
        [Microsoft.AspNetCore.Components.Inject] private IAuthState AuthState { get; set; } = default!;
        [Microsoft.AspNetCore.Components.Inject] private NavigationManager Navigation { get; set; } = default!;

        [Microsoft.AspNetCore.Components.Inject] private IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// Form-factor gate: the browser-push panel and its
        /// <c>garreLorPush.*</c> JS calls are only used on the Web host.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject] private IFormFactor FormFactor { get; set; } = default!;

        /// <summary>
        /// Structured logger for the push permission bridge results.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject] private ILogger<NotificationPreferencesPage> Logger { get; set; } = default!;

        [Microsoft.AspNetCore.Components.Inject] private IStringLocalizer<NotificationsResource> L { get; set; } = default!;

        /// <summary>
        /// Native push permission bridge. When
        /// <see cref="INativePushPermission.IsAvailable"/> is true the page
        /// shows the native push panel, whose Enable button calls
        /// <see cref="INativePushPermission.RequestPermissionAsync"/>.
        /// Otherwise the native panel stays hidden.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject] private INativePushPermission NativePush { get; set; } = default!;

        /// <summary>
        /// _rows holds every visible row in API order, and it is what SaveAsync sends. _groups
        /// holds references to these same Row objects, so a checkbox toggled in the grouped table
        /// changes the row that gets saved.
        /// </summary>
        private readonly List<Row> _rows = new();

        /// <summary>
        /// Prefs grouped by section title for the .razor's grouped tbody
        /// rendering. Built once in <c>OnInitializedAsync</c> from the DTO
        /// list (filtered + ordered to match
        /// <see cref="NotificationPreferenceLayout"/>). Sections with no
        /// matching prefs are dropped — no empty <c>&lt;tbody&gt;</c>
        /// elements rendered.
        /// </summary>
        private List<(string SectionTitleKey, List<Row> Rows)> _groups = new();
        private bool _loading = true;
        private bool _saving;
        private bool _isSignedIn;

        /// <summary>
        /// Staff flag cached at load time; staff-only events are hidden
        /// from everyone else.
        /// </summary>
        private bool _isPlatformStaff;
        private bool _saveError;
        private string? _statusMessage;

        /// <summary>Newsletter daily edition subscription flag. Default-off; opt-in required.</summary>
        private bool _newsletterDaily;
        /// <summary>Newsletter weekly edition subscription flag. Default-off; opt-in required.</summary>
        private bool _newsletterWeekly;
        private bool _newsletterSubscribedAtLoad;

        /// <summary>
        /// Opt-in banner state. True when the user has not yet made an
        /// opt-in/out decision — the page renders a one-time consent
        /// banner with its own subscribe and dismiss actions. Separate
        /// from _newsletterDaily/_newsletterWeekly so the banner can hide
        /// itself after either of its actions fires.
        /// </summary>
        private bool _showOptInBanner;
        private bool _savingBanner;

        /// <summary>
        /// Per-user "Release notes" opt-in flag. Independent of the
        /// newsletter opt-in banner.
        /// </summary>
        private bool _releaseNotesEnabled;

        /// <summary>
        /// Browser-push (web) branch — shows the browser push panel.
        /// </summary>
        private bool _showBrowserPushPanel;

        /// <summary>Browser-push permission status snapshot from <c>window.garreLorPush</c>.</summary>
        private string? _browserPushStatus;

        /// <summary>True while the browser Notification permission round-trip is in flight.</summary>
        private bool _enablingPush;

        /// <summary>
        /// Native-push branch — true when the host implements
        /// <see cref="INativePushPermission"/>; shows the native push panel.
        /// </summary>
        private bool _showNativePushPanel;

        /// <summary>True once the host's native notification permission is granted.</summary>
        private bool _nativePushGranted;

        /// <summary>True while the native Enable round-trip is in flight.</summary>
        private bool _enablingNativePush;

        protected override async Task OnInitializedAsync()
        {
            _isSignedIn = AuthState.IsLoggedIn;
            if (!_isSignedIn)
            {
                _loading = false;
                return;
            }

            // A null CurrentUser passes null roles to PolicyRoleMap. Whatever that returns decides
            // whether staff-only events are shown. The result is read once here and not re-checked
            // for the life of the page.
            _isPlatformStaff = PolicyRoleMap.IsAuthorized("Platform.Staff", AuthState.CurrentUser?.Roles);

            _ = AuthState.IsLoggedIn;
            // Mandatory events have no visible row, and staff-only events
            // are skipped for non-staff users.
            var prefs = await ApiClient.GetNotificationPreferencesAsync();
            // Keys compare ordinally, so event types must match the API's casing exactly to land
            // in a section.
            var rowByType = new Dictionary<string, Row>(StringComparer.Ordinal);
            foreach (var p in prefs)
            {
                if (NotificationPreferenceLayout.MandatoryHidden.Contains(p.EventType))
                {
                    continue;
                }
                if (!_isPlatformStaff &&
                    NotificationPreferenceLayout.StaffOnly.Contains(p.EventType))
                {
                    continue;
                }
                // Each channel flag is copied from the DTO. The true defaults on Row only apply if
                // a Row is built without these initialisers.
                var row = new Row(p.EventType)
                {
                    InAppEnabled = p.InAppEnabled,
                    PushEnabled = p.PushEnabled,
                    EmailEnabled = p.EmailEnabled,
                };
                _rows.Add(row);
                // The lookup holds only rows that survived the mandatory and staff filters. The
                // grouping below drops every event type missing from it, so a hidden event can
                // never come back through BuildGroups.
                rowByType[p.EventType] = row;
            }

            // Group rows by section title (resource key) → tbody in
            // the .razor. Sections without visible rows are dropped.
            _groups = NotificationPreferenceLayout.BuildGroups(
                    prefs.Select(p => p.EventType),
                    _isPlatformStaff)
                .Select(g => (
                    g.Section,
                    g.EventTypes.Where(rowByType.ContainsKey).Select(e => rowByType[e]).ToList()))
                .Where(g => g.Item2.Count > 0)
                .ToList();

            _ = AuthState.IsLoggedIn;
            var newsletter = await ApiClient.GetNewsletterPreferencesAsync();
            if (newsletter is not null)
            {
                _newsletterDaily = newsletter.DailyEnabled;
                _newsletterWeekly = newsletter.WeeklyEnabled;
                // Snapshot of whether any edition was on when the page loaded. SaveAsync compares
                // against it so the GA4 subscribe event fires only on a change from none to some.
                _newsletterSubscribedAtLoad = newsletter.DailyEnabled || newsletter.WeeklyEnabled;
                // Show the opt-in banner only while the user hasn't made
                // an opt-in/out decision yet.
                _showOptInBanner = !newsletter.HasMadeDecision;
            }

            _ = AuthState.IsLoggedIn;
            var releaseNotes = await ApiClient.GetReleaseNotesPreferenceAsync();
            if (releaseNotes is not null)
            {
                _releaseNotesEnabled = releaseNotes.Enabled;
            }

            _loading = false;
        }

        /// <summary>
        /// Conversion and GA4 tracking for newsletter opt-ins made on this page.
        /// </summary>
        [Inject] private IConversionTracker ConversionTracker { get; set; } = default!;
        [Inject] private IGa4EventTracker Ga4 { get; set; } = default!;

        /// <summary>
        /// One-click newsletter opt-in from the banner. Setting both
        /// Daily and Weekly to true persists via the existing PUT and
        /// hides the banner on success. On failure the banner stays
        /// visible so the user can retry and the save error is shown.
        /// The "Dismiss" action calls the dedicated dismiss endpoint
        /// instead.
        /// </summary>
        private async Task OptInFromBannerAsync()
        {
            // This guard, together with the disabled buttons, keeps subscribe and dismiss from
            // running at the same time or twice.
            if (_savingBanner)
            {
                return;
            }
            _ = AuthState.IsLoggedIn;
            _savingBanner = true;
            try
            {
                var ok = await ApiClient.SetNewsletterPreferencesAsync(new NewsletterPreferencesUpdateDto(true, true));
                if (ok)
                {
                    _newsletterDaily = true;
                    _newsletterWeekly = true;
                    _showOptInBanner = false;
                    await ConversionTracker.TrackAsync("Lead");
                    await Ga4.TrackNewsletterSubscribeAsync("notification-preferences");
                    // Updating the baseline here stops a later form save from firing a second
                    // subscribe event for this same opt-in.
                    _newsletterSubscribedAtLoad = true;
                }
                else
                {
                    // The banner stays visible on failure, and the shared status line under the
                    // form shows the error.
                    _saveError = true;
                    _statusMessage = L["Notifications_Preferences_SaveFailed"];
                }
            }
            finally
            {
                _savingBanner = false;
            }
        }

        private async Task DismissOptInBannerAsync()
        {
            if (_savingBanner)
            {
                return;
            }
            _ = AuthState.IsLoggedIn;
            _savingBanner = true;
            try
            {
                var ok = await ApiClient.DismissNewsletterOptInBannerAsync();
                // On failure the banner stays up and no message is set, so a failed dismiss gives
                // no feedback.
                if (ok)
                {
                    _showOptInBanner = false;
                }
            }
            finally
            {
                _savingBanner = false;
            }
        }

        /// <summary>
        /// Reads the push permission status on the first render so the
        /// status panel and the Enable button reflect the user's actual
        /// notification opt-in. Only runs for signed-in users.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Permission reads need JS or the host bridge, so they run only after the first
            // render. They are skipped for signed-out users because those users never see the
            // panels.
            if (!firstRender || !_isSignedIn)
            {
                return;
            }

            // Native branch runs before the form-factor gate, so a
            // registered native bridge always paints the native-push panel.
            if (NativePush.IsAvailable)
            {
                // The panel is shown before the permission read. If the read throws,
                // _nativePushGranted stays false and the Enable button is offered.
                _showNativePushPanel = true;
                try
                {
                    _nativePushGranted = await NativePush.HasPermissionAsync();
                    Logger.LogInformation(
                        "NotificationPreferences: native push status read granted={Granted}",
                        _nativePushGranted);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(
                        ex,
                        "NotificationPreferences: native push status read threw — leaving granted=false");
                }

                StateHasChanged();
                // This return means the browser-push panel is never shown on a host with a native
                // bridge, even on Web.
                return;
            }

            // No native bridge — the browser-push panel is only shown
            // on the Web form factor.
            var formFactor = FormFactor.GetFormFactor();
            // Any form factor other than exactly "Web" skips the garreLorPush call entirely, and
            // no push panel is shown.
            if (formFactor != "Web")
            {
                return;
            }

            _showBrowserPushPanel = true;

            try
            {
                var status = await JS.InvokeAsync<string>("garreLorPush.getPermissionStatus");
                // The status is stored verbatim. A value the page does not recognise shows the
                // default message but no Enable button, because the button renders only for
                // "default" or null.
                _browserPushStatus = status;
                Logger.LogInformation(
                    "NotificationPreferences: browser push status read status={Status}",
                    _browserPushStatus);
            }
            catch (Exception ex)
            {
                // Bridge call failed — leave _browserPushStatus null so
                // the Enable button still renders for a retry.
                Logger.LogWarning(
                    ex,
                    "NotificationPreferences: browser push status read threw — leaving status=null so the Enable button renders for retry");
            }

            StateHasChanged();
        }

        /// <summary>
        /// Native Enable handler. Round-trips the host bridge so the OS
        /// notification-permission prompt fires on the user's click and
        /// records the result.
        /// </summary>
        private async Task EnableNativePushAsync()
        {
            // The flag check blocks re-entry. StateHasChanged right after setting it disables the
            // button and shows the "enabling" text before the OS prompt appears.
            if (_enablingNativePush)
            {
                return;
            }

            _enablingNativePush = true;
            StateHasChanged();

            try
            {
                _nativePushGranted = await NativePush.RequestPermissionAsync();
                Logger.LogInformation(
                    "NotificationPreferences: native push permission requested granted={Granted}",
                    _nativePushGranted);
            }
            catch (Exception ex)
            {
                // Reset _nativePushGranted to false so the user can retry
                // the prompt.
                Logger.LogError(
                    ex,
                    "NotificationPreferences: native push RequestPermissionAsync threw — leaving granted=false so the user can retry");
                // If the request throws, the state is forced back to not granted so the Enable
                // button shows again for a retry.
                _nativePushGranted = false;
            }
            finally
            {
                _enablingNativePush = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Asks the browser for notification permission. The bridge's
        /// response is stored as-is; when the call throws the status
        /// falls back to 'default' so the Enable button stays visible
        /// and the user can retry.
        /// </summary>
        private async Task EnableBrowserPushAsync()
        {
            // The flag check blocks a second click while the browser prompt is still open.
            if (_enablingPush)
            {
                return;
            }

            _enablingPush = true;
            StateHasChanged();

            try
            {
                var status = await JS.InvokeAsync<string>("garreLorPush.requestPermission");
                _browserPushStatus = status;
                Logger.LogInformation(
                    "NotificationPreferences: browser push permission requested status={Status}",
                    _browserPushStatus);
            }
            catch (Exception ex)
            {
                // Bridge call threw — fall back to 'default' so the user
                // can retry the Enable flow.
                Logger.LogError(
                    ex,
                    "NotificationPreferences: browser push requestPermission threw — preserving 'default' so the user can retry. (Was incorrectly coerced to 'unsupported' before the bug-#14 fix.)");
                // If the request throws, the status is set to "default" instead of being left as
                // it was, so the Enable button always comes back after a failure.
                _browserPushStatus = "default";
            }
            finally
            {
                _enablingPush = false;
                StateHasChanged();
            }
        }

        private async Task SaveAsync()
        {
            _ = AuthState.IsLoggedIn;
            // _saving disables the submit button, but there is no early return. A second submit
            // that arrives before the re-render would start another save.
            _saving = true;
            // The previous message is cleared so that a stale success or failure line is not shown
            // while this save runs.
            _statusMessage = null;

            var dtos = _rows
                .Select(r => new NotificationPreferenceDto(r.EventType, r.InAppEnabled, r.PushEnabled, r.EmailEnabled))
                .ToList();

            var notifOk = await ApiClient.SetNotificationPreferencesAsync(dtos);

            // Round-trip the newsletter opt-in toggles in the same save flow.
            _ = AuthState.IsLoggedIn;
            var newsletterUpdate = new NewsletterPreferencesUpdateDto(_newsletterDaily, _newsletterWeekly);
            var newsletterOk = await ApiClient.SetNewsletterPreferencesAsync(newsletterUpdate);

            // Fire the GA4 subscribe event only when the user goes from no
            // subscription to a subscription; switching between daily and
            // weekly does not re-fire.
            if (newsletterOk)
            {
                var subscribedNow = _newsletterDaily || _newsletterWeekly;
                if (subscribedNow && !_newsletterSubscribedAtLoad)
                {
                    await Ga4.TrackNewsletterSubscribeAsync("notification-preferences-save");
                }
                _newsletterSubscribedAtLoad = subscribedNow;
            }

            // "Release notes" opt-in rides the same save chain.
            _ = AuthState.IsLoggedIn;
            var releaseNotesUpdate = new ReleaseNotesPreferenceUpdateDto(_releaseNotesEnabled);
            var releaseNotesOk = await ApiClient.SetReleaseNotesPreferenceAsync(releaseNotesUpdate);

            // Only the overall result is reported, so the user is not told which of the three
            // saves failed.
            var ok = notifOk && newsletterOk && releaseNotesOk;
            _saveError = !ok;
            _statusMessage = ok
                ? L["Notifications_Preferences_Saved"]
                : L["Notifications_Preferences_SaveFailed"];
            _saving = false;
        }

        /// <summary>
        /// Localised label for the event-type row. Unknown event types fall
        /// back to a Humanize transform so a new backend event doesn't
        /// silently blank out in the UI.
        /// </summary>
        private string GetEventLabel(string eventType) => eventType switch
        {
            "author.followed"               => L["Notifications_Preferences_Event_AuthorFollowed"],
            "story.rated"                   => L["Notifications_Preferences_Event_StoryRated"],
            "story.commented"               => L["Notifications_Preferences_Event_StoryCommented"],
            "comment.replied"               => L["Notifications_Preferences_Event_CommentReplied"],
            "story.published"               => L["Notifications_Preferences_Event_StoryPublished"],
            "story.favorited"               => L["Notifications_Preferences_Event_StoryFavorited"],
            "newsletter.daily"              => L["Notifications_Preferences_Event_NewsletterDaily"],
            "newsletter.weekly"             => L["Notifications_Preferences_Event_NewsletterWeekly"],
            "story.chapter_published"       => L["Notifications_Preferences_Event_StoryChapterPublished"],
            "story.installment_published"   => L["Notifications_Preferences_Event_StoryInstallmentPublished"],
            "story.serial_completed"        => L["Notifications_Preferences_Event_StorySerialCompleted"],
            "story.milestone.reads"         => L["Notifications_Preferences_Event_StoryReadsMilestone"],
            "story.milestone.favorites"     => L["Notifications_Preferences_Event_StoryFavoritesMilestone"],
            "author.milestone.followers"    => L["Notifications_Preferences_Event_AuthorFollowersMilestone"],
            "story.completed"               => L["Notifications_Preferences_Event_StoryCompleted"],
            "story.audio_ready"             => L["Notifications_Preferences_Event_StoryAudioReady"],
            "comment.thread_activity"       => L["Notifications_Preferences_Event_CommentThreadActivity"],
            "reading.resume_reminder"       => L["Notifications_Preferences_Event_ReadingResumeReminder"],
            "recommendation.weekly"         => L["Notifications_Preferences_Event_RecommendationWeekly"],
            "user.birthday"                 => L["Notifications_Preferences_Event_UserBirthday"],
            "voice.offer_requested"         => L["Notifications_Preferences_Event_VoiceOfferRequested"],
            "voice.offer_message"           => L["Notifications_Preferences_Event_VoiceOfferMessage"],
            "voice.offer_quoted"            => L["Notifications_Preferences_Event_VoiceOfferQuoted"],
            "voice.offer_declined"          => L["Notifications_Preferences_Event_VoiceOfferDeclined"],
            "voice.work_delivered"          => L["Notifications_Preferences_Event_VoiceWorkDelivered"],
            "voice.revision_requested"      => L["Notifications_Preferences_Event_VoiceRevisionRequested"],
            "voice.work_approved"           => L["Notifications_Preferences_Event_VoiceWorkApproved"],
            "voice.payout_setup_needed"     => L["Notifications_Preferences_Event_VoicePayoutSetupNeeded"],
            "voice.clone_ready"             => L["Notifications_Preferences_Event_VoiceCloneReady"],
            "voice.clone_failed"            => L["Notifications_Preferences_Event_VoiceCloneFailed"],
            "voice.rerecord_approved"       => L["Notifications_Preferences_Event_VoiceReRecordApproved"],
            "voice.rerecord_denied"         => L["Notifications_Preferences_Event_VoiceReRecordDenied"],
            "comment.liked"                 => L["Notifications_Preferences_Event_CommentLiked"],
            "support.ticket_replied"        => L["Notifications_Preferences_Event_SupportTicketReplied"],
            "story.gift_opened"             => L["Notifications_Preferences_Event_StoryGiftOpened"],
            "trophy.earned"                 => L["Notifications_Preferences_Event_TrophyEarned"],
            "moderation.content_reported"   => L["Notifications_Preferences_Event_ModerationContentReported"],
            "moderation.content_removed"    => L["Notifications_Preferences_Event_ModerationContentRemoved"],
            "moderation.warning"            => L["Notifications_Preferences_Event_ModerationWarning"],
            "moderation.account_blocked"    => L["Notifications_Preferences_Event_ModerationAccountBlocked"],
            "content.blg.article_received"  => L["Notifications_Preferences_Event_BlgArticleReceived"],
            _ => Humanize(eventType),
        };

        /// <summary>
        /// Optional one-line hint shown under the event label for events
        /// whose copy benefits from extra context. Returns null when no
        /// hint is needed.
        /// </summary>
        private string? GetEventDescription(string eventType) => eventType switch
        {
            "content.blg.article_received" => L["Notifications_Preferences_Event_BlgArticleReceived_Description"].Value,
            _ => null,
        };

        /// <summary>
        /// Turns an event type with no localised label into readable text by swapping '.' and '_'
        /// for spaces and upper-casing the first character. For example, "story.milestone.reads"
        /// becomes "Story milestone reads". Only the first character changes case; the rest is kept
        /// as sent.
        /// </summary>
        private static string Humanize(string s)
        {
            // Convert "author.followed" → "Author followed" for forward
            // compatibility. Localised copy still wins when present.
            var spaced = s.Replace('.', ' ').Replace('_', ' ').Trim();
            // When the spaced string trims to nothing, for example an input of "._", the raw input
            // is returned as-is. That also avoids indexing spaced[0] on an empty string.
            return spaced.Length switch
            {
                0 => s,
                _ => char.ToUpperInvariant(spaced[0]) + spaced[1..],
            };
        }

        record Row(string EventType)
        {
            public bool InAppEnabled { get; set; } = true;
            public bool PushEnabled { get; set; } = true;
            public bool EmailEnabled { get; set; } = true;
        }
    }
}
