/*
 * Renders an admin form, built by hand in BuildRenderTree, that grants credits to one author.
 * OnInitializedAsync loads the allowed amounts and reason codes once. Until that finishes the
 * panel shows a loading text, and it shows an error text instead of the form if the result is null
 * or the call throws. The select and textarea fields write straight into private fields through
 * change binders. GrantAsync reads those fields, sends one request with the current idempotency
 * key, and turns the result into a success or error message shown on the next render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Admin;
using System;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Pages.AdminPages;

/// <summary>
/// Admin panel that grants credits to a single author.
/// The administrator picks an amount and a reason code from the server-provided options;
/// a note is required for the "other" reason. On success the new ledger balance is shown.
/// </summary>
public class GrantCreditsPanel : ComponentBase
{
    /// <summary>Id of the author receiving the credits.</summary>
    [Parameter] public int TargetAuthorId { get; set; }

    /// <summary>Display name of the author receiving the credits.</summary>
    [Parameter] public string TargetAuthorName { get; set; } = "";

    /// <summary>API client for the grant options and the credit grant itself.</summary>
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;

    /// <summary>Authentication state of the current user.</summary>
    [Inject] private IAuthState AuthState { get; set; } = null!;

    /// <summary>Localized texts of the panel.</summary>
    [Inject] private IStringLocalizer<GrantCreditsResource> Localizer { get; set; } = null!;

    /// <summary>
    /// Null until the options load succeeds; the form is rendered only once this holds the amounts
    /// and reason codes.
    /// </summary>
    private AdminCreditGrantOptionsDto? _options;
    /// <summary>
    /// Starts true so the first render, made before the options request finishes, shows the loading
    /// text.
    /// </summary>
    private bool _loadingOptions = true;
    private bool _loadError;
    /// <summary>
    /// Zero matches the placeholder option, so zero here means no amount has been picked yet.
    /// </summary>
    private long _selectedAmount;
    /// <summary>
    /// Empty matches the placeholder reason entry; the value "other" shows the note field and makes
    /// a note required.
    /// </summary>
    private string _selectedReasonCode = "";
    private string _note = "";
    private bool _isSubmitting;
    /// <summary>
    /// Both messages are cleared at the start of each submit and each outcome sets at most one of
    /// them, so a given attempt shows at most one message.
    /// </summary>
    private string? _successMessage;
    private string? _errorMessage;
    /// <summary>
    /// Set in OnInitializedAsync before the options request, so it is non-empty by the time the
    /// form can be submitted.
    /// </summary>
    private string _idempotencyKey = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "grant-credits-panel admin-user-detail__section os-card");

        builder.OpenElement(2, "h2");
        builder.AddContent(3, Localizer["Title"].Value);
        builder.CloseElement();

        // The branches are exclusive: the loading text comes first, then the load error, and the
        // form appears only when options exist.
        if (_loadingOptions)
        {
            builder.OpenElement(4, "p");
            builder.AddAttribute(5, "class", "grant-credits-panel__loading");
            builder.AddContent(6, Localizer["Loading"].Value);
            builder.CloseElement();
        }
        else if (_loadError)
        {
            builder.OpenElement(7, "p");
            builder.AddAttribute(8, "class", "grant-credits-panel__error");
            builder.AddAttribute(9, "role", "alert");
            builder.AddContent(10, Localizer["OptionsLoadError"].Value);
            builder.CloseElement();
        }
        else if (_options is not null)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "grant-credits-panel__form");

            // Each helper runs inside its own region so its sequence numbers can restart at 0
            // without clashing with the ones used here, which keeps render diffing stable.
            builder.OpenRegion(13);
            RenderAmountField(builder);
            builder.CloseRegion();

            builder.OpenRegion(14);
            RenderReasonField(builder);
            builder.CloseRegion();

            // Switching the reason away from "other" hides the note field, but _note keeps its
            // text.
            if (_selectedReasonCode == "other")
            {
                builder.OpenRegion(15);
                RenderNoteField(builder);
                builder.CloseRegion();
            }

            builder.OpenRegion(16);
            // Errors use role alert and success uses role status, so assistive technology
            // announces errors more urgently.
            RenderMessage(builder, _errorMessage, "grant-credits-panel__error", "grant-credits-error", "alert");
            builder.CloseRegion();

            builder.OpenRegion(17);
            RenderMessage(builder, _successMessage, "grant-credits-panel__success", "grant-credits-success", "status");
            builder.CloseRegion();

            builder.OpenRegion(18);
            RenderSubmitButton(builder);
            builder.CloseRegion();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderAmountField(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "grant-credits-panel__label");
        builder.AddContent(2, Localizer["Amount"].Value);

        builder.OpenElement(3, "select");
        builder.AddAttribute(4, "data-testid", "grant-credits-amount");
        builder.AddAttribute(5, "aria-required", "true");
        // The current amount is formatted as text for the select. The binder parses the chosen
        // option's text back into a long, so picking an option with value 500 sets _selectedAmount
        // to 500.
        builder.AddAttribute(6, "value", BindConverter.FormatValue(_selectedAmount));
        builder.AddAttribute(7, "onchange",
            EventCallback.Factory.CreateBinder(this, (long value) => _selectedAmount = value, _selectedAmount));
        // Tells the renderer that the change event updates the value attribute, so it does not
        // overwrite what the browser already shows.
        builder.SetUpdatesAttributeName("value");

        builder.OpenElement(8, "option");
        // Placeholder option with value 0, matching both the initial state and the reset state of
        // _selectedAmount.
        builder.AddAttribute(9, "value", "0");
        builder.AddContent(10, Localizer["SelectAmount"].Value);
        builder.CloseElement();

        foreach (var amount in _options!.Amounts)
        {
            builder.OpenElement(11, "option");
            builder.AddAttribute(12, "value", amount);
            builder.AddContent(13, amount);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderReasonField(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "grant-credits-panel__label");
        builder.AddContent(2, Localizer["ReasonCode"].Value);

        builder.OpenElement(3, "select");
        builder.AddAttribute(4, "data-testid", "grant-credits-reason");
        builder.AddAttribute(5, "aria-required", "true");
        builder.AddAttribute(6, "value", BindConverter.FormatValue(_selectedReasonCode));
        builder.AddAttribute(7, "onchange",
            EventCallback.Factory.CreateBinder(this, (string value) => _selectedReasonCode = value, _selectedReasonCode));
        builder.SetUpdatesAttributeName("value");

        builder.OpenElement(8, "option");
        // The placeholder reason entry comes first, before the server-provided codes.
        builder.AddAttribute(9, "value");
        builder.AddContent(10, Localizer["SelectReason"].Value);
        builder.CloseElement();

        // Each code is used as is, not localized, as both the option value and its visible label.
        foreach (var reasonCode in _options!.ReasonCodes)
        {
            builder.OpenElement(11, "option");
            builder.AddAttribute(12, "value", reasonCode);
            builder.AddContent(13, reasonCode);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderNoteField(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "grant-credits-panel__label");
        builder.AddContent(2, Localizer["NoteLabel"].Value);

        builder.OpenElement(3, "textarea");
        builder.AddAttribute(4, "data-testid", "grant-credits-note");
        builder.AddAttribute(5, "placeholder", Localizer["NotePlaceholder"].Value);
        builder.AddAttribute(6, "rows", "3");
        builder.AddAttribute(7, "aria-required", "true");
        builder.AddAttribute(8, "value", BindConverter.FormatValue(_note));
        // Binding on change, not on each keystroke, means _note and the button's blocked state
        // update only after the textarea loses focus.
        builder.AddAttribute(9, "onchange",
            EventCallback.Factory.CreateBinder(this, (string value) => _note = value, _note));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.CloseElement();
    }

    private static void RenderMessage(RenderTreeBuilder builder, string? message, string cssClass, string testId, string role)
    {
        // Null or empty messages render nothing, so their regions stay empty when there is nothing
        // to report.
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, "data-testid", testId);
        builder.AddAttribute(3, "role", role);
        builder.AddContent(4, message);
        builder.CloseElement();
    }

    private void RenderSubmitButton(RenderTreeBuilder builder)
    {
        // Blocked while a request runs, or when the reason is "other" and the note is blank; for
        // example, a note of three spaces still blocks the button.
        var blocked = _isSubmitting || (_selectedReasonCode == "other" && string.IsNullOrWhiteSpace(_note));

        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "admin-user-detail__primary");
        builder.AddAttribute(3, "data-testid", "grant-credits-submit");
        builder.AddAttribute(4, "disabled", blocked);
        builder.AddAttribute(5, "aria-disabled", blocked ? "true" : "false");
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GrantAsync));
        builder.AddContent(7, _isSubmitting ? Localizer["Submitting"].Value : Localizer["GrantButton"].Value);
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // A fresh key per form instance lets the server ignore duplicate submissions.
        _idempotencyKey = Guid.NewGuid().ToString("N");

        // The API client attaches the access token itself; no extra check is done here.
        _ = AuthState.IsLoggedIn;

        try
        {
            // Runs once per component instance with no retry, so after a failed load the error
            // text stays until the component is created again.
            var options = await ApiClient.GetCreditGrantOptionsAsync();
            if (options is null)
            {
                _loadError = true;
                return;
            }

            _options = options;
        }
        catch
        {
            _loadError = true;
        }
        finally
        {
            // Runs on every path, including the early return for a null result, so the panel never
            // stays in the loading state.
            _loadingOptions = false;
        }
    }

    private async Task GrantAsync()
    {
        // The API client attaches the access token itself.
        _ = AuthState.IsLoggedIn;

        // Old messages are cleared first so a new attempt never shows a stale outcome.
        _successMessage = null;
        _errorMessage = null;

        // Client-side validation: the "other" reason requires a note.
        if (_selectedReasonCode == "other" && string.IsNullOrWhiteSpace(_note))
        {
            // Repeats the button's blocking rule in case the handler runs anyway, and returns
            // before _isSubmitting is set.
            _errorMessage = Localizer["NoteRequired"];
            return;
        }

        // Set before the await, so the render that happens while the request runs disables the
        // button and shows the submitting text.
        _isSubmitting = true;

        try
        {
            // The note is trimmed and a blank note is sent as null; for example, "  typo fixed "
            // becomes "typo fixed" and "   " becomes null.
            var request = new AdminCreditGrantRequest(
                TargetAuthorId,
                _selectedAmount,
                _selectedReasonCode,
                string.IsNullOrWhiteSpace(_note) ? null : _note.Trim(),
                _idempotencyKey);

            var result = await ApiClient.GrantCreditsAsync(request);

            if (result.Success)
            {
                // The returned balance fills the format placeholder of the localized success text.
                _successMessage = string.Format(Localizer["SuccessMessage"], result.Balance);

                // Reset the form and use a new key for the next grant.
                _selectedAmount = 0;
                _selectedReasonCode = "";
                _note = "";
                _idempotencyKey = Guid.NewGuid().ToString("N");
            }
            else
            {
                // Each known server error code maps to its own text; any other code, including
                // null, falls back to the unknown-error text.
                _errorMessage = result.Error switch
                {
                    "invalid_amount" => Localizer["ErrorInvalidAmount"],
                    "invalid_reason" => Localizer["ErrorInvalidReason"],
                    "note_required" => Localizer["ErrorNoteRequired"],
                    _ => Localizer["ErrorUnknown"]
                };
            }
        }
        catch
        {
            // A failed request shows the generic translated message; the key is kept for a retry.
            _errorMessage = Localizer["ErrorUnknown"];
        }
        finally
        {
            // Runs after success, failure or exception, so the button is enabled again unless the
            // note rule still blocks it.
            _isSubmitting = false;
        }
    }
}
