/*
 * Collects a message plus an optional name and email in a modal, then sends them as a UserFeedback
 * envelope with context tags through the telemetry service. The parent drives IsVisible.
 * OnParametersSet spots each false-to-true change and resets the form, and OnAfterRenderAsync then
 * opens or closes the native dialog through JS interop once the element exists in the DOM. Every
 * close path ends in OnClose, so the parent can flip IsVisible back, and a successful submit
 * raises OnSubmitted before OnClose. While the telemetry call is pending, _isSubmitting locks the
 * inputs, the buttons and the close paths.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// User-feedback modal. Renders a native <c>&lt;dialog&gt;</c> element
/// opened and closed through the <c>garrelorDialog</c> JS helper.
/// Submitted envelopes are handed to <see cref="IClientTelemetry"/>.
///
/// <para>
/// Toast notifications (<see cref="IToastService"/>) are the single
/// thank-you affordance — there is no inline confirmation block. After a
/// successful submit the dialog closes itself and the toast surfaces the
/// "feedback received" copy.
/// </para>
///
/// <para>
/// Visibility is owned by the parent: the
/// <see cref="IsVisible"/> parameter gates the native dialog and the
/// <see cref="OnClose"/> callback handles every close path (Cancel button,
/// backdrop click and the native dialog <c>close</c> event).
/// </para>
/// </summary>
public class FeedbackDialog : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Scoped-CSS marker added to every element so the isolated styles match; the same value is
    /// also written inline in the raw spinner markup.
    /// </summary>
    private const string ScopeAttribute = "b-nu40chempn";

    [Parameter] public bool IsVisible { get; set; }
    /// <summary>
    /// Passed into the envelope; NullIfBlank turns blank values into null.
    /// </summary>
    [Parameter] public string? AssociatedEventId { get; set; }
    /// <summary>
    /// Raised on every close path, including after a successful submit; the dialog element is
    /// closed through interop only once the parent sets IsVisible to false.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback OnSubmitted { get; set; }

    [Inject] private IClientTelemetry Telemetry { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IFormFactor FormFactor { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IStringLocalizer<ProfileResource> L { get; set; } = null!;
    [Inject] private ILogger<FeedbackDialog> Logger { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// Minimum trimmed message length. CanSubmit checks it to enable the button, and
    /// HandleSubmitAsync checks it again.
    /// </summary>
    private const int MinMessageLength = 10;

    private string _name = string.Empty;
    private string _email = string.Empty;
    private string _message = string.Empty;
    private string? _validationError;
    /// <summary>
    /// True while the telemetry call is pending. It disables the inputs and buttons and makes the
    /// cancel, backdrop and submit handlers return early.
    /// </summary>
    private bool _isSubmitting;

    /// <summary>
    /// IsVisible as of the previous OnParametersSet, kept so the false-to-true edge can be
    /// detected.
    /// </summary>
    private bool _wasVisible;

    /// <summary>
    /// Captured from the dialog element, which is always rendered, and passed to the show and close
    /// interop helpers.
    /// </summary>
    private ElementReference _dialogRef;
    /// <summary>
    /// True only after garrelorDialog.show has returned without error; a failed show leaves it
    /// false, so the next render tries again.
    /// </summary>
    private bool _modalOpen;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The dialog element is rendered even while hidden so that _dialogRef stays valid for the
        // close call; only its contents depend on IsVisible.
        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", "feedback-dialog-native");
        builder.AddAttribute(2, "aria-labelledby", "feedback-dialog-title");
        builder.AddAttribute(3, "aria-describedby", "feedback-dialog-subtitle");
        builder.AddAttribute(4, "onclose", EventCallback.Factory.Create<EventArgs>(this, HandleNativeClose));
        // Clicks inside the content panel are stopped below, so only clicks that land on the
        // dialog element outside the panel reach HandleBackdropClick.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackdropClick));
        builder.AddAttribute(6, ScopeAttribute);
        builder.AddElementReferenceCapture(7, value => _dialogRef = value);

        if (IsVisible)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "feedback-dialog");
            // Keeps clicks inside the form from bubbling to the dialog's onclick, which would
            // otherwise treat every click in the form as a backdrop click and close the dialog.
            builder.AddEventStopPropagationAttribute(10, "onclick", true);
            builder.AddAttribute(11, ScopeAttribute);

            builder.OpenElement(12, "h2");
            builder.AddAttribute(13, "class", "feedback-dialog__title");
            builder.AddAttribute(14, "id", "feedback-dialog-title");
            builder.AddAttribute(15, ScopeAttribute);
            builder.AddContent(16, L["Feedback_Title"].Value);
            builder.CloseElement();

            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "feedback-dialog__subtitle");
            builder.AddAttribute(20, "id", "feedback-dialog-subtitle");
            builder.AddAttribute(21, ScopeAttribute);
            builder.AddContent(22, L["Feedback_Subtitle"].Value);
            builder.CloseElement();

            // Name field
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "feedback-dialog__field");
            builder.AddAttribute(26, ScopeAttribute);
            builder.OpenElement(27, "label");
            builder.AddAttribute(28, "class", "feedback-dialog__label");
            builder.AddAttribute(29, "for", "feedback-dialog-name");
            builder.AddAttribute(30, ScopeAttribute);
            builder.AddContent(31, L["Feedback_NameLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(33, "input");
            builder.AddAttribute(34, "id", "feedback-dialog-name");
            builder.AddAttribute(35, "class", "feedback-dialog__input");
            builder.AddAttribute(36, "type", "text");
            builder.AddAttribute(37, "autocomplete", "name");
            builder.AddAttribute(38, "maxlength", "120");
            builder.AddAttribute(39, "placeholder", L["Feedback_NamePlaceholder"].Value);
            builder.AddAttribute(40, "disabled", _isSubmitting);
            builder.AddAttribute(41, "value", BindConverter.FormatValue(_name));
            // Binds on every keystroke rather than on change. Re-renders therefore see the current
            // text, and the submit button enables as soon as the message is long enough.
            builder.AddAttribute(42, "oninput",
                EventCallback.Factory.CreateBinder(this, value => _name = value ?? string.Empty, _name));
            // Marks the oninput handler as the one that updates value, so the renderer treats the
            // typed DOM value as current instead of overwriting it.
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(43, ScopeAttribute);
            builder.CloseElement();
            builder.CloseElement();

            // Email field
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "feedback-dialog__field");
            builder.AddAttribute(47, ScopeAttribute);
            builder.OpenElement(48, "label");
            builder.AddAttribute(49, "class", "feedback-dialog__label");
            builder.AddAttribute(50, "for", "feedback-dialog-email");
            builder.AddAttribute(51, ScopeAttribute);
            builder.AddContent(52, L["Feedback_EmailLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(54, "input");
            builder.AddAttribute(55, "id", "feedback-dialog-email");
            builder.AddAttribute(56, "class", "feedback-dialog__input");
            builder.AddAttribute(57, "type", "email");
            builder.AddAttribute(58, "autocomplete", "email");
            builder.AddAttribute(59, "maxlength", "200");
            builder.AddAttribute(60, "placeholder", L["Feedback_EmailPlaceholder"].Value);
            builder.AddAttribute(61, "disabled", _isSubmitting);
            builder.AddAttribute(62, "value", BindConverter.FormatValue(_email));
            builder.AddAttribute(63, "oninput",
                EventCallback.Factory.CreateBinder(this, value => _email = value ?? string.Empty, _email));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(64, ScopeAttribute);
            builder.CloseElement();
            builder.OpenElement(66, "p");
            builder.AddAttribute(67, "class", "feedback-dialog__hint");
            builder.AddAttribute(68, ScopeAttribute);
            builder.AddContent(69, L["Feedback_EmailHint"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Message field
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "feedback-dialog__field");
            builder.AddAttribute(73, ScopeAttribute);
            builder.OpenElement(74, "label");
            builder.AddAttribute(75, "class", "feedback-dialog__label");
            builder.AddAttribute(76, "for", "feedback-dialog-message");
            builder.AddAttribute(77, ScopeAttribute);
            builder.AddContent(78, L["Feedback_MessageLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(80, "textarea");
            builder.AddAttribute(81, "id", "feedback-dialog-message");
            builder.AddAttribute(82, "class", "feedback-dialog__textarea");
            builder.AddAttribute(83, "rows", "5");
            // These maxlength limits are browser-side input attributes; the submit logic checks
            // only the minimum message length.
            builder.AddAttribute(84, "maxlength", "4000");
            builder.AddAttribute(85, "placeholder", L["Feedback_MessagePlaceholder"].Value);
            builder.AddAttribute(86, "disabled", _isSubmitting);
            builder.AddAttribute(87, "value", BindConverter.FormatValue(_message));
            builder.AddAttribute(88, "oninput",
                EventCallback.Factory.CreateBinder(this, value => _message = value ?? string.Empty, _message));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(89, ScopeAttribute);
            builder.CloseElement();
            // Shows either the too-short message or the submit failure text; both are cleared on
            // each fresh open and on a valid submit.
            if (!string.IsNullOrEmpty(_validationError))
            {
                builder.OpenElement(90, "p");
                builder.AddAttribute(91, "class", "feedback-dialog__error");
                builder.AddAttribute(92, "role", "alert");
                builder.AddAttribute(93, ScopeAttribute);
                builder.AddContent(94, _validationError);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Actions
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "feedback-dialog__actions");
            builder.AddAttribute(98, ScopeAttribute);
            builder.OpenElement(99, "button");
            builder.AddAttribute(100, "type", "button");
            builder.AddAttribute(101, "class", "os-btn os-btn-outline feedback-dialog__cancel");
            builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
            builder.AddAttribute(103, "disabled", _isSubmitting);
            builder.AddAttribute(104, ScopeAttribute);
            builder.AddContent(105, L["Feedback_Cancel"].Value);
            builder.CloseElement();
            builder.OpenElement(107, "button");
            builder.AddAttribute(108, "type", "button");
            builder.AddAttribute(109, "class", "os-btn os-btn-primary feedback-dialog__submit");
            builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmitAsync));
            // Example: the message "  hi there  " trims to 8 characters, which is below
            // MinMessageLength of 10, so the button stays disabled.
            builder.AddAttribute(111, "disabled", _isSubmitting || !CanSubmit());
            builder.AddAttribute(112, ScopeAttribute);
            if (_isSubmitting)
            {
                // Raw markup bypasses AddAttribute, so the scope marker is written inline to keep
                // the spinner styled.
                builder.AddMarkupContent(113, "<span class=\"btn-spinner\" aria-hidden=\"true\" b-nu40chempn></span>");
                builder.OpenElement(114, "span");
                builder.AddAttribute(115, ScopeAttribute);
                builder.AddContent(116, L["Feedback_Sending"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(117, "span");
                builder.AddAttribute(118, ScopeAttribute);
                builder.AddContent(119, L["Feedback_Submit"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Pre-fills the name + email inputs the first time the dialog opens
    /// after a render that flipped <see cref="IsVisible"/> from false to
    /// true. Re-opening the dialog after a cancel re-prefills so the user
    /// always starts from a known state. Any transient validation error /
    /// submitting flag is also reset on each fresh open.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsVisible && !_wasVisible)
        {
            PrefillFromAuth();
            _validationError = null;
            _isSubmitting = false;
        }

        // This must be stored after the check; assigning it first would hide the transition the
        // check looks for.
        _wasVisible = IsVisible;
    }

    /// <summary>
    /// Drives the native dialog's open / close lifecycle. We call
    /// <c>garrelorDialog.show</c> on the first render after
    /// <see cref="IsVisible"/> flips to true, and
    /// <c>garrelorDialog.close</c> when it flips back to false. The
    /// <c>_modalOpen</c> guard prevents redundant interop calls on each
    /// re-render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs after every render, not just the first, because visibility can change at any time;
        // firstRender is ignored here.
        if (IsVisible && !_modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.show", _dialogRef);
                // Set only after the call returns, so a JSException keeps _modalOpen false and the
                // next render attempts show again.
                _modalOpen = true;
            }
            catch (JSException ex)
            {
                Logger.LogWarning(ex, "FeedbackDialog: garrelorDialog.show interop failed.");
            }
        }
        else if (!IsVisible && _modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
            }
            catch (JSException)
            {
                // Best-effort: the parent will unmount us shortly anyway.
            }

            // Cleared even when close failed, so a later reopen calls show again rather than
            // assuming the dialog is still open.
            _modalOpen = false;
        }
    }

    /// <summary>
    /// Native dialog <c>close</c> event handler — fires on Escape key,
    /// programmatic close, and any path where the browser dismisses the
    /// dialog directly.
    /// </summary>
    private async Task HandleNativeClose()
    {
        // Cleared first so that the next render does not call garrelorDialog.close on a dialog the
        // browser has already dismissed.
        _modalOpen = false;
        // If IsVisible is already false, the parent has closed the dialog itself, so OnClose is
        // not raised a second time.
        if (IsVisible)
        {
            await OnClose.InvokeAsync();
        }
    }

    private void PrefillFromAuth()
    {
        // Signed-in users get their stored name and email. Null profile values and guests give
        // empty strings, and the message is always cleared.
        if (AuthState.IsLoggedIn && AuthState.CurrentUser is { } user)
        {
            _name = user.Name ?? string.Empty;
            _email = user.Email ?? string.Empty;
        }
        else
        {
            _name = string.Empty;
            _email = string.Empty;
        }

        _message = string.Empty;
    }

    private bool CanSubmit()
        => !string.IsNullOrWhiteSpace(_message)
            && _message.Trim().Length >= MinMessageLength;

    private async Task HandleBackdropClick()
    {
        if (_isSubmitting)
        {
            return;
        }

        // A backdrop click behaves exactly like the Cancel button, including the _isSubmitting
        // guard.
        await HandleCancel();
    }

    private async Task HandleCancel()
    {
        if (_isSubmitting)
        {
            return;
        }

        await OnClose.InvokeAsync();
    }

    private async Task HandleSubmitAsync()
    {
        if (_isSubmitting)
        {
            return;
        }

        // Validation is repeated here independently of the disabled button, and the trimmed text
        // is what gets sent.
        var trimmedMessage = (_message ?? string.Empty).Trim();
        if (trimmedMessage.Length < MinMessageLength)
        {
            // The localized template is formatted with MinMessageLength as its single argument.
            // Returning here leaves the dialog open with the error shown.
            _validationError = string.Format(L["Feedback_ValidationTooShort"].Value, MinMessageLength);
            return;
        }

        _validationError = null;
        _isSubmitting = true;
        // Renders the spinner and the disabled controls before the awaited telemetry call instead
        // of after it finishes.
        StateHasChanged();

        try
        {
            var tags = BuildTags();
            var payload = new UserFeedback(
                trimmedMessage,
                NullIfBlank(_name),
                NullIfBlank(_email),
                NullIfBlank(AssociatedEventId),
                tags);

            await Telemetry.CaptureFeedbackAsync(payload);

            Toast.Show(new ToastNotification(
                $"feedback-thanks-{DateTime.UtcNow.Ticks}",
                L["Feedback_ToastTitle"],
                L["Feedback_ToastBody"],
                null,
                "system"));

            // OnSubmitted runs before OnClose, so the parent receives it while IsVisible is still
            // true.
            await OnSubmitted.InvokeAsync();
            await OnClose.InvokeAsync();
        }
        catch (Exception ex)
        {
            // Any failure, including one from the toast or the parent callbacks, lands here. The
            // dialog stays open with the typed text kept and a localized error shown.
            Logger.LogWarning(ex, "FeedbackDialog: unexpected error submitting feedback envelope.");
            _validationError = L["Feedback_SubmitError"];
        }
        finally
        {
            // Runs after both success and failure, unlocking the form and re-rendering it.
            _isSubmitting = false;
            StateHasChanged();
        }
    }

    private IReadOnlyDictionary<string, string> BuildTags()
    {
        // Five fixed keys with ordinal comparison. Every value is a non-null string, because each
        // helper falls back to "unknown".
        var tags = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["source"] = "in-app-dialog",
            ["host"] = SafeFormFactor(),
            ["platform"] = SafePlatform(),
            ["page"] = SafePage(),
            ["signedIn"] = AuthState.IsLoggedIn ? "true" : "false",
        };

        return tags;
    }

    private string SafeFormFactor()
    {
        // A null result and an exception from the form-factor service both give "unknown", so
        // building the tags cannot abort the submit.
        try { return FormFactor.GetFormFactor() ?? "unknown"; } catch { return "unknown"; }
    }

    private string SafePlatform()
    {
        try { return FormFactor.GetPlatform() ?? "unknown"; } catch { return "unknown"; }
    }

    private string SafePage()
    {
        try
        {
            // Only the path and query are kept: for a page address ending in /events/5?tab=2#top
            // the tag is /events/5?tab=2, without scheme, host or fragment. An address that cannot
            // be parsed gives "unknown".
            var uri = new Uri(Navigation.Uri);
            return uri.PathAndQuery;
        }
        catch
        {
            return "unknown";
        }
    }

    /// <summary>
    /// Whitespace-only values become null and all others are trimmed, so "  abc  " is sent as
    /// "abc".
    /// </summary>
    private static string? NullIfBlank(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    public async ValueTask DisposeAsync()
    {
        // Closes only when show succeeded and no close has followed; any exception is swallowed so
        // disposal never throws.
        if (_modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
            }
            catch
            {
                // Best-effort.
            }
        }
    }
}
