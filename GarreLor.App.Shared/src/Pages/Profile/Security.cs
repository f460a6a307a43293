using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// Profile › Security (MFA) — the signed-in user's own multi-factor authentication
/// settings: whether it is on, the methods they can sign in with (authenticator app,
/// device key/passkey, recovery code — add or remove), and a recovery-code
/// regenerate-and-reveal. Every change stays the signed-in user's own decision.
///
/// The page reads the account's current state from <see cref="IGarreLorApiClient.GetMfaStatusAsync"/>,
/// which bundles each factor row with its enrolment timestamp and returns the
/// account's <c>Enabled</c> flag + <c>Exempt</c> flag in one round-trip, so the page
/// does not have to cross-reference a second endpoint to render it.
/// </summary>
[Route("/profile/security")]
public class Security : ComponentBase, IDisposable
{
    // Attribute that ties the page's markup to its scoped stylesheet.
    private const string ScopeAttribute = "b-47v9cz7e4t";

    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient Api { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IFormFactor FormFactor { get; set; } = null!;
    [Inject] private IStringLocalizer<SecurityResource> L { get; set; } = null!;
    [Inject] private ILogger<Security> Logger { get; set; } = null!;

    /// <summary>
    /// Starts true, so a signed-in user sees the spinner, not the load error, before the first load
    /// finishes.
    /// </summary>
    private bool _loading = true;
    private bool _isLoggedIn;
    private bool _busy;

    /// <summary>
    /// Null means either not loaded yet or the load failed. _loading tells the two apart.
    /// </summary>
    private MfaStatusDto? _status;

    // In-page error surface for a failed action — kept separate from a failed load
    // (a null status) so a refused action is never misread as an outage. Cleared at
    // the start of the next action attempt.
    private string? _actionError;

    // Set only by a successful regenerate — the freshly-issued recovery code, revealed
    // inline in the recovery section until the user dismisses it (see
    // <see cref="DismissRecoveryCode"/>). Never persisted anywhere: navigating away or
    // refreshing discards it, because the only copy the account ever sees is the one
    // identity-gateway showed in the response.
    private string? _newRecoveryCode;

    // The factor awaiting remove confirmation, surfaced through the shared
    // ConfirmDialog component. Null when no confirmation is pending.
    private MfaFactorDto? _pendingRemoveFactor;

    /// <summary>
    /// Sequence numbers are fixed literals, and the diff algorithm depends on them staying stable
    /// between renders. Each branch has its own range, so a new element needs an unused number
    /// rather than a renumbering of its neighbours.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["Security_PageTitle"].Value)));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "security-page os-page");
        builder.AddAttribute(6, "data-testid", "security-page");
        builder.AddAttribute(7, ScopeAttribute);

        builder.OpenComponent<PageHero>(8);
        builder.AddComponentParameter(9, "Title", L["Security_Heading"].Value);
        builder.AddComponentParameter(10, "Description", L["Security_Subtitle"].Value);
        builder.AddAttribute(11, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenElement(12, "a");
            crumb.AddAttribute(13, "class", "page-hero__back");
            crumb.AddAttribute(14, "href", "/profile");
            crumb.AddAttribute(15, "data-testid", "security-back");
            crumb.AddAttribute(16, ScopeAttribute);
            crumb.AddMarkupContent(17, "← ");
            crumb.AddContent(18, L["Security_BackToProfile"].Value);
            crumb.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "os-page__content");
        builder.AddAttribute(22, ScopeAttribute);

        // The sign-in check comes before the loading check because _loading starts true. Swapping
        // them would leave a signed-out visitor on a spinner forever.
        if (!_isLoggedIn)
        {
            builder.OpenComponent<LoginPrompt>(23);
            builder.AddComponentParameter(24, "Message", L["Security_SignInMessage"].Value);
            builder.CloseComponent();
        }
        else if (_loading)
        {
            RenderLoading(builder);
        }
        else if (_status is null)
        {
            RenderLoadError(builder);
        }
        else if (_status.Exempt)
        {
            RenderExempt(builder);
        }
        else
        {
            RenderStatusSection(builder, _status);

            // Methods and recovery code are offered only while MFA is on. With it off, the only
            // action is the enable button.
            if (_status.Enabled)
            {
                RenderMethodsSection(builder, _status);
                RenderRecoverySection(builder);
            }
        }

        builder.CloseElement();
        builder.CloseElement();

        // The dialog is always rendered, outside the content div. Its visibility comes only from
        // IsVisible, so clearing _pendingRemoveFactor is enough to hide it.
        RenderRemoveDialog(builder);
    }

