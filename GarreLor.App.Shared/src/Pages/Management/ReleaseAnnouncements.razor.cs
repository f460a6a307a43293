/*
 * Renders an admin page, built by hand on a RenderTreeBuilder, for five areas: release
 * announcement settings, a per-store app version registry, announcement recipients, a test send
 * and recent announcement history. Data loads through ReloadAsync after the first render, which
 * copies the server view into private fields that the Build methods read on every render. Input
 * handlers only change those fields. The save, add, update, remove, override and test actions call
 * the API client, record an ok flag and a localized message, and most successful writes call
 * ReloadAsync again so the page shows the server's state. Store version rows keep their own draft,
 * saving and message state in a dictionary keyed by store key, so work in one row does not block
 * or overwrite another.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// The route attribute makes the component reachable at this path. The class derives straight from
/// ComponentBase and writes its own BuildRenderTree, so the sequence numbers passed to the builder
/// are what Blazor uses to match output between renders, and each must stay fixed to its call site.
/// </summary>
[Route("/management/release-announcements")]
public class ReleaseAnnouncements : ComponentBase
{
    /// <summary>
    /// Passed as a valueless attribute name on the elements built here, and repeated literally
    /// inside the back button's SVG markup, so a change must be made in both places to keep them
    /// the same.
    /// </summary>
    private const string CssScope = "b-y514deckto";

    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private ILogger<ReleaseAnnouncements> Logger { get; set; } = default!;

    /// <summary>
    /// Starts true so the first render, which happens before any data is fetched, shows the loading
    /// text instead of empty sections.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Set when the admin view comes back null or ReloadAsync throws. It replaces all five sections
    /// with an error block and a retry button, and is reset at the start of each reload.
    /// </summary>
    private bool _loadFailed;

    /// <summary>
    /// Editable copies of the server settings. ReloadAsync fills them, turning null URLs into empty
    /// strings so inputs never receive null; the change handlers overwrite them; SaveSettingsAsync
    /// sends them all back in one DTO.
    /// </summary>
    private bool _enabled;
    private string _testFlightUrl = string.Empty;
    private string _googlePlayUrl = string.Empty;
    private string _appStoreUrl = string.Empty;
    private string _macAppStoreUrl = string.Empty;
    private string _microsoftStoreUrl = string.Empty;
    private string _amazonAppstoreUrl = string.Empty;
    /// <summary>
    /// Guards SaveSettingsAsync against re-entry and disables the save button while a request is in
    /// flight. _settingsOk picks the "ok" or "err" style for _settingsMessage, which is shown only
    /// when non-null.
    /// </summary>
    private bool _savingSettings;
    private bool _settingsOk;
    private string? _settingsMessage;

    /// <summary>
    /// Replaced wholesale on each successful reload. It starts as an empty array so the Build
    /// methods can read Count before any load has finished.
    /// </summary>
    private IReadOnlyList<ReleaseAnnouncementRecipientDto> _recipients = Array.Empty<ReleaseAnnouncementRecipientDto>();
    /// <summary>
    /// Drafts for the add form, bound through onchange, so they update when an input commits its
    /// value rather than on each keystroke. They are cleared only after a successful add.
    /// </summary>
    private string _addEmail = string.Empty;
    private string _addName = string.Empty;
    /// <summary>
    /// Same pattern as the settings flags: _addingRecipient blocks a second add and disables the
    /// button, and _addMessage carries the validation, duplicate, success or failure text.
    /// </summary>
    private bool _addingRecipient;
    private bool _addOk;
    private string? _addMessage;

    /// <summary>
    /// Filled from GetReleaseHistoryAsync(10) on each load that gets past the admin view, and
    /// rendered as one table row per entry.
    /// </summary>
    private IReadOnlyList<ReleaseAnnouncementLogDto> _history = Array.Empty<ReleaseAnnouncementLogDto>();

    /// <summary>
    /// Guards SendTestAsync the same way. The message is kept until the next send starts.
    /// </summary>
    private bool _sendingTest;
    private bool _testOk;
    private string? _testMessage;

    /// <summary>
    /// Kept separate from _loadFailed, so a failed store version fetch only swaps this section for
    /// an error and retry while the rest of the page still renders.
    /// </summary>
    private bool _storeVersionsLoadFailed;
    private IReadOnlyList<AppStoreVersionDto> _storeVersions = Array.Empty<AppStoreVersionDto>();

    /// <summary>
    /// Row state outlives reloads because entries are never removed. Keys compare ordinally, so
    /// store keys that differ only in case get separate state.
    /// </summary>
    private readonly Dictionary<string, StoreVersionRowState> _storeVersionRows =
        new(StringComparer.Ordinal);

    /// <summary>
    /// Mutable per-row holder with plain fields, so handlers can change it in place through the
    /// reference GetRowState returns and the next render sees the change.
    /// </summary>
    private sealed class StoreVersionRowState
    {
        /// <summary>
        /// Text in the row's override input. It is overwritten from OperatorVersion on every reload
        /// that returns store versions.
        /// </summary>
        public string Draft = string.Empty;
        /// <summary>
        /// Blocks double submission and disables the save and clear buttons of this row only.
        /// </summary>
        public bool Saving;
        /// <summary>
        /// Null until the row's first save or clear. The view treats anything but true as the error
        /// style.
        /// </summary>
        public bool? MessageOk;
        public string? Message;
    }

    /// <summary>
    /// Emits the page title, built from a localized title and a fixed suffix, then hands the whole
    /// page body to AuthGate as ChildContent together with a policy name and a test id for its
    /// denied state. What a user without that policy sees is decided by AuthGate.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Release_PageTitle"]);
            title.AddMarkupContent(3, " — GarreLor");
        }));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(5);
        builder.AddComponentParameter(6, "Policy", "Marketing.Manage");
        builder.AddComponentParameter(7, "DeniedTestId", "management-gate-denied");
        // BuildPageBody is passed as a RenderFragment method group, so it runs each time AuthGate
        // renders its child content and always reads the current field values.
        builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildPageBody);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a header with a back button, then a content area that shows exactly one of three
    /// states: loading text, the load error with retry, or the five sections in a fixed order.
    /// </summary>
    private void BuildPageBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "release-admin os-page");
        builder.AddAttribute(11, "data-testid", "management-release-announcements-page");
        builder.AddAttribute(12, CssScope);

        builder.OpenElement(13, "header");
        builder.AddAttribute(14, "class", "os-page__header");
        builder.AddAttribute(15, CssScope);
        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "class", "os-page__back-btn");
        builder.AddAttribute(18, "type", "button");
        // The back button always navigates to "/admin" rather than going back in browser history,
        // so it lands on the same page however this one was reached.
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
        builder.AddAttribute(20, "aria-label", L["Release_Back"]);
        builder.AddAttribute(21, CssScope);
        builder.AddMarkupContent(22, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-y514deckto><path d=\"M19 12H5M12 5l-7 7 7 7\" b-y514deckto></path></svg>");
        builder.CloseElement();
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "os-page__header-text");
        builder.AddAttribute(26, CssScope);
        builder.OpenElement(27, "h1");
        builder.AddAttribute(28, "class", "os-page__title");
        builder.AddAttribute(29, CssScope);
        builder.AddContent(30, L["Release_Title"]);
        builder.CloseElement();
        builder.OpenElement(32, "p");
        builder.AddAttribute(33, "class", "os-page__subtitle");
        builder.AddAttribute(34, CssScope);
        builder.AddContent(35, L["Release_Subtitle"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "os-page__content");
        builder.AddAttribute(39, CssScope);
        // _loading is checked first, so during any reload every section disappears, including a
        // success or error message that was just set. Those messages reappear when loading ends,
        // because ReloadAsync does not clear them.
        if (_loading)
        {
            builder.OpenElement(40, "p");
            builder.AddAttribute(41, "class", "release-admin__loading");
            builder.AddAttribute(42, CssScope);
            builder.AddContent(43, L["Release_Loading"]);
            builder.CloseElement();
        }
        else if (_loadFailed)
        {
            builder.OpenElement(44, "section");
            builder.AddAttribute(45, "class", "os-page__section release-admin__error");
            builder.AddAttribute(46, "data-testid", "release-load-error");
            builder.AddAttribute(47, "aria-live", "polite");
            builder.AddAttribute(48, CssScope);
            builder.OpenElement(49, "h2");
            builder.AddAttribute(50, "class", "os-page__section-heading");
            builder.AddAttribute(51, CssScope);
            builder.AddContent(52, L["Release_LoadFailed_Title"]);
            builder.CloseElement();
            builder.OpenElement(54, "p");
            builder.AddAttribute(55, CssScope);
            builder.AddContent(56, L["Release_LoadFailed_Body"]);
            builder.CloseElement();
            builder.OpenElement(58, "button");
            builder.AddAttribute(59, "class", "os-btn os-btn-outline");
            builder.AddAttribute(60, "type", "button");
            // Retry reruns the full ReloadAsync, which resets _loadFailed before fetching.
            builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
            builder.AddAttribute(62, "data-testid", "release-retry");
            builder.AddAttribute(63, CssScope);
            builder.AddContent(64, L["Release_Retry"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // The sections render in this order, and their sequence numbers rise in the same
            // order. Each section opens and closes its own element, so their subtrees stay
            // independent.
            BuildSettingsSection(builder);
            BuildStoreVersionsSection(builder);
            BuildRecipientsSection(builder);
            BuildSendTestSection(builder);
            BuildHistorySection(builder);
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the enable toggle, six store URL inputs and the save button. Each input shows its
    /// field and writes back through its change handler, so nothing reaches the server until the
    /// save click.
    /// </summary>
    private void BuildSettingsSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(65, "section");
        builder.AddAttribute(66, "class", "os-page__section");
        builder.AddAttribute(67, "data-testid", "release-settings");
        builder.AddAttribute(68, "aria-labelledby", "release-settings-heading");
        builder.AddAttribute(69, CssScope);
        builder.OpenElement(70, "h2");
        builder.AddAttribute(71, "id", "release-settings-heading");
        builder.AddAttribute(72, "class", "os-page__section-heading");
        builder.AddAttribute(73, CssScope);
        builder.AddContent(74, L["Release_Settings_Heading"]);
        builder.CloseElement();
        builder.OpenElement(76, "p");
        builder.AddAttribute(77, "class", "release-admin__section-intro");
        builder.AddAttribute(78, CssScope);
        builder.AddContent(79, L["Release_Settings_Intro"]);
        builder.CloseElement();

        builder.OpenElement(81, "label");
        builder.AddAttribute(82, "class", "release-admin__switch");
        builder.AddAttribute(83, CssScope);
        builder.OpenElement(84, "input");
        builder.AddAttribute(85, "type", "checkbox");
        builder.AddAttribute(86, "data-testid", "release-enabled-toggle");
        // The bool is passed directly; a false value omits the attribute, so the box reflects
        // _enabled after each render.
        builder.AddAttribute(87, "checked", _enabled);
        builder.AddAttribute(88, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnEnabledChanged));
        builder.AddAttribute(89, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(90, " ");
        builder.OpenElement(91, "span");
        builder.AddAttribute(92, CssScope);
        builder.AddContent(93, L["Release_Settings_Enabled"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(95, "div");
        builder.AddAttribute(96, "class", "release-admin__field");
        builder.AddAttribute(97, CssScope);
        builder.OpenElement(98, "label");
        builder.AddAttribute(99, "for", "release-appstore");
        builder.AddAttribute(100, CssScope);
        builder.AddContent(101, L["Release_Settings_AppStoreUrl"]);
        builder.CloseElement();
        builder.AddMarkupContent(102, " ");
        builder.OpenElement(103, "input");
        builder.AddAttribute(104, "id", "release-appstore");
        builder.AddAttribute(105, "class", "os-input");
        // The url input type only lets the browser flag malformed text. The value is still stored
        // as typed and sent after trimming; this class performs no URL checks itself.
        builder.AddAttribute(106, "type", "url");
        builder.AddAttribute(107, "data-testid", "release-appstore-url");
        builder.AddAttribute(108, "placeholder", "https://apps.apple.com/app/id…");
        builder.AddAttribute(109, "value", _appStoreUrl);
        builder.AddAttribute(110, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAppStoreChanged));
        builder.AddAttribute(111, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(113, "div");
        builder.AddAttribute(114, "class", "release-admin__field");
        builder.AddAttribute(115, CssScope);
        builder.OpenElement(116, "label");
        builder.AddAttribute(117, "for", "release-macappstore");
        builder.AddAttribute(118, CssScope);
        builder.AddContent(119, L["Release_Settings_MacAppStoreUrl"]);
        builder.CloseElement();
        builder.AddMarkupContent(120, " ");
        builder.OpenElement(121, "input");
        builder.AddAttribute(122, "id", "release-macappstore");
        builder.AddAttribute(123, "class", "os-input");
        builder.AddAttribute(124, "type", "url");
        builder.AddAttribute(125, "data-testid", "release-macappstore-url");
        builder.AddAttribute(126, "placeholder", "https://apps.apple.com/app/id…");
        builder.AddAttribute(127, "value", _macAppStoreUrl);
        builder.AddAttribute(128, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnMacAppStoreChanged));
        builder.AddAttribute(129, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(131, "div");
        builder.AddAttribute(132, "class", "release-admin__field");
        builder.AddAttribute(133, CssScope);
        builder.OpenElement(134, "label");
        builder.AddAttribute(135, "for", "release-googleplay");
        builder.AddAttribute(136, CssScope);
        builder.AddContent(137, L["Release_Settings_GooglePlayUrl"]);
        builder.CloseElement();
        builder.AddMarkupContent(138, " ");
        builder.OpenElement(139, "input");
        builder.AddAttribute(140, "id", "release-googleplay");
        builder.AddAttribute(141, "class", "os-input");
        builder.AddAttribute(142, "type", "url");
        builder.AddAttribute(143, "data-testid", "release-googleplay-url");
        builder.AddAttribute(144, "placeholder", "https://play.google.com/store/apps/details?id=…");
        builder.AddAttribute(145, "value", _googlePlayUrl);
        builder.AddAttribute(146, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnGooglePlayChanged));
        builder.AddAttribute(147, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(149, "div");
        builder.AddAttribute(150, "class", "release-admin__field");
        builder.AddAttribute(151, CssScope);
        builder.OpenElement(152, "label");
        builder.AddAttribute(153, "for", "release-microsoftstore");
        builder.AddAttribute(154, CssScope);
        builder.AddContent(155, L["Release_Settings_MicrosoftStoreUrl"]);
        builder.CloseElement();
        builder.AddMarkupContent(156, " ");
        builder.OpenElement(157, "input");
        builder.AddAttribute(158, "id", "release-microsoftstore");
        builder.AddAttribute(159, "class", "os-input");
        builder.AddAttribute(160, "type", "url");
        builder.AddAttribute(161, "data-testid", "release-microsoftstore-url");
        builder.AddAttribute(162, "placeholder", "https://apps.microsoft.com/detail/…");
        builder.AddAttribute(163, "value", _microsoftStoreUrl);
        builder.AddAttribute(164, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnMicrosoftStoreChanged));
        builder.AddAttribute(165, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(167, "div");
        builder.AddAttribute(168, "class", "release-admin__field");
        builder.AddAttribute(169, CssScope);
        builder.OpenElement(170, "label");
        builder.AddAttribute(171, "for", "release-amazonappstore");
        builder.AddAttribute(172, CssScope);
        builder.AddContent(173, L["Release_Settings_AmazonAppstoreUrl"]);
        builder.CloseElement();
        builder.AddMarkupContent(174, " ");
        builder.OpenElement(175, "input");
        builder.AddAttribute(176, "id", "release-amazonappstore");
        builder.AddAttribute(177, "class", "os-input");
        builder.AddAttribute(178, "type", "url");
        builder.AddAttribute(179, "data-testid", "release-amazonappstore-url");
        builder.AddAttribute(180, "placeholder", "https://www.amazon.com/gp/product/…");
        builder.AddAttribute(181, "value", _amazonAppstoreUrl);
        builder.AddAttribute(182, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAmazonAppstoreChanged));
        builder.AddAttribute(183, CssScope);
        builder.CloseElement();
        // Only the Amazon field carries an extra hint paragraph inside its field block.
        builder.OpenElement(185, "p");
        builder.AddAttribute(186, "class", "release-admin__field-hint");
        builder.AddAttribute(187, CssScope);
        builder.AddContent(188, L["Release_Settings_AmazonAppstoreUrl_Hint"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(190, "div");
        builder.AddAttribute(191, "class", "release-admin__field");
        builder.AddAttribute(192, CssScope);
        builder.OpenElement(193, "label");
        builder.AddAttribute(194, "for", "release-testflight");
        builder.AddAttribute(195, CssScope);
        builder.AddContent(196, L["Release_Settings_TestFlightUrl"]);
        builder.CloseElement();
        builder.AddMarkupContent(197, " ");
        builder.OpenElement(198, "input");
        builder.AddAttribute(199, "id", "release-testflight");
        builder.AddAttribute(200, "class", "os-input");
        builder.AddAttribute(201, "type", "url");
        builder.AddAttribute(202, "data-testid", "release-testflight-url");
        builder.AddAttribute(203, "placeholder", "https://testflight.apple.com/join/…");
        builder.AddAttribute(204, "value", _testFlightUrl);
        builder.AddAttribute(205, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTestFlightChanged));
        builder.AddAttribute(206, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(208, "div");
        builder.AddAttribute(209, "class", "release-admin__actions");
        builder.AddAttribute(210, CssScope);
        builder.OpenElement(211, "button");
        builder.AddAttribute(212, "type", "button");
        builder.AddAttribute(213, "class", "os-btn os-btn--primary");
        builder.AddAttribute(214, "data-testid", "release-settings-save");
        builder.AddAttribute(215, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettingsAsync));
        // Combined with the early return in SaveSettingsAsync, this keeps saves from overlapping.
        builder.AddAttribute(216, "disabled", _savingSettings);
        builder.AddAttribute(217, CssScope);
        // Both branches are LocalizedString. The cast converts the chosen one to its string, so
        // the string AddContent overload is used.
        builder.AddContent(218, (string)(_savingSettings ? L["Release_Saving"] : L["Release_Settings_Save"]));
        builder.CloseElement();
        if (_settingsMessage is not null)
        {
            builder.OpenElement(219, "span");
            builder.AddAttribute(220, "class", "release-admin__msg " + (_settingsOk ? "ok" : "err"));
            builder.AddAttribute(221, "data-testid", "release-settings-message");
            builder.AddAttribute(222, CssScope);
            builder.AddContent(223, _settingsMessage);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows one of three branches in priority order: fetch failure with retry, an empty-state note
    /// when the list has no entries, or one list item per store version.
    /// </summary>
    private void BuildStoreVersionsSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(224, "section");
        builder.AddAttribute(225, "class", "os-page__section");
        builder.AddAttribute(226, "data-testid", "store-versions");
        builder.AddAttribute(227, "aria-labelledby", "store-versions-heading");
        builder.AddAttribute(228, CssScope);
        builder.OpenElement(229, "h2");
        builder.AddAttribute(230, "id", "store-versions-heading");
        builder.AddAttribute(231, "class", "os-page__section-heading");
        builder.AddAttribute(232, CssScope);
        builder.AddContent(233, L["Release_StoreVersions_Heading"]);
        builder.CloseElement();
        builder.OpenElement(235, "p");
        builder.AddAttribute(236, "class", "release-admin__section-intro");
        builder.AddAttribute(237, CssScope);
        builder.AddContent(238, L["Release_StoreVersions_Intro"]);
        builder.CloseElement();

        if (_storeVersionsLoadFailed)
        {
            builder.OpenElement(239, "div");
            builder.AddAttribute(240, "class", "release-admin__error");
            builder.AddAttribute(241, "data-testid", "store-versions-error");
            builder.AddAttribute(242, "aria-live", "polite");
            builder.AddAttribute(243, CssScope);
            builder.OpenElement(244, "p");
            builder.AddAttribute(245, CssScope);
            builder.AddContent(246, L["Release_StoreVersions_LoadFailed"]);
            builder.CloseElement();
            builder.OpenElement(248, "button");
            builder.AddAttribute(249, "class", "os-btn os-btn-outline");
            builder.AddAttribute(250, "type", "button");
            // This retry reloads the whole page, not just the store versions, so the page briefly
            // shows its loading state.
            builder.AddAttribute(251, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
            builder.AddAttribute(252, "data-testid", "store-versions-retry");
            builder.AddAttribute(253, CssScope);
            builder.AddContent(254, L["Release_Retry"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_storeVersions.Count == 0)
        {
            builder.OpenElement(255, "p");
            builder.AddAttribute(256, "class", "release-admin__empty");
            builder.AddAttribute(257, "data-testid", "store-versions-empty");
            builder.AddAttribute(258, CssScope);
            builder.AddContent(259, L["Release_StoreVersions_Empty"]);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(260, "ul");
            builder.AddAttribute(261, "class", "release-admin__list store-versions__list");
            builder.AddAttribute(262, "data-testid", "store-versions-list");
            builder.AddAttribute(263, CssScope);
            // Each iteration reuses the same sequence numbers and no key is set, so Blazor matches
            // rows by position. If the server returns stores in a new order, existing DOM rows are
            // reused for different stores.
            foreach (var dto in _storeVersions)
            {
                BuildStoreVersionRow(builder, dto);
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one store. It shows the platform label and raw key, the resolved version with a
    /// source badge, and a list of the probe, CI and operator tiers. Below that come an optional CI
    /// maturity line and probe error, then the override editor with its own save, clear and
    /// message.
    /// </summary>
    private void BuildStoreVersionRow(RenderTreeBuilder builder, AppStoreVersionDto dto)
    {
        // Creates the row's state on first use if ReloadAsync has not already done so.
        var state = GetRowState(dto.StoreKey);
        // Computed once per render from the current clock, so the maturing class, badge and
        // maturity line agree within a render. There is no timer, so a row only leaves the
        // maturing state on a later render.
        var maturing = IsCiMaturing(dto);

        builder.OpenElement(264, "li");
        builder.AddAttribute(265, "class", "release-admin__list-item store-versions__row" + (maturing ? " store-versions__row--maturing" : string.Empty));
        builder.AddAttribute(266, "data-testid", "store-version-row");
        builder.AddAttribute(267, CssScope);
        builder.OpenElement(268, "div");
        builder.AddAttribute(269, "class", "store-versions__main");
        builder.AddAttribute(270, CssScope);

        builder.OpenElement(271, "div");
        builder.AddAttribute(272, "class", "store-versions__title");
        builder.AddAttribute(273, CssScope);
        builder.OpenElement(274, "span");
        builder.AddAttribute(275, "class", "store-versions__platform");
        builder.AddAttribute(276, CssScope);
        // An unknown store key falls back to the raw key, which also appears in parentheses after
        // the label.
        builder.AddContent(277, GetPlatformLabel(dto.StoreKey));
        builder.CloseElement();
        builder.AddMarkupContent(278, " ");
        builder.OpenElement(279, "span");
        builder.AddAttribute(280, "class", "store-versions__key");
        builder.AddAttribute(281, CssScope);
        builder.AddContent(282, "(");
        builder.AddContent(283, dto.StoreKey);
        builder.AddContent(284, ")");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(286, "div");
        builder.AddAttribute(287, "class", "store-versions__resolved");
        builder.AddAttribute(288, CssScope);
        builder.OpenElement(289, "span");
        builder.AddAttribute(290, "class", "store-versions__resolved-label");
        builder.AddAttribute(291, CssScope);
        builder.AddContent(292, L["Release_StoreVersions_ResolvedLabel"]);
        builder.AddContent(293, ":");
        builder.CloseElement();
        builder.AddMarkupContent(294, " ");
        builder.OpenElement(295, "span");
        builder.AddAttribute(296, "class", "store-versions__resolved-value");
        builder.AddAttribute(297, "data-testid", "store-version-resolved");
        builder.AddAttribute(298, CssScope);
        // A null resolved version shows the localized "not set" text.
        builder.AddContent(299, dto.ResolvedVersion ?? L["Release_StoreVersions_NotSet"].ToString());
        builder.CloseElement();
        builder.AddMarkupContent(300, " ");
        builder.OpenElement(301, "span");
        // The badge modifier and label come from two switches over the same four cases. For
        // example, StoreVersionSource.Probe yields the class suffix "probe" and the
        // "Release_StoreVersions_Source_Probe" text.
        builder.AddAttribute(302, "class", "store-versions__badge store-versions__badge--" + GetSourceModifier(dto.Source));
        builder.AddAttribute(303, "data-testid", "store-version-source");
        builder.AddAttribute(304, CssScope);
        builder.AddContent(305, L[GetSourceLabelKey(dto.Source)]);
        builder.CloseElement();
        if (maturing)
        {
            builder.OpenElement(306, "span");
            builder.AddAttribute(307, "class", "store-versions__badge store-versions__badge--maturing");
            builder.AddAttribute(308, "data-testid", "store-version-maturing-badge");
            builder.AddAttribute(309, CssScope);
            builder.AddContent(310, L["Release_StoreVersions_MaturingBadge"]);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(312, "ul");
        builder.AddAttribute(313, "class", "store-versions__tiers");
        builder.AddAttribute(314, CssScope);
        builder.OpenElement(315, "li");
        builder.AddAttribute(316, "class", "store-versions__tier");
        builder.AddAttribute(317, "data-testid", "store-version-tier-probe");
        builder.AddAttribute(318, CssScope);
        builder.AddContent(319, FormatProbedTier(dto));
        builder.CloseElement();
        builder.OpenElement(321, "li");
        builder.AddAttribute(322, "class", "store-versions__tier");
        builder.AddAttribute(323, "data-testid", "store-version-tier-ci");
        builder.AddAttribute(324, CssScope);
        builder.AddContent(325, FormatCiTier(dto));
        builder.CloseElement();
        builder.OpenElement(327, "li");
        builder.AddAttribute(328, "class", "store-versions__tier");
        builder.AddAttribute(329, "data-testid", "store-version-tier-operator");
        builder.AddAttribute(330, CssScope);
        builder.AddContent(331, FormatOperatorTier(dto));
        builder.CloseElement();
        // The maturity line appears only when a CI version timestamp exists. Its class ends in
        // "maturing" or "operative", following the same flag as the row.
        if (dto.CiVersionAtUtc.HasValue)
        {
            builder.OpenElement(332, "li");
            builder.AddAttribute(333, "class", "store-versions__tier store-versions__tier--" + (maturing ? "maturing" : "operative"));
            builder.AddAttribute(334, "data-testid", "store-version-ci-maturity");
            builder.AddAttribute(335, CssScope);
            builder.AddContent(336, FormatCiMaturity(dto, maturing));
            builder.CloseElement();
        }
        builder.CloseElement();

        // Shown only for a non-blank error. The localized text takes the error and the last
        // attempt time, which prints as "—" when null.
        if (!string.IsNullOrWhiteSpace(dto.LastProbeError))
        {
            builder.OpenElement(337, "p");
            builder.AddAttribute(338, "class", "store-versions__probe-error");
            builder.AddAttribute(339, "data-testid", "store-version-probe-error");
            builder.AddAttribute(340, CssScope);
            builder.AddContent(341, L["Release_StoreVersions_ProbeErrorLabel", dto.LastProbeError, FormatUtc(dto.LastProbeAttemptUtc)]);
            builder.CloseElement();
        }

        builder.OpenElement(342, "div");
        builder.AddAttribute(343, "class", "store-versions__edit");
        builder.AddAttribute(344, CssScope);
        builder.OpenElement(345, "label");
        // The label and input ids embed the store key, so each row's label targets its own input.
        // Two rows with the same key would share an id.
        builder.AddAttribute(346, "for", "store-version-input-" + dto.StoreKey);
        builder.AddAttribute(347, CssScope);
        builder.AddContent(348, L["Release_StoreVersions_OverrideInputLabel"]);
        builder.CloseElement();
        builder.OpenElement(350, "div");
        builder.AddAttribute(351, "class", "store-versions__edit-row");
        builder.AddAttribute(352, CssScope);
        builder.OpenElement(353, "input");
        builder.AddAttribute(354, "id", "store-version-input-" + dto.StoreKey);
        builder.AddAttribute(355, "class", "os-input");
        builder.AddAttribute(356, "type", "text");
        builder.AddAttribute(357, "data-testid", "store-version-input");
        builder.AddAttribute(358, "placeholder", L["Release_StoreVersions_OverridePlaceholder"]);
        builder.AddAttribute(359, "value", state.Draft);
        // The lambdas capture dto from the foreach, and each iteration has its own variable, so
        // every row's handlers act on that row's store key.
        builder.AddAttribute(360, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnStoreVersionDraftChanged(dto.StoreKey, e)));
        builder.AddAttribute(361, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(362, " ");
        builder.OpenElement(363, "button");
        builder.AddAttribute(364, "type", "button");
        builder.AddAttribute(365, "class", "os-btn os-btn--primary");
        builder.AddAttribute(366, "data-testid", "store-version-save");
        builder.AddAttribute(367, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveStoreVersionOverrideAsync(dto.StoreKey)));
        // Both row buttons depend only on this row's Saving flag, so other rows stay usable during
        // a save.
        builder.AddAttribute(368, "disabled", state.Saving);
        builder.AddAttribute(369, CssScope);
        builder.AddContent(370, (string)(state.Saving ? L["Release_Saving"] : L["Release_StoreVersions_Save"]));
        builder.CloseElement();
        builder.AddMarkupContent(371, " ");
        builder.OpenElement(372, "button");
        builder.AddAttribute(373, "type", "button");
        builder.AddAttribute(374, "class", "os-btn os-btn-outline");
        builder.AddAttribute(375, "data-testid", "store-version-clear");
        builder.AddAttribute(376, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClearStoreVersionOverrideAsync(dto.StoreKey)));
        builder.AddAttribute(377, "disabled", state.Saving);
        builder.AddAttribute(378, CssScope);
        builder.AddContent(379, L["Release_StoreVersions_Clear"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(381, "p");
        builder.AddAttribute(382, "class", "store-versions__clear-hint");
        builder.AddAttribute(383, CssScope);
        builder.AddContent(384, L["Release_StoreVersions_ClearHint"]);
        builder.CloseElement();
        if (state.Message is not null)
        {
            builder.OpenElement(385, "span");
            // MessageOk is a bool?, so the explicit comparison with true is needed; null and false
            // both give the error style.
            builder.AddAttribute(386, "class", "release-admin__msg " + (state.MessageOk == true ? "ok" : "err"));
            builder.AddAttribute(387, "data-testid", "store-version-message");
            builder.AddAttribute(388, CssScope);
            builder.AddContent(389, state.Message);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows existing recipients or an empty note, then the add form and its message.
    /// BuildRecipientRow uses sequence numbers 409 to 453, which is why this method jumps from 408
    /// to 454.
    /// </summary>
    private void BuildRecipientsSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(390, "section");
        builder.AddAttribute(391, "class", "os-page__section");
        builder.AddAttribute(392, "data-testid", "release-recipients");
        builder.AddAttribute(393, "aria-labelledby", "release-recipients-heading");
        builder.AddAttribute(394, CssScope);
        builder.OpenElement(395, "h2");
        builder.AddAttribute(396, "id", "release-recipients-heading");
        builder.AddAttribute(397, "class", "os-page__section-heading");
        builder.AddAttribute(398, CssScope);
        builder.AddContent(399, L["Release_Recipients_Heading"]);
        builder.CloseElement();

        if (_recipients.Count == 0)
        {
            builder.OpenElement(400, "p");
            builder.AddAttribute(401, "class", "release-admin__empty");
            builder.AddAttribute(402, "data-testid", "release-recipients-empty");
            builder.AddAttribute(403, CssScope);
            builder.AddContent(404, L["Release_Recipients_Empty"]);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(405, "ul");
            builder.AddAttribute(406, "class", "release-admin__list");
            builder.AddAttribute(407, "data-testid", "release-recipients-list");
            builder.AddAttribute(408, CssScope);
            foreach (var recipient in _recipients)
            {
                BuildRecipientRow(builder, recipient);
            }
            builder.CloseElement();
        }

        builder.OpenElement(454, "div");
        builder.AddAttribute(455, "class", "release-admin__add");
        builder.AddAttribute(456, "data-testid", "release-add-form");
        builder.AddAttribute(457, CssScope);
        builder.OpenElement(458, "input");
        builder.AddAttribute(459, "class", "os-input");
        builder.AddAttribute(460, "type", "email");
        builder.AddAttribute(461, "data-testid", "release-add-email");
        builder.AddAttribute(462, "placeholder", L["Release_Recipients_AddEmailPlaceholder"]);
        builder.AddAttribute(463, "value", _addEmail);
        // The inline handlers just copy the committed value. Null becomes empty, so the
        // IsNullOrWhiteSpace checks in AddRecipientAsync always see a string.
        builder.AddAttribute(464, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => { _addEmail = e.Value?.ToString() ?? string.Empty; }));
        builder.AddAttribute(465, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(466, " ");
        builder.OpenElement(467, "input");
        builder.AddAttribute(468, "class", "os-input");
        builder.AddAttribute(469, "type", "text");
        builder.AddAttribute(470, "data-testid", "release-add-name");
        builder.AddAttribute(471, "placeholder", L["Release_Recipients_AddNamePlaceholder"]);
        builder.AddAttribute(472, "value", _addName);
        builder.AddAttribute(473, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => { _addName = e.Value?.ToString() ?? string.Empty; }));
        builder.AddAttribute(474, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(475, " ");
        builder.OpenElement(476, "button");
        builder.AddAttribute(477, "type", "button");
        builder.AddAttribute(478, "class", "os-btn os-btn--primary");
        builder.AddAttribute(479, "data-testid", "release-add-submit");
        builder.AddAttribute(480, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddRecipientAsync));
        builder.AddAttribute(481, "disabled", _addingRecipient);
        builder.AddAttribute(482, CssScope);
        builder.AddContent(483, (string)(_addingRecipient ? L["Release_Saving"] : L["Release_Recipients_Add"]));
        builder.CloseElement();
        builder.CloseElement();

        if (_addMessage is not null)
        {
            builder.OpenElement(484, "p");
            builder.AddAttribute(485, "class", "release-admin__msg " + (_addOk ? "ok" : "err"));
            // Despite the "error" test id, this element also shows the success text, styled by
            // _addOk.
            builder.AddAttribute(486, "data-testid", "release-add-error");
            builder.AddAttribute(487, CssScope);
            builder.AddContent(488, _addMessage);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Each row edits in place. A name change or active toggle is sent to the server as soon as the
    /// input commits, and remove acts on click. After a call that does not throw, each of the three
    /// reloads the page.
    /// </summary>
    private void BuildRecipientRow(RenderTreeBuilder builder, ReleaseAnnouncementRecipientDto r)
    {
        builder.OpenElement(409, "li");
        builder.AddAttribute(410, "class", "release-admin__list-item");
        builder.AddAttribute(411, "data-testid", "release-recipient-row");
        builder.AddAttribute(412, CssScope);

        builder.OpenElement(413, "div");
        builder.AddAttribute(414, "class", "release-admin__recipient-main");
        builder.AddAttribute(415, CssScope);
        builder.OpenElement(416, "input");
        builder.AddAttribute(417, "class", "os-input release-admin__recipient-name");
        builder.AddAttribute(418, "type", "text");
        builder.AddAttribute(419, "data-testid", "release-recipient-name");
        builder.AddAttribute(420, "placeholder", L["Release_Recipients_NamePlaceholder"]);
        builder.AddAttribute(421, "value", r.DisplayName);
        // r is the DTO from the current list. Its other fields fill in whatever part of the update
        // the user did not change.
        builder.AddAttribute(422, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnRecipientNameChanged(r, e)));
        builder.AddAttribute(423, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(424, " ");
        builder.OpenElement(425, "span");
        builder.AddAttribute(426, "class", "release-admin__recipient-email");
        builder.AddAttribute(427, CssScope);
        builder.AddContent(428, r.Email);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(430, "div");
        builder.AddAttribute(431, "class", "release-admin__recipient-controls");
        builder.AddAttribute(432, CssScope);
        builder.OpenElement(433, "label");
        builder.AddAttribute(434, "class", "release-admin__switch");
        builder.AddAttribute(435, CssScope);
        builder.OpenElement(436, "input");
        builder.AddAttribute(437, "type", "checkbox");
        builder.AddAttribute(438, "data-testid", "release-recipient-active");
        builder.AddAttribute(439, "checked", r.IsActive);
        builder.AddAttribute(440, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnRecipientActiveChanged(r, e)));
        builder.AddAttribute(441, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(442, " ");
        builder.OpenElement(443, "span");
        builder.AddAttribute(444, CssScope);
        builder.AddContent(445, L["Release_Recipients_Active"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(446, " ");
        builder.OpenElement(447, "button");
        builder.AddAttribute(448, "type", "button");
        builder.AddAttribute(449, "class", "os-btn os-btn-outline release-admin__remove");
        builder.AddAttribute(450, "data-testid", "release-recipient-remove");
        builder.AddAttribute(451, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveRecipientAsync(r)));
        builder.AddAttribute(452, CssScope);
        builder.AddContent(453, L["Release_Recipients_Remove"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// A single button calls SendTestAsync, and the span beside it shows the outcome.
    /// </summary>
    private void BuildSendTestSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(489, "section");
        builder.AddAttribute(490, "class", "os-page__section");
        builder.AddAttribute(491, "data-testid", "release-send-test-section");
        builder.AddAttribute(492, "aria-labelledby", "release-send-test-heading");
        builder.AddAttribute(493, CssScope);
        builder.OpenElement(494, "h2");
        builder.AddAttribute(495, "id", "release-send-test-heading");
        builder.AddAttribute(496, "class", "os-page__section-heading");
        builder.AddAttribute(497, CssScope);
        builder.AddContent(498, L["Release_SendTest_Heading"]);
        builder.CloseElement();
        builder.OpenElement(500, "p");
        builder.AddAttribute(501, "class", "release-admin__section-intro");
        builder.AddAttribute(502, CssScope);
        builder.AddContent(503, L["Release_SendTest_Intro"]);
        builder.CloseElement();
        builder.OpenElement(505, "div");
        builder.AddAttribute(506, "class", "release-admin__actions");
        builder.AddAttribute(507, CssScope);
        builder.OpenElement(508, "button");
        builder.AddAttribute(509, "type", "button");
        builder.AddAttribute(510, "class", "os-btn os-btn--primary");
        builder.AddAttribute(511, "data-testid", "release-send-test");
        builder.AddAttribute(512, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendTestAsync));
        builder.AddAttribute(513, "disabled", _sendingTest);
        builder.AddAttribute(514, CssScope);
        builder.AddContent(515, (string)(_sendingTest ? L["Release_SendTest_Sending"] : L["Release_SendTest_Button"]));
        builder.CloseElement();
        if (_testMessage is not null)
        {
            builder.OpenElement(516, "span");
            builder.AddAttribute(517, "class", "release-admin__msg " + (_testOk ? "ok" : "err"));
            builder.AddAttribute(518, "data-testid", "release-send-test-message");
            builder.AddAttribute(519, CssScope);
            builder.AddContent(520, _testMessage);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// History table with one row per entry: version, announce time, sent over recipient count, and
    /// failures.
    /// </summary>
    private void BuildHistorySection(RenderTreeBuilder builder)
    {
        builder.OpenElement(521, "section");
        builder.AddAttribute(522, "class", "os-page__section");
        builder.AddAttribute(523, "data-testid", "release-history");
        builder.AddAttribute(524, "aria-labelledby", "release-history-heading");
        builder.AddAttribute(525, CssScope);
        builder.OpenElement(526, "h2");
        builder.AddAttribute(527, "id", "release-history-heading");
        builder.AddAttribute(528, "class", "os-page__section-heading");
        builder.AddAttribute(529, CssScope);
        builder.AddContent(530, L["Release_History_Heading"]);
        builder.CloseElement();

        if (_history.Count == 0)
        {
            builder.OpenElement(531, "p");
            builder.AddAttribute(532, "class", "release-admin__empty");
            builder.AddAttribute(533, "data-testid", "release-history-empty");
            builder.AddAttribute(534, CssScope);
            builder.AddContent(535, L["Release_History_Empty"]);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(536, "div");
            builder.AddAttribute(537, "class", "release-admin__table-wrap");
            builder.AddAttribute(538, CssScope);
            builder.OpenElement(539, "table");
            builder.AddAttribute(540, "class", "release-admin__table");
            builder.AddAttribute(541, CssScope);

            builder.OpenElement(542, "thead");
            builder.AddAttribute(543, CssScope);
            builder.OpenElement(544, "tr");
            builder.AddAttribute(545, CssScope);
            builder.OpenElement(546, "th");
            builder.AddAttribute(547, CssScope);
            builder.AddContent(548, L["Release_History_Version"]);
            builder.CloseElement();
            builder.OpenElement(550, "th");
            builder.AddAttribute(551, CssScope);
            builder.AddContent(552, L["Release_History_When"]);
            builder.CloseElement();
            builder.OpenElement(554, "th");
            builder.AddAttribute(555, CssScope);
            builder.AddContent(556, L["Release_History_Sent"]);
            builder.CloseElement();
            builder.OpenElement(558, "th");
            builder.AddAttribute(559, CssScope);
            builder.AddContent(560, L["Release_History_Failed"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(562, "tbody");
            builder.AddAttribute(563, CssScope);
            foreach (var entry in _history)
            {
                builder.OpenElement(564, "tr");
                builder.AddAttribute(565, "data-testid", "release-history-row");
                builder.AddAttribute(566, CssScope);
                builder.OpenElement(567, "td");
                builder.AddAttribute(568, CssScope);
                builder.AddContent(569, entry.Version);
                builder.CloseElement();
                builder.OpenElement(571, "td");
                builder.AddAttribute(572, CssScope);
                // The fixed pattern gives year-month-day and 24-hour time to the minute, with no
                // seconds or zone marker.
                builder.AddContent(573, entry.AnnouncedAtUtc.ToString("yyyy-MM-dd HH:mm"));
                builder.CloseElement();
                builder.OpenElement(575, "td");
                builder.AddAttribute(576, CssScope);
                // Rendered as the sent count, a slash and the recipient count; for example, 8
                // delivered out of 10 shows "8 / 10", with failures in the next column.
                builder.AddContent(577, entry.SentCount);
                builder.AddContent(578, " / ");
                builder.AddContent(579, entry.RecipientCount);
                builder.CloseElement();
                builder.OpenElement(581, "td");
                builder.AddAttribute(582, CssScope);
                builder.AddContent(583, entry.FailedCount);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Data loads only after the first render, so the first paint shows the loading text. Later
    /// renders never fetch; every refresh goes through an explicit ReloadAsync call.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        await ReloadAsync();
    }

    /// <summary>
    /// Fetches the admin view, then history, then store versions, one after another, filling fields
    /// as it goes. It renders before the first await so the loading state shows. The finally block
    /// clears _loading and renders again on every path, including the early return on a null view.
    /// An exception from any of the three calls marks the whole page as failed, while fields
    /// already assigned keep their new values.
    /// </summary>
    private async Task ReloadAsync()
    {
        _ = AuthState.IsLoggedIn;
        _loading = true;
        _loadFailed = false;
        StateHasChanged();
        try
        {
            var view = await Api.GetReleaseAnnouncementAdminAsync();
            if (view is null)
            {
                // A null view means the API call failed; show the "couldn't load"
                // message with a retry button instead of a blank page.
                _loadFailed = true;
                Logger.LogWarning("Release announcements admin view returned null — the API call failed; see the GetReleaseAnnouncementAdminAsync log line for the HTTP status.");
                return;
            }
            // Null URLs become empty strings so the inputs render empty. Trimmed turns them back
            // into null when they are saved unchanged: null becomes "", and Trimmed("") gives
            // null.
            _enabled = view.Settings.Enabled;
            _testFlightUrl = view.Settings.TestFlightUrl ?? string.Empty;
            _googlePlayUrl = view.Settings.GooglePlayUrl ?? string.Empty;
            _appStoreUrl = view.Settings.AppStoreUrl ?? string.Empty;
            _macAppStoreUrl = view.Settings.MacAppStoreUrl ?? string.Empty;
            _microsoftStoreUrl = view.Settings.MicrosoftStoreUrl ?? string.Empty;
            _amazonAppstoreUrl = view.Settings.AmazonAppstoreUrl ?? string.Empty;
            _recipients = view.Recipients;

            _ = AuthState.IsLoggedIn;
            // Reached only when the admin view was not null.
            _history = await Api.GetReleaseHistoryAsync(10);

            // Store versions are fetched separately. Partial load on failure: the
            // rest of the admin stays usable and the section shows a retry message.
            _ = AuthState.IsLoggedIn;
            var storeVersions = await Api.GetAppStoreVersionsAsync();
            if (storeVersions is null)
            {
                _storeVersionsLoadFailed = true;
                _storeVersions = Array.Empty<AppStoreVersionDto>();
            }
            else
            {
                _storeVersionsLoadFailed = false;
                _storeVersions = storeVersions;
                // Overwrites the draft of every returned row, so a reload triggered by any action
                // discards unsaved text in other rows' override inputs. State for keys no longer
                // returned stays in the dictionary but is not rendered.
                foreach (var dto in storeVersions)
                {
                    // Empty draft when no operator override so the input shows
                    // the placeholder string instead of a literal "null".
                    GetRowState(dto.StoreKey).Draft = dto.OperatorVersion ?? string.Empty;
                }
            }
        }
        catch (Exception ex)
        {
            _loadFailed = true;
            Logger.LogError(ex, "Release announcements admin load failed.");
        }
        finally
        {
            _loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// A checkbox change carries a bool; any other value, including null, is read as unchecked.
    /// </summary>
    private void OnEnabledChanged(ChangeEventArgs e) => _enabled = e.Value is bool b && b;
    /// <summary>
    /// The URL handlers only store the committed text. Trimming and the blank-to-null step happen
    /// at save time in Trimmed.
    /// </summary>
    private void OnTestFlightChanged(ChangeEventArgs e) => _testFlightUrl = e.Value?.ToString() ?? string.Empty;
    private void OnGooglePlayChanged(ChangeEventArgs e) => _googlePlayUrl = e.Value?.ToString() ?? string.Empty;
    private void OnAppStoreChanged(ChangeEventArgs e) => _appStoreUrl = e.Value?.ToString() ?? string.Empty;
    private void OnMacAppStoreChanged(ChangeEventArgs e) => _macAppStoreUrl = e.Value?.ToString() ?? string.Empty;
    private void OnMicrosoftStoreChanged(ChangeEventArgs e) => _microsoftStoreUrl = e.Value?.ToString() ?? string.Empty;
    private void OnAmazonAppstoreChanged(ChangeEventArgs e) => _amazonAppstoreUrl = e.Value?.ToString() ?? string.Empty;

    /// <summary>
    /// Sends all seven settings values in one DTO. A false result and an exception both show the
    /// failure message, but only the exception is logged. The fields are not reloaded afterwards,
    /// so the form keeps exactly what was typed, untrimmed.
    /// </summary>
    private async Task SaveSettingsAsync()
    {
        // Re-entry guard: the button's disabled state normally prevents a second call, and this
        // return covers a click that arrives before the re-render.
        if (_savingSettings) return;
        _ = AuthState.IsLoggedIn;
        _savingSettings = true;
        _settingsMessage = null;
        // Renders before awaiting, so the button switches to its saving text and disables, and the
        // previous message is hidden.
        StateHasChanged();
        try
        {
            var ok = await Api.UpdateReleaseSettingsAsync(new UpdateReleaseSettingsDto(
                _enabled,
                Trimmed(_testFlightUrl),
                Trimmed(_googlePlayUrl),
                Trimmed(_appStoreUrl),
                Trimmed(_macAppStoreUrl),
                Trimmed(_microsoftStoreUrl),
                Trimmed(_amazonAppstoreUrl)));
            _settingsOk = ok;
            _settingsMessage = ok ? L["Release_Settings_Saved"] : L["Release_Settings_SaveFailed"];
        }
        catch (Exception ex)
        {
            _settingsOk = false;
            _settingsMessage = L["Release_Settings_SaveFailed"];
            Logger.LogError(ex, "Release announcements save settings failed.");
        }
        finally
        {
            _savingSettings = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Blank or whitespace-only text becomes null, and anything else is trimmed: "  abc  " gives
    /// "abc", and "   " gives null.
    /// </summary>
    private static string? Trimmed(string value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Checks locally that an email was typed, then sends the trimmed email and an optional trimmed
    /// name. A false result is treated as an existing recipient. On success it clears the form and
    /// reloads while _addingRecipient is still true; the finally block clears the flag and renders
    /// afterwards.
    /// </summary>
    private async Task AddRecipientAsync()
    {
        if (_addingRecipient) return;
        // Returning here skips StateHasChanged, but an EventCallback created with this component
        // as receiver re-renders it after the handler ends, so the message still appears.
        if (string.IsNullOrWhiteSpace(_addEmail))
        {
            _addOk = false;
            _addMessage = L["Release_Recipients_EmailRequired"];
            return;
        }
        _ = AuthState.IsLoggedIn;
        _addingRecipient = true;
        _addMessage = null;
        StateHasChanged();
        try
        {
            var added = await Api.AddReleaseRecipientAsync(new AddReleaseRecipientDto(
                _addEmail.Trim(),
                string.IsNullOrWhiteSpace(_addName) ? null : _addName.Trim()));
            if (added)
            {
                _addOk = true;
                _addMessage = L["Release_Recipients_Added"];
                _addEmail = string.Empty;
                _addName = string.Empty;
                // ReloadAsync catches its own exceptions, so a failing reload shows the page-level
                // error rather than the add-failed message. The success message stays set.
                await ReloadAsync();
            }
            else
            {
                // A false result is always shown as the already-exists message. Failures that
                // throw land in the catch and get the generic add-failed text instead.
                _addOk = false;
                _addMessage = L["Release_Recipients_AlreadyExists"];
            }
        }
        catch (Exception ex)
        {
            _addOk = false;
            _addMessage = L["Release_Recipients_AddFailed"];
            Logger.LogError(ex, "Release announcements add recipient failed.");
        }
        finally
        {
            // Cleared only after the reload above has finished, so the add button stays disabled
            // for the whole round trip.
            _addingRecipient = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// A blank or whitespace name is sent as null. The active flag is copied from the row, so the
    /// update changes only the name.
    /// </summary>
    private async Task OnRecipientNameChanged(ReleaseAnnouncementRecipientDto r, ChangeEventArgs e)
    {
        var value = e.Value?.ToString() ?? string.Empty;
        await UpdateRecipientAsync(r, new UpdateReleaseRecipientDto(
            string.IsNullOrWhiteSpace(value) ? null : value.Trim(),
            r.IsActive));
    }

    /// <summary>
    /// Keeps the current display name and sends only the new active state; a non-bool event value
    /// counts as off.
    /// </summary>
    private async Task OnRecipientActiveChanged(ReleaseAnnouncementRecipientDto r, ChangeEventArgs e)
    {
        var on = e.Value is bool b && b;
        await UpdateRecipientAsync(r, new UpdateReleaseRecipientDto(r.DisplayName, on));
    }

    /// <summary>
    /// Shared by the two row editors: it sends the update by recipient id and reloads once the call
    /// returns. If the call throws, the error is only logged; no message is set and the page is not
    /// reloaded.
    /// </summary>
    private async Task UpdateRecipientAsync(ReleaseAnnouncementRecipientDto r, UpdateReleaseRecipientDto dto)
    {
        _ = AuthState.IsLoggedIn;
        try
        {
            await Api.UpdateReleaseRecipientAsync(r.Id, dto);
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Release announcements update recipient {Id} failed.", r.Id);
        }
    }

    /// <summary>
    /// Deletes by id and reloads, so the row disappears. If the call throws, the list is left as it
    /// was and the error is only logged.
    /// </summary>
    private async Task RemoveRecipientAsync(ReleaseAnnouncementRecipientDto r)
    {
        _ = AuthState.IsLoggedIn;
        try
        {
            await Api.DeleteReleaseRecipientAsync(r.Id);
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Release announcements delete recipient {Id} failed.", r.Id);
        }
    }

    /// <summary>
    /// Same shape as SaveSettingsAsync: guard, render the busy state, then map a true result to the
    /// sent message and false or an exception to the failure message. Only exceptions are logged.
    /// </summary>
    private async Task SendTestAsync()
    {
        if (_sendingTest) return;
        _ = AuthState.IsLoggedIn;
        _sendingTest = true;
        _testMessage = null;
        StateHasChanged();
        try
        {
            var ok = await Api.SendReleaseTestAsync();
            _testOk = ok;
            _testMessage = ok ? L["Release_SendTest_Sent"] : L["Release_SendTest_Failed"];
        }
        catch (Exception ex)
        {
            _testOk = false;
            _testMessage = L["Release_SendTest_Failed"];
            Logger.LogError(ex, "Release announcements send test failed.");
        }
        finally
        {
            _sendingTest = false;
            StateHasChanged();
        }
    }

    // --- Per-store app-version registry ---
    // State holder per row, lazy-initialised so drafting / saving state
    // does not collide across rows.

    private StoreVersionRowState GetRowState(string storeKey)
    {
        // Inserts only on a miss, so repeated calls return the same instance, and changes to its
        // fields persist across renders and reloads.
        if (!_storeVersionRows.TryGetValue(storeKey, out var s))
        {
            s = new StoreVersionRowState();
            _storeVersionRows[storeKey] = s;
        }
        return s;
    }

    /// <summary>
    /// Stores the draft only; nothing is sent until the row's save button is clicked.
    /// </summary>
    private void OnStoreVersionDraftChanged(string storeKey, ChangeEventArgs e)
    {
        GetRowState(storeKey).Draft = e.Value?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Saves the row's trimmed draft as the operator override. A non-null result counts as success
    /// and triggers a full reload, which replaces the draft with the server's operator version. A
    /// null result or an exception keeps the draft and shows the failure text. The message survives
    /// the reload because it lives in the row state, which ReloadAsync never resets.
    /// </summary>
    private async Task SaveStoreVersionOverrideAsync(string storeKey)
    {
        var state = GetRowState(storeKey);
        if (state.Saving) return;
        _ = AuthState.IsLoggedIn;
        state.Saving = true;
        state.Message = null;
        StateHasChanged();
        try
        {
            // Trimmed sends a blank draft as null, the same value the clear button sends; a draft
            // of "  " therefore goes out exactly like a clear.
            var result = await Api.SetAppStoreVersionOverrideAsync(storeKey, Trimmed(state.Draft));
            if (result is not null)
            {
                state.MessageOk = true;
                state.Message = L["Release_StoreVersions_Saved"];
                await ReloadAsync();
            }
            else
            {
                state.MessageOk = false;
                state.Message = L["Release_StoreVersions_SaveFailed"];
            }
        }
        catch (Exception ex)
        {
            state.MessageOk = false;
            state.Message = L["Release_StoreVersions_SaveFailed"];
            Logger.LogError(ex, "Store version override save failed for {StoreKey}.", storeKey);
        }
        finally
        {
            state.Saving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Always sends null, whatever the draft holds. Success shows the cleared message and reloads,
    /// which refills the draft from the server. Failures reuse the save-failed text.
    /// </summary>
    private async Task ClearStoreVersionOverrideAsync(string storeKey)
    {
        var state = GetRowState(storeKey);
        if (state.Saving) return;
        _ = AuthState.IsLoggedIn;
        state.Saving = true;
        state.Message = null;
        StateHasChanged();
        try
        {
            var result = await Api.SetAppStoreVersionOverrideAsync(storeKey, null);
            if (result is not null)
            {
                state.MessageOk = true;
                state.Message = L["Release_StoreVersions_Cleared"];
                await ReloadAsync();
            }
            else
            {
                state.MessageOk = false;
                state.Message = L["Release_StoreVersions_SaveFailed"];
            }
        }
        catch (Exception ex)
        {
            state.MessageOk = false;
            state.Message = L["Release_StoreVersions_SaveFailed"];
            Logger.LogError(ex, "Store version override clear failed for {StoreKey}.", storeKey);
        }
        finally
        {
            state.Saving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Maps the fixed store keys to localized names; "maui-android" uses the Google Play label. Any
    /// other key, including a case variant of these, is shown as is.
    /// </summary>
    private string GetPlatformLabel(string storeKey) => storeKey switch
    {
        "maui-ios" => L["Release_StoreVersions_Platform_Ios"],
        "maui-ipados" => L["Release_StoreVersions_Platform_IpadOs"],
        "maui-macos" => L["Release_StoreVersions_Platform_MacOs"],
        "maui-android" => L["Release_StoreVersions_Platform_GooglePlay"],
        "maui-amazon" => L["Release_StoreVersions_Platform_Amazon"],
        "maui-windows" => L["Release_StoreVersions_Platform_Windows"],
        _ => storeKey,
    };

    /// <summary>
    /// Enum values outside the three named cases map to the "none" label key.
    /// </summary>
    private static string GetSourceLabelKey(StoreVersionSource source) => source switch
    {
        StoreVersionSource.Operator => "Release_StoreVersions_Source_Operator",
        StoreVersionSource.Probe => "Release_StoreVersions_Source_Probe",
        StoreVersionSource.Ci => "Release_StoreVersions_Source_Ci",
        _ => "Release_StoreVersions_Source_None",
    };

    /// <summary>
    /// Mirrors GetSourceLabelKey case by case. The result becomes the suffix of the badge's
    /// modifier class.
    /// </summary>
    private static string GetSourceModifier(StoreVersionSource source) => source switch
    {
        StoreVersionSource.Operator => "operator",
        StoreVersionSource.Probe => "probe",
        StoreVersionSource.Ci => "ci",
        _ => "none",
    };

    /// <summary>
    /// Uses the localizer's format arguments, the version and the probe time. A null version
    /// switches to a separate empty-state resource, and no time is shown.
    /// </summary>
    private string FormatProbedTier(AppStoreVersionDto dto)
        => dto.ProbedVersion is { } v
            ? L["Release_StoreVersions_ProbedValueLabel", v, FormatUtc(dto.ProbedAtUtc)]
            : L["Release_StoreVersions_ProbedValueEmpty"];

    /// <summary>
    /// Same shape for the CI version and its timestamp.
    /// </summary>
    private string FormatCiTier(AppStoreVersionDto dto)
        => dto.CiVersion is { } v
            ? L["Release_StoreVersions_CiValueLabel", v, FormatUtc(dto.CiVersionAtUtc)]
            : L["Release_StoreVersions_CiValueEmpty"];

    /// <summary>
    /// Passes three arguments: the version, who set it ("—" when null) and when it was set.
    /// </summary>
    private string FormatOperatorTier(AppStoreVersionDto dto)
        => dto.OperatorVersion is { } v
            ? L["Release_StoreVersions_OperatorValueLabel", v, dto.OperatorSetBy ?? "—", FormatUtc(dto.OperatorSetAtUtc)]
            : L["Release_StoreVersions_OperatorValueEmpty"];

    /// <summary>
    /// Null gives "—". The value's Kind is not checked; it is formatted as stored, to the minute
    /// and with no zone marker.
    /// </summary>
    private static string FormatUtc(DateTime? value)
        => value?.ToString("yyyy-MM-dd HH:mm") ?? "—";

    /// <summary>
    /// A row is maturing when its operative time exists and is strictly later than the current UTC
    /// time. A null time, or one that has passed, counts as operative.
    /// </summary>
    private static bool IsCiMaturing(AppStoreVersionDto dto)
        => dto.CiVersionOperativeAtUtc is not null
           && dto.CiVersionOperativeAtUtc.Value > DateTime.UtcNow;

    /// <summary>
    /// Gives whole hours, truncated toward zero: 36.5 hours gives "36h", 45 minutes gives "0h", and
    /// zero or negative spans give "0h".
    /// </summary>
    private static string FormatGrace(TimeSpan grace)
        => grace > TimeSpan.Zero ? $"{(int)grace.TotalHours}h" : "0h";

    /// <summary>
    /// Formats the last CI version that finished maturing, or the empty-state text when there is
    /// none. It is used only inside the maturing line.
    /// </summary>
    private string FormatMaturedCi(AppStoreVersionDto dto)
        => dto.MaturedCiVersion is { } v
            ? L["Release_StoreVersions_MaturedCiValueLabel", v, FormatUtc(dto.MaturedCiVersionAtUtc)]
            : L["Release_StoreVersions_MaturedCiValueEmpty"].ToString();

    /// <summary>
    /// While maturing, the line shows when the CI version becomes operative, the grace period in
    /// hours and the matured CI version; otherwise it shows only the operative time. The caller
    /// checks CiVersionAtUtc, not the operative time, so a null operative time still prints as "—".
    /// </summary>
    private string FormatCiMaturity(AppStoreVersionDto dto, bool maturing)
        => maturing
            ? L["Release_StoreVersions_CiMaturingLabel", FormatUtc(dto.CiVersionOperativeAtUtc), FormatGrace(dto.CiGrace), FormatMaturedCi(dto)].ToString()
            : L["Release_StoreVersions_CiOperativeLabel", FormatUtc(dto.CiVersionOperativeAtUtc)].ToString();
}
