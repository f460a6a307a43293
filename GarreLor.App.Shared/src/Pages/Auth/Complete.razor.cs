using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Layout;
using GarreLor.App.Shared.Markup;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Ga4;
using GarreLor.Domain.Age;
using GarreLor.Domain.Profile;
using GarreLor.Shared.DTOs;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace GarreLor.App.Shared.Pages.Auth;

/// <summary>
/// Account completion page — collects missing profile fields after Azure B2C registration
/// or first Google sign-in.
///
/// Layout: AuthLayout (no sidebar, brand header + footer)
/// Route: /account/complete
/// </summary>
[Layout(typeof(AuthLayout))]
[Route("/account/complete")]
public class Complete : ComponentBase
{
    [Inject] private ILogger<Complete> Logger { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private IStringLocalizer<AuthResource> L { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IConversionTracker ConversionTracker { get; set; } = null!;
    [Inject] private IGa4EventTracker Ga4 { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    // ── Query params ──────────────────────────────────────────────────────────

    /// <summary>Optional deep-link to navigate to after completion (e.g. /series/{id}).</summary>
    [SupplyParameterFromQuery] public string? ReturnUrl { get; set; }

    // ── Form fields — bound via @bind-Value ───────────────────────────────────

    private string _firstName = string.Empty;
    private string _middleName = string.Empty;
    private string _lastName = string.Empty;
    private string _email = string.Empty;
    private bool _acceptTerms;
    private bool _acceptPrivacy;
    private bool _subscribeNewsletter = true;
    private DateOnly? _birthDate;
    private Gender? _gender;
    private string? _addressLine1;
    private string? _addressLine2;
    private string? _postalCode;
    private string? _city;
    private string? _country;
    private List<int> _favoriteCategoryIds = [];

    // ── Prefill flags ─────────────────────────────────────────────────────────

    /// <summary>True once the status DTO has been fetched and the Basic fields have
    /// been initialised. Drives whether the form fields are shown and enabled.</summary>
    private bool _prefillLoaded;

    /// <summary>True when the profile still needs a given name. Drives the visibility
    /// of the inline first-name input — hidden for users whose profile already has
    /// one from a previous sign-in.</summary>
    private bool _askFirstName;

    /// <summary>True when the profile still needs a family name. Drives the visibility
    /// of the inline last-name input — hidden for users whose profile already has
    /// one from a previous sign-in.</summary>
    private bool _askLastName;

    /// <summary>True when the profile still needs an email. Drives the visibility of
    /// the inline email input — hidden for users who signed in with a social provider
    /// that supplied an email (Google, Facebook, Apple).</summary>
    private bool _askEmail;

    /// <summary>True when <see cref="_firstName"/> was prefilled from the signed-in
    /// user's name rather than the existing profile. Drives the per-field prefill
    /// hint. Cleared when a restored draft replaces the value.</summary>
    private bool _firstNameFromClaim;

    /// <summary>True when <see cref="_lastName"/> was prefilled from the signed-in
    /// user's name rather than the existing profile. Drives the per-field prefill
    /// hint. Cleared when a restored draft replaces the value.</summary>
    private bool _lastNameFromClaim;

    /// <summary>True when <see cref="_email"/> was prefilled from the signed-in
    /// user's email rather than the existing profile. Drives the per-field prefill
    /// hint. Cleared when a restored draft replaces the value.</summary>
    private bool _emailFromClaim;

    // ── Submit state ──────────────────────────────────────────────────────────

    private bool _isSubmitting;
    private string? _submitError;
    private readonly Dictionary<string, string> _errors = new(StringComparer.Ordinal);

    // ── Markup ────────────────────────────────────────────────────────────────

    private const string CssScope = "b-k28hxmcec5";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "auth-page");
        builder.AddAttribute(2, "role", "main");
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "auth-page__container account-complete");
        builder.AddAttribute(6, "data-testid", "account-complete-page");
        builder.AddAttribute(7, CssScope);

        builder.AddMarkupContent(8, "<img src=\"_content/GarreLor.App.Shared/images/logo.svg\" alt=\"GarreLor\" class=\"auth-page__logo\" b-k28hxmcec5>\n");

        builder.OpenElement(9, "h1");
        builder.AddAttribute(10, "class", "auth-page__title");
        builder.AddAttribute(11, CssScope);
        builder.AddContent(12, L["Complete_Title"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n");

        builder.OpenElement(14, "p");
        builder.AddAttribute(15, "class", "auth-page__subtitle");
        builder.AddAttribute(16, CssScope);
        builder.AddContent(17, L["Complete_Subtitle"].Value);
        builder.CloseElement();

        if (_submitError is not null)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "account-complete__error-banner");
            builder.AddAttribute(20, "role", "alert");
            builder.AddAttribute(21, "data-testid", "account-complete-error-banner");
            builder.AddAttribute(22, CssScope);
            builder.AddContent(23, _submitError);
            builder.CloseElement();
        }

        builder.OpenElement(24, "form");
        builder.AddAttribute(25, "class", "account-complete__form");
        builder.AddAttribute(26, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, HandleSubmitAsync));
        builder.AddEventPreventDefaultAttribute(27, "onsubmit", true);
        builder.AddAttribute(28, "novalidate");
        builder.AddAttribute(29, CssScope);

