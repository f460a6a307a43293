/*
 * Renders a moderation settings page, wrapped in an AuthGate with the Community.Manage policy,
 * where three separate groups of settings are edited: report thresholds per target kind, Content
 * Safety block and flag severities per surface and category, and the comment and new-author hold
 * settings. OnInitializedAsync loads the three groups one after another through the API client.
 * Each loader fills its own rows, draft state and failure flag. The render methods read only those
 * drafts and the input handlers write to them. Each save button sends the current draft and then
 * either reloads its group or, for holds, adopts the values the server returned.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Entities;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Moderation;

[Route("/moderation/settings")]
public class Settings : ComponentBase
{
    [Inject] NavigationManager Navigation { get; set; } = default!;
    [Inject] ILogger<Settings> Logger { get; set; } = default!;
    [Inject] IStringLocalizer<ReportResource> L { get; set; } = default!;
    [Inject] IToastService Toast { get; set; } = default!;
    [Inject] IClientTelemetry Telemetry { get; set; } = default!;
    [Inject] IAuthState AuthState { get; set; } = default!;
    /// <summary>
    /// Every read and write on this page goes through this client. The report and Content Safety
    /// updates return a bool for success, and the hold calls return a DTO or null.
    /// </summary>
    [Inject] IGarreLorApiClient Api { get; set; } = default!;

    /// <summary>
    /// _isLoading starts true so the first render, before the report-threshold fetch finishes,
    /// shows the loading text instead of an empty table. _loadFailed drives only the top error
    /// strip and its retry button.
    /// </summary>
    private bool _isLoading = true;
    private bool _loadFailed;
    /// <summary>
    /// _rows and _drafts are rebuilt together in ReloadAsync, so every rendered row has a draft
    /// entry and the render indexer finds its key. If two rows share a TargetKind, the later row's
    /// threshold wins in the draft.
    /// </summary>
    private IReadOnlyList<ReportThresholdDto> _rows = Array.Empty<ReportThresholdDto>();
    private readonly Dictionary<string, int> _drafts = new(StringComparer.Ordinal);

    // Per-surface Content Safety threshold draft maps. Keyed by
    // "{Surface}/{Category}".
    private bool _csLoading = true;
    /// <summary>
    /// RenderContentSafety checks _csLoadFailed before _csLoading, so a failed load shows the error
    /// text instead of the loading text or the tables.
    /// </summary>
    private bool _csLoadFailed;
    private IReadOnlyList<ContentSafetyThresholdDto> _csRows = Array.Empty<ContentSafetyThresholdDto>();
    /// <summary>
    /// The block and flag maps are cleared and filled in the same loop, so a key present in one is
    /// always present in the other.
    /// </summary>
    private readonly Dictionary<string, byte> _csBlockDrafts = new(StringComparer.Ordinal);
    private readonly Dictionary<string, byte> _csFlagDrafts = new(StringComparer.Ordinal);

    // CommentHold + NewAuthorHold settings draft, saved as one update.
    // `_holdDraft` is null until the initial load resolves.
    private UpdateModerationHoldSettingsDto? _holdDraft;
    /// <summary>
    /// _holdLoadFailed is set only from a null GET result. _holdSaving disables the save button
    /// while an update request is in flight.
    /// </summary>
    private bool _holdLoadFailed;
    private bool _holdSaving;

    /// <summary>
    /// The title and the gated page body are separate top-level components, and each RenderFragment
    /// passed as ChildContent builds its own frames with its own sequence numbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", new RenderFragment(RenderTitle));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(2);
        builder.AddComponentParameter(3, "Policy", "Community.Manage");
        builder.AddComponentParameter(4, "DeniedTestId", "moderation-gate-denied");
        builder.AddAttribute(5, "ChildContent", new RenderFragment(RenderPage));
        builder.CloseComponent();
    }

    private void RenderTitle(RenderTreeBuilder builder)
    {
        builder.AddContent(0, L["Report_Settings_Title"]);
        builder.AddContent(1, " — GarreLor");
    }

    /// <summary>
    /// Sequence numbers are kept in separate ranges: header and error strip below 100, report
    /// thresholds from 100, Content Safety from 200 and holds from 300. All sections share one
    /// builder, so frames from different sections never get the same number when Blazor diffs
    /// renders.
    /// </summary>
    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "moderation-page os-page");
        builder.AddAttribute(2, "data-testid", "moderation-settings-page");

        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "os-page__header");

        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "os-page__back-btn");
        builder.AddAttribute(7, "type", "button");
        // The back button leads to the moderation landing route. Its aria-label supplies the
        // section name, because the button's visible content is only an icon marked aria-hidden.
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/moderation")));
        builder.AddAttribute(9, "aria-label", L["Report_Nav_Section"]);
        builder.AddMarkupContent(10, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M19 12H5M12 5l-7 7 7 7\"></path></svg>");
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "os-page__header-text");
        builder.OpenElement(13, "h1");
        builder.AddAttribute(14, "class", "os-page__title");
        builder.AddContent(15, L["Report_Settings_Title"]);
        builder.CloseElement();
        builder.OpenElement(16, "p");
        builder.AddAttribute(17, "class", "os-page__subtitle");
        builder.AddContent(18, L["Report_Settings_Subtitle"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "os-page__content");

        // This strip reflects only the report-threshold load. The table below still renders with
        // whatever rows the last successful load left, which is none after a first failed load.
        if (_loadFailed)
        {
            builder.OpenElement(21, "section");
            builder.AddAttribute(22, "class", "os-page__section moderation-page__error-strip");
            builder.AddAttribute(23, "aria-live", "polite");
            builder.OpenElement(24, "h2");
            builder.AddAttribute(25, "class", "os-page__section-heading");
            builder.AddContent(26, L["Admin_LoadFailed_Title"]);
            builder.CloseElement();
            builder.OpenElement(27, "p");
            builder.AddContent(28, L["Admin_LoadFailed_Body"]);
            builder.CloseElement();
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "class", "os-btn os-btn-outline");
            builder.AddAttribute(31, "type", "button");
            // Retry reruns ReloadAsync only, so a failed Content Safety or hold load is not
            // retried from this button.
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
            builder.AddContent(33, L["Admin_RetryButton"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        RenderReportThresholds(builder);
        RenderContentSafety(builder);
        RenderHoldSettings(builder);

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderReportThresholds(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "section");
        builder.AddAttribute(101, "class", "os-page__section");
        builder.OpenElement(102, "h2");
        builder.AddAttribute(103, "class", "os-page__section-heading");
        builder.AddContent(104, L["Report_Queue_FilterKind"]);
        builder.CloseElement();

        if (_isLoading)
        {
            builder.AddMarkupContent(105, "<p class=\"moderation-page__loading\">Loading…</p>");
        }
        else
        {
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "moderation-page__table-wrap");
            builder.OpenElement(108, "table");
            builder.AddAttribute(109, "class", "moderation-table");

            builder.OpenElement(110, "thead");
            builder.OpenElement(111, "tr");
            builder.OpenElement(112, "th");
            builder.AddContent(113, L["Report_Queue_FilterKind"]);
            builder.CloseElement();
            builder.AddMarkupContent(114, "<th style=\"width: 8em;\">Threshold</th><th>Last update</th><th></th>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(115, "tbody");
            // Rows come in the order the server returned them. The lambdas capture the foreach
            // variable, which is a new variable on each iteration, so every input and button acts
            // on its own TargetKind.
            foreach (var row in _rows)
            {
                builder.OpenElement(116, "tr");

                builder.OpenElement(117, "td");
                builder.AddContent(118, KindLabel(row.TargetKind));
                builder.CloseElement();

                builder.OpenElement(119, "td");
                builder.OpenElement(120, "input");
                builder.AddAttribute(121, "class", "os-input");
                builder.AddAttribute(122, "type", "number");
                builder.AddAttribute(123, "min", "1");
                builder.AddAttribute(124, "max", "1000");
                // The input shows the draft rather than row.Threshold, so edits survive re-renders
                // until the next reload replaces all drafts.
                builder.AddAttribute(125, "value", _drafts[row.TargetKind]);
                // Each keystroke replaces the draft through ParseInt, which falls back to the
                // saved row.Threshold, not to the previous draft, when the text is not a number.
                builder.AddAttribute(126, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => _drafts[row.TargetKind] = ParseInt(e.Value, row.Threshold)));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(127, "td");
                builder.OpenElement(128, "span");
                // The timestamp is converted to the local time of the process that renders the
                // page and formatted with the current culture's short date and time pattern. The
                // updater line is added only when the id is not blank.
                builder.AddContent(129, row.UpdatedAt.ToLocalTime().ToString("g"));
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(row.UpdatedByUserId))
                {
                    builder.AddMarkupContent(130, "<br>");
                    builder.OpenElement(131, "small");
                    builder.AddContent(132, row.UpdatedByUserId);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(133, "td");
                builder.OpenElement(134, "button");
                builder.AddAttribute(135, "class", "os-btn os-btn-primary");
                // Only this row's draft is sent. SaveAsync then reloads the whole table.
                builder.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveAsync(row.TargetKind)));
                builder.AddContent(137, L["Report_Settings_Save"]);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderContentSafety(RenderTreeBuilder builder)
    {
        builder.OpenElement(200, "section");
        builder.AddAttribute(201, "class", "os-page__section");
        builder.OpenElement(202, "h2");
        builder.AddAttribute(203, "class", "os-page__section-heading");
        builder.AddContent(204, L["Report_Settings_ContentSafety_Heading"]);
        builder.CloseElement();
        builder.OpenElement(205, "p");
        builder.AddAttribute(206, "class", "os-page__section-description");
        builder.AddContent(207, L["Report_Settings_ContentSafety_Subtitle"]);
        builder.CloseElement();

        if (_csLoadFailed)
        {
            builder.OpenElement(208, "div");
            builder.AddAttribute(209, "class", "moderation-page__error-strip");
            builder.AddAttribute(210, "aria-live", "polite");
            builder.OpenElement(211, "p");
            builder.AddContent(212, L["Admin_LoadFailed_Body"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_csLoading)
        {
            builder.AddMarkupContent(213, "<p class=\"moderation-page__loading\">Loading…</p>");
        }
        else
        {
            // Surfaces appear in ContentSafetySurfaces.All order, and a surface with no rows gets
            // no heading or table. Rows whose Surface is not in that list are never rendered.
            foreach (var surface in ContentSafetySurfaces.All)
            {
                var surfaceRows = _csRows.Where(r => r.Surface == surface).ToList();
                if (surfaceRows.Count == 0) continue;

                builder.OpenElement(214, "div");
                builder.AddAttribute(215, "class", "moderation-page__cs-surface");
                builder.AddAttribute(216, "data-testid", "cs-surface-" + surface);
                builder.OpenElement(217, "h3");
                builder.AddAttribute(218, "class", "moderation-page__cs-surface-heading");
                builder.AddContent(219, SurfaceLabel(surface));
                builder.CloseElement();
                builder.OpenElement(220, "p");
                builder.AddAttribute(221, "class", "moderation-page__cs-surface-desc");
                builder.AddContent(222, SurfaceDescription(surface));
                builder.CloseElement();

                builder.OpenElement(223, "div");
                builder.AddAttribute(224, "class", "moderation-page__table-wrap");
                builder.OpenElement(225, "table");
                builder.AddAttribute(226, "class", "moderation-table");
                builder.AddAttribute(227, "data-testid", "moderation-content-safety-table-" + surface);

                builder.OpenElement(228, "thead");
                builder.OpenElement(229, "tr");
                builder.OpenElement(230, "th");
                builder.AddContent(231, L["Report_Settings_ContentSafety_Category"]);
                builder.CloseElement();
                builder.OpenElement(232, "th");
                builder.AddAttribute(233, "style", "width: 9em;");
                builder.AddContent(234, L["Report_Settings_ContentSafety_Block"]);
                builder.CloseElement();
                builder.OpenElement(235, "th");
                builder.AddAttribute(236, "style", "width: 8em;");
                builder.AddContent(237, L["Report_Settings_ContentSafety_Flag"]);
                builder.CloseElement();
                builder.AddMarkupContent(238, "<th>Last update</th><th></th>");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(239, "tbody");
                foreach (var row in surfaceRows)
                {
                    // This key must be built the same way as in ReloadContentSafetyAsync and
                    // SaveContentSafetyAsync. Surface "Comment" with category "Hate" gives
                    // "Comment/Hate".
                    var rowKey = row.Surface + "/" + row.Category;

                    builder.OpenElement(240, "tr");
                    builder.AddAttribute(241, "data-surface", row.Surface);
                    builder.AddAttribute(242, "data-category", row.Category);

                    builder.OpenElement(243, "td");
                    builder.AddContent(244, CategoryLabel(row.Category));
                    builder.CloseElement();

                    builder.OpenElement(245, "td");
                    builder.OpenElement(246, "input");
                    builder.AddAttribute(247, "class", "os-input");
                    builder.AddAttribute(248, "type", "number");
                    builder.AddAttribute(249, "min", "0");
                    builder.AddAttribute(250, "max", "8");
                    builder.AddAttribute(251, "data-testid", "cs-block-" + row.Surface + "-" + row.Category);
                    // The block input allows 0 to 8, one more than the flag input, because 8 is
                    // the value that switches blocking off.
                    builder.AddAttribute(252, "value", _csBlockDrafts[rowKey]);
                    // Example for ParseBlockSeverity: typing "5" stores 5, "12" stores 8, and ""
                    // keeps the row's saved BlockSeverity.
                    builder.AddAttribute(253, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                        e => _csBlockDrafts[rowKey] = ParseBlockSeverity(e.Value, row.BlockSeverity)));
                    builder.CloseElement();
                    // The check reads the draft, so the hint appears on the re-render after an
                    // input event that sets 8, before anything is saved.
                    if (_csBlockDrafts[rowKey] == 8)
                    {
                        builder.OpenElement(254, "small");
                        builder.AddAttribute(255, "class", "moderation-page__cs-disabled-hint");
                        builder.AddContent(256, L["Report_Settings_ContentSafety_BlockDisabled"]);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.OpenElement(257, "td");
                    builder.OpenElement(258, "input");
                    builder.AddAttribute(259, "class", "os-input");
                    builder.AddAttribute(260, "type", "number");
                    builder.AddAttribute(261, "min", "0");
                    builder.AddAttribute(262, "max", "7");
                    builder.AddAttribute(263, "data-testid", "cs-flag-" + row.Surface + "-" + row.Category);
                    builder.AddAttribute(264, "value", _csFlagDrafts[rowKey]);
                    // Example for ParseSeverity: "3" stores 3, "9" clamps to 7, and "x" keeps the
                    // row's saved FlagSeverity.
                    builder.AddAttribute(265, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                        e => _csFlagDrafts[rowKey] = ParseSeverity(e.Value, row.FlagSeverity)));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(266, "td");
                    builder.OpenElement(267, "span");
                    builder.AddContent(268, row.UpdatedAt.ToLocalTime().ToString("g"));
                    builder.CloseElement();
                    if (!string.IsNullOrWhiteSpace(row.UpdatedByUserId))
                    {
                        builder.AddMarkupContent(269, "<br>");
                        builder.OpenElement(270, "small");
                        builder.AddContent(271, row.UpdatedByUserId);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.OpenElement(272, "td");
                    builder.OpenElement(273, "button");
                    builder.AddAttribute(274, "class", "os-btn os-btn-primary");
                    builder.AddAttribute(275, "data-testid", "cs-save-" + row.Surface + "-" + row.Category);
                    // The button passes surface and category separately. SaveContentSafetyAsync
                    // rebuilds the draft key from them and checks flag against block before
                    // sending.
                    builder.AddAttribute(276, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => SaveContentSafetyAsync(row.Surface, row.Category)));
                    builder.AddContent(277, L["Report_Settings_Save"]);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    private void RenderHoldSettings(RenderTreeBuilder builder)
    {
        builder.OpenElement(300, "section");
        builder.AddAttribute(301, "class", "os-page__section");
        builder.AddAttribute(302, "data-testid", "moderation-hold-settings");
        builder.OpenElement(303, "h2");
        builder.AddAttribute(304, "class", "os-page__section-heading");
        builder.AddContent(305, L["Report_Settings_Hold_Heading"]);
        builder.CloseElement();
        builder.OpenElement(306, "p");
        builder.AddAttribute(307, "class", "os-page__section-description");
        builder.AddContent(308, L["Report_Settings_Hold_Subtitle"]);
        builder.CloseElement();

        // A load failure takes priority. A null draft without a failure means the GET has not
        // finished yet, so the loading text is shown.
        if (_holdLoadFailed)
        {
            builder.OpenElement(309, "div");
            builder.AddAttribute(310, "class", "moderation-page__error-strip");
            builder.AddAttribute(311, "aria-live", "polite");
            builder.AddAttribute(312, "data-testid", "moderation-hold-settings-failed");
            builder.OpenElement(313, "p");
            builder.AddContent(314, L["Admin_LoadFailed_Body"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_holdDraft is null)
        {
            builder.AddMarkupContent(315, "<p class=\"moderation-page__loading\">Loading…</p>");
        }
        else
        {
            builder.OpenElement(316, "div");
            builder.AddAttribute(317, "class", "moderation-page__hold-form");

            builder.OpenElement(318, "label");
            builder.AddAttribute(319, "class", "moderation-page__hold-row");
            builder.OpenElement(320, "input");
            builder.AddAttribute(321, "type", "checkbox");
            builder.AddAttribute(322, "data-testid", "hold-comment-contact");
            // The checkbox reflects the draft record. OnCommentContactChanged replaces the draft
            // with a copy that has the new flag.
            builder.AddAttribute(323, "checked", _holdDraft.HoldCommentsWithContactDetails);
            builder.AddAttribute(324, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCommentContactChanged));
            builder.CloseElement();
            builder.OpenElement(325, "span");
            builder.AddContent(326, L["Report_Settings_Hold_CommentContact"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(327, "label");
            builder.AddAttribute(328, "class", "moderation-page__hold-row");
            builder.OpenElement(329, "span");
            builder.AddContent(330, L["Report_Settings_Hold_CommentNewAccountDays"]);
            builder.CloseElement();
            builder.OpenElement(331, "input");
            builder.AddAttribute(332, "class", "os-input moderation-page__hold-days");
            builder.AddAttribute(333, "type", "number");
            builder.AddAttribute(334, "min", "0");
            builder.AddAttribute(335, "max", "365");
            builder.AddAttribute(336, "data-testid", "hold-comment-days");
            // min and max here only guide the browser input. ParseDays stores any integer, and the
            // 0 to 365 range is enforced at save time.
            builder.AddAttribute(337, "value", _holdDraft.CommentHoldNewAccountDays);
            builder.AddAttribute(338, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCommentDaysChanged));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(339, "label");
            builder.AddAttribute(340, "class", "moderation-page__hold-row");
            builder.OpenElement(341, "input");
            builder.AddAttribute(342, "type", "checkbox");
            builder.AddAttribute(343, "data-testid", "hold-first-stories");
            builder.AddAttribute(344, "checked", _holdDraft.HoldFirstStoriesOfNewAuthors);
            builder.AddAttribute(345, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnFirstStoriesChanged));
            builder.CloseElement();
            builder.OpenElement(346, "span");
            builder.AddContent(347, L["Report_Settings_Hold_FirstStories"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(348, "label");
            builder.AddAttribute(349, "class", "moderation-page__hold-row");
            builder.OpenElement(350, "span");
            builder.AddContent(351, L["Report_Settings_Hold_NewAuthorDays"]);
            builder.CloseElement();
            builder.OpenElement(352, "input");
            builder.AddAttribute(353, "class", "os-input moderation-page__hold-days");
            builder.AddAttribute(354, "type", "number");
            builder.AddAttribute(355, "min", "0");
            builder.AddAttribute(356, "max", "365");
            builder.AddAttribute(357, "data-testid", "hold-author-days");
            builder.AddAttribute(358, "value", _holdDraft.NewAuthorAccountDays);
            builder.AddAttribute(359, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAuthorDaysChanged));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(360, "div");
            builder.OpenElement(361, "button");
            builder.AddAttribute(362, "class", "os-btn os-btn-primary");
            builder.AddAttribute(363, "data-testid", "hold-save");
            // The disabled state follows _holdSaving, which SaveHoldSettingsAsync sets before its
            // request, so double clicks while a save is pending are not possible through the
            // button.
            builder.AddAttribute(364, "disabled", _holdSaving);
            builder.AddAttribute(365, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveHoldSettingsAsync));
            builder.AddContent(366, L["Report_Settings_Save"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The loads run one after another. Each of the first two ends with StateHasChanged, so
    /// sections fill in progressively, and the hold section stays on its loading text until the
    /// third load completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await ReloadAsync();
        await ReloadContentSafetyAsync();
        await ReloadHoldSettingsAsync();
    }

    private async Task ReloadHoldSettingsAsync()
    {
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        // A null result is the only failure this loader handles, since it has no catch block. A
        // returned DTO is copied field by field into an update DTO, which becomes the editable
        // draft.
        var dto = await Api.GetModerationHoldSettingsAsync();
        _holdLoadFailed = dto is null;
        _holdDraft = dto is null
            ? null
            : new UpdateModerationHoldSettingsDto(
                dto.HoldCommentsWithContactDetails,
                dto.CommentHoldNewAccountDays,
                dto.HoldFirstStoriesOfNewAuthors,
                dto.NewAuthorAccountDays);
    }

    // Persists the CommentHold + NewAuthorHold settings draft. The 0..365 day range
    // is checked in-page so the operator gets an immediate validation error.
    private async Task SaveHoldSettingsAsync()
    {
        // A null draft means the settings never loaded, so there is nothing to save. ParseDays
        // does not clamp, so a typed 400 reaches this check and produces the out-of-range toast
        // without any request.
        var wasLoggedIn = AuthState.IsLoggedIn;
        if (_holdDraft is null) return;
        if (!IsValidDays(_holdDraft.CommentHoldNewAccountDays) || !IsValidDays(_holdDraft.NewAuthorAccountDays))
        {
            Toast.Show(new ToastNotification(
                $"hold-invalid-{DateTime.UtcNow.Ticks}",
                L["Report_ToastError_Title"],
                L["Report_Settings_Hold_OutOfRange"],
                null,
                "error"));
            return;
        }

        // The flag is set before the await, so the render Blazor performs at the handler's first
        // await shows the button disabled. The finally block clears it after success, a null
        // result or an exception.
        _holdSaving = true;
        try
        {
            var updated = await Api.UpdateModerationHoldSettingsAsync(_holdDraft);
            // On a null result the draft stays as typed, so the operator can press save again
            // without re-entering values.
            if (updated is null)
            {
                Toast.Show(new ToastNotification(
                    $"hold-fail-{DateTime.UtcNow.Ticks}",
                    L["Report_ToastError_Title"],
                    L["Report_ToastError_Body"],
                    null,
                    "error"));
                return;
            }

            // The draft is replaced with the values the server returned instead of being reloaded,
            // so the form now shows what the server stored.
            _holdDraft = new UpdateModerationHoldSettingsDto(
                updated.HoldCommentsWithContactDetails,
                updated.CommentHoldNewAccountDays,
                updated.HoldFirstStoriesOfNewAuthors,
                updated.NewAuthorAccountDays);

            Toast.Show(new ToastNotification(
                $"hold-ok-{DateTime.UtcNow.Ticks}",
                L["Report_Settings_Saved"],
                L["Report_Settings_Hold_Saved"],
                null,
                "system"));
        }
        finally
        {
            _holdSaving = false;
        }
    }

    /// <summary>
    /// Inclusive bounds: 0 and 365 pass, while -1 and 366 fail.
    /// </summary>
    private static bool IsValidDays(int days) => days >= 0 && days <= 365;

    private void OnCommentContactChanged(ChangeEventArgs e)
    {
        if (_holdDraft is null) return;
        // e.Value is true is false for any value other than the boolean true, so a missing or
        // non-bool value unchecks the option. The with expression produces a new draft record
        // instead of changing the old one.
        _holdDraft = _holdDraft with { HoldCommentsWithContactDetails = e.Value is true };
    }

    private void OnCommentDaysChanged(ChangeEventArgs e)
    {
        if (_holdDraft is null) return;
        // Example: typing "30" stores 30, typing "400" stores 400 and is rejected later at save,
        // and clearing the box keeps the previous number.
        _holdDraft = _holdDraft with { CommentHoldNewAccountDays = ParseDays(e.Value, _holdDraft.CommentHoldNewAccountDays) };
    }

    private void OnFirstStoriesChanged(ChangeEventArgs e)
    {
        if (_holdDraft is null) return;
        _holdDraft = _holdDraft with { HoldFirstStoriesOfNewAuthors = e.Value is true };
    }

    private void OnAuthorDaysChanged(ChangeEventArgs e)
    {
        if (_holdDraft is null) return;
        _holdDraft = _holdDraft with { NewAuthorAccountDays = ParseDays(e.Value, _holdDraft.NewAuthorAccountDays) };
    }

    /// <summary>
    /// Unlike ParseInt there is no clamping. Any value int.TryParse accepts is kept, and empty or
    /// non-numeric text returns the fallback, which callers pass as the current draft value.
    /// </summary>
    private static int ParseDays(object? raw, int fallback) =>
        int.TryParse(raw?.ToString(), out var parsed) ? parsed : fallback;

    private async Task ReloadAsync()
    {
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        // The signed-in flag and subject are read before the request and logged with the start
        // message, and the same values appear again in the failure logs and telemetry.
        Logger.LogInformation(
            "Settings OnInitializedAsync — loading data signedIn={SignedIn} sub={Sub}",
            wasLoggedInAtStart, AuthState.CurrentUser?.Sub);

        // Raised again on retry, so the table area returns to its loading text. The finally block
        // lowers it and forces a render whether the fetch succeeded or threw.
        _isLoading = true;
        try
        {
            // The drafts are cleared before refilling, so kinds the server no longer returns drop
            // out, and every unsaved edit is replaced by the server value.
            _rows = await Api.GetReportThresholdsAsync();
            _drafts.Clear();
            foreach (var row in _rows) _drafts[row.TargetKind] = row.Threshold;
            _loadFailed = false;
        }
        catch (Exception ex)
        {
            // Both kinds of failure set _loadFailed and show the toast. An authorization denial is
            // logged at Debug level without telemetry, while any other exception is logged as an
            // error and sent to telemetry.
            _loadFailed = true;
            if (ApiAuthorizationDenial.IsDenial(ex))
            {
                Logger.LogDebug(ex,
                    "Settings OnInitializedAsync — load failed signedIn={SignedIn} sub={Sub}",
                    wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
            }
            else
            {
                Logger.LogError(ex,
                    "Settings OnInitializedAsync — load failed signedIn={SignedIn} sub={Sub}",
                    wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
                await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object>
                {
                    ["page"] = "/moderation/settings",
                    ["signedInAtStart"] = wasLoggedInAtStart,
                    ["subAtStart"] = AuthState.CurrentUser?.Sub ?? "(none)",
                });
            }
            Toast.Show(new ToastNotification(
                $"settings-load-failed-{DateTime.UtcNow.Ticks}",
                L["Admin_LoadFailed_Title"],
                L["Admin_LoadFailed_Body"],
                null,
                "error"));
        }
        finally
        {
            _isLoading = false;
            StateHasChanged();
        }
    }

    private async Task SaveAsync(string kind)
    {
        var wasLoggedIn = AuthState.IsLoggedIn;
        // The fallback of 5 applies only when the kind has no draft entry. Rows rendered from
        // _rows always have one.
        var value = _drafts.TryGetValue(kind, out var d) ? d : 5;
        var ok = await Api.UpdateReportThresholdAsync(kind, value);
        // The update reports only success or failure. On failure the drafts and the table are left
        // untouched.
        if (!ok)
        {
            Toast.Show(new ToastNotification(
                $"mod-thr-fail-{DateTime.UtcNow.Ticks}",
                L["Report_ToastError_Title"],
                L["Report_ToastError_Body"],
                null,
                "error"));
            return;
        }
        // The success body pairs the kind label with the value sent, for example the story label
        // followed by "→ 12".
        Toast.Show(new ToastNotification(
            $"mod-thr-ok-{DateTime.UtcNow.Ticks}",
            L["Report_Settings_Saved"],
            $"{KindLabel(kind)} → {value}",
            null,
            "system"));
        // The reload refreshes UpdatedAt and the updater id. It also resets every draft, including
        // unsaved edits in other rows, to server values.
        await ReloadAsync();
    }

    private static int ParseInt(object? raw, int fallback)
    {
        // Null input keeps the fallback. Parsed values are clamped to the input's 1 to 1000 range,
        // so "0" becomes 1 and "2500" becomes 1000.
        if (raw is null) return fallback;
        return int.TryParse(raw.ToString(), out var n)
            ? Math.Clamp(n, 1, 1000)
            : fallback;
    }

    /// <summary>
    /// The match is exact and case-sensitive. Unknown kinds are shown as their raw key.
    /// </summary>
    private string KindLabel(string kind) => kind switch
    {
        "author" => L["Report_Kind_Author"],
        "story" => L["Report_Kind_Story"],
        "cover" => L["Report_Kind_Cover"],
        "chapter" => L["Report_Kind_Chapter"],
        "comment" => L["Report_Kind_Comment"],
        "writingprompt" => L["Report_Kind_WritingPrompt"],
        _ => kind,
    };

    // ---- Per-surface Content Safety threshold methods ----

    private async Task ReloadContentSafetyAsync()
    {
        // This follows the shape of ReloadAsync, but no toast is shown on failure. The error text
        // appears only inside the Content Safety section.
        _csLoading = true;
        try
        {
            var wasLoggedIn = AuthState.IsLoggedIn;
            _ = wasLoggedIn;
            _csRows = await Api.GetContentSafetyThresholdsAsync();
            // Both maps are cleared together so their key sets stay identical after the loop
            // below.
            _csBlockDrafts.Clear();
            _csFlagDrafts.Clear();
            foreach (var row in _csRows)
            {
                var key = row.Surface + "/" + row.Category;
                _csBlockDrafts[key] = row.BlockSeverity;
                _csFlagDrafts[key] = row.FlagSeverity;
            }
            _csLoadFailed = false;
        }
        catch (Exception ex)
        {
            _csLoadFailed = true;
            // Authorization denials are logged at Debug level only. Other exceptions are logged as
            // errors and sent to telemetry tagged with the content-safety section.
            if (ApiAuthorizationDenial.IsDenial(ex)) Logger.LogDebug(ex, "Settings — Content Safety threshold load failed");
            else
            {
                Logger.LogError(ex, "Settings — Content Safety threshold load failed");
                await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object>
                {
                    ["page"] = "/moderation/settings",
                    ["section"] = "content-safety",
                });
            }
        }
        finally
        {
            _csLoading = false;
            StateHasChanged();
        }
    }

    private async Task SaveContentSafetyAsync(string surface, string category)
    {
        var key = surface + "/" + category;
        // The fallbacks of 6 for block and 2 for flag are used only if the key is missing, which
        // cannot happen for a rendered row because both maps are filled per row.
        var block = _csBlockDrafts.TryGetValue(key, out var b) ? b : (byte)6;
        var flag = _csFlagDrafts.TryGetValue(key, out var f) ? f : (byte)2;

        // The flag severity may not exceed the block severity unless blocking is
        // disabled (8); checked before the network call for immediate feedback.
        if (block != 8 && flag > block)
        {
            // Example: block 4 with flag 5 is rejected here. Block 4 with flag 4 passes, and block
            // 8 with flag 7 passes because 8 skips the comparison.
            Toast.Show(new ToastNotification(
                $"cs-thr-invalid-{DateTime.UtcNow.Ticks}",
                L["Report_ToastError_Title"],
                L["Report_Settings_ContentSafety_FlagAboveBlock"],
                null,
                "error"));
            return;
        }

        var wasLoggedIn = AuthState.IsLoggedIn;
        _ = wasLoggedIn;
        // Block and flag are sent as bytes already clamped by the parse helpers, so block is at
        // most 8 and flag at most 7.
        var ok = await Api.UpdateContentSafetyThresholdAsync(surface, category, block, flag);
        if (!ok)
        {
            Toast.Show(new ToastNotification(
                $"cs-thr-fail-{DateTime.UtcNow.Ticks}",
                L["Report_ToastError_Title"],
                L["Report_ToastError_Body"],
                null,
                "error"));
            return;
        }
        // The success body shows the raw surface key with the localized category, for example
        // "Comment/" plus the Hate label, then "→ block=4, flag=2".
        Toast.Show(new ToastNotification(
            $"cs-thr-ok-{DateTime.UtcNow.Ticks}",
            L["Report_Settings_Saved"],
            $"{surface}/{CategoryLabel(category)} → block={block}, flag={flag}",
            null,
            "system"));
        // The reload resets every block and flag draft on the page to server values, not just this
        // row's.
        await ReloadContentSafetyAsync();
    }

    /// <summary>Flag-severity bind-back, clamped to 0..7.</summary>
    private static byte ParseSeverity(object? raw, byte fallback)
    {
        // byte.TryParse rejects negatives and values above 255, so "-1" or "300" returns the
        // fallback, which is the row's saved value, instead of a clamped one. "9" parses and
        // clamps to 7.
        if (raw is null) return fallback;
        return byte.TryParse(raw.ToString(), out var n)
            ? (byte)Math.Clamp((int)n, 0, 7)
            : fallback;
    }

    /// <summary>Block-severity bind-back, clamped to 0..8 (8 disables blocking).</summary>
    private static byte ParseBlockSeverity(object? raw, byte fallback)
    {
        // The same parsing as ParseSeverity with an upper bound of 8: "9" becomes 8, "-1" returns
        // the fallback, and "0" stays 0.
        if (raw is null) return fallback;
        return byte.TryParse(raw.ToString(), out var n)
            ? (byte)Math.Clamp((int)n, 0, 8)
            : fallback;
    }

    /// <summary>
    /// Category keys are matched exactly and case-sensitively. An unknown category is shown as its
    /// raw key.
    /// </summary>
    private string CategoryLabel(string category) => category switch
    {
        "Hate" => L["Report_Settings_ContentSafety_Cat_Hate"],
        "SelfHarm" => L["Report_Settings_ContentSafety_Cat_SelfHarm"],
        "Sexual" => L["Report_Settings_ContentSafety_Cat_Sexual"],
        "Violence" => L["Report_Settings_ContentSafety_Cat_Violence"],
        _ => category,
    };

    /// <summary>
    /// Unknown surfaces fall back to the raw key, which also appears in the section's data-testid
    /// values.
    /// </summary>
    private string SurfaceLabel(string surface) => surface switch
    {
        "Comment" => L["Report_Settings_ContentSafety_Surface_Comment"],
        "Chapter" => L["Report_Settings_ContentSafety_Surface_Chapter"],
        "Cover" => L["Report_Settings_ContentSafety_Surface_Cover"],
        "ProfileCover" => L["Report_Settings_ContentSafety_Surface_ProfileCover"],
        "CoverText" => L["Report_Settings_ContentSafety_Surface_CoverText"],
        "WritingPrompt" => L["Report_Settings_ContentSafety_Surface_WritingPrompt"],
        _ => surface,
    };

    /// <summary>
    /// For an unknown surface an empty string is returned, so the description paragraph still
    /// renders but has no text.
    /// </summary>
    private string SurfaceDescription(string surface) => surface switch
    {
        "Comment" => L["Report_Settings_ContentSafety_SurfaceDesc_Comment"],
        "Chapter" => L["Report_Settings_ContentSafety_SurfaceDesc_Chapter"],
        "Cover" => L["Report_Settings_ContentSafety_SurfaceDesc_Cover"],
        "ProfileCover" => L["Report_Settings_ContentSafety_SurfaceDesc_ProfileCover"],
        "CoverText" => L["Report_Settings_ContentSafety_SurfaceDesc_CoverText"],
        "WritingPrompt" => L["Report_Settings_ContentSafety_SurfaceDesc_WritingPrompt"],
        _ => string.Empty,
    };
}
