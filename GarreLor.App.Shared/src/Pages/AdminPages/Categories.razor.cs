using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Stories;
using GarreLor.Shared.DTOs.Admin;

namespace GarreLor.App.Shared.Pages.AdminPages;

/// <summary>
/// Admin Categories page. Drag-and-drop tree editor (siblings-only reorder via
/// the native HTML5 drag events on the row container) plus an editor panel
/// for create/edit/delete, hero-image management and reassign-then-delete.
/// </summary>
[Route("/admin/categories")]
public class Categories : ComponentBase
{
    /// <summary>
    /// Upper bound on hops for every parent-chain walk (ancestor lookup, inherited hero, breadcrumb
    /// path), so a cyclic or over-deep chain ends after 32 steps instead of looping.
    /// </summary>
    private const int MaxTreeDepth = 32;
    /// <summary>
    /// 10 MiB (10,485,760 bytes); used both for the early size check and as the read limit when the
    /// upload stream is opened.
    /// </summary>
    private const long MaxHeroBytes = 10 * 1024 * 1024;
    /// <summary>
    /// Gap between sibling DisplayOrder values: new categories go 10 after the largest sibling, and
    /// a drag reorder re-stamps siblings as 10, 20, 30 and so on.
    /// </summary>
    private const int DisplayOrderStep = 10;
    /// <summary>
    /// Added as a bare, value-less attribute on every element this component builds; the inline SVG
    /// markup spells out the same literal by hand, so changing this constant also needs that markup
    /// string changed.
    /// </summary>
    private const string Scope = "b-vhgxshdgt9";

    [Inject] private IStringLocalizer<AdminCategoriesResource> L { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    /// <summary>
    /// Only read as `_ = AuthState.IsLoggedIn` before API calls; its value is never used here.
    /// </summary>
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Flat list of every category as last returned by the API. The tree, pickers and paths are all
    /// rebuilt from it on each render, and hero changes and drag reorders edit its rows in place.
    /// </summary>
    private List<AdminCategoryDto> _all = [];
    /// <summary>
    /// Starts true so the first render, before OnInitializedAsync finishes, shows the loading text
    /// instead of the "empty" message.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Set during Save, Delete, reassign and reorder calls; it disables the save, delete, reassign
    /// and confirm buttons and switches their labels to the busy text.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Kept apart from _busy so that a hero upload or removal disables only the remove button and
    /// leaves the rest of the form usable.
    /// </summary>
    private bool _heroBusy;
    /// <summary>
    /// When null or empty, no banner is shown; _bannerKind ("info", "ok" or "error") is appended to
    /// the banner's CSS class.
    /// </summary>
    private string? _banner;
    private string _bannerKind = "info";
    /// <summary>
    /// Id of the category open in the editor; null while _editing holds a new, unsaved category.
    /// Together with _editing it tells apart three states: no editor, create, and edit.
    /// </summary>
    private int? _editingId;
    /// <summary>
    /// Working copy of the form fields. It is a new request object, not the tree row, so typing
    /// never changes the tree until Save succeeds and the list is reloaded.
    /// </summary>
    private UpsertAdminCategoryRequest? _editing;
    /// <summary>
    /// Story and sub-category counts copied from the row when editing begins; they decide whether
    /// the reassign button or the delete button is offered, and they are not refreshed by a later
    /// Reload.
    /// </summary>
    private int _editingStoryCount;
    private int _editingSubCount;

    // Reassign-then-delete confirmation state. Non-null when the user has clicked
    // "Reassign and Delete" on a category with stories; the button is only offered
    // when the category has no sub-categories.
    private AdminCategoryDto? _reassignSource;
    /// <summary>
    /// Id picked in the reassign dropdown; 0 means the "pick one" placeholder, and the confirm
    /// button stays disabled until it is positive.
    /// </summary>
    private int _reassignTargetId;

    // Drag state
    private int? _draggingId;
    private int? _draggingParentId;     // parent of the row being dragged, for sibling guard
    private int? _dropTargetId;          // row currently being hovered for drop
    private bool _dropAbove;             // true when cursor is in the top half of the hovered row

    /// <summary>
    /// Fills _all before the first interactive render; the first render still happens while
    /// _loading is true.
    /// </summary>
    protected override async Task OnInitializedAsync() => await Reload();

    // ---------------------------------------------------------------- markup

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The integer passed to each builder call is a fixed sequence number that the renderer
        // uses to match frames between renders, so these literals must stay constant across
        // renders rather than being computed.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["Categories_PageTitle"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        // The page body is passed as the gate's ChildContent, so the gate decides whether the tree
        // and editor are built at all.
        builder.OpenComponent<AuthGate>(4);
        builder.AddComponentParameter(5, "Policy", "Taxonomy.Manage");
        builder.AddComponentParameter(6, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderPageBody);
        builder.CloseComponent();
        // The reassign dialog is emitted as a sibling after the gated body whenever a reassign
        // source is set.
        if (_reassignSource is not null)
            RenderReassignDialog(builder, _reassignSource);
    }

