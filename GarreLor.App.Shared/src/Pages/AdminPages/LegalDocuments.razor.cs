/*
 * Blazor admin page for editing legal documents: German and English drafts, AI translation,
 * saving, approving a new published version, and per-channel override text. The document list and
 * translation availability load once after the first render. Picking a row fetches the full
 * document into the mutable EditModel held in _editing, whose presence switches the view from list
 * to editor. Each server action sets _busy and its label flag, clears _banner, re-renders, calls
 * IGarreLorApiClient, then sets a banner and resets the flags in a finally block. Section override
 * rows keep the key pair they are stored under, so renames and deletes address the stored row
 * rather than the typed keys.
 */
namespace GarreLor.App.Shared.Pages.AdminPages;

using global::GarreLor.Shared.DTOs.Legal;
using global::GarreLor.Shared.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Markup;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Entities.Legal;

/// <summary>
/// Superuser legal-document editor.
///
/// <para>
/// German is authoritative. Save the German draft, translate to English with
/// the generic AI util, optionally hand-edit the English, then Approve &amp;
/// publish — which snapshots a new immutable version the public website serves
/// at /legal/{slug}. Save runs first on approve so the version being approved
/// is exactly what's on screen.
/// </para>
/// </summary>
[Route("/admin/legal-documents")]
public class LegalDocuments : ComponentBase
{
    /// <summary>
    /// Starts true so the first render shows the loading text. LoadAsync clears it only after both
    /// the document list and the translation check have returned.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// One flag shared by every server action. While it is set, the Save, Approve, Translate,
    /// override and section buttons render disabled, so the page offers no second action while one
    /// is in flight. The back button is not gated by it.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// _saving, _translating, _approving and _savingOverride only change button labels; _busy alone
    /// decides the disabled state. _savingOverride is shared, so during any override or section
    /// save every override save button in every group shows the saving label.
    /// </summary>
    private bool _saving;
    private bool _translating;
    private bool _approving;
    private bool _savingOverride;
    /// <summary>
    /// False until LoadAsync asks the server. While false, the Translate button stays disabled and
    /// the manual-edit hint is shown.
    /// </summary>
    private bool _translationAvailable;
    /// <summary>
    /// Status or error text, rendered only inside the editor. Each action clears it before its call
    /// so an old message never sits next to a new result.
    /// </summary>
    private string? _banner;
    /// <summary>
    /// Summaries fetched once in LoadAsync and never refreshed on this page, so badges in the list
    /// reflect the state at load time.
    /// </summary>
    private IReadOnlyList<AdminLegalDocumentSummaryDto> _docs = Array.Empty<AdminLegalDocumentSummaryDto>();
    /// <summary>
    /// Null means the document list is shown; non-null means the editor is shown for this model. It
    /// is replaced wholesale by EditModel.From after a draft save or an approve refresh.
    /// </summary>
    private EditModel? _editing;

    /// <summary>
    /// Only used to pick the target attribute of the public-page link via InAppLink.NewTabTarget.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private ILogger<LegalDocuments> Logger { get; set; } = default!;
    /// <summary>
    /// Localizer for the override panel, the save and delete banners and the error messages; the
    /// rest of the page's text is written inline in English.
    /// </summary>
    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<global::GarreLor.App.Shared.Resources.AdminLegalOverridesResource> L { get; set; } = default!;

    /// <summary>
    /// The <see cref="LegalContentPolicyGroup"/>s that get an override
    /// editor, in a stable, admin-facing order. Drives one override editor
    /// per channel, rather than assuming a specific pair of tracks.
    /// </summary>
    private static readonly LegalContentPolicyGroup[] OverrideGroups =
    {
        LegalContentPolicyGroup.Web,
        LegalContentPolicyGroup.GooglePlay,
        LegalContentPolicyGroup.AppleIos,
        LegalContentPolicyGroup.AppleMac,
        LegalContentPolicyGroup.Windows,
        LegalContentPolicyGroup.NoPurchase,
        LegalContentPolicyGroup.AmazonIap,
        LegalContentPolicyGroup.SamsungIap,
        LegalContentPolicyGroup.OpenAndroid
    };

    /// <summary>
    /// Sequence numbers are fixed literals per call site, as the renderer's diffing expects. The
    /// page title goes first. The AuthGate component then receives the policy name, a test id for
    /// its denied state and RenderPage as its child content, so all page markup is produced through
    /// that fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", new RenderFragment(title => title.AddContent(0, "Legal documents — GarreLor")));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(2);
        builder.AddComponentParameter(3, "Policy", "Legal.Manage");
        builder.AddComponentParameter(4, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(5, "ChildContent", new RenderFragment(RenderPage));
        builder.CloseComponent();
    }

