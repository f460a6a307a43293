using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Assistant;

/// <summary>
/// Registers the user-self executors the assistant widget exposes once a session starts:
/// the mutation tools (<c>update_profile_field</c> — a whitelisted subset of the
/// author's own, non-sensitive profile fields — and <c>edit_display_name</c> — opening the
/// profile/account page pre-filled with the proposed name parts) plus the service-desk
/// prefill navigation tools (<c>prefill_support_request</c> / <c>prefill_refund_request</c> —
/// navigation only), and exposes the pending profile-field change as observable
/// state the widget's confirmation panel binds to. Never receives a user id from the
/// assistant — the tools operate strictly on the signed-in principal.
/// </summary>
/// <remarks>
/// Display-name editing is intentionally a navigation hand-off rather than a direct write:
/// routing the user to the existing form keeps every name-change policy in one place.
///
/// Each executor's own outcome text doubles as the result handed back to the LLM for its
/// confirmation sentence.
/// </remarks>
public sealed class AssistantProfileToolProvider
{
    /// <summary>
    /// The exact <c>field</c> values this provider accepts — the single whitelist both the
    /// executor's argument validation and the confirmation panel's label/display resolution
    /// reference, so the two can never drift apart.
    /// </summary>
    internal static readonly IReadOnlyList<string> Whitelist =
        [FieldBio, FieldNewsletterSubscribed];

    /// <summary>
    /// These constants are compile-time values, so the Whitelist initializer above can reference
    /// them even though they are declared below it.
    /// </summary>
    internal const string FieldBio = "bio";
    internal const string FieldNewsletterSubscribed = "newsletter_subscribed";
    internal const string AccountPagePath = "/profile/account";

    private readonly IGarreLorApiClient _api;
    private readonly IAuthState _authState;
    private readonly NavigationManager _navigation;
    private readonly IToastService _toast;
    private readonly IStringLocalizer<AssistantResource> _l;
    private readonly IAssistantToolRegistry _registry;