    /// <summary>
    /// Builds the header, hints, banner, tree and editor panel; this is the fragment handed to the
    /// gate as its child content.
    /// </summary>
    private void RenderPageBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "admin-categories os-page");
        builder.AddAttribute(10, "data-testid", "admin-categories-page");
        builder.AddAttribute(11, Scope);

        builder.OpenElement(12, "header");
        builder.AddAttribute(13, "class", "admin-categories__header");
        builder.AddAttribute(14, Scope);
        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "class", "os-page__back-btn");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
        builder.AddAttribute(19, "aria-label", L["Categories_BackToAdmin"].Value);
        builder.AddAttribute(20, Scope);
        // Inline back-arrow icon; it carries the scope attribute as literal text because raw
        // markup content does not go through AddAttribute.
        builder.AddMarkupContent(21, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-vhgxshdgt9><path d=\"M19 12H5M12 5l-7 7 7 7\" b-vhgxshdgt9></path></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(22, "\n");
        builder.OpenElement(23, "h1");
        builder.AddAttribute(24, Scope);
        builder.AddContent(25, L["Categories_Title"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(26, "\n\n");

        builder.OpenElement(27, "p");
        builder.AddAttribute(28, "class", "admin-categories__hint");
        builder.AddAttribute(29, Scope);
        builder.AddContent(30, L["Categories_Intro"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(31, "\n");
        builder.OpenElement(32, "p");
        builder.AddAttribute(33, "class", "admin-categories__hint admin-categories__hint--drag");
        builder.AddAttribute(34, Scope);
        builder.AddContent(35, L["Categories_DragHint"].Value);
        builder.CloseElement();

        // The banner stays until a later ShowBanner, StartCreate, StartEdit or CancelEdit replaces
        // or clears it; Reload leaves it as it is.
        if (!string.IsNullOrEmpty(_banner))
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "admin-categories__banner os-card admin-categories__banner--" + _bannerKind);
            builder.AddAttribute(38, Scope);
            builder.AddContent(39, _banner);
            builder.CloseElement();
        }

        // The loading text replaces the layout only while nothing has been loaded yet; later
        // reloads keep the existing tree visible while _loading is true.
        if (_loading && _all.Count == 0)
        {
            builder.OpenElement(40, "p");
            builder.AddAttribute(41, Scope);
            builder.AddContent(42, L["Categories_Loading"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "admin-categories__layout");
            builder.AddAttribute(45, Scope);

            builder.OpenElement(46, "aside");
            builder.AddAttribute(47, "class", "admin-categories__tree");
            builder.AddAttribute(48, Scope);
            if (_all.Count == 0)
            {
                builder.OpenElement(49, "p");
                builder.AddAttribute(50, Scope);
                builder.AddContent(51, L["Categories_Empty"].Value);
                builder.CloseElement();
            }
            else
            {
                // Roots and children use the same DisplayOrder-then-Name ordering as HandleDrop's
                // sibling list, so the index HandleDrop computes matches the row order on screen.
                var roots = _all.Where(c => c.ParentCategoryId is null).OrderBy(c => c.DisplayOrder).ThenBy(c => c.Name);
                foreach (var root in roots)
                    builder.AddContent(52, RenderNode(root, 0));
            }
            // Opens a blank editor with no parent, which makes a new root category.
            builder.OpenElement(53, "button");
            builder.AddAttribute(54, "type", "button");
            builder.AddAttribute(55, "class", "admin-categories__primary");
            builder.AddAttribute(56, "data-testid", "admin-categories-new-btn");
            builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartCreate(null)));
            builder.AddAttribute(58, Scope);
            builder.AddContent(59, L["Categories_NewTopLevel"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(60, "\n\n");

            builder.OpenElement(61, "section");
            builder.AddAttribute(62, "class", "admin-categories__editor");
            builder.AddAttribute(63, Scope);
            // The editor panel shows only while a create or edit is in progress, that is while
            // _editing is non-null.
            if (_editing is null)
            {
                builder.OpenElement(64, "p");
                builder.AddAttribute(65, "class", "admin-categories__placeholder");
                builder.AddAttribute(66, Scope);
                builder.AddContent(67, L["Categories_Placeholder"].Value);
                builder.CloseElement();
            }
            else
            {
                RenderEditor(builder);
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the form for _editing. The caller guarantees _editing is non-null, which the `!` uses
    /// throughout rely on.
    /// </summary>
    private void RenderEditor(RenderTreeBuilder builder)
    {
        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "os-card admin-categories__editor-card");
        builder.AddAttribute(70, "data-testid", "admin-category-editor");
        builder.AddAttribute(71, Scope);

        builder.OpenElement(72, "h2");
        builder.AddAttribute(73, Scope);
        // _editingId tells create from edit; it is null after StartCreate and set after StartEdit.
        builder.AddContent(74, _editingId.HasValue ? L["Categories_EditHeading"].Value : L["Categories_NewHeading"].Value);
        builder.CloseElement();

        if (_editingId.HasValue)
        {
            // Picks singular or plural words per count, e.g. 1 story and 3 sub-categories gives
            // the Story word and the Subcategories word for the format string.
            var storyWord = _editingStoryCount == 1 ? L["Categories_Word_Story"].Value : L["Categories_Word_Stories"].Value;
            var subWord = _editingSubCount == 1 ? L["Categories_Word_Subcategory"].Value : L["Categories_Word_Subcategories"].Value;
            builder.OpenElement(75, "p");
            builder.AddAttribute(76, "class", "admin-categories__usage");
            builder.AddAttribute(77, Scope);
            builder.AddContent(78, string.Format(L["Categories_Editor_StoryCount"].Value, _editingStoryCount, storyWord, _editingSubCount, subWord));
            builder.CloseElement();
        }

        builder.OpenElement(79, "label");
        builder.AddAttribute(80, Scope);
        builder.AddContent(81, L["Categories_Field_Slug"].Value);
        builder.OpenElement(82, "input");
        builder.AddAttribute(83, "data-testid", "admin-category-slug");
        builder.AddAttribute(84, "placeholder", L["Categories_Field_SlugPh"].Value);
        // Each field binds with onchange, so _editing is updated when the input commits its value
        // rather than on every keystroke.
        builder.AddAttribute(85, "value", BindConverter.FormatValue(_editing!.Slug));
        builder.AddAttribute(86, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _editing!.Slug = value!, _editing!.Slug));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(87, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(88, "\n");

        builder.OpenElement(89, "label");
        builder.AddAttribute(90, Scope);
        builder.AddContent(91, L["Categories_Field_NameEn"].Value);
        builder.OpenElement(92, "input");
        builder.AddAttribute(93, "data-testid", "admin-category-name-en");
        builder.AddAttribute(94, "value", BindConverter.FormatValue(_editing!.Name));
        builder.AddAttribute(95, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _editing!.Name = value!, _editing!.Name));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(96, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(97, "\n");

        builder.OpenElement(98, "label");
        builder.AddAttribute(99, Scope);
        builder.AddContent(100, L["Categories_Field_NameDe"].Value);
        builder.OpenElement(101, "input");
        builder.AddAttribute(102, "data-testid", "admin-category-name-de");
        builder.AddAttribute(103, "placeholder", L["Categories_Field_Optional"].Value);
        builder.AddAttribute(104, "value", BindConverter.FormatValue(_editing!.NameDe));
        builder.AddAttribute(105, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _editing!.NameDe = value, _editing!.NameDe));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(106, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(107, "\n");

        builder.OpenElement(108, "label");
        builder.AddAttribute(109, Scope);
        builder.AddContent(110, L["Categories_Field_DescEn"].Value);
        builder.OpenElement(111, "textarea");
        builder.AddAttribute(112, "rows", "2");
        builder.AddAttribute(113, "value", BindConverter.FormatValue(_editing!.Description));
        builder.AddAttribute(114, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _editing!.Description = value, _editing!.Description));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(115, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(116, "\n");

        builder.OpenElement(117, "label");
        builder.AddAttribute(118, Scope);
        builder.AddContent(119, L["Categories_Field_DescDe"].Value);
        builder.OpenElement(120, "textarea");
        builder.AddAttribute(121, "rows", "2");
        builder.AddAttribute(122, "placeholder", L["Categories_Field_Optional"].Value);
        builder.AddAttribute(123, "value", BindConverter.FormatValue(_editing!.DescriptionDe));
        builder.AddAttribute(124, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _editing!.DescriptionDe = value, _editing!.DescriptionDe));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(125, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(126, "\n");

        builder.OpenElement(127, "label");
        builder.AddAttribute(128, Scope);
        builder.AddContent(129, L["CoverStyle_Label"].Value);
        builder.OpenElement(130, "textarea");
        builder.AddAttribute(131, "data-testid", "admin-category-cover-style");
        builder.AddAttribute(132, "rows", "2");
        builder.AddAttribute(133, "placeholder", L["CoverStyle_Placeholder"].Value);
        builder.AddAttribute(134, "value", BindConverter.FormatValue(_editing!.CoverStyleDescriptor));
        builder.AddAttribute(135, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _editing!.CoverStyleDescriptor = value, _editing!.CoverStyleDescriptor));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(136, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(137, "\n");
        builder.OpenElement(138, "small");
        builder.AddAttribute(139, Scope);
        builder.AddContent(140, L["CoverStyle_Help"].Value);
        builder.CloseElement();

        // The hero section is shown only for existing categories, because the upload and delete
        // calls need a category id.
        if (_editingId.HasValue)
            RenderHero(builder);

        builder.OpenElement(195, "label");
        builder.AddAttribute(196, Scope);
        builder.AddContent(197, L["Categories_Field_Parent"].Value);
        builder.AddMarkupContent(198, "\n");
        builder.OpenElement(199, "select");
        // The empty-valued top-level option binds to a null ParentCategoryId, and each other
        // option's value is a category id.
        builder.AddAttribute(200, "value", BindConverter.FormatValue(_editing!.ParentCategoryId));
        builder.AddAttribute(201, "onchange", EventCallback.Factory.CreateBinder(this, (int? value) => _editing!.ParentCategoryId = value, _editing!.ParentCategoryId));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(202, Scope);
        builder.OpenElement(203, "option");
        builder.AddAttribute(204, "value");
        builder.AddAttribute(205, Scope);
        builder.AddContent(206, L["Categories_Field_TopLevel"].Value);
        builder.CloseElement();
        // A category can't become its own parent or the child of one of its descendants.
        var parentOptions = _all
            .Where(c => !_editingId.HasValue || (c.Id != _editingId.Value && !IsDescendantOf(c, _editingId.Value)))
            .OrderBy(c => CategoryPath(c));
        // Options are ordered by their full breadcrumb path, so each category lists right after
        // its ancestors (e.g. "Animals", "Animals › Dogs", then "Birds").
        foreach (var option in parentOptions)
        {
            builder.OpenElement(207, "option");
            builder.AddAttribute(208, "value", option.Id);
            builder.AddAttribute(209, Scope);
            builder.AddContent(210, CategoryPath(option));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(211, "\n\n");

        builder.OpenElement(212, "div");
        builder.AddAttribute(213, "class", "admin-categories__row");
        builder.AddAttribute(214, Scope);
        builder.OpenElement(215, "label");
        builder.AddAttribute(216, Scope);
        builder.AddContent(217, L["Categories_Field_DisplayOrder"].Value);
        builder.OpenElement(218, "input");
        builder.AddAttribute(219, "type", "number");
        // Formatted and parsed with the invariant culture, so the number input's value does not
        // depend on the user's locale.
        builder.AddAttribute(220, "value", BindConverter.FormatValue(_editing!.DisplayOrder, System.Globalization.CultureInfo.InvariantCulture));
        builder.AddAttribute(221, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _editing!.DisplayOrder = value, _editing!.DisplayOrder, System.Globalization.CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(222, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(223, "\n");
        builder.OpenElement(224, "label");
        builder.AddAttribute(225, Scope);
        builder.AddContent(226, L["Categories_Field_MinAge"].Value);
        builder.AddMarkupContent(227, "\n");
        builder.OpenElement(228, "select");
        builder.AddAttribute(229, "value", BindConverter.FormatValue(_editing!.RecommendedMinAge));
        builder.AddAttribute(230, "onchange", EventCallback.Factory.CreateBinder(this, (int? value) => _editing!.RecommendedMinAge = value, _editing!.RecommendedMinAge));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(231, Scope);
        builder.OpenElement(232, "option");
        builder.AddAttribute(233, "value");
        builder.AddAttribute(234, Scope);
        builder.AddContent(235, L["Categories_Field_Any"].Value);
        builder.CloseElement();
        // The "any" option binds to null; the other choices come from
        // StoryAgeRating.AllowedMinAges.
        foreach (var age in StoryAgeRating.AllowedMinAges)
        {
            builder.OpenElement(236, "option");
            builder.AddAttribute(237, "value", age);
            builder.AddAttribute(238, Scope);
            builder.AddContent(239, age);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(240, "\n\n");

        builder.OpenElement(241, "div");
        builder.AddAttribute(242, "class", "admin-categories__editor-actions");
        builder.AddAttribute(243, Scope);
        builder.OpenElement(244, "button");
        builder.AddAttribute(245, "class", "admin-categories__primary");
        builder.AddAttribute(246, "type", "button");
        builder.AddAttribute(247, "data-testid", "admin-category-save-btn");
        builder.AddAttribute(248, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        // Disabled while any _busy operation runs, which also prevents a double click from sending
        // two saves.
        builder.AddAttribute(249, "disabled", _busy);
        builder.AddAttribute(250, Scope);
        builder.AddContent(251, _busy ? L["Categories_Save_Busy"].Value : L["Categories_Save"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(252, "\n");
        builder.OpenElement(253, "button");
        builder.AddAttribute(254, "type", "button");
        builder.AddAttribute(255, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
        builder.AddAttribute(256, Scope);
        builder.AddContent(257, L["Categories_Cancel"].Value);
        builder.CloseElement();
        if (_editingId.HasValue)
        {
            // Reassign is offered only when there are stories and no sub-categories. For example,
            // 3 stories and 0 subs shows reassign; 3 stories and 2 subs shows the disabled delete;
            // 0 stories and 2 subs shows the disabled delete; 0 and 0 shows an enabled delete.
            if (_editingStoryCount > 0 && _editingSubCount == 0)
            {
                var storyWord = _editingStoryCount == 1 ? L["Categories_Word_Story"].Value : L["Categories_Word_Stories"].Value;
                builder.OpenElement(258, "button");
                builder.AddAttribute(259, "type", "button");
                builder.AddAttribute(260, "class", "admin-categories__danger");
                builder.AddAttribute(261, "disabled", _busy);
                builder.AddAttribute(262, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenReassign(_editingId!.Value)));
                builder.AddAttribute(263, Scope);
                builder.AddContent(264, string.Format(L["Categories_Reassign_Btn"].Value, _editingStoryCount, storyWord));
                builder.CloseElement();
            }
            else
            {
                // The tooltip explains why delete is disabled, checking stories before
                // sub-categories, and falls back to the normal title when deletion is allowed.
                var deleteTitle = _editingStoryCount > 0
                    ? L["Categories_Delete_Title_CantStories"].Value
                    : _editingSubCount > 0
                        ? L["Categories_Delete_Title_CantSubs"].Value
                        : L["Categories_Delete_Title_Ok"].Value;
                builder.OpenElement(265, "button");
                builder.AddAttribute(266, "type", "button");
                builder.AddAttribute(267, "class", "admin-categories__danger");
                builder.AddAttribute(268, "data-testid", "admin-category-delete-btn");
                // The same counts are checked again on the server; the Delete handler maps a
                // blocked outcome to an error banner.
                builder.AddAttribute(269, "disabled", _busy || _editingStoryCount > 0 || _editingSubCount > 0);
                builder.AddAttribute(270, "title", deleteTitle);
                builder.AddAttribute(271, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(_editingId!.Value)));
                builder.AddAttribute(272, Scope);
                builder.AddContent(273, L["Categories_Delete"].Value);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the category's own hero, or else the nearest ancestor's inherited hero, or else an
    /// empty state, along with the upload control and the remove control.
    /// </summary>
    private void RenderHero(RenderTreeBuilder builder)
    {
        // The category's own hero comes from the server row in _all, which the upload and remove
        // handlers patch in place, so the preview changes without a reload.
        var ownUrl = EditingRow?.HeroImageDisplayUrl;
        // The inherited lookup starts from the parent chosen in the form, not the saved parent, so
        // changing the parent dropdown changes the inherited preview before saving.
        var inherited = ownUrl != null ? null : FindInheritedHero(_editing!.ParentCategoryId);

        builder.OpenElement(141, "div");
        builder.AddAttribute(142, "class", "admin-categories__hero");
        builder.AddAttribute(143, "data-testid", "admin-category-hero-group");
        builder.AddAttribute(144, Scope);
        builder.OpenElement(145, "span");
        builder.AddAttribute(146, "class", "admin-categories__hero-label");
        builder.AddAttribute(147, Scope);
        builder.AddContent(148, L["Hero_Label"].Value);
        builder.CloseElement();

        builder.OpenElement(149, "div");
        builder.AddAttribute(150, "class", "admin-categories__hero-preview");
        builder.AddAttribute(151, Scope);
        // Three cases, in this order: own hero, then inherited hero (styled with the extra
        // inherited class), then the "none" placeholder.
        if (!string.IsNullOrEmpty(ownUrl))
        {
            builder.OpenElement(152, "img");
            builder.AddAttribute(153, "src", ownUrl);
            builder.AddAttribute(154, "alt", L["Hero_Label"].Value);
            builder.AddAttribute(155, "class", "admin-categories__hero-img");
            builder.AddAttribute(156, Scope);
            builder.CloseElement();
        }
        else if (inherited.HasValue)
        {
            builder.OpenElement(157, "img");
            builder.AddAttribute(158, "src", inherited.Value.Url);
            builder.AddAttribute(159, "alt", L["Hero_Label"].Value);
            builder.AddAttribute(160, "class", "admin-categories__hero-img admin-categories__hero-img--inherited");
            builder.AddAttribute(161, Scope);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(162, "div");
            builder.AddAttribute(163, "class", "admin-categories__hero-empty");
            builder.AddAttribute(164, Scope);
            builder.AddContent(165, L["Hero_None"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Names the ancestor the image is inherited from, and only when the image shown is not the
        // category's own.
        if (string.IsNullOrEmpty(ownUrl) && inherited.HasValue)
        {
            builder.OpenElement(166, "small");
            builder.AddAttribute(167, "class", "admin-categories__hero-hint");
            builder.AddAttribute(168, Scope);
            builder.AddContent(169, string.Format(L["Hero_Inherited"].Value, inherited.Value.Name));
            builder.CloseElement();
        }
        builder.OpenElement(170, "small");
        builder.AddAttribute(171, "class", "admin-categories__hero-hint");
        builder.AddAttribute(172, Scope);
        builder.AddContent(173, L["Hero_Help"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(174, "\n");

        builder.OpenElement(175, "div");
        builder.AddAttribute(176, "class", "admin-categories__hero-actions");
        builder.AddAttribute(177, Scope);
        builder.OpenElement(178, "span");
        builder.AddAttribute(179, "class", "admin-categories__hero-upload-label");
        builder.AddAttribute(180, Scope);
        builder.AddContent(181, L["Hero_Upload"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(182, "\n");
        // The accept list only narrows the browser's file picker; OnHeroFileSelected separately
        // enforces the size limit.
        builder.OpenComponent<InputFile>(183);
        builder.AddComponentParameter(184, "data-testid", "admin-category-hero-upload");
        builder.AddComponentParameter(185, "accept", "image/png,image/jpeg,image/webp");
        builder.AddComponentParameter(186, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnHeroFileSelected));
        builder.CloseComponent();
        // Remove is offered only for an uploaded own hero; an inherited one can't be removed from
        // a child.
        if (!string.IsNullOrEmpty(ownUrl))
        {
            builder.OpenElement(187, "button");
            builder.AddAttribute(188, "type", "button");
            builder.AddAttribute(189, "class", "admin-categories__hero-remove-btn");
            builder.AddAttribute(190, "data-testid", "admin-category-hero-remove");
            builder.AddAttribute(191, "disabled", _heroBusy);
            builder.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveHeroImage));
            builder.AddAttribute(193, Scope);
            builder.AddContent(194, L["Hero_Remove"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Modal for moving a category's stories to another category and then deleting it; it reads
    /// _reassignSource and _reassignTargetId and only renders when a source is set.
    /// </summary>
    private void RenderReassignDialog(RenderTreeBuilder builder, AdminCategoryDto source)
    {
        // The pronoun is chosen by count alongside the story word, so the body text agrees with
        // one story or several.
        var storyWord = source.StoryCount == 1 ? L["Categories_Word_Story"].Value : L["Categories_Word_Stories"].Value;
        var pronoun = source.StoryCount == 1 ? L["Categories_Reassign_Pronoun_It"].Value : L["Categories_Reassign_Pronoun_Them"].Value;

        builder.OpenElement(274, "div");
        builder.AddAttribute(275, "class", "confirm-dialog-overlay");
        builder.AddAttribute(276, "role", "dialog");
        builder.AddAttribute(277, "aria-modal", "true");
        builder.AddAttribute(278, "aria-labelledby", "reassign-dialog-title");
        builder.AddAttribute(279, Scope);
        builder.OpenElement(280, "div");
        builder.AddAttribute(281, "class", "confirm-dialog");
        // Stops clicks inside the dialog box from propagating to the overlay element.
        builder.AddEventStopPropagationAttribute(282, "onclick", true);
        builder.AddAttribute(283, Scope);

        builder.OpenElement(284, "h2");
        builder.AddAttribute(285, "class", "confirm-dialog__title");
        builder.AddAttribute(286, "id", "reassign-dialog-title");
        builder.AddAttribute(287, Scope);
        builder.AddContent(288, L["Categories_Reassign_Title"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(289, "\n");
        builder.OpenElement(290, "p");
        builder.AddAttribute(291, "class", "confirm-dialog__message");
        builder.AddAttribute(292, Scope);
        builder.AddContent(293, string.Format(L["Categories_Reassign_Body"].Value, source.Name, source.StoryCount, storyWord, pronoun));
        builder.CloseElement();
        builder.AddMarkupContent(294, "\n\n");

        builder.OpenElement(295, "label");
        builder.AddAttribute(296, "class", "admin-categories__reassign-label");
        builder.AddAttribute(297, "for", "reassign-target");
        builder.AddAttribute(298, Scope);
        builder.AddContent(299, L["Categories_Reassign_NewCategory"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(300, "\n");
        builder.OpenElement(301, "select");
        builder.AddAttribute(302, "id", "reassign-target");
        builder.AddAttribute(303, "class", "admin-categories__reassign-select");
        // Bound as an int, so the "pick one" option with value "0" resets the target to 0.
        builder.AddAttribute(304, "value", BindConverter.FormatValue(_reassignTargetId));
        builder.AddAttribute(305, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _reassignTargetId = value, _reassignTargetId));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(306, Scope);
        builder.OpenElement(307, "option");
        builder.AddAttribute(308, "value", "0");
        builder.AddAttribute(309, Scope);
        builder.AddContent(310, L["Categories_Reassign_PickOne"].Value);
        builder.CloseElement();
        var targets = _all
            .Where(c => c.Id != source.Id && !IsDescendantOf(c, source.Id))
            .OrderBy(CategoryPath);
        // Targets leave out the source and any of its descendants, sorted by breadcrumb path like
        // the parent picker.
        foreach (var target in targets)
        {
            builder.OpenElement(311, "option");
            builder.AddAttribute(312, "value", target.Id);
            builder.AddAttribute(313, Scope);
            builder.AddContent(314, CategoryPath(target));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(315, "\n\n");

        builder.OpenElement(316, "div");
        builder.AddAttribute(317, "class", "confirm-dialog__actions");
        builder.AddAttribute(318, Scope);
        builder.OpenElement(319, "button");
        builder.AddAttribute(320, "class", "os-btn os-btn-outline confirm-dialog__cancel");
        builder.AddAttribute(321, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelReassign));
        builder.AddAttribute(322, Scope);
        builder.AddContent(323, L["Categories_Cancel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(324, "\n");
        builder.OpenElement(325, "button");
        builder.AddAttribute(326, "class", "os-btn os-btn-primary confirm-dialog__confirm");
        // Disabled until a real target is chosen and while a request is running; ConfirmReassign
        // repeats the target check.
        builder.AddAttribute(327, "disabled", _busy || _reassignTargetId <= 0);
        builder.AddAttribute(328, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmReassign));
        builder.AddAttribute(329, Scope);
        builder.AddContent(330, _busy ? L["Categories_Reassign_Working"].Value : L["Categories_Reassign_Confirm"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Replaces the whole in-memory list with the API's current category list; the tree, pickers
    /// and paths are all rebuilt from it on the next render.
    /// </summary>
    private async Task Reload()
    {
        // Read auth state for the "logged in" side-effect (matches prior reads).
        _ = AuthState.IsLoggedIn;
        // Only affects the loading text when _all is still empty; see the check in RenderPageBody.
        _loading = true;
        var tree = await ApiClient.ListAdminCategoriesAsync();
        // Copied to a new list, so later in-place edits to DisplayOrder and hero fields act on the
        // page's own list.
        _all = tree.ToList();
        _loading = false;
    }

    /// <summary>
    /// Returns a fragment for one row and, recursively, its children. Children are found by
    /// scanning _all for ParentCategoryId == c.Id on every render, and depth grows by one per
    /// level.
    /// </summary>
    private RenderFragment RenderNode(AdminCategoryDto c, int depth) => __builder =>
    {
        // Sorted the same way as the roots and as HandleDrop, which keeps the on-screen order and
        // the drop index consistent.
        var children = _all.Where(x => x.ParentCategoryId == c.Id).OrderBy(x => x.DisplayOrder).ThenBy(x => x.Name).ToList();
        __builder.OpenElement(331, "div");
        // Adds the root modifier at depth 0 plus any drag classes from DragClassFor; when empty,
        // these leave extra spaces in the class string.
        __builder.AddAttribute(332, "class", $"admin-categories__node {(depth == 0 ? "admin-categories__node--root" : "")} {DragClassFor(c)}");
        // Exposes the nesting level as a CSS custom property, e.g. "--depth:2" for a grandchild.
        __builder.AddAttribute(333, "style", $"--depth:{depth}");
        // The whole row is draggable so the browser can start the drag from anywhere on it.
        __builder.AddAttribute(334, "draggable", "true");
        __builder.AddAttribute(335, "title", L["Categories_DragHandleLabel"].Value);
        __builder.AddAttribute(336, "data-testid", $"category-node-{c.Id}");
        __builder.AddAttribute(337, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => HandleDragStart(c)));
        // Stopping propagation keeps a drag started on a nested row from also reaching its
        // ancestor rows, which would overwrite the drag state with the outermost category.
        __builder.AddEventStopPropagationAttribute(337, "ondragstart", true);
        __builder.AddAttribute(338, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, args => HandleDragOver(c, args)));
        // Without a synchronous preventDefault on dragover the browser refuses to fire the drop event.
        __builder.AddEventPreventDefaultAttribute(339, "ondragover", true);
        __builder.AddAttribute(340, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, () => HandleDragLeave(c)));
        __builder.AddAttribute(341, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => HandleDrop(c)));
        __builder.AddEventPreventDefaultAttribute(342, "ondrop", true);   // sync preventDefault for navigation suppression
        __builder.AddAttribute(343, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, HandleDragEnd));
        // Clicking a row opens it for editing; stopping propagation means only the clicked
        // (innermost) row's StartEdit runs, not those of its ancestors.
        __builder.AddAttribute(344, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartEdit(c)));
        __builder.AddEventStopPropagationAttribute(345, "onclick", true);
        __builder.AddAttribute(346, Scope);
        __builder.OpenElement(347, "div");
        __builder.AddAttribute(348, "class", "admin-categories__node-row");
        __builder.AddAttribute(349, Scope);
        __builder.OpenElement(350, "span");
        __builder.AddAttribute(351, "class", "admin-categories__node-name");
        __builder.AddAttribute(352, Scope);
        __builder.AddContent(353, c.Name);
        __builder.CloseElement();
        __builder.AddMarkupContent(354, "\n");
        __builder.OpenElement(355, "span");
        __builder.AddAttribute(356, "class", "admin-categories__node-counts");
        __builder.AddAttribute(357, Scope);
        // The story-count chip is rendered only for non-zero counts; its tooltip pairs the number
        // with the singular or plural word.
        if (c.StoryCount > 0)
        {
            __builder.OpenElement(358, "span");
            __builder.AddAttribute(359, "class", "admin-categories__chip admin-categories__chip--info");
            __builder.AddAttribute(360, "title", $"{c.StoryCount} {(c.StoryCount == 1 ? L["Categories_Word_Story"].Value : L["Categories_Word_Stories"].Value)}");
            __builder.AddAttribute(361, Scope);
            __builder.AddContent(362, c.StoryCount);
            __builder.CloseElement();
        }
        __builder.OpenElement(363, "button");
        __builder.AddAttribute(364, "type", "button");
        __builder.AddAttribute(365, "class", "admin-categories__node-add");
        __builder.AddAttribute(366, "title", L["Categories_AddSub"].Value);
        __builder.AddAttribute(367, "data-testid", "admin-category-add-sub-btn");
        // Starts a new category under this row. Stopping propagation keeps the row's own click
        // handler from then replacing the create form with an edit form.
        __builder.AddAttribute(368, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartCreate(c.Id)));
        __builder.AddEventStopPropagationAttribute(369, "onclick", true);
        __builder.AddAttribute(370, Scope);
        __builder.AddContent(371, "+");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        if (children.Count > 0)
        {
            __builder.OpenElement(372, "div");
            __builder.AddAttribute(373, "class", "admin-categories__children");
            __builder.AddAttribute(374, Scope);
            foreach (var child in children)
                __builder.AddContent(375, RenderNode(child, depth + 1));
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    /// <summary>
    /// Opens a blank form for a new category, either at the top level (null) or under the given
    /// parent.
    /// </summary>
    private void StartCreate(int? parentId)
    {
        _editingId = null;
        _editingStoryCount = 0;
        _editingSubCount = 0;
        // DisplayOrder defaults to just after the current last sibling; see NextDisplayOrder.
        _editing = new UpsertAdminCategoryRequest
        {
            ParentCategoryId = parentId,
            DisplayOrder = NextDisplayOrder(parentId)
        };
        _banner = null;
    }

    /// <summary>
    /// Opens an existing category for editing and snapshots its counts, which drive the reassign
    /// and delete buttons.
    /// </summary>
    private void StartEdit(AdminCategoryDto c)
    {
        _editingId = c.Id;
        _editingStoryCount = c.StoryCount;
        _editingSubCount = c.SubCategoryCount;
        // Field-by-field copy into a new request object, so edits stay off the tree row until Save
        // and Reload.
        _editing = new UpsertAdminCategoryRequest
        {
            ParentCategoryId = c.ParentCategoryId,
            Name = c.Name,
            NameDe = c.NameDe,
            Slug = c.Slug,
            Description = c.Description,
            DescriptionDe = c.DescriptionDe,
            DisplayOrder = c.DisplayOrder,
            RecommendedMinAge = c.RecommendedMinAge,
            CoverStyleDescriptor = c.CoverStyleDescriptor
        };
        _banner = null;
    }

    /// <summary>
    /// Closes the editor. The counts keep their old values, but nothing reads them until
    /// StartCreate or StartEdit resets them.
    /// </summary>
    private void CancelEdit()
    {
        _editing = null;
        _editingId = null;
        _banner = null;
    }

    /// <summary>
    /// Validates, sends a create or an update depending on _editingId, and on success closes the
    /// editor and reloads the tree.
    /// </summary>
    private async Task Save()
    {
        if (_editing is null) return;
        // Name and slug are required; whitespace-only counts as empty, and no request is sent.
        if (string.IsNullOrWhiteSpace(_editing.Name) || string.IsNullOrWhiteSpace(_editing.Slug))
        {
            ShowBanner(L["Categories_Banner_NameSlugRequired"].Value, "error");
            return;
        }

        _busy = true;
        try
        {
            _ = AuthState.IsLoggedIn;
            AdminCategoryDto? saved;
            // With an id it updates that category; otherwise it creates one.
            if (_editingId is { } id)
                saved = await ApiClient.UpdateAdminCategoryAsync(id, _editing);
            else
                saved = await ApiClient.CreateAdminCategoryAsync(_editing);

            // A null result leaves the editor open with the typed values so the user can retry.
            if (saved is null) { ShowBanner(L["Categories_Banner_SaveFailed"].Value, "error"); return; }
            // Must be captured before CancelEdit, which clears _editingId and would make every
            // save look like a create.
            var wasEdit = _editingId is not null;
            CancelEdit();
            ShowBanner(wasEdit ? L["Categories_Banner_Updated"].Value : L["Categories_Banner_Created"].Value, "ok");
            // The banner is set before Reload and survives it, because Reload doesn't touch the
            // banner.
            await Reload();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Sends a plain delete and maps each outcome the server returns to a banner; only Deleted and
    /// NotFound reload the tree.
    /// </summary>
    private async Task Delete(int id)
    {
        _busy = true;
        try
        {
            _ = AuthState.IsLoggedIn;
            var outcome = await ApiClient.DeleteAdminCategoryAsync(id);
            // The blocked outcomes leave the editor open and the list unchanged, since nothing
            // changed on the server.
            switch (outcome)
            {
                case DeleteAdminCategoryOutcome.Deleted:
                    CancelEdit();
                    ShowBanner(L["Categories_Banner_Deleted"].Value, "ok");
                    await Reload();
                    break;
                case DeleteAdminCategoryOutcome.BlockedHasStories:
                    ShowBanner(L["Categories_Banner_HasStories"].Value, "error");
                    break;
                case DeleteAdminCategoryOutcome.BlockedHasSubCategories:
                    ShowBanner(L["Categories_Banner_HasSubs"].Value, "error");
                    break;
                case DeleteAdminCategoryOutcome.NotFound:
                    // Concurrent delete by another admin: another tab deleted the
                    // row between this tab's load and the click. Reload so the UI
                    // reflects the new server-side state and surface a clear hint.
                    ShowBanner(L["Categories_Banner_NotFound"].Value, "error");
                    await Reload();
                    break;
                default:
                    // Any other outcome value gets the generic delete-failed banner.
                    ShowBanner(L["Categories_Banner_DeleteFailed"].Value, "error");
                    break;
            }
        }
        finally
        {
            _busy = false;
        }
    }

    // ---------------------------------------------------------------- hero image

    /// <summary>The server DTO row for the category currently being edited (null for create).</summary>
    private AdminCategoryDto? EditingRow =>
        _editingId is { } id ? _all.FirstOrDefault(c => c.Id == id) : null;

    /// <summary>
    /// Walks the parent chain from the supplied parent id and returns the first (nearest)
    /// ancestor that has its own uploaded hero. Null when no ancestor has one - the UI
    /// then shows the "no hero" empty-state.
    /// </summary>
    private (string Name, string Url)? FindInheritedHero(int? parentId)
    {
        // Walks up from the given parent. It stops at the first ancestor with a hero, at a missing
        // id, at a root, or after MaxTreeDepth hops. For example, for parent 5 → 2 → root 1 where
        // only 1 has a hero, it returns category 1's name and URL after three lookups.
        var cursor = parentId;
        for (var hops = 0; cursor is not null && hops < MaxTreeDepth; hops++)
        {
            var ancestor = _all.FirstOrDefault(c => c.Id == cursor.Value);
            // A parent id that isn't in _all ends the walk with no inherited hero.
            if (ancestor is null) break;
            if (!string.IsNullOrEmpty(ancestor.HeroImageDisplayUrl))
                return (ancestor.Name, ancestor.HeroImageDisplayUrl!);
            cursor = ancestor.ParentCategoryId;
        }
        return null;
    }

    /// <summary>
    /// Uploads a chosen image for the category being edited and patches its row in _all so the
    /// preview changes immediately.
    /// </summary>
    private async Task OnHeroFileSelected(InputFileChangeEventArgs args)
    {
        _ = AuthState.IsLoggedIn;
        // Does nothing when no file is given or no existing category is open.
        if (args.File is null || _editingId is not { } id) return;
        // Files over MaxHeroBytes are rejected before any stream is opened or request sent.
        if (args.File.Size > MaxHeroBytes)
        {
            ShowBanner(L["Categories_Banner_SaveFailed"].Value, "error");
            return;
        }

        _heroBusy = true;
        try
        {
            // OpenReadStream also takes MaxHeroBytes as its read limit; the stream is disposed
            // when the try block exits.
            await using var stream = args.File.OpenReadStream(MaxHeroBytes);
            var result = await ApiClient.UploadCategoryHeroImageAsync(
                id, stream, args.File.Name, args.File.ContentType);
            if (result is null)
            {
                ShowBanner(L["Categories_Banner_SaveFailed"].Value, "error");
                return;
            }
            // Update the in-memory row so the preview swaps immediately.
            var row = EditingRow;
            if (row is not null)
            {
                // BlobName goes into HeroImageUrl and DisplayUrl into HeroImageDisplayUrl;
                // RenderHero reads only the display URL.
                row.HeroImageUrl = result.BlobName;
                row.HeroImageDisplayUrl = result.DisplayUrl;
            }
        }
        finally
        {
            _heroBusy = false;
        }
    }

    /// <summary>
    /// Deletes the own hero on the server, then clears both URL fields on the row, so the preview
    /// falls back to an inherited hero or the empty state.
    /// </summary>
    private async Task RemoveHeroImage()
    {
        _ = AuthState.IsLoggedIn;
        if (_editingId is not { } id) return;
        _heroBusy = true;
        try
        {
            var deleted = await ApiClient.DeleteCategoryHeroImageAsync(id);
            if (!deleted)
            {
                ShowBanner(L["Categories_Banner_SaveFailed"].Value, "error");
                return;
            }
            var row = EditingRow;
            if (row is not null)
            {
                // Both fields are cleared so ownUrl becomes null and the inherited lookup runs
                // again on the next render.
                row.HeroImageUrl = null;
                row.HeroImageDisplayUrl = null;
            }
        }
        finally
        {
            _heroBusy = false;
        }
    }

    // ---------------------------------------------------------------- reassign-then-delete

    private void OpenReassign(int sourceId)
    {
        // If the id is not in _all, the source stays null and no dialog opens.
        _reassignSource = _all.FirstOrDefault(c => c.Id == sourceId);
        _reassignTargetId = 0;
    }

    /// <summary>
    /// Closing the dialog also resets the picked target, so reopening always starts at "pick one".
    /// </summary>
    private void CancelReassign()
    {
        _reassignSource = null;
        _reassignTargetId = 0;
    }

    /// <summary>
    /// Two steps: move the source's stories to the target, then try to delete the now-empty source.
    /// Each delete outcome gets its own banner, and the tree is reloaded afterwards.
    /// </summary>
    private async Task ConfirmReassign()
    {
        if (_reassignSource is null || _reassignTargetId <= 0) return;
        var sourceId = _reassignSource.Id;
        // Resolve display names BEFORE the API round-trip so the success banner
        // can reference them even after the local _all snapshot is replaced by Reload().
        var sourceName = _reassignSource.Name;
        var targetId = _reassignTargetId;
        // If the target isn't in _all, the banner uses an empty name instead of failing.
        var targetName = _all.FirstOrDefault(c => c.Id == targetId)?.Name ?? string.Empty;

        _busy = true;
        try
        {
            _ = AuthState.IsLoggedIn;
            // A null result means the move did not happen; the dialog stays open so another target
            // can be tried.
            var moved = await ApiClient.ReassignAdminCategoryStoriesAsync(sourceId, targetId);
            if (moved is null)
            {
                ShowBanner(L["Categories_Banner_ReassignFailed"].Value, "error");
                return;
            }

            // Close the modal now that the rehome is committed. The follow-up delete
            // attempt below can still fail (e.g. concurrent sub-category creation)
            // and we'll surface that as a banner refining the message.
            CancelReassign();

            // Moved is the count the server reports, which can differ from the StoryCount the
            // dialog showed.
            var storyWord = moved.Moved == 1
                ? L["Categories_Word_Story"].Value
                : L["Categories_Word_Stories"].Value;

            // The delete is sent only after the move has succeeded, so a category that still has
            // stories is never the subject of this delete.
            var deleteOutcome = await ApiClient.DeleteAdminCategoryAsync(sourceId);
            switch (deleteOutcome)
            {
                case DeleteAdminCategoryOutcome.Deleted:
                    CancelEdit();
                    ShowBanner(
                        string.Format(L["Categories_Banner_ReassignAndDeleted"].Value, moved.Moved, storyWord, sourceName, targetName),
                        "ok");
                    await Reload();
                    break;
                case DeleteAdminCategoryOutcome.BlockedHasSubCategories:
                    // Stories are moved but a new sub-category appeared concurrently.
                    // Don't surface as an error - the move itself succeeded - just
                    // explain the residual state and let the admin try again.
                    ShowBanner(
                        string.Format(L["Categories_Banner_ReassignNotDeleted"].Value, moved.Moved, storyWord, sourceName, targetName),
                        "info");
                    await Reload();
                    break;
                // Covers outcomes other than Deleted and BlockedHasSubCategories, such as
                // BlockedHasStories or NotFound; the banner still reports the completed move.
                default:
                    ShowBanner(
                        string.Format(L["Categories_Banner_ReassignedDeleteFailed"].Value, moved.Moved, storyWord, sourceName, targetName),
                        "error");
                    await Reload();
                    break;
            }
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// CSS classes to attach to a node when it's an active drag source or the current
    /// drop target, so the stylesheet can mark where the dragged row will land.
    /// </summary>
    private string DragClassFor(AdminCategoryDto c)
    {
        // Returns zero, one or two class names joined by spaces; a row can't be both the dragged
        // row and the drop target, because HandleDragOver ignores the dragged row itself.
        var classes = new List<string>();
        if (_draggingId == c.Id) classes.Add("admin-categories__node--dragging");
        if (_dropTargetId == c.Id) classes.Add(_dropAbove ? "admin-categories__node--drop-above" : "admin-categories__node--drop-below");
        return string.Join(' ', classes);
    }

    /// <summary>
    /// Records the dragged row and its parent; the parent is what limits drops to siblings. Any
    /// stale drop target is cleared.
    /// </summary>
    private void HandleDragStart(AdminCategoryDto c)
    {
        _draggingId = c.Id;
        _draggingParentId = c.ParentCategoryId;
        _dropTargetId = null;
    }

    /// <summary>
    /// Splits the hovered row into top / bottom halves using the pointer's
    /// <see cref="DragEventArgs"/> offset and renders the drop indicator on
    /// whichever half the cursor is in.
    /// </summary>
    private void HandleDragOver(AdminCategoryDto c, DragEventArgs args)
    {
        // Only show drop indicators on rows with the same parent as the one being dragged.
        if (_draggingId is null || _draggingId == c.Id) return;
        // Both null (root rows) counts as the same parent, so top-level categories can be
        // reordered among themselves.
        if (c.ParentCategoryId != _draggingParentId) return;
        // OffsetY is the pointer y inside the row. Above the row midline =
        // insert before; below = insert after.
        var above = args.OffsetY < 18;  // half of the rendered row height (36px)
        // dragover fires repeatedly while the pointer moves, so a re-render is requested only when
        // the target row or its half changes.
        if (_dropTargetId != c.Id || _dropAbove != above)
        {
            _dropTargetId = c.Id;
            _dropAbove = above;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Clears the indicator only if this row is the current target, so a leave event from a row
    /// that was never the target doesn't erase another row's indicator.
    /// </summary>
    private void HandleDragLeave(AdminCategoryDto c)
    {
        if (_dropTargetId == c.Id)
        {
            _dropTargetId = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Sends the affected sibling group's new id-order up to the API. On failure
    /// the tree is reloaded so the display reflects the server's order.
    /// </summary>
    private async Task HandleDrop(AdminCategoryDto target)
    {
        // A drop with no drag in progress, for example something dragged in from outside the tree,
        // is ignored.
        if (_draggingId is null) return;
        if (_draggingId == target.Id) { HandleDragEnd(); return; }
        if (target.ParentCategoryId != _draggingParentId) { HandleDragEnd(); return; }

        // The drag fields are copied into locals before HandleDragEnd clears them, and the rest of
        // the method uses only the locals.
        var draggedId = _draggingId!.Value;
        var parentId = _draggingParentId;
        var dropAbove = _dropAbove;
        HandleDragEnd();

        // Build the new id-order by simulating the move locally first so the UI
        // update happens instantaneously; the server write happens after.
        var siblings = _all.Where(c => c.ParentCategoryId == parentId).OrderBy(c => c.DisplayOrder).ThenBy(c => c.Name).ToList();
        // Sibling list sorted like the rendered rows; if the dragged row is gone (for example
        // after a reload), the drop does nothing.
        var dragged = siblings.FirstOrDefault(c => c.Id == draggedId);
        if (dragged is null) return;
        siblings.Remove(dragged);

        // The target index is found after the dragged row is removed. Example: A, B, C with C
        // dropped above A becomes [A, B], index 0, insert at 0, giving C, A, B; A dropped below C
        // becomes [B, C], index 1, insert at 2, giving B, C, A.
        var targetIndex = siblings.FindIndex(c => c.Id == target.Id);
        if (targetIndex < 0) return;
        // Top half inserts before the target and bottom half inserts after it.
        var insertAt = dropAbove ? targetIndex : targetIndex + 1;
        siblings.Insert(insertAt, dragged);

        var newOrder = siblings.Select(c => c.Id).ToList();

        // Optimistic local update: re-stamp the affected siblings' DisplayOrder
        // values (10, 20, ...) so the UI already reflects the new order before
        // the round trip.
        for (var i = 0; i < siblings.Count; i++) siblings[i].DisplayOrder = (i + 1) * DisplayOrderStep;
        // Requests a render of the re-stamped order before the API call is awaited; the new values
        // are written straight into the DTOs in _all.
        StateHasChanged();

        _busy = true;
        try
        {
            _ = AuthState.IsLoggedIn;
            // Only the parent id and the full ordered id list of that sibling group are sent; the
            // server assigns the stored order.
            var ok = await ApiClient.ReorderAdminCategoriesAsync(parentId, newOrder);
            // On success the optimistic DisplayOrder values stay, with no reload.
            if (ok) { ShowBanner(L["Categories_Banner_Reordered"].Value, "ok"); return; }
            // Surface the failure and reload the tree from the server so the
            // visual is once again canonical.
            ShowBanner(L["Categories_Banner_ReorderFailed"].Value, "error");
            await Reload();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Resets every drag field; it runs from the dragend event and from HandleDrop, whichever comes
    /// first.
    /// </summary>
    private void HandleDragEnd()
    {
        _draggingId = null;
        _draggingParentId = null;
        _dropTargetId = null;
        _dropAbove = false;
    }

    /// <summary>
    /// Sets both the text and the kind; the kind must be a suffix that has a matching banner
    /// modifier class.
    /// </summary>
    private void ShowBanner(string message, string kind)
    {
        _banner = message;
        _bannerKind = kind;
    }

    /// <summary>
    /// Walks up the parent chain from <paramref name="candidate"/> looking for
    /// <paramref name="ancestorId"/>; stops after <see cref="MaxTreeDepth"/> hops so
    /// malformed data (a → b → a) can never spin forever. Used to exclude cycle-causing
    /// candidates from the parent dropdown when editing.
    /// </summary>
    private bool IsDescendantOf(AdminCategoryDto candidate, int ancestorId)
    {
        // Walks the candidate's ancestors looking for ancestorId. Example: with chain 7 → 4 → 1,
        // IsDescendantOf(7's row, 1) checks 4 and then 1, and returns true on the second hop.
        var cursor = candidate.ParentCategoryId;
        for (var hops = 0; cursor is not null && hops < MaxTreeDepth; hops++)
        {
            if (cursor.Value == ancestorId) return true;
            var next = _all.FirstOrDefault(c => c.Id == cursor.Value);
            cursor = next?.ParentCategoryId;
        }
        return candidate.Id == ancestorId; // self-show guard catches the trivial case
    }

    /// <summary>Builds the breadcrumb-style display path 'parent › grand › leaf' for the parent-picker options.</summary>
    private string CategoryPath(AdminCategoryDto c)
    {
        // The path starts with the category's own name, and each ancestor found is inserted in
        // front, e.g. Dogs, then Animals › Dogs.
        var segments = new List<string> { c.Name };
        var cursor = c.ParentCategoryId;
        // Stops at a root, at an id missing from _all (leaving a shortened path), or after
        // MaxTreeDepth hops.
        for (var hops = 0; cursor is not null && hops < MaxTreeDepth; hops++)
        {
            var parent = _all.FirstOrDefault(x => x.Id == cursor.Value);
            if (parent is null) break;
            segments.Insert(0, parent.Name);
            cursor = parent.ParentCategoryId;
        }
        return string.Join(" › ", segments);
    }

    /// <summary>
    /// Returns the DisplayOrder that places a new category after its existing siblings under the
    /// given parent (null means the roots).
    /// </summary>
    private int NextDisplayOrder(int? parentId)
    {
        var siblings = _all.Where(c => c.ParentCategoryId == parentId).ToList();
        // With no siblings it gives 10; with siblings at 10, 20 and 35 it gives 45, so the new row
        // sorts last even if earlier values were uneven.
        return siblings.Count == 0 ? DisplayOrderStep : siblings.Max(c => c.DisplayOrder) + DisplayOrderStep;
    }
}