    /// <summary>
    /// Chooses one of three bodies: loading text while _loading is true, the list when nothing is
    /// being edited, otherwise the editor. Loading takes precedence even if _editing were set.
    /// </summary>
    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "os-page legal-admin");
        builder.AddAttribute(2, "data-testid", "legal-documents-page");
        builder.AddMarkupContent(3,
            "<header class=\"os-page__header\"><div class=\"os-page__header-text\">" +
            "<h1 class=\"os-page__title\">Legal documents</h1>" +
            "<p class=\"os-page__subtitle\">Edit the German (authoritative) text, translate to English with AI, review, " +
            "then approve to publish a new dated version.</p></div></header>");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "os-page__content");
        if (_loading)
        {
            builder.AddMarkupContent(6, "<p data-testid=\"legal-loading\">Loading…</p>");
        }
        else if (_editing == null)
        {
            // Regions give the called method its own sequence-number range, so RenderDocumentList
            // and RenderEditor can start numbering at 0 without clashing with the numbers used
            // here.
            builder.OpenRegion(7);
            RenderDocumentList(builder);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenRegion(8);
            RenderEditor(builder);
            builder.CloseRegion();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderDocumentList(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "legal-admin__list");
        builder.AddAttribute(2, "data-testid", "legal-doc-list");
        // Every row reuses the same sequence numbers across iterations and no key attribute is
        // set, so rows are matched by position when the list is diffed.
        foreach (var doc in _docs)
        {
            builder.OpenElement(3, "li");
            builder.AddAttribute(4, "class", "legal-admin__item");
            builder.AddAttribute(5, "data-testid", "legal-doc-row");
            builder.AddAttribute(6, "data-slug", doc.Slug);

            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "class", "legal-admin__row-btn");
            builder.AddAttribute(9, "type", "button");
            // The foreach variable is scoped per iteration, so each button's lambda captures its
            // own row and opens that document's id.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartEditAsync(doc.Id)));

            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "legal-admin__row-title");
            builder.AddContent(13, doc.DraftTitleDe);
            builder.CloseElement();

            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "legal-admin__row-slug");
            builder.AddContent(16, "/legal/");
            builder.AddContent(17, doc.Slug);
            builder.CloseElement();

            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "legal-admin__row-meta");
            // PublishedVersionNumber is nullable. A value gives a badge such as "v3 · approved "
            // followed by the approval date, and null gives the never-published badge. A null date
            // renders as empty text after the label.
            if (doc.PublishedVersionNumber is int publishedVersion)
            {
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "legal-admin__badge legal-admin__badge--published");
                builder.AddContent(22, "v");
                builder.AddContent(23, publishedVersion);
                builder.AddContent(24, " · approved ");
                builder.AddContent(25, doc.PublishedApprovedAtUtc?.ToString("yyyy-MM-dd"));
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(26, "<span class=\"legal-admin__badge legal-admin__badge--draft\">Never published</span>");
            }
            // These two badges are independent of the published badge and of each other, so a row
            // can show up to three badges.
            if (doc.HasUnpublishedChanges)
            {
                builder.AddMarkupContent(27, "<span class=\"legal-admin__badge legal-admin__badge--changes\" data-testid=\"legal-unpublished-badge\">Unpublished changes</span>");
            }
            if (doc.DraftEnglishIsMachineTranslated)
            {
                builder.AddMarkupContent(28, "<span class=\"legal-admin__badge legal-admin__badge--mt\">English: machine-translated</span>");
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Lays out the editor in this order: a header with the back button and public link, the
    /// optional banner, the German and English columns, and the Save and Approve actions. After
    /// those come either the override panel or an ineligibility hint, and finally the approval
    /// history.
    /// </summary>
    private void RenderEditor(RenderTreeBuilder builder)
    {
        // RenderPage calls this only when _editing is non-null, which the null-forgiving operator
        // relies on. The local is the model as of this render; the change binders below read
        // _editing again when they fire.
        var editing = _editing!;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "legal-admin__editor");
        builder.AddAttribute(2, "data-testid", "legal-editor");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "legal-admin__editor-head");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "os-btn os-btn-ghost os-btn-sm");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
        builder.AddContent(9, "← Back to list");
        builder.CloseElement();
        builder.OpenElement(10, "code");
        builder.AddAttribute(11, "class", "legal-admin__editor-slug");
        builder.AddContent(12, "/legal/");
        builder.AddContent(13, editing.Slug);
        builder.CloseElement();
        builder.OpenElement(14, "a");
        builder.AddAttribute(15, "class", "os-btn os-btn-ghost os-btn-sm");
        builder.AddAttribute(16, "href", "/legal/" + editing.Slug);
        // The target value comes from the injected service provider. rel is set so a new tab gets
        // no opener reference.
        builder.AddAttribute(17, "target", InAppLink.NewTabTarget(Services));
        builder.AddAttribute(18, "rel", "noopener noreferrer");
        builder.AddContent(19, "View public ↗");
        builder.CloseElement();
        builder.CloseElement();

        // Null and empty both hide the banner. role status lets assistive technology announce the
        // text when it appears.
        if (!string.IsNullOrEmpty(_banner))
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "legal-admin__banner");
            builder.AddAttribute(22, "data-testid", "legal-banner");
            builder.AddAttribute(23, "role", "status");
            builder.AddContent(24, _banner);
            builder.CloseElement();
        }

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "legal-admin__cols");

        // German column
        builder.OpenElement(27, "section");
        builder.AddAttribute(28, "class", "legal-admin__col");
        builder.AddMarkupContent(29, "<h2 class=\"legal-admin__col-title\">German <span class=\"legal-admin__authoritative\">authoritative</span></h2>");
        builder.AddMarkupContent(30, "<label class=\"os-label\" for=\"legal-de-title\">Title (DE)</label>");
        builder.OpenElement(31, "input");
        builder.AddAttribute(32, "id", "legal-de-title");
        builder.AddAttribute(33, "class", "os-input");
        builder.AddAttribute(34, "data-testid", "legal-edit-de-title");
        builder.AddAttribute(35, "value", BindConverter.FormatValue(editing.DraftTitleDe));
        // A change event writes into the current _editing field rather than the captured local, so
        // an edit lands in whichever model is live when the event fires. SetUpdatesAttributeName
        // tells the renderer that this event changes the value attribute, keeping its tracked
        // value in step with the browser.
        builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder(this, value => _editing!.DraftTitleDe = value!, editing.DraftTitleDe));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(37, "<label class=\"os-label\" for=\"legal-de-body\">Body — Markdown (DE)</label>");
        builder.OpenElement(38, "textarea");
        builder.AddAttribute(39, "id", "legal-de-body");
        builder.AddAttribute(40, "class", "os-input legal-admin__textarea");
        builder.AddAttribute(41, "rows", "20");
        builder.AddAttribute(42, "data-testid", "legal-edit-de-body");
        builder.AddAttribute(43, "value", BindConverter.FormatValue(editing.DraftBodyMarkdownDe));
        builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, value => _editing!.DraftBodyMarkdownDe = value!, editing.DraftBodyMarkdownDe));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // English column
        builder.OpenElement(45, "section");
        builder.AddAttribute(46, "class", "legal-admin__col");
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "legal-admin__col-head");
        builder.AddMarkupContent(49, "<h2 class=\"legal-admin__col-title\">English</h2>");
        builder.OpenElement(50, "button");
        builder.AddAttribute(51, "class", "os-btn os-btn-outline os-btn-sm");
        builder.AddAttribute(52, "type", "button");
        builder.AddAttribute(53, "data-testid", "legal-translate-btn");
        // Translation needs three things at once: no action in flight, a server that reported
        // translation as available, and a non-blank German body. The German title may be blank.
        builder.AddAttribute(54, "disabled", _busy || !_translationAvailable || string.IsNullOrWhiteSpace(editing.DraftBodyMarkdownDe));
        builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TranslateAsync));
        builder.AddContent(56, _translating ? "Translating…" : "Translate from German (AI)");
        builder.CloseElement();
        builder.CloseElement();
        // Only the button is disabled when translation is unavailable; the English fields stay
        // editable.
        if (!_translationAvailable)
        {
            builder.AddMarkupContent(57, "<p class=\"legal-admin__hint\">AI translation is unavailable (Azure OpenAI not configured) — edit the English manually.</p>");
        }
        if (editing.DraftEnglishIsMachineTranslated)
        {
            builder.AddMarkupContent(58, "<p class=\"legal-admin__mt-note\" data-testid=\"legal-machine-translated-badge\">⚠ Machine-translated — review before approving.</p>");
        }
        builder.AddMarkupContent(59, "<label class=\"os-label\" for=\"legal-en-title\">Title (EN)</label>");
        builder.OpenElement(60, "input");
        builder.AddAttribute(61, "id", "legal-en-title");
        builder.AddAttribute(62, "class", "os-input");
        builder.AddAttribute(63, "data-testid", "legal-edit-en-title");
        builder.AddAttribute(64, "value", BindConverter.FormatValue(editing.DraftTitleEn));
        // Editing either English field also drops the machine-translated flag via
        // MarkEnglishHandEdited. The German binders above do not touch it.
        builder.AddAttribute(65, "onchange", EventCallback.Factory.CreateBinder(this, value =>
        {
            _editing!.DraftTitleEn = value!;
            MarkEnglishHandEdited();
        }, editing.DraftTitleEn));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(66, "<label class=\"os-label\" for=\"legal-en-body\">Body — Markdown (EN)</label>");
        builder.OpenElement(67, "textarea");
        builder.AddAttribute(68, "id", "legal-en-body");
        builder.AddAttribute(69, "class", "os-input legal-admin__textarea");
        builder.AddAttribute(70, "rows", "20");
        builder.AddAttribute(71, "data-testid", "legal-edit-en-body");
        builder.AddAttribute(72, "value", BindConverter.FormatValue(editing.DraftBodyMarkdownEn));
        builder.AddAttribute(73, "onchange", EventCallback.Factory.CreateBinder(this, value =>
        {
            _editing!.DraftBodyMarkdownEn = value!;
            MarkEnglishHandEdited();
        }, editing.DraftBodyMarkdownEn));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "legal-admin__actions");
        builder.OpenElement(76, "button");
        builder.AddAttribute(77, "class", "os-btn os-btn-outline");
        builder.AddAttribute(78, "type", "button");
        builder.AddAttribute(79, "data-testid", "legal-save-btn");
        builder.AddAttribute(80, "disabled", _busy);
        builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveDraftAsync));
        builder.AddContent(82, _saving ? "Saving…" : "Save draft");
        builder.CloseElement();
        builder.OpenElement(83, "button");
        builder.AddAttribute(84, "class", "os-btn os-btn-primary");
        builder.AddAttribute(85, "type", "button");
        builder.AddAttribute(86, "data-testid", "legal-approve-btn");
        // Approve requires no action in flight and all four draft fields non-blank. CanApprove
        // checks the edited, possibly unsaved values.
        builder.AddAttribute(87, "disabled", _busy || !CanApprove);
        builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApproveAsync));
        builder.AddContent(89, _approving ? "Approving…" : "Approve & publish");
        builder.CloseElement();
        builder.CloseElement();

        // ChannelOverridesAllowed comes from the loaded document. When false, none of the
        // per-group override editors are rendered and a localized hint replaces them.
        if (editing.ChannelOverridesAllowed)
        {
            builder.OpenRegion(90);
            RenderOverrides(builder);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenElement(91, "p");
            builder.AddAttribute(92, "class", "legal-admin__hint");
            builder.AddAttribute(93, "data-testid", "legal-overrides-not-eligible");
            builder.AddContent(94, L["LegalOverrides_NotEligible"].Value);
            builder.CloseElement();
        }

        // An empty list omits the whole history section. The list only changes when _editing is
        // rebuilt from a server copy.
        if (editing.Versions.Count > 0)
        {
            builder.OpenElement(95, "section");
            builder.AddAttribute(96, "class", "legal-admin__history");
            builder.AddMarkupContent(97, "<h3 class=\"legal-admin__history-title\">Approval history</h3>");
            builder.OpenElement(98, "ul");
            builder.AddAttribute(99, "class", "legal-admin__history-list");
            builder.AddAttribute(100, "data-testid", "legal-version-history");
            foreach (var version in editing.Versions)
            {
                builder.OpenElement(101, "li");
                builder.AddAttribute(102, "class", "legal-admin__history-item");
                builder.AddAttribute(103, "data-testid", "legal-version-row");
                builder.OpenElement(104, "strong");
                builder.AddContent(105, "v");
                builder.AddContent(106, version.VersionNumber);
                builder.CloseElement();
                builder.AddContent(107, " approved ");
                builder.AddContent(108, version.ApprovedAtUtc.ToString("yyyy-MM-dd HH:mm"));
                builder.AddContent(109, " UTC by ");
                builder.AddContent(110, version.ApprovedByName);
                if (version.EnglishWasMachineTranslated)
                {
                    builder.AddMarkupContent(111, "<span class=\"legal-admin__badge legal-admin__badge--mt\">EN was machine-translated</span>");
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders a heading and an intro, then one editor block per entry of OverrideGroups in that
    /// array's order.
    /// </summary>
    private void RenderOverrides(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "legal-admin__overrides");
        builder.AddAttribute(2, "data-testid", "legal-overrides-panel");
        builder.OpenElement(3, "h3");
        builder.AddAttribute(4, "class", "legal-admin__history-title");
        builder.AddContent(5, L["LegalOverrides_Panel_Title"].Value);
        builder.CloseElement();
        builder.OpenElement(6, "p");
        builder.AddAttribute(7, "class", "legal-admin__hint");
        builder.AddContent(8, L["LegalOverrides_Panel_Intro"].Value);
        builder.CloseElement();
        // Each group is wrapped in a region so RenderOverrideGroup can number from 0 on every
        // iteration.
        foreach (var group in OverrideGroups)
        {
            builder.OpenRegion(9);
            RenderOverrideGroup(builder, group);
            builder.CloseRegion();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Builds one group's block: a title with active and section-count badges, an optional conflict
    /// note, and the whole-body editor or a section-scoped-only hint. Below those come the section
    /// rows and an add button.
    /// </summary>
    private void RenderOverrideGroup(RenderTreeBuilder builder, LegalContentPolicyGroup group)
    {
        // EditModel.From builds an entry for every group in OverrideGroups, so this indexer lookup
        // finds the row for any group passed from RenderOverrides.
        var row = _editing!.Overrides[group];

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "legal-admin__override-row");
        builder.AddAttribute(2, "data-testid", "legal-override-row");
        builder.AddAttribute(3, "data-group", group.ToString());

        builder.OpenElement(4, "h4");
        builder.AddAttribute(5, "class", "legal-admin__override-group");
        builder.AddContent(6, GroupLabel(group));
        // HasSavedOverride is set only from the server copy or after a successful whole-body save,
        // so typed but unsaved text does not show this badge.
        if (row.HasSavedOverride)
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "legal-admin__badge legal-admin__badge--changes");
            builder.AddAttribute(9, "data-testid", "legal-override-active-badge");
            builder.AddContent(10, L["LegalOverrides_Active_Badge"].Value);
            builder.CloseElement();
        }
        // SavedSectionCount counts only rows marked IsSaved, so freshly added rows do not raise
        // it. Example: two loaded rows plus one added row show "2 × " followed by the sections
        // title.
        if (row.SavedSectionCount > 0)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "legal-admin__badge legal-admin__badge--changes");
            builder.AddAttribute(13, "data-testid", "legal-section-override-count-badge");
            builder.AddContent(14, row.SavedSectionCount);
            builder.AddContent(15, " × ");
            builder.AddContent(16, L["LegalOverrides_Sections_Title"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Both conditions must hold; either one alone renders no note. Only saved state counts
        // here, not typed text.
        if (row.HasSavedOverride && row.SavedSectionCount > 0)
        {
            builder.OpenElement(17, "p");
            builder.AddAttribute(18, "class", "legal-admin__mt-note");
            builder.AddAttribute(19, "data-testid", $"legal-override-conflict-{group}");
            builder.AddAttribute(20, "role", "status");
            builder.AddContent(21, L["LegalOverrides_WholeBodySuppressesSections"].Value);
            builder.CloseElement();
        }

        // WholeBodyOverrideBlocked depends only on the slug. For one document, either every group
        // shows the whole-body editor or every group shows this hint; sections stay editable
        // either way.
        if (WholeBodyOverrideBlocked)
        {
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "legal-admin__hint");
            builder.AddAttribute(24, "data-testid", $"legal-override-section-scoped-only-{group}");
            builder.AddAttribute(25, "role", "status");
            builder.AddContent(26, L["LegalOverrides_SectionScopedOnly"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(27, "h5");
            builder.AddAttribute(28, "class", "legal-admin__override-subtitle");
            builder.AddContent(29, L["LegalOverrides_WholeBody_Title"].Value);
            builder.CloseElement();
            builder.OpenElement(30, "p");
            builder.AddAttribute(31, "class", "legal-admin__hint");
            builder.AddContent(32, L["LegalOverrides_WholeBody_Hint"].Value);
            builder.CloseElement();

            builder.OpenElement(33, "label");
            builder.AddAttribute(34, "class", "os-label");
            builder.AddContent(35, L["LegalOverrides_BodyDe_Label"].Value);
            builder.CloseElement();
            builder.OpenElement(36, "textarea");
            builder.AddAttribute(37, "class", "os-input legal-admin__textarea");
            builder.AddAttribute(38, "rows", "8");
            builder.AddAttribute(39, "data-testid", "legal-override-de-" + group);
            builder.AddAttribute(40, "value", BindConverter.FormatValue(row.BodyMarkdownDe));
            // These binders write into the captured row object, which is the instance stored in
            // _editing.Overrides. Typed text therefore survives re-renders until _editing is
            // rebuilt.
            builder.AddAttribute(41, "onchange", EventCallback.Factory.CreateBinder(this, value => row.BodyMarkdownDe = value!, row.BodyMarkdownDe));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(42, "label");
            builder.AddAttribute(43, "class", "os-label");
            builder.AddContent(44, L["LegalOverrides_BodyEn_Label"].Value);
            builder.CloseElement();
            builder.OpenElement(45, "textarea");
            builder.AddAttribute(46, "class", "os-input legal-admin__textarea");
            builder.AddAttribute(47, "rows", "8");
            builder.AddAttribute(48, "data-testid", "legal-override-en-" + group);
            builder.AddAttribute(49, "value", BindConverter.FormatValue(row.BodyMarkdownEn));
            builder.AddAttribute(50, "onchange", EventCallback.Factory.CreateBinder(this, value => row.BodyMarkdownEn = value!, row.BodyMarkdownEn));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "legal-admin__override-actions");
            builder.OpenElement(53, "button");
            builder.AddAttribute(54, "class", "os-btn os-btn-outline os-btn-sm");
            builder.AddAttribute(55, "type", "button");
            builder.AddAttribute(56, "data-testid", "legal-override-save-" + group);
            builder.AddAttribute(57, "disabled", _busy);
            // The group value is captured per call of this method, so each save button posts to
            // its own channel.
            builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveOverrideAsync(group)));
            builder.AddContent(59, _savingOverride ? L["LegalOverrides_Saving_Button"].Value : L["LegalOverrides_Save_Button"].Value);
            builder.CloseElement();
            builder.OpenElement(60, "button");
            builder.AddAttribute(61, "class", "os-btn os-btn-ghost os-btn-sm");
            builder.AddAttribute(62, "type", "button");
            builder.AddAttribute(63, "data-testid", "legal-override-delete-" + group);
            // Delete stays disabled until the group has a saved whole-body override, because
            // nothing is stored to remove before then.
            builder.AddAttribute(64, "disabled", _busy || !row.HasSavedOverride);
            builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteOverrideAsync(group)));
            builder.AddContent(66, L["LegalOverrides_Delete_Button"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(67, "h5");
        builder.AddAttribute(68, "class", "legal-admin__override-subtitle");
        builder.AddContent(69, L["LegalOverrides_Sections_Title"].Value);
        builder.CloseElement();
        builder.OpenElement(70, "p");
        builder.AddAttribute(71, "class", "legal-admin__hint");
        builder.AddContent(72, L["LegalOverrides_Sections_Hint"].Value);
        builder.CloseElement();

        // The hint shows when either language's draft body yields no headings. Rows below still
        // render; their selects then offer only the placeholder plus any selected key.
        if (DraftHeadingsDe.Count == 0 || DraftHeadingsEn.Count == 0)
        {
            builder.OpenElement(73, "p");
            builder.AddAttribute(74, "class", "legal-admin__hint");
            builder.AddAttribute(75, "data-testid", $"legal-section-no-headings-{group}");
            builder.AddContent(76, L["LegalOverrides_NoHeadings"].Value);
            builder.CloseElement();
        }

        // The index is used only for test ids and data-index; the handlers receive the row object
        // itself.
        for (var index = 0; index < row.Sections.Count; index++)
        {
            builder.OpenRegion(77);
            RenderSectionOverride(builder, group, row.Sections[index], index);
            builder.CloseRegion();
        }

        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "class", "legal-admin__override-actions");
        builder.OpenElement(80, "button");
        builder.AddAttribute(81, "class", "os-btn os-btn-ghost os-btn-sm");
        builder.AddAttribute(82, "type", "button");
        builder.AddAttribute(83, "data-testid", $"legal-section-add-{group}");
        builder.AddAttribute(84, "disabled", _busy);
        // Adding a row is local only; nothing reaches the server until that row's save button is
        // pressed.
        builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddSectionOverride(group)));
        builder.AddContent(86, L["LegalOverrides_AddSection_Button"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders one section row as two columns, each with a heading select and a body textarea,
    /// followed by the row's save and delete buttons.
    /// </summary>
    private void RenderSectionOverride(
        RenderTreeBuilder builder, LegalContentPolicyGroup group, SectionOverrideEditModel section, int index)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "legal-admin__section-override");
        builder.AddAttribute(2, "data-testid", "legal-section-override-row");
        builder.AddAttribute(3, "data-group", group.ToString());
        // The index reflects the row's current position, so it shifts when an earlier row is
        // removed.
        builder.AddAttribute(4, "data-index", index.ToString());

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "legal-admin__cols");

        // German side
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "legal-admin__col");
        builder.OpenElement(9, "label");
        builder.AddAttribute(10, "class", "os-label");
        builder.AddContent(11, L["LegalOverrides_SectionKeyDe_Label"].Value);
        builder.CloseElement();
        builder.OpenElement(12, "select");
        builder.AddAttribute(13, "class", "os-input");
        builder.AddAttribute(14, "data-testid", $"legal-section-key-de-{group}-{index}");
        builder.AddAttribute(15, "value", BindConverter.FormatValue(section.SectionKeyDe));
        builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, value => section.SectionKeyDe = value!, section.SectionKeyDe));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(17, "option");
        // Added without a value, which the browser reads as an empty value. Choosing this
        // placeholder therefore makes the binder store an empty string as the key.
        builder.AddAttribute(18, "value");
        builder.AddContent(19, L["LegalOverrides_SectionKey_Placeholder"].Value);
        builder.CloseElement();
        // HeadingOptions keeps the currently selected key in the list even when it no longer
        // appears among the draft's headings, so a saved key stays visible and selectable.
        foreach (var heading in HeadingOptions(DraftHeadingsDe, section.SectionKeyDe))
        {
            builder.OpenElement(20, "option");
            builder.AddAttribute(21, "value", heading);
            builder.AddContent(22, heading);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(23, "label");
        builder.AddAttribute(24, "class", "os-label");
        builder.AddContent(25, L["LegalOverrides_BodyDe_Label"].Value);
        builder.CloseElement();
        builder.OpenElement(26, "textarea");
        builder.AddAttribute(27, "class", "os-input legal-admin__textarea");
        builder.AddAttribute(28, "rows", "6");
        builder.AddAttribute(29, "data-testid", $"legal-section-body-de-{group}-{index}");
        builder.AddAttribute(30, "value", BindConverter.FormatValue(section.BodyMarkdownDe));
        builder.AddAttribute(31, "onchange", EventCallback.Factory.CreateBinder(this, value => section.BodyMarkdownDe = value!, section.BodyMarkdownDe));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // English side
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "legal-admin__col");
        builder.OpenElement(34, "label");
        builder.AddAttribute(35, "class", "os-label");
        builder.AddContent(36, L["LegalOverrides_SectionKeyEn_Label"].Value);
        builder.CloseElement();
        builder.OpenElement(37, "select");
        builder.AddAttribute(38, "class", "os-input");
        builder.AddAttribute(39, "data-testid", $"legal-section-key-en-{group}-{index}");
        builder.AddAttribute(40, "value", BindConverter.FormatValue(section.SectionKeyEn));
        builder.AddAttribute(41, "onchange", EventCallback.Factory.CreateBinder(this, value => section.SectionKeyEn = value!, section.SectionKeyEn));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(42, "option");
        builder.AddAttribute(43, "value");
        builder.AddContent(44, L["LegalOverrides_SectionKey_Placeholder"].Value);
        builder.CloseElement();
        foreach (var heading in HeadingOptions(DraftHeadingsEn, section.SectionKeyEn))
        {
            builder.OpenElement(45, "option");
            builder.AddAttribute(46, "value", heading);
            builder.AddContent(47, heading);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(48, "label");
        builder.AddAttribute(49, "class", "os-label");
        builder.AddContent(50, L["LegalOverrides_BodyEn_Label"].Value);
        builder.CloseElement();
        builder.OpenElement(51, "textarea");
        builder.AddAttribute(52, "class", "os-input legal-admin__textarea");
        builder.AddAttribute(53, "rows", "6");
        builder.AddAttribute(54, "data-testid", $"legal-section-body-en-{group}-{index}");
        builder.AddAttribute(55, "value", BindConverter.FormatValue(section.BodyMarkdownEn));
        builder.AddAttribute(56, "onchange", EventCallback.Factory.CreateBinder(this, value => section.BodyMarkdownEn = value!, section.BodyMarkdownEn));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "legal-admin__override-actions");
        builder.OpenElement(59, "button");
        builder.AddAttribute(60, "class", "os-btn os-btn-outline os-btn-sm");
        builder.AddAttribute(61, "type", "button");
        builder.AddAttribute(62, "data-testid", $"legal-section-save-{group}-{index}");
        builder.AddAttribute(63, "disabled", _busy);
        // Handlers capture the row object rather than its index, so removing another row before
        // this one fires still targets the right row.
        builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveSectionOverrideAsync(group, section)));
        builder.AddContent(65, _savingOverride ? L["LegalOverrides_Saving_Button"].Value : L["LegalOverrides_SectionSave_Button"].Value);
        builder.CloseElement();
        builder.OpenElement(66, "button");
        builder.AddAttribute(67, "class", "os-btn os-btn-ghost os-btn-sm");
        builder.AddAttribute(68, "type", "button");
        builder.AddAttribute(69, "data-testid", $"legal-section-delete-{group}-{index}");
        builder.AddAttribute(70, "disabled", _busy);
        // Unlike the whole-body delete, this button is enabled for unsaved rows too;
        // DeleteSectionOverrideAsync then just discards the row locally.
        builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteSectionOverrideAsync(group, section)));
        builder.AddContent(72, L["LegalOverrides_SectionDelete_Button"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Maps each known group to a localized label through the implicit LocalizedString-to-string
    /// conversion. Any other enum value falls back to its name.
    /// </summary>
    private string GroupLabel(LegalContentPolicyGroup group) => group switch
    {
        LegalContentPolicyGroup.Web => L["LegalOverrides_Group_Web"],
        LegalContentPolicyGroup.GooglePlay => L["LegalOverrides_Group_GooglePlay"],
        LegalContentPolicyGroup.AppleIos => L["LegalOverrides_Group_AppleIos"],
        LegalContentPolicyGroup.AppleMac => L["LegalOverrides_Group_AppleMac"],
        LegalContentPolicyGroup.Windows => L["LegalOverrides_Group_Windows"],
        LegalContentPolicyGroup.NoPurchase => L["LegalOverrides_Group_NoPurchase"],
        LegalContentPolicyGroup.AmazonIap => L["LegalOverrides_Group_AmazonIap"],
        LegalContentPolicyGroup.SamsungIap => L["LegalOverrides_Group_SamsungIap"],
        LegalContentPolicyGroup.OpenAndroid => L["LegalOverrides_Group_OpenAndroid"],
        _ => group.ToString()
    };

    /// <summary>
    /// Normalized section-key headings detected in the CURRENT draft German
    /// body — recomputed from the live draft on every render, not cached from
    /// the first render.
    /// </summary>
    private IReadOnlyList<string> DraftHeadingsDe =>
        _editing == null ? Array.Empty<string>() : GarreLor.Shared.Legal.LegalSectionKeyMatcher.ListHeadings(_editing.DraftBodyMarkdownDe);

    /// <summary>
    /// Works like DraftHeadingsDe for the English body. Each property access recomputes the list,
    /// so one render calls ListHeadings several times per group.
    /// </summary>
    private IReadOnlyList<string> DraftHeadingsEn =>
        _editing == null ? Array.Empty<string>() : GarreLor.Shared.Legal.LegalSectionKeyMatcher.ListHeadings(_editing.DraftBodyMarkdownEn);

    /// <summary>
    /// True when the editing document only accepts section-scoped overrides,
    /// so the whole-body override editor is replaced by a hint.
    /// </summary>
    private bool WholeBodyOverrideBlocked => _editing != null
        && GarreLor.Shared.Configuration.LegalDocumentOverrideEligibility.RequiresSectionScopedOverride(_editing.Slug);

    /// <summary>
    /// Returns the headings unchanged unless a non-blank selected key is absent from them; in that
    /// case it returns a new list with that key appended. Example: headings [A, B] with selected C
    /// give [A, B, C]; selected B or a blank selection gives [A, B].
    /// </summary>
    private static IReadOnlyList<string> HeadingOptions(IReadOnlyList<string> headings, string? selected)
    {
        // Contains uses default ordinal string equality, so a key that differs from a heading only
        // in case is appended as a separate option.
        if (!string.IsNullOrWhiteSpace(selected) && !headings.Contains(selected))
            return headings.Append(selected).ToList();
        return headings;
    }

    /// <summary>
    /// Checks the edited values in _editing, not the stored draft. Whitespace-only text counts as
    /// absent.
    /// </summary>
    private bool CanApprove => _editing != null
        && !string.IsNullOrWhiteSpace(_editing.DraftTitleDe)
        && !string.IsNullOrWhiteSpace(_editing.DraftBodyMarkdownDe)
        && !string.IsNullOrWhiteSpace(_editing.DraftTitleEn)
        && !string.IsNullOrWhiteSpace(_editing.DraftBodyMarkdownEn);

    /// <summary>
    /// Loads once, after the first render, so the initial frame shows the loading text; later
    /// renders skip the load.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;
        // The two requests run one after the other, and _loading stays true until both have
        // returned.
        _docs = await ApiClient.ListAdminLegalDocumentsAsync();
        // When no AI provider is available the Translate control is disabled
        // and a hint explains that the English has to be edited by hand.
        _ = AuthState.IsLoggedIn;
        _translationAvailable = await ApiClient.IsLegalTranslationAvailableAsync();
        _loading = false;
        // Called through InvokeAsync because this runs after awaits outside an event handler,
        // where no automatic re-render follows.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Fetches the full document for a list row and switches the view to the editor. On a null
    /// result _editing keeps its previous value, so the list stays shown.
    /// </summary>
    private async Task StartEditAsync(int id)
    {
        _banner = null;
        _ = AuthState.IsLoggedIn;
        var d = await ApiClient.GetAdminLegalDocumentAsync(id);
        if (d == null)
        {
            _banner = "Could not load the document.";
            Logger.LogWarning("Legal editor: GetAdminLegalDocumentAsync returned null for id {Id}.", id);
        }
        else
        {
            // EditModel.From copies the DTO's values into editable fields and builds override rows
            // for every group.
            _editing = EditModel.From(d);
        }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Discards the editor model and any unsaved text without a server call. The list still holds
    /// the summaries from the initial load.
    /// </summary>
    private void CancelEdit()
    {
        _editing = null;
        _banner = null;
    }

    /// <summary>
    /// A hand-edit of English content clears the machine-translation flag
    /// (the draft is now at least partially human-authored), so Approve
    /// doesn't keep claiming "machine-translated" forever.
    /// </summary>
    private void MarkEnglishHandEdited()
    {
        // Only flips the flag from true to false. Within this page, only a new translation or a
        // rebuild from the server can set it again.
        if (_editing != null && _editing.DraftEnglishIsMachineTranslated)
            _editing.DraftEnglishIsMachineTranslated = false;
    }

    /// <summary>
    /// Sends the German title and body as currently typed, not the saved draft. The returned
    /// English is copied into the editor without being saved, so the admin still has to save or
    /// approve.
    /// </summary>
    private async Task TranslateAsync()
    {
        if (_editing == null) return;
        _busy = true;
        _translating = true;
        _banner = null;
        // Re-renders before the await so the disabled buttons and the Translating label appear
        // while the request runs.
        await InvokeAsync(StateHasChanged);
        try
        {
            _ = AuthState.IsLoggedIn;
            var result = await ApiClient.TranslateLegalDocumentAsync(
                _editing.Id,
                new TranslateLegalRequest
                {
                    TitleDe = _editing.DraftTitleDe,
                    BodyMarkdownDe = _editing.DraftBodyMarkdownDe
                });

            if (result == null)
            {
                _banner = "Translation failed or is unavailable.";
                Logger.LogWarning("Legal editor: translation returned null for id {Id}.", _editing.Id);
                return;
            }
            // A successful translation overwrites any hand-edited English and marks it
            // machine-translated.
            _editing.DraftTitleEn = result.TitleEn;
            _editing.DraftBodyMarkdownEn = result.BodyMarkdownEn;
            _editing.DraftEnglishIsMachineTranslated = true;
            _banner = "Translated. Review the English, then Save draft and Approve.";
        }
        finally
        {
            // The finally block clears the flags on success, on the early null return and on an
            // exception alike.
            _busy = false;
            _translating = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Saves all four draft fields and the machine-translated flag in one request. On success, it
    /// rebuilds the editor from the document the server returns.
    /// </summary>
    private async Task SaveDraftAsync()
    {
        if (_editing == null) return;

        _busy = true;
        _saving = true;
        _banner = null;
        await InvokeAsync(StateHasChanged);
        try
        {
            _ = AuthState.IsLoggedIn;
            var result = await ApiClient.SaveLegalDocumentDraftAsync(
                _editing.Id,
                new UpsertLegalDocumentDraftRequest
                {
                    DraftTitleDe = _editing.DraftTitleDe,
                    DraftBodyMarkdownDe = _editing.DraftBodyMarkdownDe,
                    DraftTitleEn = _editing.DraftTitleEn,
                    DraftBodyMarkdownEn = _editing.DraftBodyMarkdownEn,
                    DraftEnglishIsMachineTranslated = _editing.DraftEnglishIsMachineTranslated
                });

            // A failed result leaves _editing untouched, so the typed text stays on screen for
            // another attempt.
            if (!result.IsSuccess)
            {
                _banner = DescribeError(result.Error!);
                Logger.LogWarning("Legal editor: SaveLegalDocumentDraftAsync failed for id {Id} with {Error}.", _editing.Id, result.Error!.Error);
                return;
            }

            // Rebuilding from the returned DTO replaces the whole model, including the override
            // and section rows, with the server's state. Unsaved override or section text and
            // unsaved added rows are therefore dropped.
            _editing = EditModel.From(result.Value!);
            _banner = L["LegalOverrides_DraftSaved"];
        }
        finally
        {
            _busy = false;
            _saving = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Runs save, approve and refresh in that order, stopping at the first failure; each step uses
    /// the editor's Id.
    /// </summary>
    private async Task ApproveAsync()
    {
        // Repeats the button's CanApprove condition, so an invocation while the button would be
        // disabled does nothing.
        if (_editing == null || !CanApprove) return;

        _busy = true;
        _approving = true;
        _banner = null;
        await InvokeAsync(StateHasChanged);
        try
        {
            // Save first so the version being approved is exactly what's on
            // screen right now — never a silently-stale saved draft.
            _ = AuthState.IsLoggedIn;
            var saveResult = await ApiClient.SaveLegalDocumentDraftAsync(
                _editing.Id,
                new UpsertLegalDocumentDraftRequest
                {
                    DraftTitleDe = _editing.DraftTitleDe,
                    DraftBodyMarkdownDe = _editing.DraftBodyMarkdownDe,
                    DraftTitleEn = _editing.DraftTitleEn,
                    DraftBodyMarkdownEn = _editing.DraftBodyMarkdownEn,
                    DraftEnglishIsMachineTranslated = _editing.DraftEnglishIsMachineTranslated
                });

            // Stops before the approve call; the banner shows the mapped save error.
            if (!saveResult.IsSuccess)
            {
                _banner = DescribeError(saveResult.Error!);
                Logger.LogWarning("Legal editor: approve aborted — pre-save failed for id {Id} with {Error}.", _editing.Id, saveResult.Error!.Error);
                return;
            }

            _ = AuthState.IsLoggedIn;
            // The approve call yields only a version or null, unlike the save result, so any
            // failure reaches the user as one fixed message.
            var version = await ApiClient.ApproveLegalDocumentAsync(_editing.Id);
            if (version == null)
            {
                _banner = "Approve failed — both German and English content are required.";
                Logger.LogWarning("Legal editor: ApproveLegalDocumentAsync returned null for id {Id}.", _editing.Id);
                return;
            }

            // The banner is built from the returned version. For example, version number 4 gives
            // "Published v4, approved " followed by the date in year-month-day form.
            _banner = $"Published v{version.VersionNumber}, approved {version.ApprovedAtUtc:yyyy-MM-dd}.";

            // Refresh from the catalog so the version history and published
            // badges reflect the new version without a manual reload.
            _ = AuthState.IsLoggedIn;
            var refreshed = await ApiClient.GetAdminLegalDocumentAsync(_editing.Id);
            // If the refresh returns null, the older model stays, so the history list lacks the
            // new version while the banner reports it. Unlike SaveDraftAsync, this method does not
            // use the pre-save result to rebuild the model.
            if (refreshed != null) _editing = EditModel.From(refreshed);
        }
        finally
        {
            _busy = false;
            _approving = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Upserts the group's whole-body override. The request carries only the two bodies and leaves
    /// the section key properties unset, which distinguishes it from a section save.
    /// </summary>
    private async Task SaveOverrideAsync(LegalContentPolicyGroup group)
    {
        if (_editing == null) return;
        var row = _editing.Overrides[group];

        _busy = true;
        _savingOverride = true;
        _banner = null;
        await InvokeAsync(StateHasChanged);
        try
        {
            _ = AuthState.IsLoggedIn;
            var result = await ApiClient.SaveLegalDocumentOverrideAsync(
                _editing.Id,
                group,
                new UpsertLegalDocumentSectionOverrideRequest
                {
                    BodyMarkdownDe = row.BodyMarkdownDe,
                    BodyMarkdownEn = row.BodyMarkdownEn
                });

            if (!result.IsSuccess)
            {
                _banner = DescribeError(result.Error!);
                Logger.LogWarning(
                    "Legal editor: SaveLegalDocumentOverrideAsync failed for id {Id} group {Group} with {Error}.",
                    _editing.Id, group, result.Error!.Error);
                return;
            }

            // Only the flag changes locally; the typed bodies are already what was sent, so no
            // reload follows.
            row.HasSavedOverride = true;
            _banner = L["LegalOverrides_Saved"];
        }
        finally
        {
            _busy = false;
            _savingOverride = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Removes the group's whole-body override. The null key pair matches how BuildOverrideModel
    /// treats a null SectionKey as the whole-body row.
    /// </summary>
    private async Task DeleteOverrideAsync(LegalContentPolicyGroup group)
    {
        if (_editing == null) return;
        var row = _editing.Overrides[group];

        _busy = true;
        _banner = null;
        await InvokeAsync(StateHasChanged);
        try
        {
            _ = AuthState.IsLoggedIn;
            var result = await ApiClient.DeleteLegalDocumentOverrideAsync(_editing.Id, group, null, null);

            // On success, the text boxes are cleared and HasSavedOverride is reset, which disables
            // Delete again. On failure, the text and the flag stay as they were.
            if (result.IsSuccess)
            {
                row.BodyMarkdownDe = "";
                row.BodyMarkdownEn = "";
                row.HasSavedOverride = false;
                _banner = L["LegalOverrides_Deleted"];
                return;
            }

            _banner = DescribeError(result.Error!);
            Logger.LogWarning(
                "Legal editor: DeleteLegalDocumentOverrideAsync failed for id {Id} group {Group} with {Error}.",
                _editing.Id, group, result.Error!.Error);
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Appends a blank, unsaved row for the group. No StateHasChanged call is needed because the
    /// event callback targets this component, which re-renders after the handler.
    /// </summary>
    private void AddSectionOverride(LegalContentPolicyGroup group)
    {
        _editing?.Overrides[group].Sections.Add(new SectionOverrideEditModel());
        _banner = null;
    }

    /// <summary>
    /// Upserts one section row. A renamed saved row is first deleted under its saved keys and then
    /// saved under the typed keys; IsSaved and the saved-key anchors are updated as each step
    /// succeeds.
    /// </summary>
    private async Task SaveSectionOverrideAsync(LegalContentPolicyGroup group, SectionOverrideEditModel section)
    {
        if (_editing == null) return;

        _busy = true;
        _savingOverride = true;
        _banner = null;
        await InvokeAsync(StateHasChanged);
        try
        {
            // Renaming a saved section's keys is really an upsert under two
            // different coordinates — delete the OLD filter first, then
            // upsert under the new one. Only ever the explicit saved pair,
            // never whatever's currently typed into the boxes.
            if (section.KeysChanged)
            {
                _ = AuthState.IsLoggedIn;
                // This delete uses the saved pair and runs before the upsert. Once it succeeds the
                // row counts as unsaved until the upsert below succeeds.
                var deleteResult = await ApiClient.DeleteLegalDocumentOverrideAsync(
                    _editing.Id, group, section.SavedSectionKeyDe, section.SavedSectionKeyEn);
                // If the delete fails, the row keeps IsSaved and its saved keys, and the upsert
                // below still runs under the typed keys.
                if (deleteResult.IsSuccess)
                {
                    section.IsSaved = false;
                    section.SavedSectionKeyDe = null;
                    section.SavedSectionKeyEn = null;
                }
            }

            // Both key pairs and both bodies are always sent, so an unsaved row and a renamed row
            // reach this call the same way.
            _ = AuthState.IsLoggedIn;
            var result = await ApiClient.SaveLegalDocumentOverrideAsync(
                _editing.Id,
                group,
                new UpsertLegalDocumentSectionOverrideRequest
                {
                    SectionKeyDe = section.SectionKeyDe,
                    SectionKeyEn = section.SectionKeyEn,
                    BodyMarkdownDe = section.BodyMarkdownDe,
                    BodyMarkdownEn = section.BodyMarkdownEn
                });

            // Example of a partial rename: the delete succeeded and this upsert failed, so the row
            // is now unsaved. Pressing Delete then only discards it locally, and pressing Save
            // again skips the delete because KeysChanged is false.
            if (!result.IsSuccess)
            {
                _banner = DescribeError(result.Error!);
                Logger.LogWarning(
                    "Legal editor: SaveLegalDocumentOverrideAsync (section) failed for id {Id} group {Group} with {Error}.",
                    _editing.Id, group, result.Error!.Error);
                return;
            }

            // Set only after a successful save. A failed save leaves IsSaved and the saved keys as
            // the delete above left them, so the next attempt targets only a pair still stored.
            section.IsSaved = true;
            // The "saved at" anchor for any later rename — re-anchor it on
            // every successful save, so a chain of renames each delete the
            // right (current) old filter rather than re-deleting an already-
            // removed one.
            section.SavedSectionKeyDe = section.SectionKeyDe;
            section.SavedSectionKeyEn = section.SectionKeyEn;
            _banner = L["LegalOverrides_SectionSaved"];
        }
        finally
        {
            _busy = false;
            _savingOverride = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Removes a section row. Unsaved rows are dropped locally; saved rows are deleted on the
    /// server first and dropped only when that succeeds.
    /// </summary>
    private async Task DeleteSectionOverrideAsync(
        LegalContentPolicyGroup group, SectionOverrideEditModel section)
    {
        if (_editing == null) return;
        var row = _editing.Overrides[group];

        // Never saved: nothing to delete server-side, just drop the draft row.
        if (!section.IsSaved)
        {
            // List.Remove matches by reference here because the class does not override equality,
            // so exactly this row object is removed.
            row.Sections.Remove(section);
            _banner = L["LegalOverrides_SectionDiscarded"];
            await InvokeAsync(StateHasChanged);
            return;
        }

        // Only the server path sets _busy; discarding an unsaved row needs no guard.
        _busy = true;
        _banner = null;
        await InvokeAsync(StateHasChanged);
        try
        {
            _ = AuthState.IsLoggedIn;
            // Delete using the SAVED coordinates, not whatever's currently
            // typed — otherwise a rename that hasn't been re-saved yet would
            // target a filter that doesn't exist server-side.
            var result = await ApiClient.DeleteLegalDocumentOverrideAsync(
                _editing.Id, group, section.SavedSectionKeyDe, section.SavedSectionKeyEn);

            // After removal, the remaining rows shift up, and their rendered indices and test ids
            // change with them.
            if (result.IsSuccess)
            {
                row.Sections.Remove(section);
                _banner = L["LegalOverrides_SectionDeleted"];
                return;
            }

            _banner = DescribeError(result.Error!);
            Logger.LogWarning(
                "Legal editor: DeleteLegalDocumentOverrideAsync (section) failed for id {Id} group {Group} with {Error}.",
                _editing.Id, group, result.Error!.Error);
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Maps the backend's snake_case error code (and, for the section-key
    /// checks, the failing key and language) to concrete, actionable
    /// guidance. The detected-headings list is appended only when it is
    /// present and non-empty.
    /// </summary>
    private string DescribeError(LegalAdminErrorDto error)
    {
        // Example: code section_key_not_found with key x and language de formats the localized
        // template with (x, DE); a null key becomes an empty string. Any code not listed is passed
        // as is into the unknown-error template.
        string message = error.Error switch
        {
            "german_required" => L["LegalOverrides_Error_GermanRequired"].Value,
            "both_languages_required" => L["LegalOverrides_Error_BothLanguages"].Value,
            "slug_excluded_from_overrides" => L["LegalOverrides_Error_SlugExcluded"].Value,
            "section_scope_required" => L["LegalOverrides_Error_SectionScopeRequired"].Value,
            "section_key_pair_required" => L["LegalOverrides_Error_SectionKeyPairRequired"].Value,
            "section_key_not_found" => L["LegalOverrides_Error_SectionKeyNotFound",
                error.SectionKey ?? "", LanguageLabel(error.Language)].Value,
            "section_key_ambiguous" => L["LegalOverrides_Error_SectionKeyAmbiguous",
                error.SectionKey ?? "", LanguageLabel(error.Language)].Value,
            // A transport/serialization failure, not a validation error —
            // distinct guidance so a network blip doesn't tell the user to
            // fix their body text.
            "request_failed" => L["LegalOverrides_Error_RequestFailed"].Value,
            _ => L["LegalOverrides_Error_Unknown", error.Error].Value
        };

        // The heading list is joined with a spaced middle dot, so [A, B] becomes "A · B", and is
        // appended after a space. A null or empty list adds nothing.
        if (error.AvailableHeadings is { Count: > 0 })
            message += " " + L["LegalOverrides_Error_AvailableHeadings", string.Join(" · ", error.AvailableHeadings)].Value;

        return message;
    }

    /// <summary>
    /// Upper-cases only the two known codes. Anything else is returned unchanged, and null becomes
    /// an empty string.
    /// </summary>
    private static string LanguageLabel(string? language) => language switch
    {
        "de" => "DE",
        "en" => "EN",
        _ => language ?? ""
    };

    // ------------------------------------------------------------------
    // View-model (mutable editor state, decoupled from the wire DTOs)
    // ------------------------------------------------------------------

    private sealed class EditModel
    {
        /// <summary>
        /// The server id sent with every draft, translate, approve and override call.
        /// </summary>
        public int Id;
        public string Slug = "";
        public string DraftTitleDe = "";
        public string DraftBodyMarkdownDe = "";
        public string DraftTitleEn = "";
        public string DraftBodyMarkdownEn = "";
        public bool DraftEnglishIsMachineTranslated;
        /// <summary>
        /// Held as the DTO returned it and only rendered; a new list arrives whenever the model is
        /// rebuilt.
        /// </summary>
        public IReadOnlyList<LegalDocumentVersionDto> Versions = Array.Empty<LegalDocumentVersionDto>();

        /// <summary>
        /// Per-channel override editor state — one entry per policy group in
        /// <see cref="OverrideGroups"/>. Only rendered when
        /// <see cref="ChannelOverridesAllowed"/> is true.
        /// </summary>
        public Dictionary<LegalContentPolicyGroup, OverrideEditModel> Overrides = new();
        /// <summary>
        /// Copied from the document DTO; decides between the override panel and the ineligibility
        /// hint.
        /// </summary>
        public bool ChannelOverridesAllowed;

        /// <summary>
        /// Builds a fresh model from a server document. StartEditAsync, SaveDraftAsync and the
        /// refresh in ApproveAsync all go through here, so every rebuild resets the override and
        /// section rows to the stored state.
        /// </summary>
        public static EditModel From(AdminLegalDocumentDto d) => new()
        {
            Id = d.Id,
            Slug = d.Slug,
            DraftTitleDe = d.DraftTitleDe,
            DraftBodyMarkdownDe = d.DraftBodyMarkdownDe,
            DraftTitleEn = d.DraftTitleEn,
            DraftBodyMarkdownEn = d.DraftBodyMarkdownEn,
            DraftEnglishIsMachineTranslated = d.DraftEnglishIsMachineTranslated,
            Versions = d.Versions,
            ChannelOverridesAllowed = d.ChannelOverridesAllowed,
            Overrides = OverrideGroups.ToDictionary(
                group => group,
                group => BuildOverrideModel(d, group))
        };

        /// <summary>
        /// Folds this group's whole-body override plus every section-scoped
        /// row (zero or more) into one editable model, pairing the German and
        /// English section rows by index.
        /// </summary>
        private static OverrideEditModel BuildOverrideModel(
            AdminLegalDocumentDto d, LegalContentPolicyGroup group)
        {
            // Collects every stored override for this group, whole-body and section rows alike;
            // other groups' rows are ignored.
            var saved = d.ChannelOverrides.Where(o => o.PolicyGroup == group).ToList();

            var row = new OverrideEditModel();

            // A missing whole-body row is expected here, not an error.
            var wholeDoc = saved.FirstOrDefault(o => o.SectionKey == null);
            // Without a whole-body row, the boxes stay empty and HasSavedOverride stays false,
            // which leaves Delete disabled.
            if (wholeDoc != null)
            {
                row.BodyMarkdownDe = wholeDoc.BodyMarkdownDe;
                row.BodyMarkdownEn = wholeDoc.BodyMarkdownEn;
                row.HasSavedOverride = true;
            }

            // A section row lands in a language list only when it has a key and a non-blank body
            // in that language, so a row with both bodies appears in both lists. That row's single
            // SectionKey becomes the key on each side it appears.
            var de = saved.Where(o => o.SectionKey != null && !string.IsNullOrWhiteSpace(o.BodyMarkdownDe)).ToList();
            var en = saved.Where(o => o.SectionKey != null && !string.IsNullOrWhiteSpace(o.BodyMarkdownEn)).ToList();
            // The lists are paired by position, so the loop runs for the length of the longer
            // list. Example: two German rows and three English rows give three models; the third
            // has an empty German key and body and a null saved German key.
            for (var i = 0; i < Math.Max(de.Count, en.Count); i++)
            {
                var sectionDe = i < de.Count ? de[i] : null;
                var sectionEn = i < en.Count ? en[i] : null;
                row.Sections.Add(new SectionOverrideEditModel
                {
                    SectionKeyDe = sectionDe?.SectionKey ?? "",
                    BodyMarkdownDe = sectionDe?.BodyMarkdownDe ?? "",
                    SectionKeyEn = sectionEn?.SectionKey ?? "",
                    BodyMarkdownEn = sectionEn?.BodyMarkdownEn ?? "",
                    IsSaved = true, // bootstrapped from the saved catalog rows themselves
                    SavedSectionKeyDe = sectionDe?.SectionKey,
                    SavedSectionKeyEn = sectionEn?.SectionKey
                });
            }
            return row;
        }
    }

    /// <summary>
    /// Per-channel (DE+EN) override edit state. <see cref="HasSavedOverride"/>
    /// gates the Delete button — there's nothing to delete server-side until
    /// at least one save has succeeded for this group.
    /// </summary>
    private sealed class OverrideEditModel
    {
        public bool HasSavedOverride;
        /// <summary>
        /// Recomputed on each access from the Sections list, so it follows adds, saves and removals
        /// without separate bookkeeping.
        /// </summary>
        public int SavedSectionCount => Sections.Count(s => s.IsSaved);
        public string BodyMarkdownDe = "";
        public string BodyMarkdownEn = "";

        /// <summary>
        /// Order follows load order and then the order rows were added; rendering and row indices
        /// follow it.
        /// </summary>
        public List<SectionOverrideEditModel> Sections = new();
    }

    /// <summary>
    /// One section-scoped override row — its own DE+EN key filter and body,
    /// independent of both the whole-body pair above it and every other
    /// section's pair in the list.
    /// </summary>
    private sealed class SectionOverrideEditModel
    {
        /// <summary>
        /// Typed keys start empty, which matches the empty value of the placeholder option in the
        /// selects.
        /// </summary>
        public string SectionKeyDe = "";
        public string BodyMarkdownDe = "";
        public string SectionKeyEn = "";
        public string BodyMarkdownEn = "";

        /// <summary>True once the row exists server-side — loaded from the catalog or saved successfully.</summary>
        public bool IsSaved;

        /// <summary>The key pair the row is currently stored under server-side, independent of what's currently typed into <see cref="SectionKeyDe"/>/<see cref="SectionKeyEn"/>. Anchors the OLD filter so a rename's delete always finds the coordinate it was actually saved under. Null until the first successful save.</summary>
        public string? SavedSectionKeyDe;

        /// <summary>See <see cref="SavedSectionKeyDe"/>.</summary>
        public string? SavedSectionKeyEn;

        /// <summary>True when this saved row's currently-typed key pair differs from the pair it was actually saved under — i.e. the admin renamed a key on an existing row, and the save must be preceded by a delete under the OLD pair.</summary>
        public bool KeysChanged => IsSaved
            && (SavedSectionKeyDe != SectionKeyDe || SavedSectionKeyEn != SectionKeyEn);
    }
}