    public AssistantProfileToolProvider(
        IGarreLorApiClient api,
        IAuthState authState,
        NavigationManager navigation,
        IToastService toast,
        IStringLocalizer<AssistantResource> localizer,
        IAssistantToolRegistry registry)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _authState = authState ?? throw new ArgumentNullException(nameof(authState));
        _navigation = navigation ?? throw new ArgumentNullException(nameof(navigation));
        _toast = toast ?? throw new ArgumentNullException(nameof(toast));
        _l = localizer ?? throw new ArgumentNullException(nameof(localizer));
        _registry = registry ?? throw new ArgumentNullException(nameof(registry));
    }

    /// <summary>The whitelisted field change awaiting the user's explicit confirmation, or null when none.</summary>
    public PendingProfileFieldChange? Pending { get; private set; }

    /// <summary>Fires whenever <see cref="Pending"/> changes (set on propose, cleared on confirm/cancel).</summary>
    public event Action? PendingChanged;

    /// <summary>
    /// Registers the profile tools; disposing the returned handle unregisters them.
    /// </summary>
    public IDisposable Register()
    {
        // The capacity of 4 matches the four tools registered below. Add a tool there and this
        // becomes a hint only, not a limit.
        List<IDisposable> registered = new(4);
        try
        {
            registered.Add(_registry.Register(
                "update_profile_field", UpdateProfileFieldAsync));
            registered.Add(_registry.Register(
                "edit_display_name", EditDisplayNameAsync));
            registered.Add(_registry.Register(
                "prefill_support_request", PrefillSupportRequestAsync));
            registered.Add(_registry.Register(
                "prefill_refund_request", PrefillRefundRequestAsync));
            // The handles are copied into an array, so later changes to this list cannot affect
            // what the composite disposes.
            return new CompositeDisposable(registered.ToArray());
        }
        catch
        {
            // A partial registration must not leak the tools that did succeed.
            for (int i = registered.Count - 1; i >= 0; i--)
            {
                // Disposal runs in reverse registration order. If Dispose throws here, the
                // remaining handles are left registered and that exception replaces the original
                // one.
                registered[i].Dispose();
            }

            // A bare rethrow keeps the registry's original exception and stack trace for the
            // caller.
            throw;
        }
    }

    /// <summary>
    /// Pre-fills the profile/account page's name inputs via its query-string hand-off
    /// (<c>first=</c>/<c>middle=</c>/<c>last=</c>, URL-encoded) and navigates there — this
    /// tool deliberately never calls an API itself.
    /// </summary>
    internal Task<AssistantToolResult> EditDisplayNameAsync(JsonElement args)
    {
        string? first = GetStringArg(args, "first_name");
        string? middle = GetStringArg(args, "middle_name");
        string? last = GetStringArg(args, "last_name");

        // Blank or whitespace-only parts are left out entirely, so the account page never receives
        // an empty key such as "first=".
        List<string> parts = new(3);
        if (!string.IsNullOrWhiteSpace(first))
        {
            parts.Add("first=" + Uri.EscapeDataString(first));
        }

        if (!string.IsNullOrWhiteSpace(middle))
        {
            parts.Add("middle=" + Uri.EscapeDataString(middle));
        }

        if (!string.IsNullOrWhiteSpace(last))
        {
            parts.Add("last=" + Uri.EscapeDataString(last));
        }

        // For example, first "Mary Jo" and last "Lee" give
        // "/profile/account?first=Mary%20Jo&last=Lee". With no usable parts, the plain page opens.
        string path = parts.Count > 0
            ? AccountPagePath + "?" + string.Join("&", parts)
            : AccountPagePath;

        _navigation.NavigateTo(path);

        // The outcome text is what the LLM paraphrases back as its confirmation sentence —
        // telling it the user still has to review and save keeps that sentence accurate.
        return Task.FromResult(new AssistantToolResult(
            Success: true,
            Message: "Opened the account page — the user reviews the name and saves it themselves.",
            Data: null));
    }

    internal async Task<AssistantToolResult> UpdateProfileFieldAsync(JsonElement args)
    {
        string? field = GetStringArg(args, "field");
        string? value = GetStringArg(args, "value");

        // A missing or non-string field arrives as null and appears as '' in the message. Listing
        // the allowed fields lets the LLM retry with a valid key.
        if (field is null || !Whitelist.Contains(field))
        {
            string allowed = string.Join(", ", Whitelist);
            return new AssistantToolResult(
                Success: false,
                Message: $"Cannot update '{field}'. Allowed fields: {allowed}.",
                Data: null);
        }

        // An empty string is rejected for every field, so this path can never clear the bio to "".
        if (string.IsNullOrEmpty(value))
        {
            return new AssistantToolResult(Success: false, Message: "A value is required.", Data: null);
        }

        // bool.TryParse is case-insensitive and trims whitespace, so " TRUE " is accepted. The
        // later bool.Parse calls rely on this check having passed.
        if (field == FieldNewsletterSubscribed && !bool.TryParse(value, out _))
        {
            return new AssistantToolResult(
                Success: false,
                Message: "newsletter_subscribed must be 'true' or 'false'.",
                Data: null);
        }

        // No "Not signed in" early-return: the tool runs inside an authenticated session.
        _ = _authState.IsLoggedIn;

        // Resolve the *current* value for the chosen field and the author id the confirmed
        // write needs, so the confirmation panel can show a real before/after, and so a
        // failed lookup becomes a "Couldn't load that" tool result instead of an exception.
        int authorId = 0;
        string oldValue;
        try
        {
            if (field == FieldBio)
            {
                // The bio lives on the author record, found via the signed-in user's id — the
                // tool deliberately never accepts a user id from the assistant.
                string? userId = _authState.CurrentUser?.Sub;
                if (string.IsNullOrEmpty(userId))
                {
                    return CouldNotLoad();
                }

                AuthorDto? author = await _api.GetAuthorByUserIdAsync(userId);
                if (author is null)
                {
                    return CouldNotLoad();
                }

                authorId = author.Id;
                oldValue = author.Bio;
            }
            else
            {
                NewsletterPreferencesDto? prefs = await _api.GetNewsletterPreferencesAsync();
                // Missing preferences count as unsubscribed. Being subscribed to either cadence
                // counts as subscribed, which mirrors the single toggle that writes both cadences.
                bool subscribedOld = prefs is not null && (prefs.DailyEnabled || prefs.WeeklyEnabled);
                oldValue = FormatSubscribed(subscribedOld);
            }
        }
        catch
        {
            // Any exception from the lookups, including one from the API client, becomes the same
            // soft tool result, so no pending change is created.
            return CouldNotLoad();
        }

        // Only the display form is localized. The raw value is kept separately so
        // ConfirmPendingAsync can parse it again.
        string newValue = field == FieldNewsletterSubscribed
            ? FormatSubscribed(bool.Parse(value))
            : value;

        // A new proposal replaces any earlier one that is still unconfirmed. Only one change can
        // be pending at a time.
        Pending = new PendingProfileFieldChange(
            Field: field,
            FieldLabel: HumanizeField(field),
            OldValue: oldValue,
            NewValue: value,
            NewValueDisplay: newValue,
            AuthorId: authorId);
        // Pending is assigned before the event fires, so handlers always read the new state.
        PendingChanged?.Invoke();

        // Only "the user must confirm" — the widget panel is the sole source of truth for the
        // confirm/cancel buttons.
        return new AssistantToolResult(
            Success: true,
            Message: "Confirmation shown to the user.",
            Data: null);
    }

    /// <summary>
    /// Applies the pending whitelisted field change, then clears it and toasts the result.
    /// A no-op when <see cref="Pending"/> is null. Invoked by the widget's confirmation
    /// panel, never by the assistant itself.
    /// </summary>
    public async Task ConfirmPendingAsync()
    {
        // Pending is captured in a local so that a CancelPending or a new proposal during the
        // await cannot change which change gets written.
        PendingProfileFieldChange? pending = Pending;
        if (pending is null)
        {
            return;
        }

        _ = _authState.IsLoggedIn;

        bool success;
        try
        {
            // The AuthorId resolved when the change was proposed is used here. Nothing is looked
            // up again at confirm time.
            success = pending.Field switch
            {
                FieldBio => await _api.UpdateAuthorBioAsync(pending.AuthorId, pending.NewValue),
                FieldNewsletterSubscribed => await UpdateNewsletterAsync(bool.Parse(pending.NewValue)),
                _ => false,
            };
        }
        catch
        {
            success = false;
        }

        // Pending is cleared on both success and failure, so a failed write needs a fresh proposal
        // rather than a retry of this one.
        Pending = null;
        _toast.Show(new ToastNotification(
            Id: $"assistant-profile-update-{DateTime.UtcNow.Ticks}",
            Title: success ? _l["ProfileUpdateSuccess"] : _l["ProfileUpdateFailure"],
            Body: "",
            ActionUrl: "",
            Type: success ? "system" : "error"));
        // The event fires after the toast, so the panel closes only once the user has been told
        // the outcome.
        PendingChanged?.Invoke();
    }

    /// <summary>Discards the pending change without writing anything.</summary>
    public void CancelPending()
    {
        // When nothing is pending, the event is not raised, so bound components do not re-render
        // for nothing.
        if (Pending is null)
        {
            return;
        }

        Pending = null;
        PendingChanged?.Invoke();
    }

    private async Task<bool> UpdateNewsletterAsync(bool subscribed) =>
        // One newsletter toggle subscribes for both cadences.
        await _api.SetNewsletterPreferencesAsync(
            new NewsletterPreferencesUpdateDto(DailyEnabled: subscribed, WeeklyEnabled: subscribed));

    /// <summary>
    /// Navigates to the help/contact form prefilled with the assistant's compiled summary
    /// via its query-string hand-off, for the user to review and submit themselves —
    /// navigation only.
    /// </summary>
    internal Task<AssistantToolResult> PrefillSupportRequestAsync(JsonElement args)
    {
        string? category = GetStringArg(args, "category");
        string? summary = GetStringArg(args, "summary");

        if (string.IsNullOrWhiteSpace(summary))
        {
            return Task.FromResult(new AssistantToolResult(
                Success: false,
                Message: "A summary is required.",
                Data: null));
        }

        // For example, category "billing" with summary "card declined" gives "billing: card
        // declined". With no category, the summary is used alone.
        string body = string.IsNullOrWhiteSpace(category) ? summary : category + ": " + summary;
        // The combined text goes into the form's subject, and the bare summary goes into its body.
        NavigateToPrefilledForm(body, summary);

        return Task.FromResult(new AssistantToolResult(
            Success: true,
            Message: "Navigated to the prefilled support form — the user reviews and submits it.",
            Data: null));
    }

    internal Task<AssistantToolResult> PrefillRefundRequestAsync(JsonElement args)
    {
        string? reference = GetStringArg(args, "reference");
        string? reason = GetStringArg(args, "reason");

        if (string.IsNullOrWhiteSpace(reference) || string.IsNullOrWhiteSpace(reason))
        {
            return Task.FromResult(new AssistantToolResult(
                Success: false,
                Message: "Both a reference and a reason are required.",
                Data: null));
        }

        // For example, a localized prefix "Refund request" and reference "A-17" give the subject
        // "Refund request A-17". The reason becomes the body.
        string subject = _l["RefundRequestSubjectPrefix"].Value + " " + reference;
        NavigateToPrefilledForm(subject, reason);

        return Task.FromResult(new AssistantToolResult(
            Success: true,
            Message: "Navigated to the prefilled refund request form — the user reviews and submits it.",
            Data: null));
    }

    private void NavigateToPrefilledForm(string subject, string body)
    {
        // Both values are escaped so that '&', '=' or '#' in user text cannot break out into extra
        // query parameters.
        string path = "/help/contact?subject=" + Uri.EscapeDataString(subject)
            + "&body=" + Uri.EscapeDataString(body);
        _navigation.NavigateTo(path);
    }

    private static AssistantToolResult CouldNotLoad() =>
        new(Success: false, Message: "Couldn't load that right now.", Data: null);

    private string FormatSubscribed(bool subscribed) =>
        subscribed ? _l["ValueOn"] : _l["ValueOff"];

    private string HumanizeField(string field) =>
        field switch
        {
            FieldBio => _l["FieldBio"],
            FieldNewsletterSubscribed => _l["FieldNewsletterSubscribed"],
            _ => field,
        };

    /// <summary>
    /// Only JSON strings are accepted. Numbers, booleans and nulls all read as absent, so "true"
    /// must be sent quoted for the newsletter field.
    /// </summary>
    private static string? GetStringArg(JsonElement args, string name) =>
        args.ValueKind == JsonValueKind.Object
            && args.TryGetProperty(name, out JsonElement value)
            && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;

    /// <summary>
    /// Disposes a fixed set of registration handles as one — used to unregister the whole
    /// profile tool set together.
    /// </summary>
    private sealed class CompositeDisposable : IDisposable
    {
        private readonly IDisposable[] _disposables;

        public CompositeDisposable(params IDisposable[] disposables)
        {
            _disposables = disposables;
        }

        public void Dispose()
        {
            // Handles are disposed in array order. An exception from one stops the rest from being
            // disposed.
            foreach (IDisposable disposable in _disposables)
            {
                disposable.Dispose();
            }
        }
    }
}

/// <summary>
/// The assistant's currently proposed, not-yet-confirmed profile field change — the
/// view model the widget's confirmation panel binds to.
/// </summary>
/// <param name="Field">The whitelisted <c>field</c> key the assistant requested (<c>bio</c> or <c>newsletter_subscribed</c>).</param>
/// <param name="FieldLabel">A human-readable label for <paramref name="Field"/> (localized).</param>
/// <param name="OldValue">The field's current value, human-readable (e.g. "On"/"Off" for the newsletter toggle).</param>
/// <param name="NewValue">The value to write, exactly as the assistant sent it.</param>
/// <param name="NewValueDisplay">The value's human-readable form for display.</param>
/// <param name="AuthorId">The author record the write targets — resolved when the change was proposed, 0 for non-author fields.</param>
public sealed record PendingProfileFieldChange(
    string Field,
    string FieldLabel,
    string OldValue,
    string NewValue,
    string NewValueDisplay,
    int AuthorId);
