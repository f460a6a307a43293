/*
 * Blazor admin page that manages the recipients of the daily analytics digest. Once the user is
 * signed in, it loads the recipients from the API and keeps them as a locally sorted list of
 * mutable row objects. Each action (toggle, remove, add, send now) makes one API call and then
 * updates that list in place, rather than refetching, except send now, which reloads. Each action
 * sets a busy flag and renders, then clears the flag and renders again in finally, so the UI shows
 * progress even when the call fails. Exceptions from actions go through ReportAsync to the log and
 * telemetry, and failures appear as toasts, or as _addStatus text for adds.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// Admin recipient list page: toggle the daily digest on/off per row, remove a row,
/// add a new address and trigger an immediate "send now".
/// </summary>
[Route("/management/analytics/digest")]
public partial class AnalyticsDigest : ComponentBase, IDisposable
{
    [Inject] private ILogger<AnalyticsDigest> Logger { get; set; } = default!;
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IClientTelemetry Telemetry { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    /// <summary>
    /// Kept ordered by email, ignoring case: ReloadAsync sorts when it loads and AddAsync re-sorts
    /// after inserting. Toggling never changes an email, so order holds. Rows are updated in place,
    /// so markup bound to a row instance sees its Busy and field changes.
    /// </summary>
    private readonly List<RecipientRow> _rows = new();

    private bool _loading = true;
    private bool _loadFailed;
    private bool _initialLoadDone;
    private bool _sending;
    private bool _adding;
    private string? _addStatus;

    /// <summary>Admin draft row — email/name/locale for a brand-new address.</summary>
    private string _draftEmail = string.Empty;
    private string _draftName = string.Empty;
    private string _draftLocale = "de";

    // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    /// <summary>
    /// The event may be raised outside the renderer's synchronization context, so the re-render is
    /// marshalled through InvokeAsync and the task discarded.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribing drops the auth service's reference to this component's handler once the page
    /// is gone.
    /// </summary>
    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Load here rather than in OnInitializedAsync, after the first render at which the user is
        // signed in. The flag stops a second load.
        if (AuthState.IsLoggedIn && !_initialLoadDone)
        {
            // Set before the await because ReloadAsync calls StateHasChanged, which re-enters
            // OnAfterRenderAsync while the fetch is still pending.
            _initialLoadDone = true;
            await ReloadAsync();
        }
    }

    private async Task ReloadAsync()
    {
        // Captured before the await so the log and telemetry describe the sign-in state when the
        // request began, even if it changes mid-request.
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        Logger.LogInformation(
            "Analytics digest recipients — fetching signedIn={SignedIn} sub={Sub}",
            wasLoggedInAtStart, AuthState.CurrentUser?.Sub);

        _loadFailed = false;
        _loading = true;
        // Renders the loading state before the request goes out.
        StateHasChanged();
        try
        {
            var list = await Api.GetAnalyticsDigestRecipientsAsync();
            // Reached only when the call returned, so a null result empties the list and flags
            // failure, while an exception leaves the previous rows on screen.
            _rows.Clear();
            if (list is not null)
            {
                // Case-insensitive ordering puts "alice" before "Bob", where ordinal ordering
                // would put "Bob" first.
                _rows.AddRange(list.OrderBy(r => r.Email, StringComparer.OrdinalIgnoreCase)
                    .Select(RecipientRow.From));
            }
            else
            {
                _loadFailed = true;
            }
        }
        catch (Exception ex)
        {
            _loadFailed = true;
            Logger.LogError(ex,
                "Analytics digest recipients — load failed signedIn={SignedIn} sub={Sub}",
                wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
            await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object>
            {
                ["page"] = "/management/analytics/digest",
                ["signedInAtStart"] = wasLoggedInAtStart,
                ["subAtStart"] = AuthState.CurrentUser?.Sub ?? "(none)"
            });
            // The tick suffix gives every failure toast a distinct Id.
            Toast.Show(new ToastNotification(
                Id: $"analytics-digest-load-failed-{DateTime.UtcNow.Ticks}",
                Title: L["Admin_LoadFailed_Title"].Value,
                Body: L["Admin_LoadFailed_Body"].Value,
                ActionUrl: null,
                Type: "error"));
        }
        finally
        {
            _loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Sends the row's current fields with only IsEnabled changed; the row itself keeps its old
    /// value until the server's copy comes back, so a failed save leaves it as it was.
    /// </summary>
    private async Task ToggleEnabledAsync(RecipientRow row, bool enabled)
    {
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        row.Busy = true;
        StateHasChanged();
        try
        {
            var saved = await Api.SaveAnalyticsDigestRecipientAsync(new SaveAnalyticsDigestRecipientRequest(
                Id: row.Id,
                Email: row.Email,
                DisplayName: row.DisplayName,
                Locale: row.Locale,
                IsEnabled: enabled));
            if (saved is null)
            {
                ShowToast("analytics-digest-save-failed", L["Analytics_Digest_SaveFailed"].Value, "error");
                return;
            }
            // The server's response replaces every field, including LastSentAtUtc.
            row.Apply(saved);
        }
        catch (Exception ex)
        {
            await ReportAsync(ex, "toggle");
            ShowToast("analytics-digest-save-failed", L["Analytics_Digest_SaveFailed"].Value, "error");
        }
        finally
        {
            row.Busy = false;
            StateHasChanged();
        }
    }

    private async Task RemoveAsync(RecipientRow row)
    {
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        row.Busy = true;
        StateHasChanged();
        try
        {
            var ok = await Api.DeleteAnalyticsDigestRecipientAsync(row.Id);
            if (!ok)
            {
                ShowToast("analytics-digest-remove-failed", L["Analytics_Digest_RemoveFailed"].Value, "error");
                return;
            }
            // The row leaves the list only after the API reports success; false or an exception
            // keeps it visible.
            _rows.Remove(row);
        }
        catch (Exception ex)
        {
            await ReportAsync(ex, "remove");
            ShowToast("analytics-digest-remove-failed", L["Analytics_Digest_RemoveFailed"].Value, "error");
        }
        finally
        {
            row.Busy = false;
            StateHasChanged();
        }
    }

    private async Task AddAsync()
    {
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        // A whitespace-only entry trims to empty and hits the required-field message without
        // calling the API.
        var email = _draftEmail.Trim();
        if (string.IsNullOrWhiteSpace(email))
        {
            _addStatus = L["Analytics_Digest_EmailRequired"].Value;
            StateHasChanged();
            return;
        }

        _adding = true;
        _addStatus = null;
        StateHasChanged();
        try
        {
            // A blank name is sent as null and a non-blank one trimmed; the locale goes as
            // selected, and new recipients always start enabled.
            var saved = await Api.SaveAnalyticsDigestRecipientAsync(new SaveAnalyticsDigestRecipientRequest(
                Id: null,
                Email: email,
                DisplayName: string.IsNullOrWhiteSpace(_draftName) ? null : _draftName.Trim(),
                Locale: _draftLocale,
                IsEnabled: true));
            if (saved is null)
            {
                _addStatus = L["Analytics_Digest_AddFailed"].Value;
                return;
            }
            // If the returned Id is already listed, that row is updated instead of a second row
            // being added.
            var existing = _rows.FirstOrDefault(r => r.Id == saved.Id);
            if (existing is null)
            {
                _rows.Add(RecipientRow.From(saved));
            }
            else
            {
                existing.Apply(saved);
            }
            _rows.Sort((a, b) => string.Compare(a.Email, b.Email, StringComparison.OrdinalIgnoreCase));
            // The draft locale is left as chosen, so several adds in a row keep the same language.
            _draftEmail = string.Empty;
            _draftName = string.Empty;
            _addStatus = L["Analytics_Digest_AddSuccess"].Value;
        }
        catch (Exception ex)
        {
            await ReportAsync(ex, "add");
            _addStatus = L["Analytics_Digest_AddFailed"].Value;
        }
        finally
        {
            _adding = false;
            StateHasChanged();
        }
    }

    private async Task SendNowAsync()
    {
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        _sending = true;
        StateHasChanged();
        try
        {
            var result = await Api.SendAnalyticsDigestNowAsync();
            if (result is null)
            {
                ShowToast("analytics-digest-send-failed", L["Analytics_Digest_SendFailed"].Value, "error");
                return;
            }
            // The localized format receives the sent, failed and skipped counts as its three
            // arguments.
            ShowToast(
                "analytics-digest-sent",
                L["Analytics_Digest_SendResult", result.Sent, result.Failed, result.Skipped].Value,
                "system");
            // Reloads so the rows show the server's state after the send. ReloadAsync handles its
            // own errors, so a reload failure shows the load-failed toast, not the send-failed
            // one, and _sending stays true until the reload finishes.
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            await ReportAsync(ex, "send-now");
            ShowToast("analytics-digest-send-failed", L["Analytics_Digest_SendFailed"].Value, "error");
        }
        finally
        {
            _sending = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// All toasts from this page share the digest title; only the Id prefix, body and type differ.
    /// </summary>
    private void ShowToast(string idPrefix, string body, string type) =>
        Toast.Show(new ToastNotification(
            Id: $"{idPrefix}-{DateTime.UtcNow.Ticks}",
            Title: L["Analytics_Digest_Title"].Value,
            Body: body,
            ActionUrl: null,
            Type: type));

    /// <summary>
    /// Returns the telemetry task unawaited; each caller awaits it before showing its own failure
    /// message.
    /// </summary>
    private Task ReportAsync(Exception ex, string action)
    {
        Logger.LogError(ex,
            "Analytics digest — {Action} failed sub={Sub}",
            action, AuthState.CurrentUser?.Sub);
        return Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object>
        {
            ["page"] = "/management/analytics/digest",
            ["action"] = action,
            ["subAtStart"] = AuthState.CurrentUser?.Sub ?? "(none)"
        });
    }

    /// <summary>
    /// Only locales starting with "en" get the English label, e.g. "en-GB"; anything else, such as
    /// "fr", gets the German one.
    /// </summary>
    private string LocaleLabel(string locale) =>
        locale.StartsWith("en", StringComparison.OrdinalIgnoreCase)
            ? L["Analytics_Digest_Language_En"].Value
            : L["Analytics_Digest_Language_De"].Value;

    /// <summary>
    /// The value is formatted as stored, with no time-zone conversion, and a null value shows the
    /// never-sent text.
    /// </summary>
    private string FormatLastSent(DateTime? lastSentUtc) =>
        lastSentUtc is { } value
            ? value.ToString("yyyy-MM-dd HH:mm") + " UTC"
            : L["Analytics_Digest_NeverSent"].Value;

    /// <summary>
    /// Trims, lowercases and replaces each character that is not a letter or digit with '-', so "
    /// A.b " becomes "a-b".
    /// </summary>
    private static string RowKey(RecipientRow row) =>
        new(row.Email.Trim().ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '-').ToArray());

    /// <summary>
    /// Mutable view model for one recipient; Busy is client-only state that no DTO sets.
    /// </summary>
    private sealed class RecipientRow
    {
        public int Id { get; set; }
        public string Email { get; set; } = string.Empty;
        public string? DisplayName { get; set; }
        public string Locale { get; set; } = "de";
        public bool IsEnabled { get; set; }
        public DateTime? LastSentAtUtc { get; set; }
        public bool Busy { get; set; }

        /// <summary>
        /// Delegates to Apply so the DTO-to-row mapping lives in one place.
        /// </summary>
        public static RecipientRow From(AnalyticsDigestRecipientDto dto)
        {
            var row = new RecipientRow();
            row.Apply(dto);
            return row;
        }

        /// <summary>
        /// Overwrites every server-owned field but leaves Busy alone, so callers clear it
        /// themselves in their finally blocks.
        /// </summary>
        public void Apply(AnalyticsDigestRecipientDto dto)
        {
            Id = dto.Id;
            Email = dto.Email;
            DisplayName = dto.DisplayName;
            Locale = dto.Locale;
            IsEnabled = dto.IsEnabled;
            LastSentAtUtc = dto.LastSentAtUtc;
        }
    }
}
