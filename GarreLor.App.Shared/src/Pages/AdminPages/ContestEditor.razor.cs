/*
 * Blazor admin page that creates a contest or edits an existing one. It builds its markup with
 * RenderTreeBuilder calls in BuildRenderTree and the Render* helpers. OnInitializedAsync fills the
 * shared state: a FormState, three date fields and a juror list, taken from the admin API when the
 * route carries an id and from defaults otherwise. The render helpers bind inputs directly into
 * that state, and Save turns it into a SaveContestRequest, creates or updates the contest, then
 * navigates to the saved contest's edit route. Only on that route do the image and jury sections
 * render. Image uploads, juror photos and the jury roster are sent to the API separately from the
 * main save, and each patches the in-memory state from its response.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.AdminPages;

/// <summary>
/// Admin: contest editor at <c>/admin/contests/new</c> (creates) and
/// <c>/admin/contests/{id}/edit</c> (updates).
/// </summary>
[Route("/admin/contests/new")]
[Route("/admin/contests/{Id:int}/edit")]
public class ContestEditor : ComponentBase
{
    /// <summary>
    /// Written as a four-digit year, month and day, a literal T, then 24-hour hours, minutes and
    /// seconds. The same string formats the datetime-local values and parses them back in the
    /// binders, so formatting and parsing must keep using this one constant.
    /// </summary>
    private const string DateTimeInputFormat = "yyyy-MM-ddTHH:mm:ss";

    /// <summary>
    /// Null on /admin/contests/new and set from the {Id:int} segment on the edit route. Its
    /// presence chooses update over create in Save and gates the image section, the jury section
    /// and every upload handler.
    /// </summary>
    [Parameter] public int? Id { get; set; }

    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Starts true so the first render shows the loading text. OnInitializedAsync clears it on both
    /// of its completing paths, including the one where the contest was not found.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// True while Save runs. It disables the main save button, so a second click cannot start
    /// another create or update while the first request is pending.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Shown above the form whenever it is non-empty. Save clears it at the start, and Save and
    /// OnImagePicked set it on failure.
    /// </summary>
    private string? _error;

    /// <summary>
    /// Editor form state. Holds both the EN and DE fields so switching the
    /// language tab keeps the edits of the other language.
    /// </summary>
    private sealed class FormState
    {
        public int Year { get; set; }
        public string Slug { get; set; } = string.Empty;
        public string TitleEn { get; set; } = string.Empty;
        public string TitleDe { get; set; } = string.Empty;
        public string? SubtitleEn { get; set; }
        public string? SubtitleDe { get; set; }
        public string BodyMarkdownEn { get; set; } = string.Empty;
        public string BodyMarkdownDe { get; set; } = string.Empty;
        public string TagSlug { get; set; } = string.Empty;
        public WinningCriterionCode WinningCriterion { get; set; } = WinningCriterionCode.MostLikes;
        public string? HeroImageBlobName { get; set; }
        public string? OgImageBlobName { get; set; }
        public string? ThumbnailImageBlobName { get; set; }
        public bool IsPublished { get; set; }
        public bool IsSample { get; set; }

        /// <summary>
        /// New-contest state that sets only Year and the starter Markdown bodies in both languages.
        /// Every other string stays empty, subtitles and image blob names stay null, the criterion
        /// stays MostLikes and both flags stay false.
        /// </summary>
        public static FormState Empty(int year) => new()
        {
            Year = year,
            BodyMarkdownEn = "## About this contest\n\nReplace this body with the contest's pitch.",
            BodyMarkdownDe = "## Über diesen Wettbewerb\n\nErsetze diesen Text durch die Beschreibung des Wettbewerbs.",
        };

        /// <summary>
        /// Copies every FormState property from the admin DTO. The start, end and judging dates and
        /// the jury are not part of FormState; OnInitializedAsync puts those in separate component
        /// fields.
        /// </summary>
        public static FormState FromDto(ContestAdminDto dto) => new()
        {
            Year = dto.Year,
            Slug = dto.Slug,
            TitleEn = dto.TitleEn,
            TitleDe = dto.TitleDe,
            SubtitleEn = dto.SubtitleEn,
            SubtitleDe = dto.SubtitleDe,
            BodyMarkdownEn = dto.BodyMarkdownEn,
            BodyMarkdownDe = dto.BodyMarkdownDe,
            TagSlug = dto.TagSlug,
            WinningCriterion = dto.WinningCriterion,
            HeroImageBlobName = dto.HeroImageBlobName,
            OgImageBlobName = dto.OgImageBlobName,
            ThumbnailImageBlobName = dto.ThumbnailImageBlobName,
            IsPublished = dto.IsPublished,
            IsSample = dto.IsSample,
        };
    }

    /// <summary>
    /// Null while loading and also when the requested contest could not be fetched. The section
    /// renderers dereference it with ! because RenderPage calls them only once it is set.
    /// </summary>
    private FormState? _form;
    /// <summary>
    /// Start and end exactly as typed in the datetime-local inputs. They are plain clock values
    /// until Save relabels them as UTC before sending.
    /// </summary>
    private DateTime _startsAtLocal;
    private DateTime _endsAtLocal;
    /// <summary>
    /// Optional jury deadline; null when the input is empty. Its input appears only for jury
    /// criteria, but Save sends whatever value it holds regardless of the criterion chosen.
    /// </summary>
    private DateTime? _judgingEndsLocal;
    /// <summary>
    /// Picks which language's inputs RenderContentSection shows. The value "en" shows the English
    /// fields, and any other value shows the German ones.
    /// </summary>
    private string _lang = "en";

    /// <summary>True when the chosen criterion involves a jury.</summary>
    private bool IsJuryCriterion =>
        _form is { WinningCriterion: WinningCriterionCode.Jury or WinningCriterionCode.Hybrid };

    // ── Markup ────────────────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The ChildContent fragment reads _form when it renders. The browser title therefore stays
        // generic while loading or after a failed load, and afterwards uses the English contest
        // title.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddContent(2, _form is null ? "Contest editor — Admin" : "Edit: " + _form.TitleEn + " — Admin")));
        builder.CloseComponent();

        // The whole page body is handed to AuthGate as ChildContent, together with the
        // Contests.Manage policy and a test id for the denied view. Whether RenderPage runs at all
        // is decided by AuthGate.
        builder.OpenComponent<AuthGate>(3);
        builder.AddComponentParameter(4, "Policy", "Contests.Manage");
        builder.AddComponentParameter(5, "DeniedTestId", "management-gate-denied");
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Always draws the header with its back button, then exactly one of three things: loading
    /// text, the load error, or the form sections. The sequence numbers are fixed per call site
    /// because the renderer diffs frames by them, so they must stay literal constants rather than
    /// be computed.
    /// </summary>
    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "contest-editor os-page");
        builder.AddAttribute(2, "data-testid", "contest-editor-page");

        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "contest-editor__header");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "os-page__back-btn");
        builder.AddAttribute(7, "type", "button");
        // Navigates away immediately; form edits that have not been saved are dropped.
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin/contests")));
        builder.AddAttribute(9, "aria-label", "Back to contests");
        builder.AddMarkupContent(10, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M19 12H5M12 5l-7 7 7 7\"></path></svg>");
        builder.CloseElement();
        builder.OpenElement(11, "h1");
        builder.AddContent(12, Id.HasValue ? "Edit contest" : "New contest");
        builder.CloseElement();
        builder.CloseElement();

        if (_loading)
        {
            builder.AddMarkupContent(13, "<p>Loading…</p>");
        }
        else if (_form is null)
        {
            // Reached only after OnInitializedAsync returned without a form, which happens only
            // when GetAdminContestAsync gave null for the route id. New contests always get a
            // form.
            builder.AddMarkupContent(14, "<p class=\"contest-editor__error\">Couldn't load this contest.</p>");
        }
        else
        {
            // Save and image-upload failures show here with role alert, so assistive technology
            // announces them. Jury errors use the separate _jurySaveMsg inside the jury section
            // instead.
            if (!string.IsNullOrEmpty(_error))
            {
                builder.OpenElement(15, "p");
                builder.AddAttribute(16, "class", "contest-editor__error");
                builder.AddAttribute(17, "role", "alert");
                builder.AddContent(18, _error);
                builder.CloseElement();
            }

            // Each section is its own RenderFragment method. Adding a fragment opens a nested
            // frame range, so each section can number its frames from 0 without clashing with this
            // method's numbers.
            builder.AddContent(19, (RenderFragment)RenderBasicsSection);
            builder.AddContent(20, (RenderFragment)RenderContentSection);

            // Image uploads attach to a saved contest id, so a contest that has not been created
            // yet gets a static note in place of the upload controls.
            if (Id.HasValue)
            {
                builder.AddContent(21, (RenderFragment)RenderImagesSection);
            }
            else
            {
                builder.AddMarkupContent(22,
                    "<section class=\"contest-editor__section os-card\"><h2>3. Images</h2>\n" +
                    "<p class=\"contest-editor__note\">\n" +
                    "    After you save this contest you'll be able to upload hero / OG / thumbnail\n" +
                    "    images. The form will reload with upload buttons.\n" +
                    "</p></section>");
            }

            // The jury section needs a saved id, because SaveJury and photo uploads use it, and a
            // Jury or Hybrid criterion. Changing the criterion select re-runs this test on the
            // next render, so the section appears or disappears without saving.
            if (Id.HasValue && IsJuryCriterion)
            {
                builder.AddContent(23, (RenderFragment)RenderJurySection);
            }

            builder.AddContent(24, (RenderFragment)RenderActions);
        }

        builder.CloseElement();
    }

    private void RenderBasicsSection(RenderTreeBuilder builder)
    {
        // Captures the current FormState instance. The binder lambdas below write into this same
        // object, which Save later reads through _form.
        var form = _form!;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "contest-editor__section os-card");
        builder.AddAttribute(2, "aria-labelledby", "basics-h");
        builder.AddMarkupContent(3, "<h2 id=\"basics-h\">1. Basics</h2>\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "contest-editor__grid");

        builder.OpenElement(6, "label");
        builder.AddAttribute(7, "class", "contest-editor__field");
        builder.AddMarkupContent(8, "<span>Year</span>\n");
        builder.OpenElement(9, "input");
        builder.AddAttribute(10, "type", "number");
        builder.AddAttribute(11, "min", "2000");
        builder.AddAttribute(12, "max", "2100");
        // Formats and parses the year with the invariant culture, so the number round-trips the
        // same way whatever the UI culture is. The min and max attributes only constrain the
        // browser control.
        builder.AddAttribute(13, "value", BindConverter.FormatValue(form.Year, CultureInfo.InvariantCulture));
        builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => form.Year = value, form.Year, CultureInfo.InvariantCulture));
        // Marks "value" as the attribute the onchange binder updates. The renderer then knows the
        // DOM already holds the typed text, which is the same pairing that @bind produces.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(15, "label");
        builder.AddAttribute(16, "class", "contest-editor__field");
        builder.AddMarkupContent(17, "<span>Slug (URL segment)</span>\n");
        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "type", "text");
        builder.AddAttribute(20, "maxlength", "120");
        builder.AddAttribute(21, "placeholder", "e.g. summer-shorts");
        builder.AddAttribute(22, "value", BindConverter.FormatValue(form.Slug));
        builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => form.Slug = value, form.Slug));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        // The hint's character rules are not checked in this component; Save only trims the slug
        // before sending it.
        builder.AddMarkupContent(24, "\n<small>Used in /contests/{Year}/{Slug}. Lowercase, digits, hyphens; 1–120 chars.</small>");
        builder.CloseElement();

        builder.OpenElement(25, "label");
        builder.AddAttribute(26, "class", "contest-editor__field");
        builder.AddMarkupContent(27, "<span>Tag slug (stories enter via this tag)</span>\n");
        builder.OpenElement(28, "input");
        builder.AddAttribute(29, "type", "text");
        builder.AddAttribute(30, "maxlength", "50");
        builder.AddAttribute(31, "value", BindConverter.FormatValue(form.TagSlug));
        builder.AddAttribute(32, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => form.TagSlug = value, form.TagSlug));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(33, "label");
        builder.AddAttribute(34, "class", "contest-editor__field");
        builder.AddMarkupContent(35, "<span>Winning criterion</span>\n");
        builder.OpenElement(36, "select");
        // The enum is formatted as its name. Each option's value attribute must yield that same
        // text, so the select shows the current choice and the binder can parse the selection back
        // into WinningCriterionCode.
        builder.AddAttribute(37, "value", BindConverter.FormatValue(form.WinningCriterion));
        builder.AddAttribute(38, "onchange", EventCallback.Factory.CreateBinder(this, (WinningCriterionCode value) => form.WinningCriterion = value, form.WinningCriterion));
        builder.SetUpdatesAttributeName("value");
        // Each option goes through AddOption at its own outer sequence number. The six options
        // therefore never share frame numbers, even though each uses 0 to 2 internally.
        AddOption(builder, 39, WinningCriterionCode.MostLikes, "Most likes");
        AddOption(builder, 40, WinningCriterionCode.MostViews, "Most views");
        AddOption(builder, 41, WinningCriterionCode.MostNewFollowers, "Most new followers");
        AddOption(builder, 42, WinningCriterionCode.MostChaptersRead, "Most chapters read");
        AddOption(builder, 43, WinningCriterionCode.Jury, "Jury");
        AddOption(builder, 44, WinningCriterionCode.Hybrid, "Hybrid jury + audience");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "contest-editor__grid");

        builder.OpenElement(47, "label");
        builder.AddAttribute(48, "class", "contest-editor__field");
        builder.AddMarkupContent(49, "<span>Starts at (UTC)</span>\n");
        builder.OpenElement(50, "input");
        builder.AddAttribute(51, "type", "datetime-local");
        // Bound to the component field rather than FormState, and it uses DateTimeInputFormat for
        // both formatting and parsing.
        builder.AddAttribute(52, "value", BindConverter.FormatValue(_startsAtLocal, DateTimeInputFormat, CultureInfo.InvariantCulture));
        builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => _startsAtLocal = value, _startsAtLocal, DateTimeInputFormat, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(54, "label");
        builder.AddAttribute(55, "class", "contest-editor__field");
        builder.AddMarkupContent(56, "<span>Ends at (UTC)</span>\n");
        builder.OpenElement(57, "input");
        builder.AddAttribute(58, "type", "datetime-local");
        builder.AddAttribute(59, "value", BindConverter.FormatValue(_endsAtLocal, DateTimeInputFormat, CultureInfo.InvariantCulture));
        builder.AddAttribute(60, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => _endsAtLocal = value, _endsAtLocal, DateTimeInputFormat, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // Hiding this input for other criteria does not clear _judgingEndsLocal. A value entered
        // earlier is still sent by Save.
        if (IsJuryCriterion)
        {
            builder.OpenElement(61, "label");
            builder.AddAttribute(62, "class", "contest-editor__field");
            builder.AddMarkupContent(63, "<span>Jury announces by (UTC, optional)</span>\n");
            builder.OpenElement(64, "input");
            builder.AddAttribute(65, "type", "datetime-local");
            builder.AddAttribute(66, "value", BindConverter.FormatValue(_judgingEndsLocal, DateTimeInputFormat, CultureInfo.InvariantCulture));
            // The nullable binder turns an emptied input into null, which is what lets the
            // deadline stay optional.
            builder.AddAttribute(67, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime? value) => _judgingEndsLocal = value, _judgingEndsLocal, DateTimeInputFormat, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "contest-editor__flags");

        builder.OpenElement(70, "label");
        builder.AddAttribute(71, "class", "contest-editor__check");
        builder.OpenElement(72, "input");
        builder.AddAttribute(73, "type", "checkbox");
        // Checkboxes bind through the "checked" attribute rather than "value", and
        // SetUpdatesAttributeName below names it to match.
        builder.AddAttribute(74, "checked", BindConverter.FormatValue(form.IsPublished));
        builder.AddAttribute(75, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => form.IsPublished = value, form.IsPublished));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(76, "\n<span>Published (visible to anonymous visitors at /contests/{Year}/{Slug})</span>");
        builder.CloseElement();

        builder.OpenElement(77, "label");
        builder.AddAttribute(78, "class", "contest-editor__check");
        builder.OpenElement(79, "input");
        builder.AddAttribute(80, "type", "checkbox");
        builder.AddAttribute(81, "checked", BindConverter.FormatValue(form.IsSample));
        builder.AddAttribute(82, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => form.IsSample = value, form.IsSample));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(83, "\n<span><strong>SAMPLE</strong> — mark as a demo contest. Always renders the SAMPLE banner.</span>");
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps one option element in a region opened at the caller's sequence number. Inside the
    /// region, sequence numbers restart, so the fixed 0 to 2 used here stay unique across all six
    /// calls.
    /// </summary>
    private static void AddOption(RenderTreeBuilder builder, int sequence, WinningCriterionCode value, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "option");
        // The enum value is passed as an object and written out in its text form. It has to match
        // the name that BindConverter.FormatValue gives the select above.
        builder.AddAttribute(1, "value", value);
        builder.AddContent(2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one language's fields at a time. Because English and German inputs bind to separate
    /// FormState properties, switching tabs keeps the other language's edits intact.
    /// </summary>
    private void RenderContentSection(RenderTreeBuilder builder)
    {
        var form = _form!;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "contest-editor__section os-card");
        builder.AddAttribute(2, "aria-labelledby", "content-h");
        builder.AddMarkupContent(3, "<h2 id=\"content-h\">2. Title, subtitle, body</h2>\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "contest-editor__lang-tabs");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "class", "contest-editor__lang-tab " + (_lang == "en" ? "is-active" : ""));
        // Clicking a tab only sets _lang. The event callback's re-render then swaps the English
        // fields for the German ones, or back.
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _lang = "en"));
        builder.AddAttribute(10, "data-testid", "contest-editor-tab-en");
        builder.AddContent(11, "English");
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n");
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", "contest-editor__lang-tab " + (_lang == "de" ? "is-active" : ""));
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _lang = "de"));
        builder.AddAttribute(17, "data-testid", "contest-editor-tab-de");
        builder.AddContent(18, "Deutsch");
        builder.CloseElement();
        builder.CloseElement();

        // Only the exact value "en" selects English; every other _lang value falls through to the
        // German fields.
        if (_lang == "en")
        {
            builder.OpenElement(19, "label");
            builder.AddAttribute(20, "class", "contest-editor__field");
            builder.AddMarkupContent(21, "<span>Title (EN)</span>\n");
            builder.OpenElement(22, "input");
            builder.AddAttribute(23, "type", "text");
            builder.AddAttribute(24, "maxlength", "200");
            builder.AddAttribute(25, "value", BindConverter.FormatValue(form.TitleEn));
            builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => form.TitleEn = value, form.TitleEn));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "label");
            builder.AddAttribute(28, "class", "contest-editor__field");
            builder.AddMarkupContent(29, "<span>Subtitle (EN, optional)</span>\n");
            builder.OpenElement(30, "input");
            builder.AddAttribute(31, "type", "text");
            builder.AddAttribute(32, "maxlength", "400");
            builder.AddAttribute(33, "value", BindConverter.FormatValue(form.SubtitleEn));
            // Bound as a nullable string. Save later sends a subtitle that is null or only
            // whitespace as null.
            builder.AddAttribute(34, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => form.SubtitleEn = value, form.SubtitleEn));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(35, "label");
            builder.AddAttribute(36, "class", "contest-editor__field");
            builder.AddMarkupContent(37, "<span>Body (EN, Markdown — rendered through the support-center sanitiser)</span>\n");
            builder.OpenElement(38, "textarea");
            builder.AddAttribute(39, "rows", "14");
            builder.AddAttribute(40, "value", BindConverter.FormatValue(form.BodyMarkdownEn));
            builder.AddAttribute(41, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => form.BodyMarkdownEn = value, form.BodyMarkdownEn));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(42, "label");
            builder.AddAttribute(43, "class", "contest-editor__field");
            builder.AddMarkupContent(44, "<span>Title (DE)</span>\n");
            builder.OpenElement(45, "input");
            builder.AddAttribute(46, "type", "text");
            builder.AddAttribute(47, "maxlength", "200");
            builder.AddAttribute(48, "value", BindConverter.FormatValue(form.TitleDe));
            builder.AddAttribute(49, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => form.TitleDe = value, form.TitleDe));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(50, "label");
            builder.AddAttribute(51, "class", "contest-editor__field");
            builder.AddMarkupContent(52, "<span>Subtitle (DE, optional)</span>\n");
            builder.OpenElement(53, "input");
            builder.AddAttribute(54, "type", "text");
            builder.AddAttribute(55, "maxlength", "400");
            builder.AddAttribute(56, "value", BindConverter.FormatValue(form.SubtitleDe));
            builder.AddAttribute(57, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => form.SubtitleDe = value, form.SubtitleDe));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(58, "label");
            builder.AddAttribute(59, "class", "contest-editor__field");
            builder.AddMarkupContent(60, "<span>Body (DE, Markdown)</span>\n");
            builder.OpenElement(61, "textarea");
            builder.AddAttribute(62, "rows", "14");
            builder.AddAttribute(63, "value", BindConverter.FormatValue(form.BodyMarkdownDe));
            builder.AddAttribute(64, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => form.BodyMarkdownDe = value, form.BodyMarkdownDe));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Draws three rows through RenderImageRow. The kind strings "hero", "og" and "thumbnail" are
    /// the same ones OnImagePicked and DeleteImage switch on and send to the API.
    /// </summary>
    private void RenderImagesSection(RenderTreeBuilder builder)
    {
        var form = _form!;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "contest-editor__section os-card");
        builder.AddAttribute(2, "aria-labelledby", "images-h");
        builder.AddAttribute(3, "data-testid", "contest-editor-images");
        builder.AddMarkupContent(4, "<h2 id=\"images-h\">3. Images</h2>\n");
        builder.AddMarkupContent(5,
            "<p class=\"contest-editor__note\">\n" +
            "    Save the contest first if you haven't yet — uploads attach to the saved id.\n" +
            "    Recommended sizes: hero 1600×900, OG 1200×630, thumbnail 800×600.\n" +
            "    Allowed formats: png, jpg, jpeg, webp. Max 10 MB per file.\n" +
            "</p>\n");
        builder.AddContent(6, RenderImageRow("hero", "Hero (banner on the landing)", form.HeroImageBlobName));
        builder.AddContent(7, RenderImageRow("og", "OG share image (used when the page is shared)", form.OgImageBlobName));
        builder.AddContent(8, RenderImageRow("thumbnail", "Thumbnail (overview card on /contests)", form.ThumbnailImageBlobName));
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the in-memory _jury list. Additions, removals and field edits stay local until
    /// SaveJury sends the whole list to the server.
    /// </summary>
    private void RenderJurySection(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "contest-editor__section os-card");
        builder.AddAttribute(2, "aria-labelledby", "jury-h");
        builder.AddAttribute(3, "data-testid", "contest-editor-jury");
        builder.AddMarkupContent(4, "<h2 id=\"jury-h\">4. Jury</h2>\n");
        builder.AddMarkupContent(5,
            "<p class=\"contest-editor__note\">\n" +
            "    The jury appears on the public landing page when the contest is\n" +
            "    published. Each member needs a name and an English bio; the German\n" +
            "    bio is optional and falls back to English when missing. Photos can\n" +
            "    be uploaded after the jury roster is saved.\n" +
            "</p>");

        if (_jury.Count == 0)
        {
            builder.AddMarkupContent(6, "<p class=\"contest-editor__note\"><em>No jurors yet.</em></p>");
        }
        else
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "contest-editor__jury-list");
            // Select pairs each row with its zero-based index for data-jury-index. Each iteration
            // gets its own member variable, so the callbacks created in the loop act on that row
            // only.
            foreach (var (member, index) in _jury.Select((m, i) => (m, i)))
            {
                // Every row reuses sequence numbers 9 to 74, so the renderer matches the loop's
                // output to existing frames by position.
                builder.OpenElement(9, "article");
                builder.AddAttribute(10, "class", "contest-editor__juror");
                builder.AddAttribute(11, "data-testid", "contest-editor-juror");
                builder.AddAttribute(12, "data-jury-index", index);

                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "contest-editor__juror-photo-cell");
                if (!string.IsNullOrEmpty(member.PhotoBlobName))
                {
                    builder.OpenElement(15, "img");
                    // Photo URLs use the same /media/contests/ prefix as the contest images,
                    // followed by the blob name returned from the upload.
                    builder.AddAttribute(16, "src", "/media/contests/" + member.PhotoBlobName);
                    builder.AddAttribute(17, "alt", member.Name);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(18, "<div class=\"contest-editor__juror-photo-empty\">No photo</div>");
                }

                // A positive Id means the row came from the server. Rows added by AddJuror keep Id
                // 0 until SaveJury reloads the list, and the photo upload needs a real id because
                // it addresses the juror by that id alone.
                if (member.Id > 0)
                {
                    builder.OpenComponent<InputFile>(19);
                    builder.AddComponentParameter(20, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, args => OnJuryPhotoPicked(args, member)));
                    builder.AddComponentParameter(21, "accept", "image/png,image/jpeg,image/webp");
                    builder.CloseComponent();
                    if (!string.IsNullOrEmpty(member.PhotoBlobName))
                    {
                        builder.OpenElement(22, "button");
                        builder.AddAttribute(23, "type", "button");
                        builder.AddAttribute(24, "class", "contest-editor__btn contest-editor__btn--danger");
                        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteJuryPhoto(member)));
                        builder.AddContent(26, "Remove photo");
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.AddMarkupContent(27, "<small>Save the jury first to upload photos.</small>");
                }
                builder.CloseElement();

                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "contest-editor__juror-fields");

                builder.OpenElement(30, "label");
                builder.AddAttribute(31, "class", "contest-editor__field");
                builder.AddMarkupContent(32, "<span>Name</span>\n");
                builder.OpenElement(33, "input");
                builder.AddAttribute(34, "type", "text");
                builder.AddAttribute(35, "maxlength", "120");
                builder.AddAttribute(36, "value", BindConverter.FormatValue(member.Name));
                // Binders write straight into the JurorRow object, so the edit survives re-renders
                // and is included the next time SaveJury reads _jury.
                builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => member.Name = value, member.Name));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(38, "label");
                builder.AddAttribute(39, "class", "contest-editor__field");
                builder.AddMarkupContent(40, "<span>Display order</span>\n");
                builder.OpenElement(41, "input");
                builder.AddAttribute(42, "type", "number");
                builder.AddAttribute(43, "value", BindConverter.FormatValue(member.DisplayOrder, CultureInfo.InvariantCulture));
                // Display order is parsed with the invariant culture, like the year. SaveJury
                // sends it as typed, duplicates included.
                builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => member.DisplayOrder = value, member.DisplayOrder, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(45, "label");
                builder.AddAttribute(46, "class", "contest-editor__field");
                builder.AddMarkupContent(47, "<span>Bio (EN)</span>\n");
                builder.OpenElement(48, "textarea");
                builder.AddAttribute(49, "rows", "3");
                builder.AddAttribute(50, "maxlength", "2000");
                builder.AddAttribute(51, "value", BindConverter.FormatValue(member.BioEn));
                builder.AddAttribute(52, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => member.BioEn = value, member.BioEn));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(53, "label");
                builder.AddAttribute(54, "class", "contest-editor__field");
                builder.AddMarkupContent(55, "<span>Bio (DE, optional)</span>\n");
                builder.OpenElement(56, "textarea");
                builder.AddAttribute(57, "rows", "3");
                builder.AddAttribute(58, "maxlength", "2000");
                builder.AddAttribute(59, "value", BindConverter.FormatValue(member.BioDe));
                builder.AddAttribute(60, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => member.BioDe = value, member.BioDe));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(61, "label");
                builder.AddAttribute(62, "class", "contest-editor__field");
                builder.AddMarkupContent(63, "<span>Social links — JSON, one entry per object</span>\n");
                builder.OpenElement(64, "textarea");
                builder.AddAttribute(65, "rows", "3");
                builder.AddAttribute(66, "placeholder", "[{\"kind\":\"website\",\"url\":\"https://…\"}]");
                builder.AddAttribute(67, "value", BindConverter.FormatValue(member.SocialLinksJson));
                // Held as raw JSON text. SaveJury parses it and stops with a message naming the
                // juror if the text is not valid.
                builder.AddAttribute(68, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => member.SocialLinksJson = value, member.SocialLinksJson));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(69, "\n<small>Allowed kinds: website, twitter, instagram, linkedin, youtube, mastodon, bluesky, other.</small>");
                builder.CloseElement();

                builder.OpenElement(70, "button");
                builder.AddAttribute(71, "type", "button");
                builder.AddAttribute(72, "class", "contest-editor__btn contest-editor__btn--danger");
                // Removes the row from the local list only. The server roster changes when
                // SaveJury next sends the list.
                builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveJuror(member)));
                builder.AddContent(74, "Remove this juror");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(75, "button");
        builder.AddAttribute(76, "type", "button");
        builder.AddAttribute(77, "class", "contest-editor__btn");
        // AddJuror is synchronous; the event callback re-renders afterwards, so the new empty row
        // appears right away.
        builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddJuror));
        builder.AddAttribute(79, "data-testid", "contest-editor-add-juror-btn");
        builder.AddContent(80, "+ Add juror");
        builder.CloseElement();
        builder.AddMarkupContent(81, "\n");

        builder.OpenElement(82, "button");
        builder.AddAttribute(83, "type", "button");
        builder.AddAttribute(84, "class", "contest-editor__primary");
        builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveJury));
        // Disabled while SaveJury is in flight, so the roster cannot be sent twice at once.
        builder.AddAttribute(86, "disabled", _jurySaving);
        builder.AddAttribute(87, "data-testid", "contest-editor-save-jury-btn");
        builder.AddContent(88, _jurySaving ? "Saving jury…" : "Save jury");
        builder.CloseElement();

        // This one message line reports SaveJury success or failure, JSON parse errors and juror
        // photo upload failures.
        if (!string.IsNullOrEmpty(_jurySaveMsg))
        {
            builder.OpenElement(89, "p");
            builder.AddAttribute(90, "class", "contest-editor__note");
            builder.OpenElement(91, "strong");
            builder.AddContent(92, _jurySaveMsg);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The primary button is disabled while _busy is true, and its label follows Id. Cancel
    /// navigates back without saving.
    /// </summary>
    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "contest-editor__actions");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "contest-editor__primary");
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddAttribute(5, "disabled", _busy);
        builder.AddAttribute(6, "data-testid", "contest-editor-save-btn");
        builder.AddContent(7, Id.HasValue ? "Save changes" : "Create contest");
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n");

        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "class", "contest-editor__secondary");
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin/contests")));
        builder.AddContent(12, "Cancel");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Loads the contest for an edit route or seeds defaults for a new one. It always ends with
    /// _loading false, unless an awaited call throws.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Reads IsLoggedIn and discards the value, so whatever its getter does runs before the API
        // call. The same line precedes each API call in this class.
        _ = AuthState.IsLoggedIn;

        if (Id is int id)
        {
            // A null result is treated as "no such contest": _form stays null and RenderPage shows
            // the load error.
            var dto = await ApiClient.GetAdminContestAsync(id);
            if (dto is null)
            {
                _form = null;
                _loading = false;
                return;
            }
            _form = FormState.FromDto(dto);
            _startsAtLocal = dto.StartsAt;
            _endsAtLocal = dto.EndsAt;
            _judgingEndsLocal = dto.JudgingEndsAt;
            // Converts each server juror into an editable row, turning its social links into JSON
            // text for the textarea.
            _jury = dto.Jury.Select(JurorRow.FromDto).ToList();
        }
        else
        {
            // New contest — seed the start a week out and the end 38 days
            // out so the picker shows a sensible starting point.
            var today = DateTime.UtcNow.Date;
            // The year and both dates come from today's UTC date, so the seeded times are
            // midnight.
            _form = FormState.Empty(today.Year);
            // Start is today plus 7 days and end is today plus 38, which makes the seeded contest
            // last 31 days. _judgingEndsLocal stays null and _jury stays empty.
            _startsAtLocal = today.AddDays(7);
            _endsAtLocal = today.AddDays(38);
        }
        _loading = false;
    }

    private async Task Save()
    {
        // Nothing to save while loading or after a failed load.
        if (_form is null) return;
        // Set before the first await, so the render that happens while the request is pending
        // shows the button disabled. Clearing _error also hides any previous failure.
        _busy = true;
        _error = null;
        try
        {
            _ = AuthState.IsLoggedIn;

            // Coerce the local DateTime fields into UTC. The HTML
            // datetime-local input gives us a Kind=Unspecified value and the
            // fields are labelled UTC, so we force the kind here.
            var startsAt = DateTime.SpecifyKind(_startsAtLocal, DateTimeKind.Utc);
            // SpecifyKind relabels the value without moving the clock: a start typed as 14:00 is
            // sent as 14:00 UTC, not converted from the browser's zone.
            var endsAt = DateTime.SpecifyKind(_endsAtLocal, DateTimeKind.Utc);
            DateTime? judgingEndsAt = _judgingEndsLocal is { } l
                ? DateTime.SpecifyKind(l, DateTimeKind.Utc)
                : null;

            // Slug, titles and tag slug are trimmed; subtitles that are blank become null; bodies
            // are sent untouched. The ?? fallbacks turn any null left by the binders into empty
            // strings.
            var payload = new SaveContestRequest(
                Year: _form.Year,
                Slug: (_form.Slug ?? string.Empty).Trim(),
                TitleEn: (_form.TitleEn ?? string.Empty).Trim(),
                TitleDe: (_form.TitleDe ?? string.Empty).Trim(),
                SubtitleEn: string.IsNullOrWhiteSpace(_form.SubtitleEn) ? null : _form.SubtitleEn,
                SubtitleDe: string.IsNullOrWhiteSpace(_form.SubtitleDe) ? null : _form.SubtitleDe,
                BodyMarkdownEn: _form.BodyMarkdownEn ?? string.Empty,
                BodyMarkdownDe: _form.BodyMarkdownDe ?? string.Empty,
                StartsAt: startsAt,
                EndsAt: endsAt,
                JudgingEndsAt: judgingEndsAt,
                TagSlug: (_form.TagSlug ?? string.Empty).Trim(),
                WinningCriterion: _form.WinningCriterion,
                IsPublished: _form.IsPublished,
                IsSample: _form.IsSample);

            ContestAdminDto? saved;
            // The route id decides the call: an edit route updates that contest, and the
            // new-contest route creates one.
            if (Id is int existing)
            {
                saved = await ApiClient.UpdateAdminContestAsync(existing, payload);
            }
            else
            {
                saved = await ApiClient.CreateAdminContestAsync(payload);
            }

            // Any null result counts as a failed save. The message lists the causes the page
            // expects, a slug clash within the year or missing fields, but the API's actual reason
            // is not shown.
            if (saved is null)
            {
                _error = "Save failed. Check that the slug is unique within the year and that all required fields are filled.";
                return;
            }

            // Goes to the saved contest's edit URL. After a create this is the first route
            // carrying an id, which is where images and the jury section become available.
            Navigation.NavigateTo($"/admin/contests/{saved.Id}/edit");
        }
        finally
        {
            // Runs on every exit, whether success, the null-result return or an exception, so the
            // save button never stays disabled.
            _busy = false;
        }
    }

    // ── Image uploads ─────────────────────────────────────────────────

    private RenderFragment RenderImageRow(string kind, string label, string? currentBlob) => builder =>
    {
        // Builds one image row: a preview or a "No {kind} yet" placeholder, the label, the current
        // blob name, a file picker and, when an image exists, a Remove button. For kind "og" with
        // no blob, the placeholder reads "No og yet".
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "contest-editor__image-row");
        builder.AddAttribute(2, "data-testid", "contest-editor-image-" + kind);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "contest-editor__image-preview");
        if (!string.IsNullOrEmpty(currentBlob))
        {
            builder.OpenElement(5, "img");
            builder.AddAttribute(6, "src", "/media/contests/" + currentBlob);
            builder.AddAttribute(7, "alt", label);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "contest-editor__image-empty");
            builder.AddContent(10, "No ");
            builder.AddContent(11, kind);
            builder.AddContent(12, " yet");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "contest-editor__image-controls");
        builder.OpenElement(15, "strong");
        builder.AddContent(16, label);
        builder.CloseElement();
        if (!string.IsNullOrEmpty(currentBlob))
        {
            builder.OpenElement(17, "small");
            builder.AddAttribute(18, "class", "contest-editor__image-blob");
            builder.AddContent(19, currentBlob);
            builder.CloseElement();
        }
        builder.OpenComponent<InputFile>(20);
        // Each picker's callback captures its own kind, so one shared OnImagePicked knows which
        // slot to upload to and update.
        builder.AddComponentParameter(21, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, args => OnImagePicked(args, kind)));
        builder.AddComponentParameter(22, "accept", "image/png,image/jpeg,image/webp");
        builder.CloseComponent();
        if (!string.IsNullOrEmpty(currentBlob))
        {
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "type", "button");
            builder.AddAttribute(25, "class", "contest-editor__btn contest-editor__btn--danger");
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteImage(kind)));
            builder.AddContent(27, "Remove");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    };

    private async Task OnImagePicked(InputFileChangeEventArgs args, string kind)
    {
        // Uploads need a picked file, a loaded form and a saved contest id; otherwise the handler
        // returns without a message.
        if (args.File is null || _form is null || Id is null) return;
        // The limit is 10 × 1024 × 1024 = 10,485,760 bytes. A file one byte over is rejected here
        // with a message, before any stream is opened.
        if (args.File.Size > 10 * 1024 * 1024)
        {
            _error = "File too large. Max 10 MB.";
            return;
        }
        // OpenReadStream enforces the same limit and throws past it. await using disposes the
        // stream after the upload call completes.
        await using var stream = args.File.OpenReadStream(maxAllowedSize: 10 * 1024 * 1024);
        _ = AuthState.IsLoggedIn;
        var result = await ApiClient.UploadContestImageAsync(Id.Value, kind, stream, args.File.Name);
        // A null upload result shows "Upload failed." and leaves the slot's stored blob name
        // unchanged.
        if (result is null)
        {
            _error = "Upload failed.";
            return;
        }
        // Stores the returned blob name in the matching FormState property, so the preview and the
        // Remove button render for the new image. Kinds other than the three listed change
        // nothing.
        switch (kind)
        {
            case "hero": _form.HeroImageBlobName = result.BlobName; break;
            case "og": _form.OgImageBlobName = result.BlobName; break;
            case "thumbnail": _form.ThumbnailImageBlobName = result.BlobName; break;
        }
        // Requests a re-render so the new preview shows once the upload finishes.
        StateHasChanged();
    }

    /// <summary>
    /// Clears the local blob name only after the API reports success. On failure it returns with no
    /// message and the old preview stays.
    /// </summary>
    private async Task DeleteImage(string kind)
    {
        if (Id is null || _form is null) return;
        _ = AuthState.IsLoggedIn;
        var ok = await ApiClient.DeleteContestImageAsync(Id.Value, kind);
        if (!ok) return;
        switch (kind)
        {
            case "hero": _form.HeroImageBlobName = null; break;
            case "og": _form.OgImageBlobName = null; break;
            case "thumbnail": _form.ThumbnailImageBlobName = null; break;
        }
    }

    // ── Jury management ───────────────────────────────────────────────

    /// <summary>
    /// Editable in-memory juror row.
    /// </summary>
    private sealed class JurorRow
    {
        /// <summary>
        /// 0 for rows created by AddJuror; positive once the row came back from the server. Photo
        /// upload and delete check this before calling the API.
        /// </summary>
        public int Id { get; set; }
        public int DisplayOrder { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? PhotoBlobName { get; set; }
        public string BioEn { get; set; } = string.Empty;
        public string? BioDe { get; set; }
        /// <summary>
        /// Defaults to an empty JSON array, which SaveJury accepts as "no links".
        /// </summary>
        public string SocialLinksJson { get; set; } = "[]";

        /// <summary>
        /// Serializes the DTO's link list to JSON text with default JsonSerializer options. That
        /// text is what the textarea edits and what SaveJury parses back.
        /// </summary>
        public static JurorRow FromDto(ContestJuryMemberAdminDto dto) => new()
        {
            Id = dto.Id,
            DisplayOrder = dto.DisplayOrder,
            Name = dto.Name,
            PhotoBlobName = dto.PhotoBlobName,
            BioEn = dto.BioEn,
            BioDe = dto.BioDe,
            SocialLinksJson = System.Text.Json.JsonSerializer.Serialize(dto.SocialLinks),
        };
    }

    private List<JurorRow> _jury = [];
    private bool _jurySaving;
    private string? _jurySaveMsg;

    /// <summary>
    /// The new row's order is one past the current highest, or 1 when the list is empty. With
    /// orders 1, 2 and 5 the new row gets 6; gaps are not closed.
    /// </summary>
    private void AddJuror()
    {
        _jury.Add(new JurorRow
        {
            Id = 0,
            DisplayOrder = _jury.Count == 0 ? 1 : _jury.Max(j => j.DisplayOrder) + 1,
            Name = string.Empty,
            BioEn = string.Empty,
            SocialLinksJson = "[]",
        });
    }

    /// <summary>
    /// List.Remove uses JurorRow's default reference equality, so it removes exactly the row whose
    /// button was clicked, even if another row has identical values.
    /// </summary>
    private void RemoveJuror(JurorRow row)
    {
        _jury.Remove(row);
    }

    /// <summary>
    /// Validates every juror's link JSON, builds the request list and sends it, then replaces _jury
    /// with the server's roster. It needs a saved contest id.
    /// </summary>
    private async Task SaveJury()
    {
        if (Id is null) return;
        _jurySaving = true;
        _jurySaveMsg = null;
        try
        {
            // Pre-validate every social_links JSON before sending so the
            // user sees a clean inline error.
            foreach (var m in _jury)
            {
                try
                {
                    // Blank text is treated as "[]". A JSON null literal parses without error, and
                    // the second parse below maps it to an empty list.
                    _ = System.Text.Json.JsonSerializer.Deserialize<List<JurySocialLinkDto>>(
                        string.IsNullOrWhiteSpace(m.SocialLinksJson) ? "[]" : m.SocialLinksJson);
                }
                catch (System.Text.Json.JsonException)
                {
                    // Stops at the first juror whose JSON fails to parse, naming that juror.
                    // Nothing is sent, and the finally block still clears _jurySaving.
                    _jurySaveMsg = $"Couldn't parse social links JSON for {m.Name}. Expected a JSON array.";
                    return;
                }
            }

            // Builds one request per row in list order. The request carries no juror ids, so rows
            // are identified only by their order and contents.
            var members = _jury.Select(j => new SaveContestJuryMemberRequest(
                j.DisplayOrder,
                j.Name?.Trim() ?? string.Empty,
                j.BioEn ?? string.Empty,
                string.IsNullOrWhiteSpace(j.BioDe) ? null : j.BioDe,
                System.Text.Json.JsonSerializer.Deserialize<List<JurySocialLinkDto>>(
                    string.IsNullOrWhiteSpace(j.SocialLinksJson) ? "[]" : j.SocialLinksJson) ?? [])).ToList();

            _ = AuthState.IsLoggedIn;
            // A null result means the roster was not saved; the message points to names and
            // English bios as the fields to check.
            var saved = await ApiClient.ReplaceContestJuryAsync(Id.Value, members);
            if (saved is null)
            {
                _jurySaveMsg = "Couldn't save jury. Check that every juror has a name and an English bio.";
                return;
            }
            // Rebuilding from the response gives each saved juror its server id, which turns on
            // photo upload for rows that had Id 0 before.
            _jury = saved.Jury.Select(JurorRow.FromDto).ToList();
            _jurySaveMsg = $"Saved {saved.Jury.Count} juror(s).";
        }
        finally
        {
            // Re-enables the Save jury button on every exit, including the early return after a
            // JSON error.
            _jurySaving = false;
        }
    }

    private async Task OnJuryPhotoPicked(InputFileChangeEventArgs args, JurorRow row)
    {
        // Returns with no message for unsaved rows; their photo picker is not rendered in the
        // first place.
        if (args.File is null || row.Id == 0) return;
        // Uses the same 10,485,760-byte cap as the contest images, but reports the error in the
        // jury message line instead of _error.
        if (args.File.Size > 10 * 1024 * 1024)
        {
            _jurySaveMsg = "Photo too large. Max 10 MB.";
            return;
        }
        await using var stream = args.File.OpenReadStream(maxAllowedSize: 10 * 1024 * 1024);
        _ = AuthState.IsLoggedIn;
        // The upload is addressed by the juror's id only; the contest id is not passed.
        var result = await ApiClient.UploadContestJuryPhotoAsync(row.Id, stream, args.File.Name);
        if (result is null)
        {
            _jurySaveMsg = $"Couldn't upload photo for {row.Name}.";
            return;
        }
        // Updates only this row's photo name, so the other rows and any unsaved edits in the list
        // stay as they were.
        row.PhotoBlobName = result.BlobName;
        StateHasChanged();
    }

    /// <summary>
    /// Clears the row's photo name only after the API confirms the delete. Failures return without
    /// setting a message.
    /// </summary>
    private async Task DeleteJuryPhoto(JurorRow row)
    {
        if (row.Id == 0) return;
        _ = AuthState.IsLoggedIn;
        var ok = await ApiClient.DeleteContestJuryPhotoAsync(row.Id);
        if (!ok) return;
        row.PhotoBlobName = null;
    }
}
