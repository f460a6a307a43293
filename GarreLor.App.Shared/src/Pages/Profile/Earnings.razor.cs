/*
 * Renders an author's earnings page as a hand-built render tree and fills it from the API client.
 * OnInitializedAsync and every auth change run LoadAsync. LoadAsync resolves the author id, then
 * starts the balance, story, payout, attribution, split and twelve monthly statement reads in
 * parallel and stores the results in fields that the Build* methods read on the next render. The
 * payout-setup handlers share the _payoutBusy flag, so a second onboarding, refresh, VAT or
 * address call returns early while one is running. The refresh and save handlers replace
 * _payoutAccount with the account the server returns.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.RevenueShare;
using System.Globalization;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// Authors-only earnings dashboard at <c>/profile/earnings</c>: locked and estimated balance
/// tiles, monthly settlement statements with per-row PDF download, and processed payout batches.
///
/// <para>
/// The page loads the caller's author record first (not an author renders the access-denied
/// gate); only then are the balance, statement and payout reads issued, all keyed by that author
/// id. The statements list covers the twelve calendar months before the current one; a month
/// with no statement row yet is simply absent.
/// </para>
/// </summary>
[Route("/profile/earnings")]
public class Earnings : ComponentBase, IDisposable
{
    /// <summary>
    /// Injected services. The null! initialisers only silence nullable warnings, because the
    /// framework assigns every [Inject] property before OnInitializedAsync runs.
    /// </summary>
    [Inject] private IStringLocalizer<ProfileResource> L { get; set; } = null!;
    [Inject] private ILogger<Earnings> Logger { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient Api { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// Starts true so the payout and statement sections show their loading text until the first
    /// LoadAsync finishes. The finally block of LoadAsync always clears it.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Gates the whole page: until LoadAsync has decided access, BuildRenderTree renders only the
    /// loading paragraph. It is never reset to false, so later reloads keep the dashboard or the
    /// gate on screen instead of the bare loading line.
    /// </summary>
    private bool _authorizationChecked;
    /// <summary>
    /// True only after the signed-in user resolved to an author record; false for signed-out users
    /// and for users without one.
    /// </summary>
    private bool _isAllowed;
    /// <summary>
    /// Drives the retry strip. It is set when the balance comes back null or when any exception
    /// other than cancellation escapes the load.
    /// </summary>
    private bool _loadFailed;
    /// <summary>
    /// Null until the author lookup succeeds. Every data read and the PDF download are keyed by
    /// this id.
    /// </summary>
    private int? _authorId;
    private EarningsBalanceDto? _balance;
    private List<MonthlyStatementDto> _statements = new();
    /// <summary>
    /// Indexes the loaded statements by (Year, Month) so EarningsDelta can find the previous month
    /// with one lookup.
    /// </summary>
    private Dictionary<(int Year, int Month), MonthlyStatementDto> _statementsByPeriod = new();
    private List<AuthorStoryEarningsDto> _topStories = new();
    private IReadOnlyList<PayoutBatchDto>? _payouts;
    /// <summary>
    /// The three per-month dictionaries are rebuilt on each load from the explainability,
    /// ad/premium split and story premium responses. A null response becomes an empty dictionary,
    /// so lookups miss and the row shows a dash or the unavailable text.
    /// </summary>
    private Dictionary<(int Year, int Month), AuthorAttributionMonthDto> _explainability = new();
    private Dictionary<(int Year, int Month), AuthorAdPremiumSplitMonthDto> _adPremiumSplit = new();
    private Dictionary<(int Year, int Month), AuthorStoryPremiumMonthDto> _storyPremium = new();
    /// <summary>
    /// Periods whose detail row is open. It is keyed by period rather than row index, so an open
    /// row stays open across reloads as long as its statement is still listed.
    /// </summary>
    private readonly HashSet<(int Year, int Month)> _expandedStatements = new();
    /// <summary>
    /// The single period whose PDF download last failed. Because there is one field, at most one
    /// row shows the inline alert, and each new download attempt clears it first.
    /// </summary>
    private (int Year, int Month)? _statementDownloadFailed;

    /// <summary>
    /// Token source for the load in flight. It is replaced on every LoadAsync call and cancelled on
    /// disposal.
    /// </summary>
    private CancellationTokenSource? _cts;
    private PayoutAccountDto? _payoutAccount;
    /// <summary>
    /// Serialises the payout-setup calls: each handler returns at once while it is set, and the
    /// related buttons and inputs render disabled.
    /// </summary>
    private bool _payoutBusy;
    /// <summary>
    /// Onboarding form selections. Both default to DE, the first option in each list, and only
    /// StartOnboardingAsync sends them.
    /// </summary>
    private string _formCountry = "DE";
    private string _formTaxResidency = "DE";
    private string? _payoutOnboardingError;
    /// <summary>
    /// Editable copies of the stored VAT ID and address fields. LoadAsync and the save handlers
    /// overwrite them from the payout account, so a reload discards edits that were typed but not
    /// saved.
    /// </summary>
    private string _vatIdInput = string.Empty;
    private string? _vatIdError;
    private string _addressLine1Input = string.Empty;
    private string _addressLine2Input = string.Empty;
    private string _postalCodeInput = string.Empty;
    private string _cityInput = string.Empty;
    private string _addressCountryInput = string.Empty;
    private string? _addressError;

    /// <summary>
    /// Picks one of three states. While authorization is undecided, only a loading line shows; a
    /// non-author sees the access gate with a back button; an author gets the dashboard. The
    /// PageTitle is emitted first in every state. Sequence numbers are literal constants per source
    /// position, as the renderer's diffing expects. Numbers repeated inside loops mark the same
    /// position on each pass, which is what keeps row diffing stable.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Earnings_PageTitle"].Value);
            title.AddMarkupContent(3, " — GarreLor");
        }));
        builder.CloseComponent();

        if (!_authorizationChecked)
        {
            builder.OpenElement(4, "p");
            builder.AddAttribute(5, "class", "earnings__loading");
            builder.AddContent(7, L["Earnings_Loading"].Value);
            builder.CloseElement();
            return;
        }

        if (!_isAllowed)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "developer-gate");
            builder.AddAttribute(10, "data-testid", "earnings-denied");
            builder.OpenElement(12, "h1");
            builder.AddAttribute(13, "class", "developer-gate__title");
            builder.AddContent(15, L["Earnings_Denied_Title"].Value);
            builder.CloseElement();
            builder.OpenElement(17, "p");
            builder.AddAttribute(18, "class", "developer-gate__message");
            builder.AddContent(20, L["Earnings_Denied_Message"].Value);
            builder.CloseElement();
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "os-btn os-btn-outline");
            builder.AddAttribute(24, "type", "button");
            // The gate's button navigates inside the app to the profile page, without a full
            // reload.
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/profile")));
            builder.AddContent(27, L["Earnings_BackToProfile"].Value);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "earnings");
        builder.AddAttribute(30, "data-testid", "earnings-page");

        builder.OpenComponent<PullToRefresh>(32);
        // Pull-to-refresh reloads with showSkeleton false, so the sections keep their current data
        // instead of switching back to loading text while the reads run.
        builder.AddComponentParameter(33, "OnRefresh", EventCallback.Factory.Create(this, () => LoadAsync(false)));
        builder.CloseComponent();

        builder.OpenComponent<PageHero>(35);
        builder.AddComponentParameter(36, "Title", L["Earnings_PageTitle"].Value);
        builder.AddComponentParameter(37, "Description", L["Earnings_Subtitle"].Value);
        builder.AddAttribute(38, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenElement(39, "a");
            crumb.AddAttribute(40, "class", "page-hero__back");
            crumb.AddAttribute(41, "href", "/profile");
            crumb.AddAttribute(42, "data-testid", "earnings-back");
            crumb.AddMarkupContent(44, "← ");
            crumb.AddContent(45, L["Earnings_BackToProfile"].Value);
            crumb.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "os-page__content");

        // The error strip sits above the sections rather than replacing them. The sections still
        // render, with zero balances when _balance is null and empty lists for anything that was
        // not loaded.
        if (_loadFailed)
        {
            builder.OpenElement(50, "section");
            builder.AddAttribute(51, "class", "os-page__section earnings__error-strip");
            builder.AddAttribute(52, "aria-live", "polite");
            builder.OpenElement(54, "h2");
            builder.AddAttribute(55, "class", "os-page__section-heading");
            builder.AddContent(57, L["Earnings_LoadFailed_Title"].Value);
            builder.CloseElement();
            builder.OpenElement(59, "p");
            builder.AddContent(61, L["Earnings_LoadFailed_Message"].Value);
            builder.CloseElement();
            builder.OpenElement(63, "button");
            builder.AddAttribute(64, "class", "os-btn os-btn-outline");
            builder.AddAttribute(65, "type", "button");
            // Retry goes through ReloadAsync, which is a full reload with the loading skeleton.
            builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
            builder.AddContent(68, L["Earnings_Retry"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The negative-balance banner appears only when a balance was loaded and its total is
        // below zero; a null balance never shows it. The body is cast to MarkupString, so the
        // resource text is inserted as raw HTML rather than encoded.
        if (_balance is not null && _balance.TotalBalanceCents < 0)
        {
            builder.OpenElement(69, "section");
            builder.AddAttribute(70, "class", "os-page__section earnings__negative-banner");
            builder.AddAttribute(71, "data-testid", "earnings-negative-banner");
            builder.OpenElement(73, "h2");
            builder.AddAttribute(74, "class", "os-page__section-heading");
            builder.AddContent(76, L["Earnings_NegativeBanner_Title"].Value);
            builder.CloseElement();
            builder.OpenElement(78, "p");
            builder.AddContent(80, (MarkupString)L["Earnings_NegativeBanner_BodyHtml"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Section order on the page follows these calls, and the sequence ranges follow the same
        // order. BuildPayoutSetup and the VAT and address blocks it calls use 81 to 559, the tiles
        // 561 to 635, top stories 636 to 705, payouts 706 to 774, and statements with their detail
        // rows 776 onward.
        BuildPayoutSetup(builder);
        BuildBalanceTiles(builder);
        BuildTopStories(builder);
        BuildPayouts(builder);
        BuildStatements(builder);

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the onboarding form when there is no payout account or its status is NotStarted.
    /// Otherwise it shows a summary of the stored account, the VAT ID and address editors, and the
    /// actions the status allows. PendingReview or ActionRequired adds Continue, and Revoked adds
    /// Reconnect plus a notice. Both buttons, like the form's start button, call
    /// StartOnboardingAsync. Refresh is offered in every summary state, so Active gets only
    /// Refresh.
    /// </summary>
    private void BuildPayoutSetup(RenderTreeBuilder builder)
    {
        builder.OpenElement(81, "section");
        builder.AddAttribute(82, "class", "os-page__section payout-setup");
        builder.AddAttribute(83, "data-testid", "payout-setup-panel");

        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "payout-setup__header");
        builder.OpenElement(88, "h2");
        builder.AddAttribute(89, "class", "os-page__section-heading");
        builder.AddContent(91, L["PayoutSetup_SectionTitle"].Value);
        builder.CloseElement();
        builder.OpenElement(93, "span");
        // The status modifier is the enum name lowercased; for example, ActionRequired gives
        // payout-setup__status--actionrequired. With no account it falls back to notstarted, which
        // matches the label rendered beside it.
        builder.AddAttribute(94, "class", "payout-setup__status payout-setup__status--"
            + (_payoutAccount?.Status.ToString().ToLowerInvariant() ?? "notstarted"));
        builder.AddAttribute(95, "data-testid", "payout-setup-status");
        builder.AddContent(97, StatusLabel(_payoutAccount?.Status ?? PayoutAccountStatus.NotStarted));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(99, "p");
        builder.AddAttribute(100, "class", "payout-setup__body");
        builder.AddContent(102, (MarkupString)L["PayoutSetup_BodyHtml"].Value);
        builder.CloseElement();

        // Onboarding and refresh failures share this one error line. Both handlers clear it before
        // making their call.
        if (_payoutOnboardingError is not null)
        {
            builder.OpenElement(103, "p");
            builder.AddAttribute(104, "class", "payout-setup__error");
            builder.AddAttribute(105, "data-testid", "payout-setup-error");
            builder.AddContent(107, _payoutOnboardingError);
            builder.CloseElement();
        }

        if (_payoutAccount is null || _payoutAccount.Status == PayoutAccountStatus.NotStarted)
        {
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "payout-setup__form");
            builder.AddAttribute(110, "data-testid", "payout-setup-form");

            builder.OpenElement(112, "label");
            builder.AddAttribute(113, "class", "payout-setup__field");
            builder.OpenElement(115, "span");
            builder.AddAttribute(116, "class", "payout-setup__field-label");
            builder.AddContent(118, L["PayoutSetup_CountryLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(120, "select");
            builder.AddAttribute(121, "data-testid", "payout-setup-country");
            builder.AddAttribute(122, "value", BindConverter.FormatValue(_formCountry));
            // CreateBinder together with SetUpdatesAttributeName reproduces @bind on a select. The
            // change event writes the chosen value into the field and the value attribute is kept
            // in step, so the next render keeps the selection.
            builder.AddAttribute(123, "onchange", EventCallback.Factory.CreateBinder(this, value => _formCountry = value, _formCountry));
            builder.SetUpdatesAttributeName("value");
            // AddOption uses three sequence numbers, from sequence to sequence+2, so these calls
            // step by five to keep each option's range separate from the next.
            AddOption(builder, 125, "DE", "DE — Deutschland");
            AddOption(builder, 130, "AT", "AT — Österreich");
            AddOption(builder, 135, "CH", "CH — Schweiz");
            AddOption(builder, 140, "FR", "FR — France");
            AddOption(builder, 145, "IT", "IT — Italia");
            AddOption(builder, 150, "ES", "ES — España");
            AddOption(builder, 155, "NL", "NL — Nederland");
            AddOption(builder, 160, "BE", "BE — België");
            AddOption(builder, 165, "IE", "IE — Ireland");
            builder.CloseElement();
            builder.OpenElement(170, "small");
            builder.AddAttribute(171, "class", "payout-setup__field-hint");
            builder.AddContent(173, L["PayoutSetup_FormCountryHint"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(175, "label");
            builder.AddAttribute(176, "class", "payout-setup__field");
            builder.OpenElement(178, "span");
            builder.AddAttribute(179, "class", "payout-setup__field-label");
            builder.AddContent(181, L["PayoutSetup_TaxResidencyLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(183, "select");
            builder.AddAttribute(184, "data-testid", "payout-setup-tax-residency");
            builder.AddAttribute(185, "value", BindConverter.FormatValue(_formTaxResidency));
            builder.AddAttribute(186, "onchange", EventCallback.Factory.CreateBinder(this, value => _formTaxResidency = value, _formTaxResidency));
            builder.SetUpdatesAttributeName("value");
            // The tax-residency list offers the same nine codes as the country list, shown as bare
            // codes.
            AddOption(builder, 188, "DE", "DE");
            AddOption(builder, 193, "AT", "AT");
            AddOption(builder, 198, "CH", "CH");
            AddOption(builder, 203, "FR", "FR");
            AddOption(builder, 208, "IT", "IT");
            AddOption(builder, 213, "ES", "ES");
            AddOption(builder, 218, "NL", "NL");
            AddOption(builder, 223, "BE", "BE");
            AddOption(builder, 228, "IE", "IE");
            builder.CloseElement();
            builder.OpenElement(233, "small");
            builder.AddAttribute(234, "class", "payout-setup__field-hint");
            builder.AddContent(236, L["PayoutSetup_FormTaxResidencyHint"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(238, "button");
            builder.AddAttribute(239, "class", "os-btn payout-setup__cta");
            builder.AddAttribute(240, "type", "button");
            builder.AddAttribute(241, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartOnboardingAsync));
            // Disabled while a payout call runs. The handler's own _payoutBusy check still covers
            // a click that arrives before the disabled state is rendered.
            builder.AddAttribute(242, "disabled", _payoutBusy);
            builder.AddAttribute(243, "data-testid", "payout-setup-start");
            builder.AddContent(245, L["PayoutSetup_StartButton"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(246, "dl");
            builder.AddAttribute(247, "class", "payout-setup__summary");
            builder.AddAttribute(248, "data-testid", "payout-setup-summary");
            builder.OpenElement(250, "dt");
            builder.AddContent(252, L["PayoutSetup_StripeAccountLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(254, "dd");
            builder.OpenElement(256, "code");
            // In this branch _payoutAccount is non-null, because the condition above sent the null
            // case to the form.
            builder.AddContent(258, _payoutAccount.StripeAccountId);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(260, "dt");
            builder.AddContent(262, L["PayoutSetup_CountryLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(264, "dd");
            builder.AddContent(266, _payoutAccount.Country);
            builder.CloseElement();
            builder.OpenElement(268, "dt");
            builder.AddContent(270, L["PayoutSetup_TaxResidencyLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(272, "dd");
            builder.AddContent(274, _payoutAccount.TaxResidencyCountry);
            builder.CloseElement();
            builder.OpenElement(276, "dt");
            builder.AddContent(278, L["PayoutSetup_PayoutMethodLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(280, "dd");
            builder.AddContent(282, _payoutAccount.PayoutMethodType);
            builder.CloseElement();
            // The requirements, past-due and disabled-reason rows appear only when their string is
            // non-empty. An account with nothing pending therefore shows only the fixed rows and
            // the last-sync time.
            if (!string.IsNullOrEmpty(_payoutAccount.RequirementsCurrentlyDue))
            {
                builder.OpenElement(283, "dt");
                builder.AddContent(285, L["PayoutSetup_RequirementsLabel"].Value);
                builder.CloseElement();
                builder.OpenElement(287, "dd");
                builder.AddContent(289, _payoutAccount.RequirementsCurrentlyDue);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(_payoutAccount.RequirementsPastDue))
            {
                builder.OpenElement(290, "dt");
                builder.AddContent(292, L["PayoutSetup_PastDueLabel"].Value);
                builder.CloseElement();
                builder.OpenElement(294, "dd");
                builder.AddAttribute(295, "class", "payout-setup__past-due");
                builder.AddContent(297, _payoutAccount.RequirementsPastDue);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(_payoutAccount.DisabledReason))
            {
                builder.OpenElement(298, "dt");
                builder.AddContent(300, L["PayoutSetup_DisabledReasonLabel"].Value);
                builder.CloseElement();
                builder.OpenElement(302, "dd");
                builder.AddAttribute(303, "class", "payout-setup__disabled-reason");
                builder.AddContent(305, _payoutAccount.DisabledReason);
                builder.CloseElement();
            }
            builder.OpenElement(306, "dt");
            builder.AddContent(308, L["PayoutSetup_LastSyncedLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(310, "dd");
            builder.AddAttribute(311, "class", "payout-setup__last-synced");
            // DateTime.MinValue is treated as never synced and shown as a dash. Any other value is
            // printed with a literal UTC suffix and is not converted.
            builder.AddContent(313, _payoutAccount.LastSyncedAtUtc == DateTime.MinValue
                ? "—"
                : _payoutAccount.LastSyncedAtUtc.ToString("yyyy-MM-dd HH:mm 'UTC'"));
            builder.CloseElement();
            builder.CloseElement();

            if (_payoutAccount.Status == PayoutAccountStatus.Revoked)
            {
                builder.OpenElement(314, "p");
                builder.AddAttribute(315, "class", "payout-setup__notice");
                builder.AddContent(317, L["PayoutSetup_RevokedMessage"].Value);
                builder.CloseElement();
            }
            // The sanctions notice matches DisabledReason against the literal sanctions without
            // regard to case, so SANCTIONS also triggers it. The raw reason still appears in the
            // summary list above.
            if (string.Equals(_payoutAccount.DisabledReason, "sanctions", StringComparison.OrdinalIgnoreCase))
            {
                builder.OpenElement(318, "p");
                builder.AddAttribute(319, "class", "payout-setup__notice payout-setup__notice--sanctions");
                builder.AddContent(321, L["PayoutSetup_SanctionsMessage"].Value);
                builder.CloseElement();
            }

            // Both editors render only in the summary branch, so the VAT ID and address can be
            // edited only once the account has moved past NotStarted.
            BuildVatIdBlock(builder, _payoutAccount);
            BuildAddressBlock(builder);

            builder.OpenElement(533, "div");
            builder.AddAttribute(534, "class", "payout-setup__actions");
            if (_payoutAccount.Status is PayoutAccountStatus.PendingReview or PayoutAccountStatus.ActionRequired)
            {
                builder.OpenElement(536, "button");
                builder.AddAttribute(537, "class", "os-btn");
                builder.AddAttribute(538, "type", "button");
                builder.AddAttribute(539, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartOnboardingAsync));
                builder.AddAttribute(540, "disabled", _payoutBusy);
                builder.AddAttribute(541, "data-testid", "payout-setup-continue");
                builder.AddContent(543, L["PayoutSetup_ContinueButton"].Value);
                builder.CloseElement();
            }
            else if (_payoutAccount.Status == PayoutAccountStatus.Revoked)
            {
                builder.OpenElement(544, "button");
                builder.AddAttribute(545, "class", "os-btn");
                builder.AddAttribute(546, "type", "button");
                builder.AddAttribute(547, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartOnboardingAsync));
                builder.AddAttribute(548, "disabled", _payoutBusy);
                builder.AddAttribute(549, "data-testid", "payout-setup-reconnect");
                builder.AddContent(551, L["PayoutSetup_ReconnectButton"].Value);
                builder.CloseElement();
            }
            builder.OpenElement(552, "button");
            builder.AddAttribute(553, "class", "os-btn os-btn-outline");
            builder.AddAttribute(554, "type", "button");
            builder.AddAttribute(555, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshPayoutAccountAsync));
            builder.AddAttribute(556, "disabled", _payoutBusy);
            builder.AddAttribute(557, "data-testid", "payout-setup-refresh");
            builder.AddContent(559, L["PayoutSetup_RefreshButton"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Writes one option element using three consecutive sequence numbers starting at sequence.
    /// Callers must therefore leave a gap of at least three between calls.
    /// </summary>
    private static void AddOption(RenderTreeBuilder builder, int sequence, string value, string text)
    {
        builder.OpenElement(sequence, "option");
        builder.AddAttribute(sequence + 1, "value", value);
        builder.AddContent(sequence + 2, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the VAT ID editor for an existing account. A status line appears only when a VAT ID
    /// is stored and VatIdValidationStatus equals Valid or Invalid exactly; any other status, or an
    /// empty ID, shows none. Save sends the input through SaveVatIdAsync. Clear appears only when
    /// an ID is stored and reuses that same save path with an empty value.
    /// </summary>
    private void BuildVatIdBlock(RenderTreeBuilder builder, PayoutAccountDto account)
    {
        builder.OpenElement(322, "div");
        builder.AddAttribute(323, "class", "payout-setup__vat-id");
        builder.AddAttribute(324, "data-testid", "payout-setup-vat-id");
        builder.OpenElement(326, "h3");
        builder.AddAttribute(327, "class", "payout-setup__subheading");
        builder.AddContent(329, L["PayoutSetup_VatId_Heading"].Value);
        builder.CloseElement();
        builder.OpenElement(331, "p");
        builder.AddAttribute(332, "class", "payout-setup__field-hint");
        // The localized body is rendered raw through MarkupString, so any markup in the resource
        // is kept.
        builder.AddContent(334, (MarkupString)L["PayoutSetup_VatId_BodyHtml"].Value);
        builder.CloseElement();

        if (account.VatIdValidationStatus == "Valid" && !string.IsNullOrEmpty(account.VatId))
        {
            builder.OpenElement(335, "p");
            builder.AddAttribute(336, "class", "payout-setup__vat-id-status payout-setup__vat-id-status--valid");
            builder.AddAttribute(337, "data-testid", "payout-setup-vat-id-valid");
            builder.OpenElement(339, "strong");
            builder.AddContent(341, L["PayoutSetup_VatId_StatusValid"].Value);
            builder.AddContent(342, ":");
            builder.CloseElement();
            builder.AddMarkupContent(343, " ");
            builder.OpenElement(344, "code");
            builder.AddContent(346, account.VatId);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (account.VatIdValidationStatus == "Invalid" && !string.IsNullOrEmpty(account.VatId))
        {
            builder.OpenElement(347, "p");
            builder.AddAttribute(348, "class", "payout-setup__vat-id-status payout-setup__vat-id-status--invalid");
            builder.AddAttribute(349, "data-testid", "payout-setup-vat-id-invalid");
            builder.OpenElement(351, "strong");
            builder.AddContent(353, L["PayoutSetup_VatId_StatusInvalid"].Value);
            builder.AddContent(354, ":");
            builder.CloseElement();
            builder.AddMarkupContent(355, " ");
            builder.OpenElement(356, "code");
            builder.AddContent(358, account.VatId);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(359, "label");
        builder.AddAttribute(360, "class", "payout-setup__field");
        builder.OpenElement(362, "span");
        builder.AddAttribute(363, "class", "payout-setup__field-label");
        builder.AddContent(365, L["PayoutSetup_VatId_Label"].Value);
        builder.CloseElement();
        builder.OpenElement(367, "input");
        builder.AddAttribute(368, "type", "text");
        builder.AddAttribute(369, "class", "os-input");
        builder.AddAttribute(370, "placeholder", "DE123456789");
        builder.AddAttribute(371, "disabled", _payoutBusy);
        builder.AddAttribute(372, "data-testid", "payout-setup-vat-id-input");
        builder.AddAttribute(373, "value", BindConverter.FormatValue(_vatIdInput));
        // The binder commits on change, not on every keystroke. Clicking Save blurs the input
        // first, so _vatIdInput is updated before the click handler reads it.
        builder.AddAttribute(374, "onchange", EventCallback.Factory.CreateBinder(this, value => _vatIdInput = value, _vatIdInput));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.OpenElement(377, "small");
        builder.AddAttribute(378, "class", "payout-setup__field-hint");
        builder.AddContent(380, L["PayoutSetup_VatId_PlaceholderHint"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Holds the last save's error: a null response, an exception, or a format_invalid
        // validation result.
        if (_vatIdError is not null)
        {
            builder.OpenElement(381, "p");
            builder.AddAttribute(382, "class", "payout-setup__error");
            builder.AddAttribute(383, "data-testid", "payout-setup-vat-id-error");
            builder.AddContent(385, _vatIdError);
            builder.CloseElement();
        }

        builder.OpenElement(386, "div");
        builder.AddAttribute(387, "class", "payout-setup__vat-id-actions");
        builder.OpenElement(389, "button");
        builder.AddAttribute(390, "class", "os-btn os-btn-outline");
        builder.AddAttribute(391, "type", "button");
        builder.AddAttribute(392, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveVatIdAsync));
        builder.AddAttribute(393, "disabled", _payoutBusy);
        builder.AddAttribute(394, "data-testid", "payout-setup-vat-id-save");
        builder.AddContent(396, L["PayoutSetup_VatId_SaveButton"].Value);
        builder.CloseElement();
        if (!string.IsNullOrEmpty(account.VatId))
        {
            builder.OpenElement(397, "button");
            builder.AddAttribute(398, "class", "os-btn os-btn-outline");
            builder.AddAttribute(399, "type", "button");
            builder.AddAttribute(400, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearVatIdAsync));
            builder.AddAttribute(401, "disabled", _payoutBusy);
            builder.AddAttribute(402, "data-testid", "payout-setup-vat-id-clear");
            builder.AddContent(404, L["PayoutSetup_VatId_ClearButton"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders five free-text address inputs bound to the *_Input fields and a Save button that
    /// sends them through SaveAddressAsync. The maxlength attributes (160, 160, 16, 80 and 8) only
    /// limit typing in the browser; this method checks nothing. Postal code and city share one row
    /// container.
    /// </summary>
    private void BuildAddressBlock(RenderTreeBuilder builder)
    {
        builder.OpenElement(405, "div");
        builder.AddAttribute(406, "class", "payout-setup__address");
        builder.AddAttribute(407, "data-testid", "payout-setup-address");
        builder.OpenElement(409, "h3");
        builder.AddAttribute(410, "class", "payout-setup__subheading");
        builder.AddContent(412, L["PayoutSetup_Address_Heading"].Value);
        builder.CloseElement();
        builder.OpenElement(414, "p");
        builder.AddAttribute(415, "class", "payout-setup__field-hint");
        builder.AddContent(417, (MarkupString)L["PayoutSetup_Address_BodyHtml"].Value);
        builder.CloseElement();

        builder.OpenElement(419, "label");
        builder.AddAttribute(420, "class", "payout-setup__field");
        builder.OpenElement(422, "span");
        builder.AddAttribute(423, "class", "payout-setup__field-label");
        builder.AddContent(425, L["PayoutSetup_Address_Line1Label"].Value);
        builder.CloseElement();
        builder.OpenElement(427, "input");
        builder.AddAttribute(428, "type", "text");
        builder.AddAttribute(429, "class", "os-input");
        builder.AddAttribute(430, "maxlength", "160");
        builder.AddAttribute(431, "disabled", _payoutBusy);
        builder.AddAttribute(432, "data-testid", "payout-setup-address-line1");
        builder.AddAttribute(433, "value", BindConverter.FormatValue(_addressLine1Input));
        builder.AddAttribute(434, "onchange", EventCallback.Factory.CreateBinder(this, value => _addressLine1Input = value, _addressLine1Input));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(437, "label");
        builder.AddAttribute(438, "class", "payout-setup__field");
        builder.OpenElement(440, "span");
        builder.AddAttribute(441, "class", "payout-setup__field-label");
        builder.AddContent(443, L["PayoutSetup_Address_Line2Label"].Value);
        builder.CloseElement();
        builder.OpenElement(445, "input");
        builder.AddAttribute(446, "type", "text");
        builder.AddAttribute(447, "class", "os-input");
        builder.AddAttribute(448, "maxlength", "160");
        builder.AddAttribute(449, "disabled", _payoutBusy);
        builder.AddAttribute(450, "data-testid", "payout-setup-address-line2");
        builder.AddAttribute(451, "value", BindConverter.FormatValue(_addressLine2Input));
        builder.AddAttribute(452, "onchange", EventCallback.Factory.CreateBinder(this, value => _addressLine2Input = value, _addressLine2Input));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(455, "div");
        builder.AddAttribute(456, "class", "payout-setup__address-row");
        builder.OpenElement(458, "label");
        builder.AddAttribute(459, "class", "payout-setup__field");
        builder.OpenElement(461, "span");
        builder.AddAttribute(462, "class", "payout-setup__field-label");
        builder.AddContent(464, L["PayoutSetup_Address_PostalCodeLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(466, "input");
        builder.AddAttribute(467, "type", "text");
        builder.AddAttribute(468, "class", "os-input");
        builder.AddAttribute(469, "maxlength", "16");
        builder.AddAttribute(470, "disabled", _payoutBusy);
        builder.AddAttribute(471, "data-testid", "payout-setup-address-postal");
        builder.AddAttribute(472, "value", BindConverter.FormatValue(_postalCodeInput));
        builder.AddAttribute(473, "onchange", EventCallback.Factory.CreateBinder(this, value => _postalCodeInput = value, _postalCodeInput));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(476, "label");
        builder.AddAttribute(477, "class", "payout-setup__field");
        builder.OpenElement(479, "span");
        builder.AddAttribute(480, "class", "payout-setup__field-label");
        builder.AddContent(482, L["PayoutSetup_Address_CityLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(484, "input");
        builder.AddAttribute(485, "type", "text");
        builder.AddAttribute(486, "class", "os-input");
        builder.AddAttribute(487, "maxlength", "80");
        builder.AddAttribute(488, "disabled", _payoutBusy);
        builder.AddAttribute(489, "data-testid", "payout-setup-address-city");
        builder.AddAttribute(490, "value", BindConverter.FormatValue(_cityInput));
        builder.AddAttribute(491, "onchange", EventCallback.Factory.CreateBinder(this, value => _cityInput = value, _cityInput));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(494, "label");
        builder.AddAttribute(495, "class", "payout-setup__field");
        builder.OpenElement(497, "span");
        builder.AddAttribute(498, "class", "payout-setup__field-label");
        builder.AddContent(500, L["PayoutSetup_Address_CountryLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(502, "input");
        builder.AddAttribute(503, "type", "text");
        builder.AddAttribute(504, "class", "os-input");
        builder.AddAttribute(505, "maxlength", "8");
        builder.AddAttribute(506, "placeholder", "DE");
        builder.AddAttribute(507, "disabled", _payoutBusy);
        builder.AddAttribute(508, "data-testid", "payout-setup-address-country");
        builder.AddAttribute(509, "value", BindConverter.FormatValue(_addressCountryInput));
        builder.AddAttribute(510, "onchange", EventCallback.Factory.CreateBinder(this, value => _addressCountryInput = value, _addressCountryInput));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.OpenElement(513, "small");
        builder.AddAttribute(514, "class", "payout-setup__field-hint");
        builder.AddContent(516, L["PayoutSetup_Address_CountryHint"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Shows the last address save's failure. SaveAddressAsync clears it when a new save
        // starts.
        if (_addressError is not null)
        {
            builder.OpenElement(517, "p");
            builder.AddAttribute(518, "class", "payout-setup__error");
            builder.AddAttribute(519, "data-testid", "payout-setup-address-error");
            builder.AddContent(521, _addressError);
            builder.CloseElement();
        }

        builder.OpenElement(522, "div");
        builder.AddAttribute(523, "class", "payout-setup__address-actions");
        builder.OpenElement(525, "button");
        builder.AddAttribute(526, "class", "os-btn os-btn-outline");
        builder.AddAttribute(527, "type", "button");
        builder.AddAttribute(528, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAddressAsync));
        builder.AddAttribute(529, "disabled", _payoutBusy);
        builder.AddAttribute(530, "data-testid", "payout-setup-address-save");
        builder.AddContent(532, L["PayoutSetup_Address_SaveButton"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the locked, estimated and total balance tiles. A missing balance shows each as €0.00
    /// through the ?? 0 fallbacks instead of hiding the tiles, and the load-failed strip above
    /// explains the gap.
    /// </summary>
    private void BuildBalanceTiles(RenderTreeBuilder builder)
    {
        builder.OpenElement(561, "section");
        builder.AddAttribute(562, "class", "os-page__section earnings__tiles");
        builder.AddAttribute(563, "data-testid", "earnings-balance-tiles");
        builder.OpenElement(565, "h2");
        builder.AddAttribute(566, "class", "os-page__section-heading");
        builder.AddContent(568, L["Earnings_BalanceSection"].Value);
        builder.CloseElement();

        builder.OpenElement(570, "div");
        builder.AddAttribute(571, "class", "earnings__tiles-grid");

        builder.OpenElement(573, "div");
        builder.AddAttribute(574, "class", "earnings__tile");
        builder.AddAttribute(575, "data-testid", "earnings-balance-locked");
        builder.OpenElement(577, "div");
        builder.AddAttribute(578, "class", "earnings__tile-label");
        builder.AddContent(580, L["Earnings_TileLockedLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(582, "div");
        builder.AddAttribute(583, "class", "earnings__tile-value");
        builder.AddContent(585, FormatEur(_balance?.LockedBalanceCents ?? 0));
        builder.CloseElement();
        builder.OpenElement(587, "div");
        builder.AddAttribute(588, "class", "earnings__tile-sub");
        builder.AddContent(590, L["Earnings_TileLockedSub"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(592, "div");
        builder.AddAttribute(593, "class", "earnings__tile");
        builder.AddAttribute(594, "data-testid", "earnings-balance-estimated");
        builder.OpenElement(596, "div");
        builder.AddAttribute(597, "class", "earnings__tile-label");
        builder.AddContent(599, L["Earnings_TileEstimatedLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(601, "div");
        builder.AddAttribute(602, "class", "earnings__tile-value");
        builder.AddContent(604, FormatEur(_balance?.EstimatedBalanceCents ?? 0));
        builder.CloseElement();
        builder.OpenElement(606, "div");
        builder.AddAttribute(607, "class", "earnings__tile-sub");
        builder.AddContent(609, L["Earnings_TileEstimatedSub"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(611, "div");
        builder.AddAttribute(612, "class", "earnings__tile");
        builder.AddAttribute(613, "data-testid", "earnings-balance-total");
        builder.OpenElement(615, "div");
        builder.AddAttribute(616, "class", "earnings__tile-label");
        builder.AddContent(618, L["Earnings_TileTotalLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(620, "div");
        builder.AddAttribute(621, "class", "earnings__tile-value "
            + (_balance?.TotalBalanceCents < 0 ? "earnings__tile-value--negative" : ""));
        builder.AddContent(623, FormatEur(_balance?.TotalBalanceCents ?? 0));
        builder.CloseElement();
        builder.OpenElement(625, "div");
        builder.AddAttribute(626, "class", "earnings__tile-sub");
        // The last-activity date, formatted yyyy-MM-dd, fills the first placeholder of the
        // localized template. A null date selects the no-activity text instead.
        if (_balance?.LastActivityAtUtc is DateTime lastActivity)
        {
            builder.AddContent(628, string.Format(L["Earnings_TileTotalSub_LastActivity"].Value, lastActivity.ToString("yyyy-MM-dd")));
        }
        else
        {
            builder.AddContent(629, L["Earnings_TileTotalSub_NoActivity"].Value);
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(631, "p");
        builder.AddAttribute(632, "class", "earnings__caption earnings__tiles-note");
        builder.AddAttribute(633, "data-testid", "earnings-tiles-overlap-note");
        builder.AddContent(635, L["Earnings_TilesOverlapNote"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Omits the whole section when no story earnings were loaded, whereas payouts and statements
    /// show an empty state. At most ten rows are drawn, in the order the API returned them; nothing
    /// here sorts them.
    /// </summary>
    private void BuildTopStories(RenderTreeBuilder builder)
    {
        if (_topStories.Count == 0)
        {
            return;
        }

        builder.OpenElement(636, "section");
        builder.AddAttribute(637, "class", "os-page__section");
        builder.AddAttribute(638, "data-testid", "earnings-top-stories");
        builder.OpenElement(640, "h2");
        builder.AddAttribute(641, "class", "os-page__section-heading");
        builder.AddContent(643, L["Earnings_TopStoriesTitle"].Value);
        builder.CloseElement();
        builder.OpenElement(645, "p");
        builder.AddAttribute(646, "class", "earnings__caption");
        builder.AddContent(648, (MarkupString)L["Earnings_TopStoriesCaptionHtml"].Value);
        builder.CloseElement();

        builder.OpenElement(650, "table");
        builder.AddAttribute(651, "class", "earnings__table");
        builder.AddAttribute(652, "data-testid", "earnings-top-stories-table");
        builder.OpenElement(654, "thead");
        builder.OpenElement(656, "tr");
        builder.OpenElement(658, "th");
        builder.AddContent(660, L["Earnings_TableStory"].Value);
        builder.CloseElement();
        builder.OpenElement(662, "th");
        builder.AddContent(664, L["Earnings_TableEstimatedAdRevenue"].Value);
        builder.CloseElement();
        builder.OpenElement(666, "th");
        builder.AddContent(668, L["Earnings_TableFirstImpression"].Value);
        builder.CloseElement();
        builder.OpenElement(670, "th");
        builder.AddContent(672, L["Earnings_TableLastImpression"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(674, "tbody");
        foreach (AuthorStoryEarningsDto story in _topStories.Take(10))
        {
            builder.OpenElement(676, "tr");
            builder.AddAttribute(677, "data-testid", "earnings-top-story-row");
            builder.OpenElement(679, "td");
            // A story without a slug shows its title as plain text, since no /stories/ link can be
            // built for it.
            if (!string.IsNullOrEmpty(story.StorySlug))
            {
                builder.OpenElement(681, "a");
                builder.AddAttribute(682, "href", "/stories/" + story.StorySlug);
                builder.AddContent(684, story.StoryTitle);
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(685, story.StoryTitle);
            }
            builder.CloseElement();

            builder.OpenElement(687, "td");
            builder.AddContent(689, FormatEur(story.EstimatedAdNetEurCents));
            // A positive unpriced-impression count adds a badge. Its text is the localized
            // template formatted with that count, and a tooltip explains it.
            if (story.UnpricedImpressionCount > 0)
            {
                builder.OpenElement(690, "span");
                builder.AddAttribute(691, "class", "earnings__unpriced");
                builder.AddAttribute(692, "data-testid", "earnings-top-story-unpriced");
                builder.AddAttribute(693, "title", L["Earnings_UnpricedImpressionsTitle"].Value);
                builder.AddContent(695, L["Earnings_UnpricedImpressions", story.UnpricedImpressionCount].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(697, "td");
            builder.AddAttribute(698, "class", "earnings__timestamp");
            // Impression dates print as yyyy-MM-dd, or as a dash when absent.
            builder.AddContent(700, story.FirstImpressionAtUtc?.ToString("yyyy-MM-dd") ?? "—");
            builder.CloseElement();

            builder.OpenElement(702, "td");
            builder.AddAttribute(703, "class", "earnings__timestamp");
            builder.AddContent(705, story.LastImpressionAtUtc?.ToString("yyyy-MM-dd") ?? "—");
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Shows loading text while _loading is set. Otherwise it shows either an empty state or a
    /// table of chain tips from PayoutChainTips, so only the latest attempt of a retried batch is
    /// listed.
    /// </summary>
    private void BuildPayouts(RenderTreeBuilder builder)
    {
        builder.OpenElement(706, "section");
        builder.AddAttribute(707, "class", "os-page__section");
        builder.AddAttribute(708, "data-testid", "earnings-payouts");
        builder.OpenElement(710, "h2");
        builder.AddAttribute(711, "class", "os-page__section-heading");
        builder.AddContent(713, L["Earnings_PayoutsTitle"].Value);
        builder.CloseElement();
        builder.OpenElement(715, "p");
        builder.AddAttribute(716, "class", "earnings__caption");
        builder.AddContent(718, L["Earnings_PayoutsCaption"].Value);
        builder.CloseElement();

        if (_loading)
        {
            builder.OpenElement(719, "p");
            builder.AddAttribute(720, "class", "earnings__loading");
            builder.AddContent(722, L["Earnings_Loading"].Value);
            builder.CloseElement();
        }
        else
        {
            // Tips are recomputed on every render from _payouts. A null list, from an unloaded or
            // null response, gives no rows and the empty state.
            List<PayoutBatchDto> tips = PayoutChainTips();
            if (tips.Count == 0)
            {
                builder.OpenComponent<EmptyState>(723);
                builder.AddComponentParameter(724, "Title", L["Earnings_PayoutsEmpty"].Value);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(725, "table");
                builder.AddAttribute(726, "class", "earnings__table");
                builder.AddAttribute(727, "data-testid", "earnings-payouts-table");
                builder.OpenElement(729, "thead");
                builder.OpenElement(731, "tr");
                builder.OpenElement(733, "th");
                builder.AddContent(735, L["Earnings_TablePeriod"].Value);
                builder.CloseElement();
                builder.OpenElement(737, "th");
                builder.AddContent(739, L["Earnings_TableAmount"].Value);
                builder.CloseElement();
                builder.OpenElement(741, "th");
                builder.AddContent(743, L["Earnings_PayoutsTableStatus"].Value);
                builder.CloseElement();
                builder.OpenElement(745, "th");
                builder.AddContent(747, L["Earnings_PayoutsTableReference"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(749, "tbody");
                foreach (PayoutBatchDto payout in tips)
                {
                    builder.OpenElement(751, "tr");
                    builder.AddAttribute(752, "data-testid", "earnings-payout-row");
                    // The raw status string goes into a data attribute, while the badge shows the
                    // localized label. The failure reason, if any, becomes the badge's tooltip.
                    builder.AddAttribute(753, "data-payout-status", payout.Status);
                    builder.OpenElement(755, "td");
                    builder.AddContent(757, payout.BatchDate.ToString("yyyy-MM-dd"));
                    builder.CloseElement();
                    builder.OpenElement(759, "td");
                    builder.AddContent(761, FormatEur(payout.AmountEurCents));
                    builder.CloseElement();
                    builder.OpenElement(763, "td");
                    builder.OpenElement(765, "span");
                    builder.AddAttribute(766, "class", "earnings__badge " + PayoutBadgeClass(payout.Status));
                    builder.AddAttribute(767, "title", payout.FailureReason ?? "");
                    builder.AddContent(769, PayoutStatusLabel(payout.Status));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(771, "td");
                    builder.AddAttribute(772, "class", "earnings__timestamp");
                    // The transfer reference shows a dash until the batch has a transfer id.
                    builder.AddContent(774, string.IsNullOrEmpty(payout.StripeTransferId) ? "—" : payout.StripeTransferId);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders one row per loaded statement, newest first as LoadAsync sorted them, with twelve
    /// cells each. An expanded row is followed directly by its detail row, whose single cell spans
    /// those twelve columns. Loading text shows while _loading is set, and an empty state shows
    /// when no month returned a statement.
    /// </summary>
    private void BuildStatements(RenderTreeBuilder builder)
    {
        builder.OpenElement(776, "section");
        builder.AddAttribute(777, "class", "os-page__section");
        builder.AddAttribute(778, "data-testid", "earnings-statements");
        builder.OpenElement(780, "h2");
        builder.AddAttribute(781, "class", "os-page__section-heading");
        builder.AddContent(783, L["Earnings_StatementsTitle"].Value);
        builder.CloseElement();
        builder.OpenElement(785, "p");
        builder.AddAttribute(786, "class", "earnings__caption");
        builder.AddContent(788, L["Earnings_StatementsCaption"].Value);
        builder.CloseElement();
        builder.OpenElement(790, "p");
        builder.AddAttribute(791, "class", "earnings__caption");
        builder.AddContent(793, L["Earnings_SplitCaption"].Value);
        builder.CloseElement();

        if (_loading)
        {
            builder.OpenElement(794, "p");
            builder.AddAttribute(795, "class", "earnings__loading");
            builder.AddContent(797, L["Earnings_Loading"].Value);
            builder.CloseElement();
        }
        else if (_statements.Count == 0)
        {
            builder.OpenComponent<EmptyState>(798);
            builder.AddComponentParameter(799, "Title", L["Earnings_StatementsEmpty"].Value);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(800, "div");
            builder.AddAttribute(801, "class", "earnings__table-wrap");
            builder.OpenElement(803, "table");
            builder.AddAttribute(804, "class", "earnings__table");
            builder.AddAttribute(805, "data-testid", "earnings-statements-table");

            builder.OpenElement(807, "thead");
            builder.OpenElement(809, "tr");
            builder.OpenElement(811, "th");
            builder.AddContent(813, L["Earnings_TablePeriod"].Value);
            builder.CloseElement();
            builder.OpenElement(815, "th");
            builder.AddContent(817, L["Earnings_TableClosingBalance"].Value);
            builder.CloseElement();
            builder.OpenElement(819, "th");
            builder.AddContent(821, L["Earnings_TableEarningsLocked"].Value);
            builder.CloseElement();
            builder.OpenElement(823, "th");
            builder.AddContent(825, L["Earnings_TableEarningsEstimated"].Value);
            builder.CloseElement();
            builder.OpenElement(827, "th");
            builder.AddContent(829, L["Earnings_TableAdRevenue"].Value);
            builder.CloseElement();
            builder.OpenElement(831, "th");
            builder.AddContent(833, L["Earnings_TablePremiumRevenue"].Value);
            builder.CloseElement();
            builder.OpenElement(835, "th");
            builder.AddAttribute(836, "title", L["Earnings_TableOtherRevenueHint"].Value);
            builder.AddContent(838, L["Earnings_TableOtherRevenue"].Value);
            builder.CloseElement();
            builder.OpenElement(840, "th");
            builder.AddContent(842, L["Earnings_TableDelta"].Value);
            builder.CloseElement();
            builder.OpenElement(844, "th");
            builder.AddContent(846, L["Earnings_TableAdjustments"].Value);
            builder.CloseElement();
            builder.OpenElement(848, "th");
            builder.AddContent(850, L["Earnings_TableStatus"].Value);
            builder.CloseElement();
            builder.OpenElement(852, "th");
            builder.AddContent(854, L["Earnings_TableDownload"].Value);
            builder.CloseElement();
            builder.OpenElement(856, "th");
            builder.AddContent(858, L["Earnings_TableDetails"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(860, "tbody");
            foreach (MonthlyStatementDto statement in _statements)
            {
                (int Year, int Month) period = (statement.Year, statement.Month);
                // Ad, premium and other revenue come from the split dictionary. A period without
                // split data shows a dash in all three cells.
                AuthorAdPremiumSplitMonthDto? split = _adPremiumSplit.TryGetValue(period, out AuthorAdPremiumSplitMonthDto? found) ? found : null;
                // The delta needs the previous calendar month's statement in _statementsByPeriod;
                // otherwise it is null and prints as a dash.
                long? delta = EarningsDelta(statement);
                bool expanded = _expandedStatements.Contains(period);

                builder.OpenElement(862, "tr");
                builder.AddAttribute(863, "data-testid", "earnings-statement-row");
                builder.OpenElement(865, "td");
                builder.AddContent(867, statement.Year.ToString("D4"));
                builder.AddContent(868, "-");
                builder.AddContent(869, statement.Month.ToString("D2"));
                builder.CloseElement();
                builder.OpenElement(871, "td");
                builder.AddContent(873, FormatEur(statement.ClosingBalanceThisMonthCents));
                builder.CloseElement();
                builder.OpenElement(875, "td");
                builder.AddContent(877, FormatEur(statement.EarningsThisMonthLockedCents));
                builder.CloseElement();
                builder.OpenElement(879, "td");
                builder.AddContent(881, FormatEur(statement.EarningsThisMonthEstimatedCents));
                builder.CloseElement();
                builder.OpenElement(883, "td");
                builder.AddAttribute(884, "data-testid", "earnings-statement-ad");
                builder.AddContent(886, split is null ? "—" : FormatEur(split.AdNetEurCents));
                builder.CloseElement();
                builder.OpenElement(888, "td");
                builder.AddAttribute(889, "data-testid", "earnings-statement-premium");
                builder.AddContent(891, split is null ? "—" : FormatEur(split.PremiumNetEurCents));
                builder.CloseElement();
                builder.OpenElement(893, "td");
                builder.AddAttribute(894, "data-testid", "earnings-statement-other");
                builder.AddContent(896, split is null ? "—" : FormatEur(split.OtherNetEurCents));
                builder.CloseElement();
                builder.OpenElement(898, "td");
                builder.AddAttribute(899, "data-testid", "earnings-statement-delta");
                builder.AddAttribute(900, "class", DeltaClass(delta));
                builder.AddContent(902, FormatDelta(delta));
                builder.CloseElement();
                builder.OpenElement(904, "td");
                builder.AddContent(906, FormatEur(statement.AdjustmentsThisMonthCents));
                builder.CloseElement();

                builder.OpenElement(908, "td");
                if (statement.IsAmended)
                {
                    builder.OpenElement(910, "span");
                    builder.AddAttribute(911, "class", "earnings__badge earnings__badge--amended");
                    builder.AddAttribute(912, "title", L["Earnings_AmendedTitle"].Value);
                    // Amended statements show AmendmentVersion inside the localized badge text,
                    // with an explanatory tooltip; all others get the clean badge.
                    builder.AddContent(914, string.Format(L["Earnings_StatusAmended"].Value, statement.AmendmentVersion));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(915, "span");
                    builder.AddAttribute(916, "class", "earnings__badge earnings__badge--clean");
                    builder.AddContent(918, L["Earnings_StatusClean"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(920, "td");
                builder.OpenElement(922, "button");
                builder.AddAttribute(923, "class", "os-btn os-btn-outline earnings__download");
                builder.AddAttribute(924, "type", "button");
                // Each foreach iteration has its own statement variable, so each button's lambda
                // downloads its own month.
                builder.AddAttribute(925, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadStatementPdfAsync(statement.Year, statement.Month)));
                builder.AddAttribute(926, "data-testid", "earnings-statement-download");
                builder.AddContent(927, L["Earnings_DownloadPdf"].Value);
                builder.CloseElement();
                // The inline alert appears only on the row whose period matches the last failed
                // download, and it reuses the load-failed title text.
                if (_statementDownloadFailed == (statement.Year, statement.Month))
                {
                    builder.OpenElement(928, "span");
                    builder.AddAttribute(929, "role", "alert");
                    builder.AddContent(930, L["Earnings_LoadFailed_Title"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(931, "td");
                builder.OpenElement(933, "button");
                builder.AddAttribute(934, "class", "os-btn os-btn-outline earnings__details-btn");
                builder.AddAttribute(935, "type", "button");
                builder.AddAttribute(936, "data-testid", "earnings-statement-details-toggle");
                builder.AddAttribute(937, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleStatementDetails(statement.Year, statement.Month)));
                builder.AddContent(939, expanded ? L["Earnings_Details_Hide"].Value : L["Earnings_Details_Show"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                // The detail row goes into the same tbody, right after its statement row.
                if (expanded)
                {
                    BuildStatementDetail(builder, period);
                }
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the expanded panel for one period. Without explainability data for the period it
    /// shows only the unavailable text. Otherwise it lists credited minutes and completed stories,
    /// then the exclusions, an optional per-story premium list and the fixed formula text.
    /// </summary>
    private void BuildStatementDetail(RenderTreeBuilder builder, (int Year, int Month) period)
    {
        builder.OpenElement(940, "tr");
        builder.AddAttribute(941, "class", "earnings__detail-row");
        builder.AddAttribute(942, "data-testid", "earnings-statement-detail");
        builder.OpenElement(944, "td");
        builder.AddAttribute(945, "colspan", "12");
        builder.OpenElement(947, "div");
        builder.AddAttribute(948, "class", "earnings__detail-panel");
        builder.AddAttribute(949, "data-testid", "earnings-statement-detail-panel");

        if (!_explainability.TryGetValue(period, out AuthorAttributionMonthDto? attribution))
        {
            builder.OpenElement(951, "p");
            builder.AddAttribute(952, "class", "earnings__detail-empty");
            builder.AddAttribute(953, "data-testid", "earnings-detail-unavailable");
            builder.AddContent(955, L["Earnings_Detail_Unavailable"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(956, "div");
            builder.AddAttribute(957, "class", "earnings__detail-block");
            builder.AddAttribute(958, "data-testid", "earnings-detail-inputs");
            builder.OpenElement(960, "h3");
            builder.AddAttribute(961, "class", "earnings__detail-heading");
            builder.AddContent(963, L["Earnings_Detail_InputsHeading"].Value);
            builder.CloseElement();
            builder.OpenElement(965, "dl");
            builder.AddAttribute(966, "class", "earnings__detail-list");
            builder.OpenElement(968, "dt");
            builder.AddContent(970, L["Earnings_Detail_MinutesCredited"].Value);
            builder.CloseElement();
            builder.OpenElement(972, "dd");
            // N0 formats with group separators and no decimals, using the current culture.
            builder.AddContent(974, attribution.MinutesCredited.ToString("N0"));
            builder.CloseElement();
            builder.OpenElement(976, "dt");
            builder.AddContent(978, L["Earnings_Detail_StoriesCompleted"].Value);
            builder.CloseElement();
            builder.OpenElement(980, "dd");
            builder.AddContent(982, attribution.StoriesCompleted.ToString("N0"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(983, "div");
            builder.AddAttribute(984, "class", "earnings__detail-block");
            builder.AddAttribute(985, "data-testid", "earnings-detail-exclusions");
            builder.OpenElement(987, "h3");
            builder.AddAttribute(988, "class", "earnings__detail-heading");
            builder.AddContent(990, L["Earnings_Detail_ExclusionsHeading"].Value);
            builder.CloseElement();
            // A null OverCeilingEvents means exclusions were not measured for the month. Both the
            // over-ceiling and the self-read lines are then replaced by one not-measured note.
            if (!attribution.OverCeilingEvents.HasValue)
            {
                builder.OpenElement(991, "p");
                builder.AddAttribute(992, "data-testid", "earnings-detail-not-measured");
                builder.AddContent(994, L["Earnings_Detail_NotMeasured"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(995, "ul");
                builder.AddAttribute(996, "class", "earnings__detail-exclusions-list");
                builder.OpenElement(998, "li");
                builder.AddAttribute(999, "data-testid", "earnings-detail-over-ceiling");
                // The first placeholder receives the excess minutes from OverCeilingExcessMinutes,
                // and the second the event count.
                builder.AddContent(1001, string.Format(L["Earnings_Detail_OverCeiling"].Value, OverCeilingExcessMinutes(attribution), attribution.OverCeilingEvents));
                builder.CloseElement();
                builder.OpenElement(1003, "li");
                builder.AddAttribute(1004, "data-testid", "earnings-detail-self-read");
                builder.AddContent(1006, string.Format(L["Earnings_Detail_SelfRead"].Value, attribution.SelfReadMinutes, attribution.SelfReadCompletions));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // The story-premium block needs a premium entry for the period with Measured set and
            // at least one story line or a remainder. If any condition fails, the block is omitted
            // entirely.
            if (_storyPremium.TryGetValue(period, out AuthorStoryPremiumMonthDto? premium) && premium.Measured
                && (premium.Stories.Count > 0 || premium.Remainder is not null))
            {
                builder.OpenElement(1007, "div");
                builder.AddAttribute(1008, "class", "earnings__detail-block");
                builder.AddAttribute(1009, "data-testid", "earnings-detail-story-premium");
                builder.OpenElement(1011, "h3");
                builder.AddAttribute(1012, "class", "earnings__detail-heading");
                builder.AddContent(1014, L["Earnings_Detail_StoryPremiumHeading"].Value);
                builder.CloseElement();
                builder.OpenElement(1016, "ul");
                builder.AddAttribute(1017, "class", "earnings__detail-story-premium-list");
                foreach (AuthorStoryPremiumLineDto line in premium.Stories)
                {
                    builder.OpenElement(1019, "li");
                    builder.AddAttribute(1020, "data-testid", "earnings-detail-story-premium-row");
                    builder.OpenElement(1022, "span");
                    builder.AddAttribute(1023, "class", "earnings__detail-story-premium-name");
                    // The name falls back from title to slug to # followed by the root story id.
                    builder.AddContent(1025, line.StoryTitle ?? line.StorySlug ?? "#" + line.RootStoryId.ToString());
                    builder.CloseElement();
                    builder.AddMarkupContent(1026, " ");
                    builder.OpenElement(1027, "span");
                    builder.AddAttribute(1028, "class", "earnings__detail-story-premium-amount");
                    builder.AddContent(1030, FormatEur(line.PremiumEurCents));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // The remainder line gets the generic other label in place of a story name, with
                // its own amount.
                if (premium.Remainder is AuthorStoryPremiumLineDto remainder)
                {
                    builder.OpenElement(1031, "li");
                    builder.AddAttribute(1032, "data-testid", "earnings-detail-story-premium-remainder");
                    builder.OpenElement(1034, "span");
                    builder.AddAttribute(1035, "class", "earnings__detail-story-premium-name");
                    builder.AddContent(1037, L["Earnings_Detail_StoryPremiumOther"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(1038, " ");
                    builder.OpenElement(1039, "span");
                    builder.AddAttribute(1040, "class", "earnings__detail-story-premium-amount");
                    builder.AddContent(1042, FormatEur(remainder.PremiumEurCents));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(1043, "div");
            builder.AddAttribute(1044, "class", "earnings__detail-block");
            builder.AddAttribute(1045, "data-testid", "earnings-detail-formula");
            builder.OpenElement(1047, "h3");
            builder.AddAttribute(1048, "class", "earnings__detail-heading");
            builder.AddContent(1050, L["Earnings_Detail_FormulaHeading"].Value);
            builder.CloseElement();
            builder.OpenElement(1052, "p");
            builder.AddContent(1054, L["Earnings_Detail_FormulaBody"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Subscribes before the first load, so an auth change during that load starts a fresh one.
    /// Dispose removes the handler.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        AuthState.OnAuthChanged += HandleAuthChanged;
        await LoadAsync();
    }

    /// <summary>
    /// Goes through InvokeAsync so LoadAsync and its StateHasChanged calls run on the renderer's
    /// synchronization context. The returned task is discarded, since LoadAsync catches the
    /// exceptions from its body.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(() => LoadAsync());

    // `showSkeleton: false` keeps the existing DOM visible during a
    // pull-to-refresh reload; the full-page skeleton is reserved for the initial load.
    private async Task LoadAsync(bool showSkeleton = true)
    {
        // Cancelling the previous source makes a superseded load's pending calls observe
        // cancellation, if the client honours the token, and end in the cancellation branch. Every
        // call in this run uses the new token.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        // With the skeleton, the sections switch to loading text and the error strip clears at
        // once. Pull-to-refresh skips this step, so the page changes only when the load ends.
        if (showSkeleton)
        {
            _loading = true;
            _loadFailed = false;
            StateHasChanged();
        }

        try
        {
            // Signed-out users are denied without any API call. The return still runs the finally
            // block, which clears _loading and re-renders to show the gate.
            if (!AuthState.IsLoggedIn || AuthState.CurrentUser is null)
            {
                _isAllowed = false;
                _authorizationChecked = true;
                _loading = false;
                return;
            }
            string sub = AuthState.CurrentUser.Sub;

            // The author lookup has to finish first because every other read is keyed by the
            // author id. A null result means the user has no author record and gets the gate.
            AuthorDto? me = await Api.GetAuthorByUserIdAsync(sub, ct);
            if (me is null)
            {
                _isAllowed = false;
                _authorizationChecked = true;
                _loading = false;
                return;
            }
            // These flags take effect on the next render, which the finally block triggers once
            // the data reads finish.
            _authorId = me.Id;
            _isAllowed = true;
            _authorizationChecked = true;

            // All reads start before any of them is awaited, so they run concurrently. The
            // payout-account read takes no author id.
            Task<EarningsBalanceDto?> balanceTask = Api.GetEarningsBalanceAsync(_authorId.Value, ct);
            Task<IReadOnlyList<AuthorStoryEarningsDto>?> storyEarningsTask = Api.GetAuthorStoryEarningsAsync(_authorId.Value, ct);
            Task<PayoutAccountDto?> payoutAccountTask = Api.GetPayoutAccountAsync(ct);
            Task<IReadOnlyList<PayoutBatchDto>?> payoutsTask = Api.GetPayoutsAsync(_authorId.Value, ct);
            Task<AuthorAttributionExplainabilityDto?> explainabilityTask =
                Api.GetAttributionExplainabilityAsync(_authorId.Value, ct);
            Task<AuthorAdPremiumSplitDto?> adPremiumSplitTask =
                Api.GetAdPremiumSplitAsync(_authorId.Value, ct);
            Task<AuthorStoryPremiumDto?> storyPremiumTask =
                Api.GetStoryPremiumSplitAsync(_authorId.Value, ct);
            // One request per month from LastTwelveMonths, twelve in all, started together with
            // the reads above.
            Task<MonthlyStatementDto?>[] statementTasks = LastTwelveMonths()
                .Select(m => Api.GetMonthlyStatementAsync(_authorId.Value, m.Year, m.Month, ct))
                .ToArray();

            // WhenAll waits for every read. If any read throws, the general catch logs it and sets
            // _loadFailed, and none of the fields below are assigned, so the page keeps its
            // previous data.
            await Task.WhenAll(new Task[] { balanceTask, storyEarningsTask, payoutAccountTask, payoutsTask, explainabilityTask, adPremiumSplitTask, storyPremiumTask }.Concat(statementTasks));

            // Reading .Result does not block here, because WhenAll has already completed every
            // task.
            _balance = balanceTask.Result;
            _topStories = storyEarningsTask.Result!.ToList();
            _payoutAccount = payoutAccountTask.Result;
            _payouts = payoutsTask.Result;
            // A null response becomes an empty dictionary. ToDictionary throws on a repeated
            // (Year, Month), and the general catch turns that into a load failure.
            _explainability = explainabilityTask.Result
                ?.Months.ToDictionary(m => (m.Year, m.Month)) ?? new();
            _adPremiumSplit = adPremiumSplitTask.Result
                ?.Months.ToDictionary(m => (m.Year, m.Month)) ?? new();
            _storyPremium = storyPremiumTask.Result
                ?.Months.ToDictionary(m => (m.Year, m.Month)) ?? new();
            // The edit fields are reseeded from the freshly loaded account. Anything typed but not
            // saved is replaced, and a missing account leaves them empty.
            _vatIdInput = _payoutAccount?.VatId ?? string.Empty;
            _addressLine1Input = _payoutAccount?.AddressLine1 ?? string.Empty;
            _addressLine2Input = _payoutAccount?.AddressLine2 ?? string.Empty;
            _postalCodeInput = _payoutAccount?.PostalCode ?? string.Empty;
            _cityInput = _payoutAccount?.City ?? string.Empty;
            _addressCountryInput = _payoutAccount?.AddressCountry ?? string.Empty;
            // Months that returned null are dropped, so a gap simply has no row. The remaining
            // statements are sorted newest first.
            _statements = statementTasks
                .Select(t => t.Result)
                .Where(s => s is not null)
                .Cast<MonthlyStatementDto>()
                .OrderByDescending(s => s.Year)
                .ThenByDescending(s => s.Month)
                .ToList();
            _statementsByPeriod = _statements.ToDictionary(s => (s.Year, s.Month));

            // Only a missing balance marks the load as failed. Absent statements, payouts or
            // explainability are treated as empty data.
            if (_balance is null)
            {
                _loadFailed = true;
            }
            else
            {
                _loadFailed = false;
            }
        }
        catch (OperationCanceledException)
        {
            // The component was disposed or a newer load superseded this one.
        }
        catch (Exception ex)
        {
            // Any other failure, including a faulted read, is logged and shows the retry strip.
            Logger.LogError(ex, "Earnings dashboard load failed.");
            _loadFailed = true;
        }
        finally
        {
            // Runs on every exit path, including the early denials and cancellation, so _loading
            // never stays set and the page always re-renders.
            _loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Retry reloads with the full skeleton, unlike pull-to-refresh.
    /// </summary>
    private Task ReloadAsync() => LoadAsync();

    /// <summary>
    /// Asks the API for an onboarding link using the form's country and tax residency, then sends
    /// the browser there. The return and refresh URLs are both this page's absolute URL, so the
    /// user lands back here either way. A null result, an empty URL or any exception shows the
    /// shared onboarding error.
    /// </summary>
    private async Task StartOnboardingAsync()
    {
        if (_payoutBusy)
        {
            return;
        }
        // Sign-in state is captured before the call, so the failure log shows whether the user was
        // signed in when the request began, next to the sub at the time of failure.
        bool wasLoggedInAtStart = AuthState.IsLoggedIn;
        _payoutBusy = true;
        _payoutOnboardingError = null;
        // Re-renders now so the buttons disable and the old error disappears before the await.
        StateHasChanged();
        try
        {
            string returnUrl = Navigation.ToAbsoluteUri("/profile/earnings").ToString();
            string refreshUrl = returnUrl;
            var result = await Api.StartPayoutOnboardingAsync(
                new StartOnboardingRequest(_formCountry, _formTaxResidency, returnUrl, refreshUrl));
            if (result is null || string.IsNullOrEmpty(result.OnboardingUrl))
            {
                _payoutOnboardingError = L["PayoutSetup_OnboardingFailed"];
                return;
            }
            // forceLoad performs a full browser navigation, which an address outside the app
            // requires. The finally block still runs afterwards.
            Navigation.NavigateTo(result.OnboardingUrl, forceLoad: true);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Payout onboarding kick-off failed signedInAtStart={SignedIn} sub={Sub}.",
                wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
            _payoutOnboardingError = L["PayoutSetup_OnboardingFailed"];
        }
        finally
        {
            _payoutBusy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Asks the API to re-sync the payout account and replaces _payoutAccount with the result. A
    /// null response keeps the account already shown and displays the refresh-failed message.
    /// Unlike the save handlers, it does not reseed the VAT ID or address inputs.
    /// </summary>
    private async Task RefreshPayoutAccountAsync()
    {
        if (_payoutBusy)
        {
            return;
        }
        bool wasLoggedInAtStart = AuthState.IsLoggedIn;
        _payoutBusy = true;
        _payoutOnboardingError = null;
        StateHasChanged();
        try
        {
            PayoutAccountDto? account = await Api.RefreshPayoutAccountAsync();
            if (account is not null)
            {
                _payoutAccount = account;
            }
            else
            {
                _payoutOnboardingError = L["PayoutSetup_RefreshFailed"];
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Payout-account refresh failed signedInAtStart={SignedIn} sub={Sub}.",
                wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
            _payoutOnboardingError = L["PayoutSetup_RefreshFailed"];
        }
        finally
        {
            _payoutBusy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Sends the trimmed VAT ID and adopts the returned account as the new state. The input is
    /// reset to the stored VatId, so it shows the value exactly as the server kept it. A
    /// format_invalid validation result becomes the localized format message, and any other result
    /// clears the error line. A null response or an exception shows the save-failed message and
    /// leaves the account unchanged.
    /// </summary>
    private async Task SaveVatIdAsync()
    {
        if (_payoutBusy)
        {
            return;
        }
        bool wasLoggedInAtStart = AuthState.IsLoggedIn;
        _payoutBusy = true;
        _vatIdError = null;
        StateHasChanged();
        try
        {
            // An input of only spaces becomes an empty string, the same request ClearVatIdAsync
            // sends.
            string sanitised = _vatIdInput?.Trim() ?? string.Empty;
            SetVatIdResponse? response = await Api.SetVatIdAsync(new SetVatIdRequest(sanitised));
            if (response is null)
            {
                _vatIdError = L["PayoutSetup_VatId_SaveFailed"];
                return;
            }
            _payoutAccount = response.Account;
            _vatIdInput = response.Account.VatId ?? string.Empty;
            _vatIdError = response.ValidationError == "format_invalid"
                ? L["PayoutSetup_VatId_InvalidFormatError"].Value
                : null;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Set VAT ID failed signedInAtStart={SignedIn} sub={Sub}.",
                wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
            _vatIdError = L["PayoutSetup_VatId_SaveFailed"];
        }
        finally
        {
            _payoutBusy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Empties the input and reuses the save path, so clearing is a save of an empty ID. If a
    /// payout call is already running, SaveVatIdAsync returns at once and only the input is
    /// emptied.
    /// </summary>
    private async Task ClearVatIdAsync()
    {
        _vatIdInput = string.Empty;
        await SaveVatIdAsync();
    }

    /// <summary>
    /// Sends the five address inputs as typed, without trimming. On success it replaces the account
    /// and reseeds every input from it. A null response or an exception shows the save-failed
    /// message and leaves the inputs as the user typed them.
    /// </summary>
    private async Task SaveAddressAsync()
    {
        if (_payoutBusy)
        {
            return;
        }
        bool wasLoggedInAtStart = AuthState.IsLoggedIn;
        _payoutBusy = true;
        _addressError = null;
        StateHasChanged();
        try
        {
            SetPayoutAddressRequest request = new(
                _addressLine1Input,
                _addressLine2Input,
                _postalCodeInput,
                _cityInput,
                _addressCountryInput);
            PayoutAccountDto? account = await Api.SetPayoutAddressAsync(request);
            if (account is null)
            {
                _addressError = L["PayoutSetup_Address_SaveFailed"];
                return;
            }
            _payoutAccount = account;
            _addressLine1Input = account.AddressLine1 ?? string.Empty;
            _addressLine2Input = account.AddressLine2 ?? string.Empty;
            _postalCodeInput = account.PostalCode ?? string.Empty;
            _cityInput = account.City ?? string.Empty;
            _addressCountryInput = account.AddressCountry ?? string.Empty;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Set payout address failed signedInAtStart={SignedIn} sub={Sub}.",
                wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
            _addressError = L["PayoutSetup_Address_SaveFailed"];
        }
        finally
        {
            _payoutBusy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Maps each known account status to its localized label. An unknown enum value falls back to
    /// its name.
    /// </summary>
    private string StatusLabel(PayoutAccountStatus status) => status switch
    {
        PayoutAccountStatus.NotStarted => L["PayoutSetup_Status_NotStarted"],
        PayoutAccountStatus.PendingReview => L["PayoutSetup_Status_PendingReview"],
        PayoutAccountStatus.Active => L["PayoutSetup_Status_Active"],
        PayoutAccountStatus.ActionRequired => L["PayoutSetup_Status_ActionRequired"],
        PayoutAccountStatus.Revoked => L["PayoutSetup_Status_Revoked"],
        _ => status.ToString(),
    };

    /// <summary>The twelve calendar months before the current one, most recent first.</summary>
    private static IEnumerable<(int Year, int Month)> LastTwelveMonths()
    {
        // Uses UTC, so near a month boundary the current month can differ from the user's local
        // one. The sequence is lazy and is enumerated when LoadAsync calls ToArray.
        DateTime now = DateTime.UtcNow;
        DateTime cursor = new(now.Year, now.Month, 1);
        // cursor is the first day of the current month and prev the first day of the one before.
        // Stepping back from prev means that in January the list runs from December of the
        // previous year back to January of that year.
        DateTime prev = cursor.AddMonths(-1);
        for (int i = 0; i < 12; i++)
        {
            DateTime m = prev.AddMonths(-i);
            yield return (m.Year, m.Month);
        }
    }

    /// <summary>
    /// Fetches the statement PDF through the API client and hands it to the browser, as the finance
    /// report download does; _authorId is set whenever statements are shown, since they load only
    /// after it is assigned.
    /// </summary>
    private async Task DownloadStatementPdfAsync(int year, int month)
    {
        // Clears any earlier alert before the request. A null or empty byte array skips the JS
        // call, leaving saved false, so the row shows the alert.
        _statementDownloadFailed = null;
        var bytes = await Api.DownloadStatementPdfAsync(_authorId!.Value, year, month);
        var saved = false;
        if (bytes is { Length: > 0 })
        {
            try
            {
                // The file name is the zero-padded period, so month 3 ends in -03.pdf. The JS
                // function's boolean result decides success, and an interop exception is logged as
                // a warning and counts as failure.
                saved = await JS.InvokeAsync<bool>("garrelorDownload.fromBytes", $"{year:D4}-{month:D2}.pdf", "application/pdf", bytes);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Statement PDF download JS interop failed.");
            }
        }

        // No StateHasChanged call is needed here: the handler was bound through
        // EventCallback.Factory.Create, which re-renders the component when the callback
        // completes.
        _statementDownloadFailed = saved ? null : (year, month);
    }

    /// <summary>
    /// HashSet.Remove returns false when the period was not open, and the period is then added, so
    /// each call flips the row's state. The re-render comes from the event callback.
    /// </summary>
    private void ToggleStatementDetails(int year, int month)
    {
        (int, int) period = (year, month);
        if (!_expandedStatements.Remove(period))
        {
            _expandedStatements.Add(period);
        }
    }

    /// <summary>
    /// Compares a month's activity with the calendar month before it; January looks up December of
    /// the previous year. The previous month must be among the loaded statements, so the oldest row
    /// and any month after a gap get null. Example: activity of 1350 against 1000 gives +350 cents.
    /// </summary>
    private long? EarningsDelta(MonthlyStatementDto s)
    {
        (int Year, int Month) prevPeriod = s.Month == 1
            ? (s.Year - 1, 12)
            : (s.Year, s.Month - 1);
        return _statementsByPeriod.TryGetValue(prevPeriod, out MonthlyStatementDto? prev)
            ? EarningsActivityCents(s) - EarningsActivityCents(prev)
            : null;
    }

    /// <summary>
    /// Activity is the sum of locked, estimated, adjustment and clawback cents; for example, 1000 +
    /// 500 − 100 − 50 = 1350. The closing balance is not part of it.
    /// </summary>
    private static long EarningsActivityCents(MonthlyStatementDto s)
        => s.EarningsThisMonthLockedCents
            + s.EarningsThisMonthEstimatedCents
            + s.AdjustmentsThisMonthCents
            + s.ClawbacksThisMonthCents;

    /// <summary>
    /// Null prints a dash, and zero prints €0.00 with no sign. A positive delta gets + and a
    /// negative one a Unicode minus, each in front of the formatted absolute value. So 350 gives
    /// +€3.50 and −350 gives −€3.50.
    /// </summary>
    private static string FormatDelta(long? deltaCents)
    {
        if (deltaCents is null)
        {
            return "—";
        }
        string abs = FormatEur(Math.Abs(deltaCents.Value));
        return deltaCents == 0 ? FormatEur(0) :
            deltaCents > 0 ? "+" + abs : "−" + abs;
    }

    /// <summary>
    /// Null and zero both get the plain class; only a non-zero delta adds the positive or negative
    /// modifier.
    /// </summary>
    private static string DeltaClass(long? deltaCents)
        => deltaCents is > 0 ? "earnings__delta earnings__delta--positive" :
            deltaCents is < 0 ? "earnings__delta earnings__delta--negative" : "earnings__delta";

    /// <summary>
    /// Converts the over-ceiling duration to whole minutes, with integer division dropping the
    /// remainder, then subtracts 15 minutes per over-ceiling event and never goes below zero.
    /// Example: 3,630,000 ms gives 60 minutes; with 2 events the allowance is 30, so the result is
    /// 30. With 5 events the allowance of 75 exceeds 60 and the result is 0. Missing values count
    /// as zero.
    /// </summary>
    private static long OverCeilingExcessMinutes(AuthorAttributionMonthDto month)
    {
        long ceilingMinutes = month.OverCeilingDurationMs.GetValueOrDefault() / 60_000;
        long allowanceMinutes = 15L * month.OverCeilingEvents.GetValueOrDefault();
        return Math.Max(0, ceilingMinutes - allowanceMinutes);
    }

    /// <summary>
    /// Top-level batches (not a predecessor of any other), newest batch date first.
    /// The chain tip carries the live status; predecessors describe superseded attempts.
    /// </summary>
    private List<PayoutBatchDto> PayoutChainTips()
    {
        // Nothing loaded yet, or a null response, gives an empty list, so BuildPayouts shows its
        // empty state.
        if (_payouts is null)
        {
            return [];
        }
        // Collects every id that some other batch names as RetryOfBatchId; those batches have been
        // retried and are hidden. Example: A, then B retrying A, then C retrying B gives {A, B},
        // leaving only C. A RetryOfBatchId naming a batch that is not in the list has no effect.
        HashSet<Guid> pointedTo = _payouts
            .Where(p => p.RetryOfBatchId is not null)
            .Select(p => p.RetryOfBatchId!.Value)
            .ToHashSet();
        return _payouts
            .Where(p => !pointedTo.Contains(p.Id))
            .OrderByDescending(p => p.BatchDate)
            .ToList();
    }

    /// <summary>
    /// The five known status strings map to localized labels and are matched case-sensitively. Any
    /// other string is shown exactly as it arrived.
    /// </summary>
    private string PayoutStatusLabel(string status) => status switch
    {
        "Pending" => L["Earnings_PayoutStatus_Pending"],
        "Dispatched" => L["Earnings_PayoutStatus_Dispatched"],
        "Settled" => L["Earnings_PayoutStatus_Settled"],
        "Failed" => L["Earnings_PayoutStatus_Failed"],
        "Cancelled" => L["Earnings_PayoutStatus_Cancelled"],
        _ => status,
    };

    /// <summary>
    /// Settled and Dispatched get the clean badge. Every other status, including Cancelled and
    /// unknown ones, falls to the amended style.
    /// </summary>
    private static string PayoutBadgeClass(string status) => status switch
    {
        "Settled" => "earnings__badge--clean",
        "Dispatched" => "earnings__badge--clean",
        "Failed" => "earnings__badge--amended",
        "Pending" => "earnings__badge--amended",
        _ => "earnings__badge--amended",
    };

    /// <summary>
    /// Always formats with en-US currency rules, whatever the UI culture, then swaps the dollar
    /// sign for a euro sign. For example, 12345 cents becomes 123.45m, then "$123.45", then
    /// "€123.45". The decimal division keeps cents exact.
    /// </summary>
    private static string FormatEur(long cents)
        => ((decimal)cents / 100m).ToString("C", CultureInfo.GetCultureInfo("en-US")).Replace("$", "€");

    /// <summary>
    /// Unsubscribes so the auth service no longer calls into a disposed page, and cancels any load
    /// still running so it ends in the cancellation branch.
    /// </summary>
    public void Dispose()
    {
        AuthState.OnAuthChanged -= HandleAuthChanged;
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