        // First name
        if (_prefillLoaded && _askFirstName)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "account-complete__field");
            builder.AddAttribute(32, CssScope);

            builder.OpenElement(33, "label");
            builder.AddAttribute(34, "class", "account-complete__label");
            builder.AddAttribute(35, "for", "ac-first-name");
            builder.AddAttribute(36, CssScope);
            builder.AddContent(37, L["Complete_FirstNameLabel"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(38, "\n");

            builder.OpenElement(39, "input");
            builder.AddAttribute(40, "id", "ac-first-name");
            builder.AddAttribute(41, "data-testid", "account-complete-firstname");
            builder.AddAttribute(42, "class", "os-input");
            builder.AddAttribute(43, "type", "text");
            builder.AddAttribute(44, "autocomplete", "given-name");
            builder.AddAttribute(45, "maxlength", "100");
            builder.AddAttribute(46, "placeholder", L["Complete_FirstNamePlaceholder"].Value);
            builder.AddAttribute(47, "value", BindConverter.FormatValue(_firstName));
            builder.AddAttribute(48, "onchange", EventCallback.Factory.CreateBinder(this, (string value) =>
            {
                _firstName = value;
                return PersistDraftAsync();
            }, _firstName));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(49, CssScope);
            builder.CloseElement();

            if (_firstNameFromClaim)
            {
                builder.OpenElement(50, "span");
                builder.AddAttribute(51, "class", "account-complete__field-hint");
                builder.AddAttribute(52, "data-testid", "account-complete-hint-firstname");
                builder.AddAttribute(53, CssScope);
                builder.AddContent(54, L["Complete_PrefilledHint"].Value);
                builder.CloseElement();
            }

            if (_errors.TryGetValue("firstName", out var firstNameError))
            {
                builder.OpenElement(55, "span");
                builder.AddAttribute(56, "class", "account-complete__field-error");
                builder.AddAttribute(57, "data-testid", "account-complete-error-firstname");
                builder.AddAttribute(58, CssScope);
                builder.AddContent(59, firstNameError);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // Last name
        if (_prefillLoaded && _askLastName)
        {
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "account-complete__field");
            builder.AddAttribute(62, CssScope);

            builder.OpenElement(63, "label");
            builder.AddAttribute(64, "class", "account-complete__label");
            builder.AddAttribute(65, "for", "ac-last-name");
            builder.AddAttribute(66, CssScope);
            builder.AddContent(67, L["Complete_LastNameLabel"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(68, "\n");

            builder.OpenElement(69, "input");
            builder.AddAttribute(70, "id", "ac-last-name");
            builder.AddAttribute(71, "data-testid", "account-complete-lastname");
            builder.AddAttribute(72, "class", "os-input");
            builder.AddAttribute(73, "type", "text");
            builder.AddAttribute(74, "autocomplete", "family-name");
            builder.AddAttribute(75, "maxlength", "100");
            builder.AddAttribute(76, "placeholder", L["Complete_LastNamePlaceholder"].Value);
            builder.AddAttribute(77, "value", BindConverter.FormatValue(_lastName));
            builder.AddAttribute(78, "onchange", EventCallback.Factory.CreateBinder(this, (string value) =>
            {
                _lastName = value;
                return PersistDraftAsync();
            }, _lastName));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(79, CssScope);
            builder.CloseElement();

            if (_lastNameFromClaim)
            {
                builder.OpenElement(80, "span");
                builder.AddAttribute(81, "class", "account-complete__field-hint");
                builder.AddAttribute(82, "data-testid", "account-complete-hint-lastname");
                builder.AddAttribute(83, CssScope);
                builder.AddContent(84, L["Complete_PrefilledHint"].Value);
                builder.CloseElement();
            }

            if (_errors.TryGetValue("lastName", out var lastNameError))
            {
                builder.OpenElement(85, "span");
                builder.AddAttribute(86, "class", "account-complete__field-error");
                builder.AddAttribute(87, "data-testid", "account-complete-error-lastname");
                builder.AddAttribute(88, CssScope);
                builder.AddContent(89, lastNameError);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // Email
        if (_prefillLoaded && _askEmail)
        {
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "account-complete__field");
            builder.AddAttribute(92, CssScope);

            builder.OpenElement(93, "label");
            builder.AddAttribute(94, "class", "account-complete__label");
            builder.AddAttribute(95, "for", "ac-email");
            builder.AddAttribute(96, CssScope);
            builder.AddContent(97, L["Complete_EmailLabel"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(98, "\n");

            builder.OpenElement(99, "input");
            builder.AddAttribute(100, "id", "ac-email");
            builder.AddAttribute(101, "data-testid", "account-complete-email");
            builder.AddAttribute(102, "class", "os-input");
            builder.AddAttribute(103, "type", "email");
            builder.AddAttribute(104, "autocomplete", "email");
            builder.AddAttribute(105, "maxlength", "320");
            builder.AddAttribute(106, "placeholder", L["Complete_EmailPlaceholder"].Value);
            builder.AddAttribute(107, "value", BindConverter.FormatValue(_email));
            builder.AddAttribute(108, "onchange", EventCallback.Factory.CreateBinder(this, (string value) =>
            {
                _email = value;
                return PersistDraftAsync();
            }, _email));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(109, CssScope);
            builder.CloseElement();

            if (_emailFromClaim)
            {
                builder.OpenElement(110, "span");
                builder.AddAttribute(111, "class", "account-complete__field-hint");
                builder.AddAttribute(112, "data-testid", "account-complete-hint-email");
                builder.AddAttribute(113, CssScope);
                builder.AddContent(114, L["Complete_PrefilledHint"].Value);
                builder.CloseElement();
            }

            if (_errors.TryGetValue("email", out var emailError))
            {
                builder.OpenElement(115, "span");
                builder.AddAttribute(116, "class", "account-complete__field-error");
                builder.AddAttribute(117, "data-testid", "account-complete-error-email");
                builder.AddAttribute(118, CssScope);
                builder.AddContent(119, emailError);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // Birth date
        if (_prefillLoaded)
        {
            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "account-complete__field");
            builder.AddAttribute(122, CssScope);

            builder.OpenElement(123, "label");
            builder.AddAttribute(124, "class", "account-complete__label");
            builder.AddAttribute(125, "for", "ac-birthdate");
            builder.AddAttribute(126, CssScope);
            builder.AddContent(127, L["Complete_BirthDateLabel"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(128, "\n");

            builder.OpenElement(129, "input");
            builder.AddAttribute(130, "id", "ac-birthdate");
            builder.AddAttribute(131, "data-testid", "account-complete-birthdate");
            builder.AddAttribute(132, "class", "os-input");
            builder.AddAttribute(133, "type", "date");
            builder.AddAttribute(134, "autocomplete", "bday");
            builder.AddAttribute(135, "value", BindConverter.FormatValue(_birthDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(136, "onchange", EventCallback.Factory.CreateBinder(this, (DateOnly? value) =>
            {
                _birthDate = value;
                return PersistDraftAsync();
            }, _birthDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(137, CssScope);
            builder.CloseElement();
            builder.AddMarkupContent(138, "\n");

            builder.OpenElement(139, "span");
            builder.AddAttribute(140, "class", "account-complete__field-hint");
            builder.AddAttribute(141, CssScope);
            builder.AddContent(142, L["Complete_BirthDateHint"].Value);
            builder.CloseElement();

            if (_errors.TryGetValue("birthDate", out var birthDateError))
            {
                builder.OpenElement(143, "span");
                builder.AddAttribute(144, "class", "account-complete__field-error");
                builder.AddAttribute(145, "data-testid", "account-complete-error-birthdate");
                builder.AddAttribute(146, CssScope);
                builder.AddContent(147, birthDateError);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // Consent
        builder.OpenElement(148, "div");
        builder.AddAttribute(149, "class", "account-complete__consent");
        builder.AddAttribute(150, CssScope);

        builder.OpenElement(151, "label");
        builder.AddAttribute(152, "class", "account-complete__checkbox-row");
        builder.AddAttribute(153, CssScope);
        builder.OpenElement(154, "input");
        builder.AddAttribute(155, "id", "ac-accept-terms");
        builder.AddAttribute(156, "data-testid", "account-complete-accept-terms");
        builder.AddAttribute(157, "type", "checkbox");
        builder.AddAttribute(158, "disabled", !_prefillLoaded);
        builder.AddAttribute(159, "checked", BindConverter.FormatValue(_acceptTerms));
        builder.AddAttribute(160, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) =>
        {
            _acceptTerms = value;
            return PersistDraftAsync();
        }, _acceptTerms));
        builder.SetUpdatesAttributeName("checked");
        builder.AddAttribute(161, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(162, "\n");
        builder.OpenElement(163, "span");
        builder.AddAttribute(164, "class", "account-complete__checkbox-label");
        builder.AddAttribute(165, CssScope);
        builder.AddContent(166, L["Complete_AcceptTermsPrefix"].Value);
        builder.AddMarkupContent(167, "\n");
        builder.OpenElement(168, "a");
        builder.AddAttribute(169, "href", "/legal/member-terms");
        builder.AddAttribute(170, "target", InAppLink.NewTabTarget(Services));
        builder.AddAttribute(171, "rel", "noopener");
        builder.AddAttribute(172, "class", "auth-page__link");
        builder.AddAttribute(173, CssScope);
        builder.AddContent(174, L["Complete_AcceptTermsLink"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(175, ".\n");
        builder.CloseElement();
        builder.CloseElement();

        if (_errors.TryGetValue("acceptTerms", out var termsError))
        {
            builder.OpenElement(176, "span");
            builder.AddAttribute(177, "class", "account-complete__field-error");
            builder.AddAttribute(178, "data-testid", "account-complete-error-terms");
            builder.AddAttribute(179, CssScope);
            builder.AddContent(180, termsError);
            builder.CloseElement();
        }

        builder.OpenElement(181, "label");
        builder.AddAttribute(182, "class", "account-complete__checkbox-row");
        builder.AddAttribute(183, CssScope);
        builder.OpenElement(184, "input");
        builder.AddAttribute(185, "id", "ac-accept-privacy");
        builder.AddAttribute(186, "data-testid", "account-complete-accept-privacy");
        builder.AddAttribute(187, "type", "checkbox");
        builder.AddAttribute(188, "disabled", !_prefillLoaded);
        builder.AddAttribute(189, "checked", BindConverter.FormatValue(_acceptPrivacy));
        builder.AddAttribute(190, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) =>
        {
            _acceptPrivacy = value;
            return PersistDraftAsync();
        }, _acceptPrivacy));
        builder.SetUpdatesAttributeName("checked");
        builder.AddAttribute(191, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(192, "\n");
        builder.OpenElement(193, "span");
        builder.AddAttribute(194, "class", "account-complete__checkbox-label");
        builder.AddAttribute(195, CssScope);
        builder.AddContent(196, L["Complete_AcceptPrivacyPrefix"].Value);
        builder.AddMarkupContent(197, "\n");
        builder.OpenElement(198, "a");
        builder.AddAttribute(199, "href", "/legal/privacy");
        builder.AddAttribute(200, "target", InAppLink.NewTabTarget(Services));
        builder.AddAttribute(201, "rel", "noopener");
        builder.AddAttribute(202, "class", "auth-page__link");
        builder.AddAttribute(203, CssScope);
        builder.AddContent(204, L["Complete_AcceptPrivacyLink"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(205, ".\n");
        builder.CloseElement();
        builder.CloseElement();

        if (_errors.TryGetValue("acceptPrivacy", out var privacyError))
        {
            builder.OpenElement(206, "span");
            builder.AddAttribute(207, "class", "account-complete__field-error");
            builder.AddAttribute(208, "data-testid", "account-complete-error-privacy");
            builder.AddAttribute(209, CssScope);
            builder.AddContent(210, privacyError);
            builder.CloseElement();
        }

        builder.OpenElement(211, "label");
        builder.AddAttribute(212, "class", "account-complete__checkbox-row");
        builder.AddAttribute(213, CssScope);
        builder.OpenElement(214, "input");
        builder.AddAttribute(215, "id", "ac-subscribe-newsletter");
        builder.AddAttribute(216, "data-testid", "account-complete-subscribe-newsletter");
        builder.AddAttribute(217, "type", "checkbox");
        builder.AddAttribute(218, "disabled", !_prefillLoaded);
        builder.AddAttribute(219, "checked", BindConverter.FormatValue(_subscribeNewsletter));
        builder.AddAttribute(220, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) =>
        {
            _subscribeNewsletter = value;
            return PersistDraftAsync();
        }, _subscribeNewsletter));
        builder.SetUpdatesAttributeName("checked");
        builder.AddAttribute(221, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(222, "\n");
        builder.OpenElement(223, "span");
        builder.AddAttribute(224, "class", "account-complete__checkbox-label");
        builder.AddAttribute(225, CssScope);
        builder.AddContent(226, L["Complete_SubscribeNewsletter"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(227, "\n\n");

        // Submit
        builder.OpenElement(228, "button");
        builder.AddAttribute(229, "class", "os-btn os-btn-dark os-btn-block os-btn-lg");
        builder.AddAttribute(230, "data-testid", "account-complete-submit");
        builder.AddAttribute(231, "type", "submit");
        builder.AddAttribute(232, "disabled", _isSubmitting);
        builder.AddAttribute(233, CssScope);
        if (_isSubmitting)
        {
            builder.AddMarkupContent(234, "<span class=\"btn-spinner\" aria-hidden=\"true\" b-k28hxmcec5></span>\n");
            builder.OpenElement(235, "span");
            builder.AddAttribute(236, CssScope);
            builder.AddContent(237, L["Complete_Saving"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(238, "span");
            builder.AddAttribute(239, CssScope);
            builder.AddContent(240, L["Complete_Submit"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    // ── Lifecycle ─────────────────────────────────────────────────────────────

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;

        // Re-read AuthState post-hydration so server prerender mismatch doesn't
        // leave the form stale until the user manually reloads.
        _ = AuthState.IsLoggedIn;

        var status = await ApiClient.GetProfileCompletionStatusAsync();
        if (status is not null)
        {
            _firstName = status.FirstName ?? string.Empty;
            _middleName = status.MiddleName ?? string.Empty;
            _lastName = status.LastName ?? string.Empty;
            _email = status.Email ?? string.Empty;
            _birthDate = status.BirthDate;
            _gender = status.Gender;
            _addressLine1 = status.AddressLine1;
            _addressLine2 = status.AddressLine2;
            _postalCode = status.PostalCode;
            _city = status.City;
            _country = status.Country;
            _favoriteCategoryIds = status.FavoriteCategoryIds is { Count: > 0 }
                ? [.. status.FavoriteCategoryIds]
                : [];
        }

        // Derive which inline inputs to show from the loaded profile.
        // IsNullOrWhiteSpace treats "" and "   " identically — the canonical
        // signal that the user hasn't provided a value yet.
        _askFirstName = string.IsNullOrWhiteSpace(_firstName);
        _askLastName = string.IsNullOrWhiteSpace(_lastName);
        _askEmail = string.IsNullOrWhiteSpace(_email);

        // Prefill missing inputs from the signed-in user's name and email.
        // Only fills fields that are currently empty, so users who already have
        // values in the profile aren't surprised when the form pre-populates
        // with something different on revisit.
        var user = AuthState.CurrentUser;
        if (user is not null)
        {
            if (_askFirstName)
            {
                _firstName = GuessFirstName(user.Name) ?? string.Empty;
                _firstNameFromClaim = !string.IsNullOrWhiteSpace(_firstName);
            }
            if (_askLastName)
            {
                _lastName = GuessLastName(user.Name) ?? string.Empty;
                _lastNameFromClaim = !string.IsNullOrWhiteSpace(_lastName);
            }
            if (_askEmail)
            {
                _email = user.Email ?? string.Empty;
                _emailFromClaim = !string.IsNullOrWhiteSpace(_email);
            }
        }

        // Reload safety net: restore an in-progress form before first display so
        // a half-filled signup is never briefly shown empty.
        await RestoreDraftAsync();

        _prefillLoaded = true;
        StateHasChanged();
    }

    // ── Form handlers ─────────────────────────────────────────────────────────

    private async Task HandleSubmitAsync()
    {
        if (_isSubmitting) return;

        _ = AuthState.IsLoggedIn;

        _submitError = null;
        _errors.Clear();

        ValidateForm();

        if (_errors.Count > 0)
        {
            StateHasChanged();
            return;
        }

        _isSubmitting = true;
        StateHasChanged();

        try
        {
            var request = new CompleteProfileRequestDto(
                FirstName: _firstName.Trim(),
                LastName: _lastName.Trim(),
                Email: _email.Trim(),
                AcceptTerms: _acceptTerms,
                AcceptPrivacy: _acceptPrivacy,
                SubscribeToNewsletter: _subscribeNewsletter,
                BirthDate: _birthDate,
                Gender: _gender,
                AddressLine1: NullIfBlank(_addressLine1),
                AddressLine2: NullIfBlank(_addressLine2),
                PostalCode: NullIfBlank(_postalCode),
                City: NullIfBlank(_city),
                Country: NullIfBlank(_country),
                FavoriteCategoryIds: _favoriteCategoryIds,
                MiddleName: NullIfBlank(_middleName)
            );

            var response = await ApiClient.CompleteProfileAsync(request);

            if (response is null)
            {
                Logger.LogWarning(
                    "Complete.razor: CompleteProfileAsync returned null firstNameLen={FirstLen} lastNameLen={LastLen} acceptTerms={Terms} acceptPrivacy={Privacy} subscribeNewsletter={Sub} — see preceding GarreLorApiClient log for HTTP status. User saw generic 'try again' error.",
                    _firstName.Trim().Length, _lastName.Trim().Length,
                    _acceptTerms, _acceptPrivacy, _subscribeNewsletter);
                _submitError = L["Complete_Error_Generic"].Value;
                return;
            }

            if (!response.IsComplete)
            {
                Logger.LogWarning(
                    "Complete.razor: CompleteProfileAsync returned IsComplete=false missingFields={Missing}. User saw generic 'try again' error.",
                    string.Join(",", response.MissingFields ?? []));
                _submitError = L["Complete_Error_Generic"].Value;
                return;
            }

            Logger.LogInformation(
                "Complete.razor: profile completed for email={Email} — navigating to {Target}.",
                _email.Trim(),
                !IsLocalReturnUrl(ReturnUrl) ? "/home" : ReturnUrl);

            // The profile is saved, so the in-progress form this draft protected no
            // longer exists — clear it before navigating away.
            await ClearDraftAsync();

            // Track signup conversion before navigating away — the JS event must
            // fire while the page is still active.
            await ConversionTracker.TrackAsync("CompleteRegistration");

            // GA4 sign_up — complementary to the ad-network conversion above.
            await Ga4.TrackSignUpAsync(Ga4AuthMethod.FromSub(AuthState.CurrentUser?.Sub));

            var destination = !IsLocalReturnUrl(ReturnUrl)
                ? "/home"
                : ReturnUrl!;
            Navigation.NavigateTo(destination, forceLoad: true);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex,
                "Complete.razor: HandleSubmitAsync threw. User saw generic 'try again' error.");
            _submitError = L["Complete_Error_Generic"].Value;
        }
        finally
        {
            _isSubmitting = false;
        }
    }

    private static bool IsLocalReturnUrl(string? url) =>
        !string.IsNullOrWhiteSpace(url)
        && url.StartsWith('/')
        && !url.StartsWith("//", StringComparison.Ordinal)
        && !url.StartsWith("/\\", StringComparison.Ordinal);

    /// <summary>
    /// Client-side validation of the required fields. Emits keyed errors
    /// into <see cref="_errors"/> for the per-field messages.
    ///
    /// internal so Complete_FormTests can exercise the validation rules
    /// without driving the submit pipeline.
    /// </summary>
    internal void ValidateForm()
    {
        _errors.Clear();

        if (string.IsNullOrWhiteSpace(_firstName))
        {
            _errors["firstName"] = L["Complete_Error_FirstNameRequired"].Value;
        }

        if (string.IsNullOrWhiteSpace(_lastName))
        {
            _errors["lastName"] = L["Complete_Error_LastNameRequired"].Value;
        }

        if (string.IsNullOrWhiteSpace(_email))
        {
            _errors["email"] = L["Complete_Error_EmailRequired"].Value;
        }
        else if (!new EmailAddressAttribute().IsValid(_email.Trim()))
        {
            _errors["email"] = L["Complete_Error_EmailInvalid"].Value;
        }

        if (!_acceptTerms)
        {
            _errors["acceptTerms"] = L["Complete_Error_TermsRequired"].Value;
        }

        if (!_acceptPrivacy)
        {
            _errors["acceptPrivacy"] = L["Complete_Error_PrivacyRequired"].Value;
        }

        if (_birthDate is { } bd && AgeCalculator.IsFutureBirthDate(bd, DateOnly.FromDateTime(DateTime.UtcNow)))
        {
            _errors["birthDate"] = L["Complete_Error_BirthDateFuture"].Value;
        }
    }

    private static string? NullIfBlank(string? s) =>
        string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Best-effort split of a full name into a given-name guess. <c>null</c>,
    /// empty, or whitespace-only input returns <c>null</c> so the caller can
    /// distinguish "no source data" from "blank value".
    ///
    /// Strategy: take everything up to the last space — that's
    /// "Alice Bob Smith" → "Alice Bob". Trailing whitespace is trimmed but
    /// internal spaces are preserved so double-barrelled given names survive.
    /// If there's no space at all (single-token input), return the whole
    /// string as the given name.
    ///
    /// internal so Complete_NameParseTests can exercise the boundary cases
    /// without driving the OnAfterRenderAsync claim-fetch pipeline.
    /// </summary>
    internal static string? GuessFirstName(string? fullName)
    {
        if (string.IsNullOrWhiteSpace(fullName)) return null;
        var trimmed = fullName.Trim();
        var lastSpace = trimmed.LastIndexOf(' ');
        return lastSpace > 0 ? trimmed[..lastSpace].Trim() : trimmed;
    }

    /// <summary>
    /// Surname counterpart of <see cref="GuessFirstName"/> — the slice after the
    /// last space. Returns <c>null</c> for single-token input (so the form
    /// stays empty and the user types their real surname). Same <c>null</c>-on-
    /// blank contract as <see cref="GuessFirstName"/>.
    ///
    /// internal so Complete_NameParseTests can exercise the boundary cases.
    /// </summary>
    internal static string? GuessLastName(string? fullName)
    {
        if (string.IsNullOrWhiteSpace(fullName)) return null;
        var trimmed = fullName.Trim();
        var lastSpace = trimmed.LastIndexOf(' ');
        return lastSpace >= 0 && lastSpace < trimmed.Length - 1
            ? trimmed[(lastSpace + 1)..].Trim()
            : null;
    }

    // ── Reload safety net (signup form draft) ─────────────────────────────────
    //
    // The in-progress form is kept in sessionStorage. See SignupDraft for the
    // serialisation round-trip and the identity gate.

    /// <summary>
    /// Persist the in-progress form to sessionStorage on every field change.
    /// Same content, same key.
    /// </summary>
    private Task PersistDraftAsync()
    {
        if (!_prefillLoaded) return Task.CompletedTask;

        var draft = new SignupDraft
        {
            Version = SignupDraft.SchemaVersion,
            // Identity of whoever is on the form. The B2C ObjectId, not the
            // token: a token embeds nonce/iat/expiry and its signature differs
            // on every mint, so it could never validate a restore.
            Identity = SignupDraft.Fingerprint(AuthState.CurrentUser?.Sub),
            TimestampUnixSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            FirstName = _firstName,
            LastName = _lastName,
            Email = _email,
            BirthDate = _birthDate?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty,
            AcceptTerms = _acceptTerms,
            AcceptPrivacy = _acceptPrivacy,
            SubscribeNewsletter = _subscribeNewsletter
        };

        return PersistDraftCoreAsync(draft);
    }

    private async Task PersistDraftCoreAsync(SignupDraft draft)
    {
        var persisted = await TrySetItemAsync("os-signup-draft", draft.Serialize());
        if (persisted)
        {
            Logger.LogDebug(
                "Complete.razor: in-progress signup draft written to sessionStorage. No field values are logged.");
        }
    }

    /// <summary>
    /// Restore a stored draft if one exists, validates and is still current; clear
    /// it otherwise. Called once from OnAfterRenderAsync before the form is first
    /// displayed, so a half-filled signup is never briefly shown empty.
    /// </summary>
    private async Task RestoreDraftAsync()
    {
        var raw = await TryGetItemAsync("os-signup-draft");
        var result = SignupDraft.Read(raw, AuthState.CurrentUser?.Sub, DateTimeOffset.UtcNow);

        switch (result.Status)
        {
            case SignupDraftStatus.None:
                return;

            case SignupDraftStatus.Restored:
                ApplyDraft(result.Draft!);
                Logger.LogInformation(
                    "Complete.razor: restored an in-progress signup draft after an unexpected reload — ageSeconds={AgeSeconds}. No field values are logged.",
                    (long)result.Age.TotalSeconds);
                return;

            default:
                // Discarded — but cleared, not left standing. A draft that just
                // failed to validate will never validate on a later reload either.
                await TryRemoveItemAsync("os-signup-draft");
                Logger.LogInformation(
                    "Complete.razor: discarded a stored signup draft — reason={Reason}. No field values are logged.",
                    result.Status);
                return;
        }
    }

    /// <summary>
    /// Write the restored values onto the form. A restored value that differs
    /// from the prefilled one clears that field's prefill hint.
    /// </summary>
    private void ApplyDraft(SignupDraft draft)
    {
        if (draft.FirstName is not null)
        {
            if (!string.Equals(draft.FirstName, _firstName, StringComparison.Ordinal))
            {
                _firstNameFromClaim = false;
            }
            _firstName = draft.FirstName;
        }

        if (draft.LastName is not null)
        {
            if (!string.Equals(draft.LastName, _lastName, StringComparison.Ordinal))
            {
                _lastNameFromClaim = false;
            }
            _lastName = draft.LastName;
        }

        if (draft.Email is not null)
        {
            if (!string.Equals(draft.Email, _email, StringComparison.Ordinal))
            {
                _emailFromClaim = false;
            }
            _email = draft.Email;
        }

        if (draft.TryReadBirthDate(out var birthDate))
        {
            _birthDate = birthDate;
        }

        if (draft.AcceptTerms is { } acceptTerms) _acceptTerms = acceptTerms;
        if (draft.AcceptPrivacy is { } acceptPrivacy) _acceptPrivacy = acceptPrivacy;
        if (draft.SubscribeNewsletter is { } subscribe) _subscribeNewsletter = subscribe;
    }

    /// <summary>
    /// Remove the stored draft once the profile is saved — a planned ending,
    /// not an error path.
    /// </summary>
    private Task ClearDraftAsync() => TryRemoveItemAsync("os-signup-draft");

    /// <summary>
    /// <c>sessionStorage.getItem</c> can refuse in several ways:
    /// <list type="bullet">
    /// <item>Server-side prerender and component-test rendering have no JS
    /// context at all (<see cref="InvalidOperationException"/>).</item>
    /// <item>The browser blocks storage access
    /// (<see cref="JSException"/>, e.g. a <c>SecurityError</c>).</item>
    /// <item>The connection closed between render and call
    /// (<see cref="JSDisconnectedException"/>).</item>
    /// </list>
    /// All are treated as "nothing to restore" rather than allowed to fault
    /// the awaited task: the fallback here is the existing empty-form state.
    /// </summary>
    private async Task<string?> TryGetItemAsync(string key)
    {
        try
        {
            return await JS.InvokeAsync<string?>("sessionStorage.getItem", key);
        }
        catch (InvalidOperationException)
        {
            // No JS context (prerender or test rendering).
            return null;
        }
        catch (JSException ex)
        {
            LogStorageRefusal(ex, "getItem");
            return null;
        }
        catch (JSDisconnectedException)
        {
            return null;
        }
        catch (TaskCanceledException)
        {
            return null;
        }
    }

    /// <summary>Guarded write counterpart of <see cref="TryGetItemAsync"/>.</summary>
    /// <returns><c>true</c> if the value was written.</returns>
    private async Task<bool> TrySetItemAsync(string key, string? value)
    {
        try
        {
            await JS.InvokeVoidAsync("sessionStorage.setItem", key, value);
            return true;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
        catch (JSException ex)
        {
            LogStorageRefusal(ex, "setItem");
            return false;
        }
        catch (JSDisconnectedException)
        {
            return false;
        }
        catch (TaskCanceledException)
        {
            return false;
        }
    }

    private async Task TryRemoveItemAsync(string key)
    {
        try
        {
            await JS.InvokeVoidAsync("sessionStorage.removeItem", key);
        }
        catch (InvalidOperationException)
        {
        }
        catch (JSException ex)
        {
            LogStorageRefusal(ex, "removeItem");
        }
        catch (JSDisconnectedException)
        {
        }
        catch (TaskCanceledException)
        {
        }
    }

    private void LogStorageRefusal(JSException ex, string operation) =>
        Logger.LogDebug(ex,
            "Complete.razor: sessionStorage.{Operation} refused — the signup form's reload safety net is unavailable for this visitor. The form itself is unaffected.",
            operation);
}