    private void RenderLoading(RenderTreeBuilder builder)
    {
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "security-page__loading");
        builder.AddAttribute(27, "role", "status");
        builder.AddAttribute(28, "aria-live", "polite");
        builder.AddAttribute(29, "data-testid", "security-loading");
        builder.AddAttribute(30, ScopeAttribute);
        builder.AddMarkupContent(31, $"<span class=\"btn-spinner\" aria-hidden=\"true\" {ScopeAttribute}></span>");
        builder.OpenElement(32, "p");
        builder.AddAttribute(33, ScopeAttribute);
        builder.AddContent(34, L["Security_Loading"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderLoadError(RenderTreeBuilder builder)
    {
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "security-page__error os-page__section");
        builder.AddAttribute(37, "role", "alert");
        builder.AddAttribute(38, "data-testid", "security-load-error");
        builder.AddAttribute(39, ScopeAttribute);
        builder.OpenElement(40, "p");
        builder.AddAttribute(41, ScopeAttribute);
        builder.AddContent(42, L["Security_LoadError"].Value);
        builder.CloseElement();
        builder.OpenElement(44, "button");
        builder.AddAttribute(45, "class", "os-btn os-btn-outline");
        builder.AddAttribute(46, "type", "button");
        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        builder.AddAttribute(48, ScopeAttribute);
        builder.AddContent(49, L["Security_Retry"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderExempt(RenderTreeBuilder builder)
    {
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "security-page__exempt os-page__section");
        builder.AddAttribute(52, "data-testid", "security-exempt");
        builder.AddAttribute(53, ScopeAttribute);
        builder.OpenElement(54, "h2");
        builder.AddAttribute(55, "class", "security-page__section-heading");
        builder.AddAttribute(56, ScopeAttribute);
        builder.AddContent(57, L["Security_Exempt_Title"].Value);
        builder.CloseElement();
        builder.OpenElement(59, "p");
        builder.AddAttribute(60, ScopeAttribute);
        builder.AddContent(61, L["Security_Exempt_Body"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderStatusSection(RenderTreeBuilder builder, MfaStatusDto status)
    {
        builder.OpenElement(62, "section");
        builder.AddAttribute(63, "class", "security-page__status os-page__section");
        builder.AddAttribute(64, "data-testid", status.Enabled ? "security-on" : "security-off");
        builder.AddAttribute(65, ScopeAttribute);

        builder.OpenElement(66, "h2");
        builder.AddAttribute(67, "class", "security-page__section-heading");
        builder.AddAttribute(68, ScopeAttribute);
        builder.AddContent(69, status.Enabled ? L["Security_On_Title"].Value : L["Security_Off_Title"].Value);
        builder.CloseElement();

        builder.OpenElement(71, "p");
        builder.AddAttribute(72, ScopeAttribute);
        builder.AddContent(73, status.Enabled ? L["Security_On_Body"].Value : L["Security_Off_Body"].Value);
        builder.CloseElement();

        // All action errors appear here, in the status section, including those from removing a
        // factor or regenerating the recovery code. This section renders whenever the status
        // loaded and the account is not exempt.
        if (!string.IsNullOrEmpty(_actionError))
        {
            builder.OpenElement(74, "p");
            builder.AddAttribute(75, "class", "security-page__error-text");
            builder.AddAttribute(76, "role", "alert");
            builder.AddAttribute(77, ScopeAttribute);
            builder.AddContent(78, _actionError);
            builder.CloseElement();
        }

        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "security-page__actions");
        builder.AddAttribute(81, ScopeAttribute);

        if (!status.Enabled)
        {
            builder.OpenElement(82, "button");
            builder.AddAttribute(83, "class", "os-btn os-btn-primary");
            builder.AddAttribute(84, "type", "button");
            builder.AddAttribute(85, "data-testid", "security-enable-button");
            // A false value leaves the disabled attribute out entirely. This stops a second click
            // only after the re-render that follows setting _busy.
            builder.AddAttribute(86, "disabled", _busy);
            builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnableAndAddMethodAsync));
            builder.AddAttribute(88, ScopeAttribute);
            builder.AddContent(89, L["Security_EnableButton"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(90, "button");
            builder.AddAttribute(91, "class", "os-btn os-btn-primary");
            builder.AddAttribute(92, "type", "button");
            builder.AddAttribute(93, "data-testid", "security-add-method-button");
            builder.AddAttribute(94, "disabled", _busy);
            builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnableAndAddMethodAsync));
            builder.AddAttribute(96, ScopeAttribute);
            builder.AddContent(97, L["Security_AddMethodButton"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(98, " ");
            builder.OpenElement(99, "button");
            builder.AddAttribute(100, "class", "os-btn os-btn-outline");
            builder.AddAttribute(101, "type", "button");
            builder.AddAttribute(102, "data-testid", "security-disable-button");
            builder.AddAttribute(103, "disabled", _busy);
            builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DisableAsync));
            builder.AddAttribute(105, ScopeAttribute);
            builder.AddContent(106, L["Security_DisableButton"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderMethodsSection(RenderTreeBuilder builder, MfaStatusDto status)
    {
        builder.OpenElement(107, "section");
        builder.AddAttribute(108, "class", "security-page__methods os-page__section");
        builder.AddAttribute(109, "data-testid", "security-methods-section");
        builder.AddAttribute(110, ScopeAttribute);

        builder.OpenElement(111, "h2");
        builder.AddAttribute(112, "class", "security-page__section-heading");
        builder.AddAttribute(113, ScopeAttribute);
        builder.AddContent(114, L["Security_MethodsHeading"].Value);
        builder.CloseElement();

        if (status.Factors.Count == 0)
        {
            builder.OpenElement(115, "p");
            builder.AddAttribute(116, "class", "security-page__methods-empty");
            builder.AddAttribute(117, "data-testid", "security-methods-empty");
            builder.AddAttribute(118, ScopeAttribute);
            builder.AddContent(119, L["Security_MethodsEmpty"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(120, "ul");
            builder.AddAttribute(121, "class", "security-page__method-list");
            builder.AddAttribute(122, "data-testid", "security-methods-list");
            builder.AddAttribute(123, ScopeAttribute);

            foreach (var factor in status.Factors)
            {
                builder.OpenElement(124, "li");
                builder.AddAttribute(125, "class", "security-page__method-item");
                // The test ids include the factor Id, so each row and its remove button can be
                // targeted separately.
                builder.AddAttribute(126, "data-testid", "security-method-" + factor.Id);
                builder.AddAttribute(127, ScopeAttribute);

                builder.OpenElement(128, "div");
                builder.AddAttribute(129, "class", "security-page__method-info");
                builder.AddAttribute(130, ScopeAttribute);
                builder.OpenElement(131, "span");
                builder.AddAttribute(132, "class", "security-page__method-name");
                builder.AddAttribute(133, ScopeAttribute);
                builder.AddContent(134, FactorName(factor.Type));
                builder.CloseElement();
                // The enrolment time is optional. Rows without one show only the factor name.
                if (factor.EnrolledAtUtc is { } enrolledAtUtc)
                {
                    builder.OpenElement(135, "span");
                    builder.AddAttribute(136, "class", "security-page__method-meta");
                    builder.AddAttribute(137, ScopeAttribute);
                    // The stored UTC time is converted to the device's local zone and shown as a
                    // short date in the current culture. The localized template must take one
                    // placeholder: for example, "Added {0}" renders as "Added 3/14/2025" under
                    // en-US.
                    builder.AddContent(138, string.Format(L["Security_EnrolledOn"].Value, enrolledAtUtc.ToLocalTime().ToShortDateString()));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(140, "button");
                builder.AddAttribute(141, "class", "os-btn os-btn-outline security-page__method-remove");
                builder.AddAttribute(142, "type", "button");
                builder.AddAttribute(143, "data-testid", "security-remove-" + factor.Id);
                builder.AddAttribute(144, "disabled", _busy);
                // The lambda captures this iteration's factor. A foreach variable is fresh per
                // iteration, so each button opens the confirm dialog for its own row.
                builder.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenRemoveConfirm(factor)));
                builder.AddAttribute(146, ScopeAttribute);
                builder.AddContent(147, L["Security_RemoveButton"].Value);
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderRecoverySection(RenderTreeBuilder builder)
    {
        builder.OpenElement(148, "section");
        builder.AddAttribute(149, "class", "security-page__recovery os-page__section");
        builder.AddAttribute(150, "data-testid", "security-recovery-section");
        builder.AddAttribute(151, ScopeAttribute);

        builder.OpenElement(152, "h2");
        builder.AddAttribute(153, "class", "security-page__section-heading");
        builder.AddAttribute(154, ScopeAttribute);
        builder.AddContent(155, L["Security_RecoveryCodeHeading"].Value);
        builder.CloseElement();

        builder.OpenElement(157, "p");
        builder.AddAttribute(158, ScopeAttribute);
        builder.AddContent(159, L["Security_RecoveryCodeIntro"].Value);
        builder.CloseElement();

        // While a new code is revealed, the regenerate button is replaced by Done. This prevents a
        // second regenerate from replacing a code the user has not yet saved.
        if (!string.IsNullOrEmpty(_newRecoveryCode))
        {
            builder.OpenElement(160, "div");
            builder.AddAttribute(161, "class", "security-page__recovery-reveal");
            builder.AddAttribute(162, "role", "alert");
            builder.AddAttribute(163, "data-testid", "security-recovery-code-reveal");
            builder.AddAttribute(164, ScopeAttribute);

            builder.OpenElement(165, "p");
            builder.AddAttribute(166, "class", "security-page__recovery-reveal-title");
            builder.AddAttribute(167, ScopeAttribute);
            builder.AddContent(168, L["Security_RecoveryCodeRevealTitle"].Value);
            builder.CloseElement();

            builder.OpenElement(170, "code");
            builder.AddAttribute(171, "class", "security-page__recovery-code-value");
            builder.AddAttribute(172, "data-testid", "security-recovery-code-value");
            builder.AddAttribute(173, ScopeAttribute);
            builder.AddContent(174, _newRecoveryCode);
            builder.CloseElement();

            builder.OpenElement(176, "p");
            builder.AddAttribute(177, "class", "security-page__recovery-reveal-body");
            builder.AddAttribute(178, ScopeAttribute);
            builder.AddContent(179, L["Security_RecoveryCodeRevealBody"].Value);
            builder.CloseElement();

            builder.OpenElement(181, "button");
            builder.AddAttribute(182, "class", "os-btn os-btn-outline");
            builder.AddAttribute(183, "type", "button");
            builder.AddAttribute(184, "data-testid", "security-recovery-code-dismiss");
            builder.AddAttribute(185, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissRecoveryCode));
            builder.AddAttribute(186, ScopeAttribute);
            builder.AddContent(187, L["Security_Done"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(188, "button");
            builder.AddAttribute(189, "class", "os-btn os-btn-outline");
            builder.AddAttribute(190, "type", "button");
            builder.AddAttribute(191, "data-testid", "security-regenerate-button");
            // The dismiss button has no disabled binding, but the regenerate button here does.
            builder.AddAttribute(192, "disabled", _busy);
            builder.AddAttribute(193, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RegenerateRecoveryCodeAsync));
            builder.AddAttribute(194, ScopeAttribute);
            builder.AddContent(195, L["Security_RegenerateButton"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderRemoveDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ConfirmDialog>(197);
        builder.AddComponentParameter(198, "IsVisible", _pendingRemoveFactor is not null);
        builder.AddComponentParameter(199, "Title", L["Security_RemoveConfirmTitle"].Value);
        builder.AddComponentParameter(200, "Message", L["Security_RemoveConfirmBody"].Value);
        builder.AddComponentParameter(201, "ConfirmText", L["Security_RemoveButton"].Value);
        builder.AddComponentParameter(202, "CancelText", L["Security_Cancel"].Value);
        builder.AddComponentParameter(203, "OnConfirm", EventCallback.Factory.Create(this, ConfirmRemoveFactorAsync));
        builder.AddComponentParameter(204, "OnCancel", EventCallback.Factory.Create(this, CancelRemoveFactor));
        builder.CloseComponent();
    }

    /// <summary>
    /// The status is loaded once, after the first render only. Later renders never reload it; the
    /// retry button and the non-web enable path call LoadAsync directly.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Touch AuthState.IsLoggedIn first so the signed-in state is resolved, then
        // read it into the cached field so not-signed-in is a genuine state, not
        // "token not hydrated yet".
        _ = AuthState.IsLoggedIn;
        _isLoggedIn = AuthState.IsLoggedIn;

        if (!_isLoggedIn)
        {
            _loading = false;
            await InvokeAsync(StateHasChanged);
            return;
        }

        // Clearing the action error on reload means a retry or re-sign-in starts with no stale
        // message.
        _loading = true;
        _actionError = null;
        await InvokeAsync(StateHasChanged);

        // An exception is logged and treated as a null result, so it also reaches the inline retry state.
        MfaStatusDto? status = null;
        try
        {
            status = await Api.GetMfaStatusAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to load MFA status.");
        }
        _status = status;

        // A null status means the endpoint answered with a non-2xx or the call threw (for example the
        // host could not reach identity-gateway) — surface the inline retryable error
        // rather than a blank page. Never reached for a genuinely signed-out visit:
        // that case short-circuits above without calling the endpoint at all.
        if (status is null)
        {
            Logger.LogWarning("GetMfaStatusAsync returned null for a signed-in user.");
        }

        _loading = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Single primary action: "Add a method" — and, for an account with MFA off,
    /// "Set up two-factor authentication" — both turn MFA on first (the gateway rejects
    /// enrolling a method while MFA is off). On web the page then hands off to the
    /// enrolment page; on other hosts it signs in again and reloads the status.
    /// </summary>
    private async Task EnableAndAddMethodAsync()
    {
        _ = AuthState.IsLoggedIn;
        // This guard drops a click that lands before the re-render that disables the buttons.
        // Setting _busy and rendering before the first await makes the disabled state visible
        // while the call runs.
        if (_busy) return;
        _busy = true;
        _actionError = null;
        await InvokeAsync(StateHasChanged);

        try
        {
            // MFA is switched on first, even when it is already on, because "Add a method" shares
            // this handler with "Set up".
            var ok = await Api.SetMfaEnabledAsync(true);
            // A non-2xx answer does not throw — the api client swallows it and
            // returns false, same as the other methods on this client.
            if (!ok)
            {
                _actionError = L["Security_EnableError"];
                return;
            }

            // The web host hands off to the shared enrolment page; other hosts sign in
            // again and reload — keyed off the reported form factor, so the
            // native app never navigates to the web-only "/account/mfa-enroll" page.
            if (FormFactor.GetFormFactor() == "Web")
            {
                // forceLoad performs a full browser navigation instead of client-side routing. The
                // return still runs the finally block, so _busy is cleared on a page that is being
                // left.
                Navigation.NavigateTo("/account/mfa-enroll", forceLoad: true);
                return;
            }

            // Signing in again comes before reloading, so the status is read with the refreshed
            // session. LoadAsync also re-reads the sign-in state and clears _actionError.
            await AuthState.LoginAsync();
            await LoadAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to enable 2FA before redirecting to enrolment.");
            _actionError = L["Security_EnableError"];
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task DisableAsync()
    {
        _ = AuthState.IsLoggedIn;
        if (_busy) return;
        _busy = true;
        _actionError = null;
        await InvokeAsync(StateHasChanged);

        try
        {
            var ok = await Api.SetMfaEnabledAsync(false);
            // A non-2xx answer does not throw — the api client swallows it and
            // returns false, same as the other methods on this client. A refused or
            // cancelled step-up must not leave the page acting as if the account had
            // really disabled MFA.
            if (!ok)
            {
                _actionError = L["Security_DisableError"];
                return;
            }
            // The with-expression builds a new status with only Enabled changed, so the factor
            // list stays as loaded. The methods and recovery sections then disappear on the next
            // render. _status is non-null here because the disable button renders only when a
            // status was loaded.
            _status = _status! with { Enabled = false };
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to disable 2FA.");
            _actionError = L["Security_DisableError"];
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private void OpenRemoveConfirm(MfaFactorDto factor)
    {
        _pendingRemoveFactor = factor;
    }

    private void CancelRemoveFactor()
    {
        _pendingRemoveFactor = null;
    }

    private async Task ConfirmRemoveFactorAsync()
    {
        _ = AuthState.IsLoggedIn;
        // The pending factor is copied to a local first, because the finally block clears the
        // field while the Id is still needed for logging.
        var factor = _pendingRemoveFactor;
        // Null when nothing is pending, for example if confirm fires after the dialog was already
        // cancelled or closed.
        if (factor is null) return;
        _busy = true;
        _actionError = null;
        await InvokeAsync(StateHasChanged);

        try
        {
            var ok = await Api.RemoveMfaFactorAsync(factor.Id);
            // A non-2xx answer does not throw — the api client swallows it and
            // returns false. Surface the failure; the finally below closes the
            // dialog either way.
            if (!ok)
            {
                _actionError = L["Security_RemoveError"];
                return;
            }
            // Optimistic local update: drop the row without a full reload. The
            // "remaining non-exempt authenticators == 0 → disable" invariant is not
            // enforced client-side — if this removed the last one, the next main-app
            // sign-in is the real server-side gate.
            var remaining = _status!.Factors.Where(f => f.Id != factor.Id).ToList();
            _status = _status with { Factors = remaining };
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to remove MFA factor {FactorId}.", factor.Id);
            _actionError = L["Security_RemoveError"];
        }
        finally
        {
            // The dialog closes after success, refusal or exception alike. A failed removal shows
            // only the inline error, and the user must pick the factor again to retry.
            _pendingRemoveFactor = null;
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task RegenerateRecoveryCodeAsync()
    {
        _ = AuthState.IsLoggedIn;
        if (_busy) return;
        _busy = true;
        _actionError = null;
        await InvokeAsync(StateHasChanged);

        try
        {
            var code = await Api.RegenerateRecoveryCodeAsync();
            // A non-2xx answer does not throw — the api client swallows it and
            // null-returns; never reveal an empty/fake code in that case.
            if (code is null)
            {
                _actionError = L["Security_RecoveryCodeError"];
                return;
            }
            // The code is held only in this field until dismissed or the page is left. It is never
            // written to status, logs or storage here.
            _newRecoveryCode = code;
        }
        catch (Exception ex)
        {
            // Only the exception is logged, never a code value.
            Logger.LogError(ex, "Failed to regenerate the recovery code.");
            _actionError = L["Security_RecoveryCodeError"];
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Clearing the code brings back the regenerate button. A shown code cannot be displayed again.
    /// </summary>
    private void DismissRecoveryCode()
    {
        _newRecoveryCode = null;
    }

    /// <summary>Localised display name for one of identity-gateway's factor-type strings.</summary>
    private string FactorName(string factorType) => factorType switch
    {
        "otp" => L["Security_Factor_otp"].Value,
        "webauthn-roaming" => L["Security_Factor_webauthn_roaming"].Value,
        "webauthn-platform" => L["Security_Factor_webauthn_platform"].Value,
        "recovery-code" => L["Security_Factor_recovery_code"].Value,
        _ => L["Security_Factor_Other"].Value,
    };

    // The page owns no timers or subscriptions.
    public void Dispose()
    {
    }
}
