/*
 * Renders and drives an admin page for listing, creating, editing, deleting and ordering
 * collections, and for managing the ordered stories inside one collection. All data comes from
 * IGarreLorApiClient. Reload fetches the whole list into _all, and every later change either
 * patches _all from the server's response or calls Reload again. BuildRenderTree builds the markup
 * by hand, delegating to BuildPageContent, BuildEditor, BuildStoryShelf and the RenderRow and
 * RenderStoryRow fragments. These read private fields (editing state, busy flag, banner, drag
 * state) that the event handlers change before Blazor re-renders. Edits go into a detached request
 * copy, while EditingRow looks up the live row by id.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Admin;

namespace GarreLor.App.Shared.Pages.AdminPages;

/// <summary>Route component class for the admin collections management page.</summary>
[Route("/admin/collections")]
public class Collections : ComponentBase
{
    /// <summary>
    /// Added as an attribute with no value to every element this component emits. The raw SVG
    /// markup in the header repeats the same literal text, and that text does not follow this
    /// constant if the constant is changed.
    /// </summary>
    private const string Scope = "b-mvt32g9u3l";

    /// <summary>
    /// Blazor assigns injected properties before OnInitializedAsync runs, so the null! initializers
    /// are never what the handlers below see.
    /// </summary>
    [Inject] private IStringLocalizer<AdminCollectionsResource> L { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;

    /// <summary>
    /// Every collection from the last Reload, in the order the server returned them. The sidebar
    /// and HandleDrop sort it themselves by DisplayOrder, then Title. HandleDrop, ReplaceInList and
    /// Reload replace or change its contents.
    /// </summary>
    private List<AdminCollectionDto> _all = [];
    /// <summary>
    /// Starts true because Blazor renders once while OnInitializedAsync is still awaiting the list.
    /// That first render must show the loading text, not the empty-list message.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Raised for the duration of each server change. It disables the save, delete, confirm, add
    /// and remove buttons. Every handler that sets it clears it in a finally block, so a call that
    /// throws still re-enables those buttons.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// A null or empty _banner hides the banner. _bannerKind is appended as a CSS modifier: "ok"
    /// gives admin-collections__banner--ok and "error" gives admin-collections__banner--error.
    /// </summary>
    private string? _banner;
    private string _bannerKind = "info";

    /// <summary>
    /// This pair encodes the editor mode. With _editing null there is no editor. With _editing set
    /// and _editingId null, a new collection is being created. With both set, the row with that id
    /// is being edited. Only the last mode shows the delete button and the story shelf.
    /// </summary>
    private int? _editingId;
    private UpsertAdminCollectionRequest? _editing;

    /// <summary>
    /// A non-null id makes BuildRenderTree show the confirmation overlay. The title is copied when
    /// the dialog opens, so the message text does not depend on _all afterwards.
    /// </summary>
    private int? _deleteConfirmId;
    private string _deleteConfirmTitle = string.Empty;

    /// <summary>
    /// _storySearched separates "not searched yet" from "searched and found nothing", so the
    /// no-results message appears only after a search has completed.
    /// </summary>
    private string _storyQuery = string.Empty;
    private List<StoryDto> _storyResults = [];
    private bool _storySearching;
    private bool _storySearched;

    /// <summary>
    /// Drag state for reordering collections. _draggingId is the row being dragged and
    /// _dropTargetId is the row under the pointer. _dropAbove says whether the drop would insert
    /// before that row. These only feed CSS classes until HandleDrop reads them.
    /// </summary>
    private int? _draggingId;
    private int? _dropTargetId;
    private bool _dropAbove;

    /// <summary>
    /// The same three values for reordering stories on the open collection's shelf. They are kept
    /// apart from the collection drag state and hold a StoryId rather than a collection Id.
    /// </summary>
    private int? _draggingStoryId;
    private int? _dropStoryTargetId;
    private bool _dropStoryAbove;

    protected override async Task OnInitializedAsync()
    {
        await Reload();
    }

    /// <summary>
    /// Replaces _all with a fresh list from the server. _editing and _editingId are left alone, so
    /// an open editor keeps its unsaved field values, while EditingRow picks up the refreshed
    /// stories and cover for the same id.
    /// </summary>
    private async Task Reload()
    {
        _ = AuthState.IsLoggedIn;
        _loading = true;
        var rows = await ApiClient.ListAdminCollectionsAsync();
        _all = rows.ToList();
        _loading = false;
    }

    /// <summary>Collection row being edited, or null when nothing is selected.</summary>
    private AdminCollectionDto? EditingRow =>
        _editingId is null ? null : _all.FirstOrDefault(c => c.Id == _editingId.Value);

    // ── Markup ──────────────────────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The integer passed first to each builder call is the sequence number Blazor uses to diff
        // one render against the next. Each call site keeps its own constant, including those
        // inside loops, so any new element needs fresh numbers that are not already in use.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["Collections_PageTitle"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        // AuthGate receives the Catalogue.Manage policy and a test id for its denied state, and it
        // gets BuildPageContent as its child content. What it renders beyond that depends on
        // AuthGate itself.
        builder.OpenComponent<AuthGate>(4);
        builder.AddComponentParameter(5, "Policy", "Catalogue.Manage");
        builder.AddComponentParameter(6, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();

        // The delete overlay is rendered outside AuthGate whenever _deleteConfirmId is set. The
        // only place that sets it is OpenDeleteConfirm, which the editor's delete button calls.
        if (_deleteConfirmId is not null)
        {
            builder.OpenElement(261, "div");
            builder.AddAttribute(262, "class", "confirm-dialog-overlay");
            builder.AddAttribute(263, "role", "dialog");
            builder.AddAttribute(264, "aria-modal", "true");
            builder.AddAttribute(265, "aria-labelledby", "delete-collection-dialog-title");
            builder.AddAttribute(266, Scope);

            builder.OpenElement(267, "div");
            builder.AddAttribute(268, "class", "confirm-dialog");
            // Stopping propagation keeps clicks inside the dialog box from bubbling up to the
            // overlay element and its ancestors.
            builder.AddEventStopPropagationAttribute(269, "onclick", true);
            builder.AddAttribute(270, Scope);

            builder.OpenElement(271, "h2");
            builder.AddAttribute(272, "class", "confirm-dialog__title");
            builder.AddAttribute(273, "id", "delete-collection-dialog-title");
            builder.AddAttribute(274, Scope);
            builder.AddContent(275, L["Collections_Delete_Title"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(276, "\r\n            ");

            builder.OpenElement(277, "p");
            builder.AddAttribute(278, "class", "confirm-dialog__message");
            builder.AddAttribute(279, Scope);
            // The title copied in OpenDeleteConfirm is passed as the format argument to the
            // localized body text.
            builder.AddContent(280, string.Format(L["Collections_Delete_Body"].Value, _deleteConfirmTitle));
            builder.CloseElement();
            builder.AddMarkupContent(281, "\r\n\r\n            ");

            builder.OpenElement(282, "div");
            builder.AddAttribute(283, "class", "confirm-dialog__actions");
            builder.AddAttribute(284, Scope);

            builder.OpenElement(285, "button");
            builder.AddAttribute(286, "class", "os-btn os-btn-outline confirm-dialog__cancel");
            // Cancel is not disabled by _busy, so the dialog can be closed while a delete is in
            // flight. ConfirmDelete has already copied the id, so the request carries on either
            // way.
            builder.AddAttribute(287, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDelete));
            builder.AddAttribute(288, Scope);
            builder.AddContent(289, L["Collections_Cancel"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(290, "\r\n                ");

            builder.OpenElement(291, "button");
            builder.AddAttribute(292, "class", "os-btn os-btn-primary confirm-dialog__confirm");
            // While ConfirmDelete awaits the server, the confirm button is disabled and shows the
            // working label, so it cannot send a second request for the same id.
            builder.AddAttribute(293, "disabled", _busy);
            builder.AddAttribute(294, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDelete));
            builder.AddAttribute(295, Scope);
            builder.AddContent(296, _busy ? L["Collections_Delete_Working"].Value : L["Collections_Delete_Confirm"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Builds the body handed to AuthGate. It holds a header with a back button, two hints and an
    /// optional banner, followed by either the loading text or a two-column layout with the
    /// collection list on one side and the editor on the other.
    /// </summary>
    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "admin-collections os-page");
        builder.AddAttribute(10, "data-testid", "admin-collections-page");
        builder.AddAttribute(11, Scope);

        builder.OpenElement(12, "header");
        builder.AddAttribute(13, "class", "admin-collections__header");
        builder.AddAttribute(14, Scope);
        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "class", "os-page__back-btn");
        builder.AddAttribute(17, "type", "button");
        // The back button navigates to /admin.
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
        builder.AddAttribute(19, "aria-label", L["Collections_BackToAdmin"].Value);
        builder.AddAttribute(20, Scope);
        builder.AddMarkupContent(21, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-mvt32g9u3l><path d=\"M19 12H5M12 5l-7 7 7 7\" b-mvt32g9u3l></path></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(22, "\r\n            ");
        builder.OpenElement(23, "h1");
        builder.AddAttribute(24, Scope);
        builder.AddContent(25, L["Collections_Title"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(26, "\r\n\r\n        ");

        builder.OpenElement(27, "p");
        builder.AddAttribute(28, "class", "admin-collections__hint");
        builder.AddAttribute(29, Scope);
        builder.AddContent(30, L["Collections_Intro"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(31, "\r\n        ");
        builder.OpenElement(32, "p");
        builder.AddAttribute(33, "class", "admin-collections__hint admin-collections__hint--drag");
        builder.AddAttribute(34, Scope);
        builder.AddContent(35, L["Collections_DragHint"].Value);
        builder.CloseElement();

        // The banner is shown until ShowBanner replaces it or one of StartCreate, StartEdit or
        // CancelEdit clears it.
        if (!string.IsNullOrEmpty(_banner))
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "admin-collections__banner os-card admin-collections__banner--" + _bannerKind);
            builder.AddAttribute(38, Scope);
            builder.AddContent(39, _banner);
            builder.CloseElement();
        }

        // The loading text replaces the layout only while a load is pending and no rows are held
        // yet. Later reloads keep the current list on screen instead of flashing the loading text.
        if (_loading && _all.Count == 0)
        {
            builder.OpenElement(40, "p");
            builder.AddAttribute(41, Scope);
            builder.AddContent(42, L["Collections_Loading"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "admin-collections__layout");
            builder.AddAttribute(45, Scope);

            builder.OpenElement(46, "aside");
            builder.AddAttribute(47, "class", "admin-collections__list");
            builder.AddAttribute(48, Scope);
            // With no collections the empty message is shown, but the New button below is still
            // rendered so the first collection can be created.
            if (_all.Count == 0)
            {
                builder.OpenElement(49, "p");
                builder.AddAttribute(50, Scope);
                builder.AddContent(51, L["Collections_Empty"].Value);
                builder.CloseElement();
            }
            else
            {
                // Rows are sorted by DisplayOrder, with ties broken by Title. HandleDrop builds
                // its index list with exactly this ordering, so a drop lands where the user sees
                // it. Any change to the sort has to be made in both places.
                foreach (var row in _all.OrderBy(c => c.DisplayOrder).ThenBy(c => c.Title))
                    builder.AddContent(52, RenderRow(row));
            }
            builder.OpenElement(53, "button");
            builder.AddAttribute(54, "type", "button");
            builder.AddAttribute(55, "class", "admin-collections__primary");
            builder.AddAttribute(56, "data-testid", "admin-collections-new-btn");
            builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartCreate));
            builder.AddAttribute(58, Scope);
            builder.AddContent(59, L["Collections_New"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(60, "\r\n\r\n                ");

            builder.OpenElement(61, "section");
            builder.AddAttribute(62, "class", "admin-collections__editor");
            builder.AddAttribute(63, Scope);
            // Until StartCreate or StartEdit fills _editing, the editor column shows only a
            // placeholder.
            if (_editing is null)
            {
                builder.OpenElement(64, "p");
                builder.AddAttribute(65, "class", "admin-collections__placeholder");
                builder.AddAttribute(66, Scope);
                builder.AddContent(67, L["Collections_Placeholder"].Value);
                builder.CloseElement();
            }
            else
            {
                BuildEditor(builder);
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the form for _editing. It is called only when _editing is non-null, which is why the
    /// first field dereferences it with the null-forgiving operator. Inputs write straight into the
    /// request object, and nothing reaches the server until Save runs.
    /// </summary>
    private void BuildEditor(RenderTreeBuilder builder)
    {
        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "os-card admin-collections__editor-card");
        builder.AddAttribute(70, "data-testid", "admin-collection-editor");
        builder.AddAttribute(71, Scope);

        builder.OpenElement(72, "h2");
        builder.AddAttribute(73, Scope);
        builder.AddContent(74, _editingId is not null ? L["Collections_EditHeading"].Value : L["Collections_NewHeading"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(75, "\r\n\r\n                            ");

        builder.OpenElement(76, "label");
        builder.AddAttribute(77, Scope);
        builder.AddContent(78, L["Collections_Field_Slug"].Value);
        builder.OpenElement(79, "input");
        builder.AddAttribute(80, "data-testid", "admin-collection-slug");
        builder.AddAttribute(81, "placeholder", L["Collections_Field_SlugPh"].Value);
        builder.AddAttribute(82, "value", BindConverter.FormatValue(_editing!.Slug));
        // CreateBinder on onchange copies the input's text into _editing when the change is
        // committed, not on every keystroke. SetUpdatesAttributeName tells the renderer that this
        // event updates the element's value attribute. The other text fields follow the same
        // pattern.
        builder.AddAttribute(83, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _editing!.Slug = value, _editing.Slug));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(84, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(85, "\r\n                            ");

        builder.OpenElement(86, "label");
        builder.AddAttribute(87, Scope);
        builder.AddContent(88, L["Collections_Field_TitleEn"].Value);
        builder.OpenElement(89, "input");
        builder.AddAttribute(90, "data-testid", "admin-collection-title-en");
        builder.AddAttribute(91, "value", BindConverter.FormatValue(_editing.Title));
        builder.AddAttribute(92, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _editing!.Title = value, _editing.Title));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(93, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(94, "\r\n                            ");

        builder.OpenElement(95, "label");
        builder.AddAttribute(96, Scope);
        builder.AddContent(97, L["Collections_Field_TitleDe"].Value);
        builder.OpenElement(98, "input");
        builder.AddAttribute(99, "data-testid", "admin-collection-title-de");
        builder.AddAttribute(100, "placeholder", L["Collections_Field_Optional"].Value);
        builder.AddAttribute(101, "value", BindConverter.FormatValue(_editing.TitleDe));
        builder.AddAttribute(102, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _editing!.TitleDe = value, _editing.TitleDe));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(103, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(104, "\r\n                            ");

        builder.OpenElement(105, "label");
        builder.AddAttribute(106, Scope);
        builder.AddContent(107, L["Collections_Field_IntroEn"].Value);
        builder.OpenElement(108, "textarea");
        builder.AddAttribute(109, "data-testid", "admin-collection-intro-en");
        builder.AddAttribute(110, "rows", "8");
        builder.AddAttribute(111, "value", BindConverter.FormatValue(_editing.Intro));
        builder.AddAttribute(112, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _editing!.Intro = value, _editing.Intro));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(113, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(114, "\r\n                            ");

        builder.OpenElement(115, "label");
        builder.AddAttribute(116, Scope);
        builder.AddContent(117, L["Collections_Field_IntroDe"].Value);
        builder.OpenElement(118, "textarea");
        builder.AddAttribute(119, "data-testid", "admin-collection-intro-de");
        builder.AddAttribute(120, "rows", "8");
        builder.AddAttribute(121, "placeholder", L["Collections_Field_Optional"].Value);
        builder.AddAttribute(122, "value", BindConverter.FormatValue(_editing.IntroDe));
        builder.AddAttribute(123, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _editing!.IntroDe = value, _editing.IntroDe));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(124, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(125, "\r\n\r\n                            ");

        builder.OpenElement(126, "label");
        builder.AddAttribute(127, Scope);
        builder.AddContent(128, L["Collections_Field_CoverUrl"].Value);
        builder.OpenElement(129, "input");
        builder.AddAttribute(130, "data-testid", "admin-collection-cover-url");
        builder.AddAttribute(131, "placeholder", L["Collections_Field_CoverUrlPh"].Value);
        builder.AddAttribute(132, "value", BindConverter.FormatValue(_editing.CoverImageUrl));
        builder.AddAttribute(133, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _editing!.CoverImageUrl = value, _editing.CoverImageUrl));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(134, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(135, "\r\n                            ");

        builder.OpenElement(136, "small");
        builder.AddAttribute(137, Scope);
        builder.AddContent(138, L["Collections_Field_CoverUrlHelp"].Value);
        builder.CloseElement();

        // The preview uses the server's CoverImageDisplayUrl for the stored row, not the URL being
        // typed. It therefore shows the saved cover, and it is absent in create mode because
        // EditingRow is null there.
        if (!string.IsNullOrEmpty(EditingRow?.CoverImageDisplayUrl))
        {
            builder.OpenElement(139, "img");
            builder.AddAttribute(140, "src", EditingRow!.CoverImageDisplayUrl);
            builder.AddAttribute(141, "alt", "");
            builder.AddAttribute(142, "class", "admin-collections__cover-preview");
            builder.AddAttribute(143, Scope);
            builder.CloseElement();
        }

        builder.OpenElement(144, "div");
        builder.AddAttribute(145, "class", "admin-collections__row");
        builder.AddAttribute(146, Scope);
        builder.OpenElement(147, "label");
        builder.AddAttribute(148, Scope);
        builder.AddContent(149, L["Collections_Field_DisplayOrder"].Value);
        builder.OpenElement(150, "input");
        builder.AddAttribute(151, "type", "number");
        // DisplayOrder is formatted and parsed with the invariant culture, so the number input
        // round-trips the same digits whatever the UI culture is.
        builder.AddAttribute(152, "value", BindConverter.FormatValue(_editing.DisplayOrder, CultureInfo.InvariantCulture));
        builder.AddAttribute(153, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _editing!.DisplayOrder = value, _editing.DisplayOrder, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(154, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(155, "\r\n                                ");
        builder.OpenElement(156, "label");
        builder.AddAttribute(157, "class", "admin-collections__check");
        builder.AddAttribute(158, Scope);
        builder.OpenElement(159, "input");
        builder.AddAttribute(160, "type", "checkbox");
        builder.AddAttribute(161, "data-testid", "admin-collection-published");
        // The checkbox binds the checked attribute rather than value, which is why checked is
        // named as the attribute its onchange updates.
        builder.AddAttribute(162, "checked", BindConverter.FormatValue(_editing.IsPublished));
        builder.AddAttribute(163, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => _editing!.IsPublished = value, _editing.IsPublished));
        builder.SetUpdatesAttributeName("checked");
        builder.AddAttribute(164, Scope);
        builder.CloseElement();
        builder.AddMarkupContent(165, "\r\n                                    ");
        builder.AddContent(166, L["Collections_Field_Published"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(167, "\r\n\r\n                            ");

        builder.OpenElement(168, "div");
        builder.AddAttribute(169, "class", "admin-collections__editor-actions");
        builder.AddAttribute(170, Scope);
        builder.OpenElement(171, "button");
        builder.AddAttribute(172, "class", "admin-collections__primary");
        builder.AddAttribute(173, "type", "button");
        builder.AddAttribute(174, "data-testid", "admin-collection-save-btn");
        builder.AddAttribute(175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddAttribute(176, "disabled", _busy);
        builder.AddAttribute(177, Scope);
        builder.AddContent(178, _busy ? L["Collections_Save_Busy"].Value : L["Collections_Save"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(179, "\r\n                                ");
        builder.OpenElement(180, "button");
        builder.AddAttribute(181, "type", "button");
        builder.AddAttribute(182, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
        builder.AddAttribute(183, Scope);
        builder.AddContent(184, L["Collections_Cancel"].Value);
        builder.CloseElement();
        // Delete is offered only for a collection that already exists, that is, when _editingId is
        // set.
        if (_editingId is not null)
        {
            builder.OpenElement(185, "button");
            builder.AddAttribute(186, "type", "button");
            builder.AddAttribute(187, "class", "admin-collections__danger");
            builder.AddAttribute(188, "data-testid", "admin-collection-delete-btn");
            builder.AddAttribute(189, "disabled", _busy);
            // The lambda reads _editingId when the button is clicked. The button only exists while
            // that id is non-null, and OpenDeleteConfirm ignores ids that are not present in _all.
            builder.AddAttribute(190, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDeleteConfirm(_editingId!.Value)));
            builder.AddAttribute(191, Scope);
            builder.AddContent(192, L["Collections_Delete"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        // The shelf's API calls need a stored collection id, so the shelf is left out while a new
        // collection is being created.
        if (_editingId is not null)
            BuildStoryShelf(builder);

        builder.CloseElement();
    }

    /// <summary>
    /// Shows the open collection's stories in Position order, with drag reordering and a remove
    /// button on each story. Below them is a search box whose results can be added to the
    /// collection.
    /// </summary>
    private void BuildStoryShelf(RenderTreeBuilder builder)
    {
        builder.OpenElement(193, "div");
        builder.AddAttribute(194, "class", "admin-collections__stories");
        builder.AddAttribute(195, "data-testid", "admin-collection-stories");
        builder.AddAttribute(196, Scope);

        builder.OpenElement(197, "h3");
        builder.AddAttribute(198, Scope);
        builder.AddContent(199, L["Collections_Stories_Heading"].Value);
        builder.CloseElement();

        // Stories come from EditingRow, the live row in _all, not from _editing. They change as
        // soon as ReplaceInList or Reload replaces that row. If the row is no longer in _all, the
        // shelf shows as empty.
        var stories = EditingRow?.Stories.OrderBy(s => s.Position).ToList() ?? new List<AdminCollectionStoryDto>();
        if (stories.Count == 0)
        {
            builder.OpenElement(200, "p");
            builder.AddAttribute(201, "class", "admin-collections__stories-empty");
            builder.AddAttribute(202, Scope);
            builder.AddContent(203, L["Collections_Stories_Empty"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(204, "p");
            builder.AddAttribute(205, "class", "admin-collections__hint admin-collections__hint--drag");
            builder.AddAttribute(206, Scope);
            builder.AddContent(207, L["Collections_Stories_DragHint"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(208, "\r\n                                        ");
            builder.OpenElement(209, "ol");
            builder.AddAttribute(210, "class", "admin-collections__story-list");
            builder.AddAttribute(211, Scope);
            foreach (var story in stories)
                builder.AddContent(212, RenderStoryRow(story));
            builder.CloseElement();
        }

        builder.OpenElement(213, "div");
        builder.AddAttribute(214, "class", "admin-collections__story-add");
        builder.AddAttribute(215, Scope);
        builder.OpenElement(216, "label");
        builder.AddAttribute(217, "class", "admin-collections__story-search-label");
        builder.AddAttribute(218, Scope);
        builder.AddContent(219, L["Collections_Stories_SearchLabel"].Value);
        builder.AddMarkupContent(220, "\r\n                                            ");
        builder.OpenElement(221, "input");
        builder.AddAttribute(222, "data-testid", "admin-collection-story-search");
        // The search box uses oninput rather than a binder. _storyQuery therefore follows every
        // keystroke, and the search button's disabled state tracks the current text.
        builder.AddAttribute(223, "value", _storyQuery);
        builder.AddAttribute(224, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnStoryQueryChanged));
        // Pressing Enter in the box runs the same search as the button.
        builder.AddAttribute(225, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnStorySearchKeyDown));
        builder.AddAttribute(226, "placeholder", L["Collections_Stories_SearchPh"].Value);
        builder.AddAttribute(227, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(228, "\r\n                                        ");
        builder.OpenElement(229, "button");
        builder.AddAttribute(230, "type", "button");
        builder.AddAttribute(231, "data-testid", "admin-collection-story-search-btn");
        // The button is disabled while a search is running or while the query is empty or
        // whitespace.
        builder.AddAttribute(232, "disabled", _storySearching || string.IsNullOrWhiteSpace(_storyQuery));
        builder.AddAttribute(233, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchStories));
        builder.AddAttribute(234, Scope);
        builder.AddContent(235, _storySearching ? L["Collections_Stories_Searching"].Value : L["Collections_Stories_SearchBtn"].Value);
        builder.CloseElement();

        // When nothing has been searched yet and there are no results, neither the no-results
        // message nor the result list is rendered.
        if (_storySearched && _storyResults.Count == 0)
        {
            builder.OpenElement(236, "p");
            builder.AddAttribute(237, "class", "admin-collections__stories-empty");
            builder.AddAttribute(238, Scope);
            builder.AddContent(239, L["Collections_Stories_NoResults"].Value);
            builder.CloseElement();
        }
        else if (_storyResults.Count > 0)
        {
            builder.OpenElement(240, "ul");
            builder.AddAttribute(241, "class", "admin-collections__story-results");
            builder.AddAttribute(242, "data-testid", "admin-collection-story-results");
            builder.AddAttribute(243, Scope);
            foreach (var result in _storyResults)
            {
                builder.OpenElement(244, "li");
                builder.AddAttribute(245, "class", "admin-collections__story-result");
                builder.AddAttribute(246, Scope);
                builder.OpenElement(247, "span");
                builder.AddAttribute(248, "class", "admin-collections__story-result-label");
                builder.AddAttribute(249, Scope);
                builder.AddContent(250, result.Title);
                builder.AddMarkupContent(251, " — ");
                builder.AddContent(252, result.AuthorName);
                builder.CloseElement();
                builder.AddMarkupContent(253, "\r\n                                                        ");
                builder.OpenElement(254, "button");
                builder.AddAttribute(255, "type", "button");
                builder.AddAttribute(256, "data-testid", $"admin-collection-story-add-{result.Id}");
                builder.AddAttribute(257, "disabled", _busy);
                // In C#, each foreach iteration has its own loop variable, so each lambda captures
                // its own result and clicking adds that specific story.
                builder.AddAttribute(258, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddStory(result.Id)));
                builder.AddAttribute(259, Scope);
                builder.AddContent(260, L["Collections_Stories_Add"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Returns a fragment for one sidebar row. The row is a drag source and a drop target for
    /// reordering, and a click opens it in the editor. Its class string combines the base class,
    /// the drag classes from DragClassFor and a selected modifier when this row is the one being
    /// edited.
    /// </summary>
    private RenderFragment RenderRow(AdminCollectionDto c) => builder =>
    {
        builder.OpenElement(297, "div");
        builder.AddAttribute(298, "class", "admin-collections__row-item " + DragClassFor(c) + " " +
            (_editingId == c.Id ? "admin-collections__row-item--selected" : ""));
        builder.AddAttribute(299, "draggable", "true");
        builder.AddAttribute(300, "title", L["Collections_DragHandleLabel"].Value);
        builder.AddAttribute(301, "data-testid", $"collection-row-{c.Id}");
        builder.AddAttribute(302, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => HandleDragStart(c)));
        builder.AddAttribute(303, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, args => HandleDragOver(c, args)));
        // In browser drag and drop, an element accepts a drop only if the default action of
        // dragover is prevented. Without this, the ondrop handler would never fire.
        builder.AddEventPreventDefaultAttribute(304, "ondragover", true);
        builder.AddAttribute(305, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, () => HandleDragLeave(c)));
        builder.AddAttribute(306, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => HandleDrop(c)));
        builder.AddEventPreventDefaultAttribute(307, "ondrop", true);
        builder.AddAttribute(308, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, HandleDragEnd));
        builder.AddAttribute(309, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartEdit(c)));
        // Stopping propagation keeps a row click from bubbling up to the list and layout elements
        // around it.
        builder.AddEventStopPropagationAttribute(310, "onclick", true);
        builder.AddAttribute(311, Scope);

        builder.OpenElement(312, "div");
        builder.AddAttribute(313, "class", "admin-collections__row-main");
        builder.AddAttribute(314, Scope);
        builder.OpenElement(315, "span");
        builder.AddAttribute(316, "class", "admin-collections__row-title");
        builder.AddAttribute(317, Scope);
        builder.AddContent(318, c.Title);
        builder.CloseElement();
        builder.AddMarkupContent(319, "\r\n                ");
        builder.OpenElement(320, "span");
        builder.AddAttribute(321, "class", "admin-collections__row-badges");
        builder.AddAttribute(322, Scope);
        builder.OpenElement(323, "span");
        builder.AddAttribute(324, "class", "admin-collections__badge admin-collections__badge--" + (c.IsPublished ? "published" : "unpublished"));
        builder.AddAttribute(325, Scope);
        builder.AddContent(326, c.IsPublished ? L["Collections_Badge_Published"].Value : L["Collections_Badge_Unpublished"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(327, "\r\n                    ");
        builder.OpenElement(328, "span");
        builder.AddAttribute(329, "class", "admin-collections__chip");
        // A StoryCount of 1 uses the singular word, and every other count, including 0, uses the
        // plural. For example, 3 gives "3" followed by the plural word.
        builder.AddAttribute(330, "title",
            $"{c.StoryCount} {(c.StoryCount == 1 ? L["Collections_Word_Story"].Value : L["Collections_Word_Stories"].Value)}");
        builder.AddAttribute(331, Scope);
        builder.AddContent(332, c.StoryCount);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Builds one shelf row, identified by StoryId, for drag reordering inside the collection.
    /// Unlike a collection row it has no click handler. Its × button removes the story.
    /// </summary>
    private RenderFragment RenderStoryRow(AdminCollectionStoryDto s) => builder =>
    {
        builder.OpenElement(333, "li");
        builder.AddAttribute(334, "class", "admin-collections__story-row " + DragClassForStory(s));
        builder.AddAttribute(335, "draggable", "true");
        builder.AddAttribute(336, "title", L["Collections_Stories_DragHandleLabel"].Value);
        builder.AddAttribute(337, "data-testid", $"collection-story-{s.StoryId}");
        builder.AddAttribute(338, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => HandleStoryDragStart(s)));
        builder.AddAttribute(339, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, args => HandleStoryDragOver(s, args)));
        builder.AddEventPreventDefaultAttribute(340, "ondragover", true);
        builder.AddAttribute(341, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, () => HandleStoryDragLeave(s)));
        builder.AddAttribute(342, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => HandleStoryDrop(s)));
        builder.AddEventPreventDefaultAttribute(343, "ondrop", true);
        builder.AddAttribute(344, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, HandleStoryDragEnd));
        builder.AddAttribute(345, Scope);

        builder.OpenElement(346, "span");
        builder.AddAttribute(347, "class", "admin-collections__story-row-label");
        builder.AddAttribute(348, Scope);
        builder.AddContent(349, s.Title);
        builder.AddMarkupContent(350, " — ");
        builder.AddContent(351, s.AuthorDisplayName);
        builder.CloseElement();
        builder.AddMarkupContent(352, "\r\n            ");

        builder.OpenElement(353, "button");
        builder.AddAttribute(354, "type", "button");
        builder.AddAttribute(355, "class", "admin-collections__story-remove");
        builder.AddAttribute(356, "data-testid", $"admin-collection-story-remove-{s.StoryId}");
        builder.AddAttribute(357, "disabled", _busy);
        builder.AddAttribute(358, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveStory(s.StoryId)));
        // Stopping propagation keeps the remove click from bubbling up past the list item.
        builder.AddEventStopPropagationAttribute(359, "onclick", true);
        builder.AddAttribute(360, "aria-label", L["Collections_Stories_Remove"].Value);
        builder.AddAttribute(361, Scope);
        builder.AddMarkupContent(362, "×");
        builder.CloseElement();
        builder.CloseElement();
    };

    // ── Collection CRUD ─────────────────────────────────────────────────────

    private void StartCreate()
    {
        // Clears the selection and pre-fills DisplayOrder from NextDisplayOrder, so the new
        // collection sorts after all existing ones. Search state and any banner left from the
        // previous editor are dropped.
        _editingId = null;
        _editing = new UpsertAdminCollectionRequest { DisplayOrder = NextDisplayOrder() };
        ResetStorySearch();
        _banner = null;
    }

    private void StartEdit(AdminCollectionDto c)
    {
        // The editor works on a copy of the row's fields in a new request object. CancelEdit
        // simply discards it, and the edits reach the row only through Save and the Reload that
        // follows.
        _editingId = c.Id;
        _editing = new UpsertAdminCollectionRequest
        {
            Title = c.Title,
            TitleDe = c.TitleDe,
            Intro = c.Intro,
            IntroDe = c.IntroDe,
            Slug = c.Slug,
            DisplayOrder = c.DisplayOrder,
            IsPublished = c.IsPublished,
            CoverImageUrl = c.CoverImageUrl
        };
        ResetStorySearch();
        _banner = null;
    }

    private void CancelEdit()
    {
        // Besides the Cancel button, Save, ConfirmDelete, AddStory and the story reorder use this
        // as a reset when a save succeeds or a collection is gone.
        _editing = null;
        _editingId = null;
        ResetStorySearch();
        _banner = null;
    }

    private async Task Save()
    {
        if (_editing is null)
            return;
        // Title and Slug must contain non-whitespace text. Otherwise nothing is sent and the
        // editor stays open with an error banner.
        if (string.IsNullOrWhiteSpace(_editing.Title) || string.IsNullOrWhiteSpace(_editing.Slug))
        {
            ShowBanner(L["Collections_Banner_TitleSlugRequired"].Value, "error");
            return;
        }

        _busy = true;
        try
        {
            _ = AuthState.IsLoggedIn;
            AdminCollectionDto? saved;
            // An id means the row is being updated; no id means a new collection is being created.
            if (_editingId is not null)
                saved = await ApiClient.UpdateAdminCollectionAsync(_editingId.Value, _editing);
            else
                saved = await ApiClient.CreateAdminCollectionAsync(_editing);

            // A null result is treated as failure. The editor stays open with its values so the
            // user can retry. Returning here still runs the finally block, which clears _busy.
            if (saved is null)
            {
                ShowBanner(L["Collections_Banner_SaveFailed"].Value, "error");
                return;
            }

            // wasCreate has to be read before CancelEdit clears _editingId, or every successful
            // save would report an update.
            var wasCreate = _editingId is null;
            CancelEdit();
            // ShowBanner comes after CancelEdit because CancelEdit sets _banner to null; in the
            // other order the success message would be wiped at once.
            ShowBanner(wasCreate ? L["Collections_Banner_Created"].Value : L["Collections_Banner_Updated"].Value, "ok");
            await Reload();
        }
        finally
        {
            _busy = false;
        }
    }

    // ── Delete confirmation ─────────────────────────────────────────────────

    private void OpenDeleteConfirm(int id)
    {
        // Ids that are not in _all are ignored, so no dialog opens.
        var row = _all.FirstOrDefault(c => c.Id == id);
        if (row is null)
            return;
        _deleteConfirmId = id;
        _deleteConfirmTitle = row.Title;
    }

    private void CancelDelete()
    {
        _deleteConfirmId = null;
        _deleteConfirmTitle = string.Empty;
    }

    /// <summary>
    /// Deletes the collection awaiting confirmation.
    /// </summary>
    private async Task ConfirmDelete()
    {
        if (_deleteConfirmId is null)
            return;
        // The id is copied up front because the switch below calls CancelDelete, which clears
        // _deleteConfirmId.
        var id = _deleteConfirmId.Value;

        _busy = true;
        try
        {
            _ = AuthState.IsLoggedIn;
            var outcome = await ApiClient.DeleteAdminCollectionAsync(id);
            switch (outcome)
            {
                // After a successful delete both the dialog and the editor close, and the banner
                // is set after CancelEdit so that it survives.
                case DeleteAdminCollectionOutcome.Deleted:
                    CancelDelete();
                    CancelEdit();
                    ShowBanner(L["Collections_Banner_Deleted"].Value, "ok");
                    await Reload();
                    break;
                // The dialog closes, but CancelEdit is not called here, so the editor keeps its
                // state. After the reload, EditingRow returns null if the row is gone.
                case DeleteAdminCollectionOutcome.NotFound:
                    CancelDelete();
                    ShowBanner(L["Collections_Banner_DeleteNotFound"].Value, "error");
                    await Reload();
                    break;
                // Any other outcome leaves the dialog open, so the user can confirm again or
                // cancel.
                default:
                    ShowBanner(L["Collections_Banner_DeleteFailed"].Value, "error");
                    break;
            }
        }
        finally
        {
            _busy = false;
        }
    }

    // ── Story picker ────────────────────────────────────────────────────────

    private void ResetStorySearch()
    {
        _storyQuery = string.Empty;
        _storyResults = [];
        _storySearched = false;
        _storySearching = false;
    }

    /// <summary>
    /// A null event value becomes an empty string, which keeps the search button disabled.
    /// </summary>
    private void OnStoryQueryChanged(ChangeEventArgs args)
    {
        _storyQuery = args.Value?.ToString() ?? string.Empty;
    }

    private async Task OnStorySearchKeyDown(KeyboardEventArgs args)
    {
        // Only an exact "Enter" key value starts a search.
        if (string.Equals(args.Key, "Enter", System.StringComparison.Ordinal))
            await SearchStories();
    }

    private async Task SearchStories()
    {
        // The guard is repeated here because the Enter key path does not go through the button's
        // disabled state.
        if (string.IsNullOrWhiteSpace(_storyQuery))
            return;
        // Searching uses its own flag rather than _busy, so a running search does not disable the
        // save, delete or story buttons.
        _storySearching = true;
        try
        {
            _ = AuthState.IsLoggedIn;
            var results = await ApiClient.SearchStoriesAsync(_storyQuery);
            _storyResults = results.ToList();
            _storySearched = true;
        }
        finally
        {
            _storySearching = false;
        }
    }

    private async Task AddStory(int storyId)
    {
        // The add and remove calls need a stored collection. They do nothing in create mode, where
        // the shelf is not rendered anyway.
        if (_editingId is null)
            return;

        _busy = true;
        try
        {
            _ = AuthState.IsLoggedIn;
            var result = await ApiClient.AddAdminCollectionStoryAsync(_editingId.Value, storyId);
            switch (result.Outcome)
            {
                // On success, the collection in the response replaces its row in _all without a
                // full Reload. The search is cleared, so the added story drops out of the results.
                case AddCollectionStoryOutcome.Added:
                    if (result.Collection is not null)
                        ReplaceInList(result.Collection);
                    ResetStorySearch();
                    ShowBanner(L["Collections_Banner_StoryAdded"].Value, "ok");
                    break;
                // The outcomes that are not fatal leave the search results in place, so another
                // story can be picked.
                case AddCollectionStoryOutcome.AlreadyInCollection:
                    ShowBanner(L["Collections_Banner_StoryAlreadyAdded"].Value, "error");
                    break;
                case AddCollectionStoryOutcome.StoryNotFound:
                    ShowBanner(L["Collections_Banner_StoryNotFound"].Value, "error");
                    break;
                // The collection no longer exists, so the editor is closed and the list is fetched
                // again.
                case AddCollectionStoryOutcome.CollectionNotFound:
                    ShowBanner(L["Collections_Banner_CollectionNotFound"].Value, "error");
                    CancelEdit();
                    await Reload();
                    break;
                default:
                    ShowBanner(L["Collections_Banner_StoryAddFailed"].Value, "error");
                    break;
            }
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task RemoveStory(int storyId)
    {
        if (_editingId is null)
            return;

        _busy = true;
        try
        {
            _ = AuthState.IsLoggedIn;
            // A successful removal reloads the whole list rather than patching one row, so the
            // shelf and the story count chip both refresh.
            var ok = await ApiClient.RemoveAdminCollectionStoryAsync(_editingId.Value, storyId);
            if (ok)
            {
                ShowBanner(L["Collections_Banner_StoryRemoved"].Value, "ok");
                await Reload();
            }
            else
            {
                ShowBanner(L["Collections_Banner_StoryRemoveFailed"].Value, "error");
            }
        }
        finally
        {
            _busy = false;
        }
    }

    private void ReplaceInList(AdminCollectionDto updated)
    {
        // Matches rows by Id. A row not found in _all is appended, so the returned collection
        // still appears in the list.
        var idx = _all.FindIndex(c => c.Id == updated.Id);
        if (idx >= 0)
            _all[idx] = updated;
        else
            _all.Add(updated);
    }

    // ── Drag-and-drop reorder ───────────────────────────────────────────────

    private string DragClassFor(AdminCollectionDto c)
    {
        // Gives zero, one or two modifier classes joined by spaces. A row that takes no part in
        // the current drag gets an empty string.
        var classes = new List<string>();
        if (_draggingId is int draggedId && draggedId == c.Id)
            classes.Add("admin-collections__row-item--dragging");
        if (_dropTargetId is int dropId && dropId == c.Id)
            classes.Add(_dropAbove ? "admin-collections__row-item--drop-above" : "admin-collections__row-item--drop-below");
        return string.Join(' ', classes);
    }

    private void HandleDragStart(AdminCollectionDto c)
    {
        // A new drag clears any drop target left over from an earlier gesture.
        _draggingId = c.Id;
        _dropTargetId = null;
    }

    private void HandleDragOver(AdminCollectionDto c, DragEventArgs args)
    {
        // Nothing happens without a drag that began in this list, or when the pointer is over the
        // dragged row itself, so a row never becomes its own drop target.
        if (_draggingId is not int d || d == c.Id)
            return;
        // A pointer less than 18 pixels below the row's top edge marks the drop as above. For
        // example, OffsetY 10 gives above and OffsetY 30 gives below. The threshold is fixed and
        // does not scale with the row's height.
        var above = args.OffsetY < 18;
        // The browser fires dragover over and over while the pointer moves. This re-renders only
        // when the target row or its half changes.
        if (_dropTargetId != c.Id || _dropAbove != above)
        {
            _dropTargetId = c.Id;
            _dropAbove = above;
            StateHasChanged();
        }
    }

    private void HandleDragLeave(AdminCollectionDto c)
    {
        // Only the current target is cleared. A dragleave from the previous row that arrives after
        // dragover on the next one therefore does not wipe the newer target.
        if (_dropTargetId == c.Id)
        {
            _dropTargetId = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Moves the dragged collection next to the target in the on-screen order, renumbers every row
    /// locally, then sends the full id order to the server.
    /// </summary>
    private async Task HandleDrop(AdminCollectionDto target)
    {
        if (_draggingId is not int draggedId)
            return;
        if (draggedId == target.Id)
        {
            HandleDragEnd();
            return;
        }

        // _dropAbove is copied first because HandleDragEnd resets it to false.
        var above = _dropAbove;
        HandleDragEnd();

        // This uses the same ordering as the sidebar, so indices match what the user sees.
        // Example: rows A, B and C with orders 10, 20 and 30, with C dragged onto A.
        var ordered = _all.OrderBy(c => c.DisplayOrder).ThenBy(c => c.Title).ToList();
        var dragged = ordered.FirstOrDefault(c => c.Id == draggedId);
        if (dragged is null)
            return;
        ordered.Remove(dragged);
        var targetIdx = ordered.FindIndex(c => c.Id == target.Id);
        if (targetIdx < 0)
            return;
        // Continuing the example: after C is removed the list is A, B, and the target A is at
        // index 0. Above inserts at 0, giving C, A, B; below inserts at 1, giving A, C, B.
        var insertAt = above ? targetIdx : targetIdx + 1;
        ordered.Insert(insertAt, dragged);

        var ids = ordered.Select(c => c.Id).ToList();
        // Optimistically refresh the in-memory DisplayOrder so the list
        // updates immediately even before the server round-trip arrives.
        for (var i = 0; i < ordered.Count; i++)
            ordered[i].DisplayOrder = (i + 1) * 10;
        // ordered holds the same objects as _all, since ToList copies references, so this render
        // already shows the new order. C, A and B now carry 10, 20 and 30.
        StateHasChanged();

        _busy = true;
        try
        {
            _ = AuthState.IsLoggedIn;
            // The server receives every collection id in the new order, not just the moved one.
            var ok = await ApiClient.ReorderAdminCollectionsAsync(ids);
            if (ok)
            {
                ShowBanner(L["Collections_Banner_Reordered"].Value, "ok");
            }
            else
            {
                // Roll back to the server's canonical ordering on failure.
                ShowBanner(L["Collections_Banner_ReorderFailed"].Value, "error");
                await Reload();
            }
        }
        finally
        {
            _busy = false;
        }
    }

    private void HandleDragEnd()
    {
        // Runs from ondragend, which the browser fires when a drag finishes or is cancelled, and
        // from HandleDrop. Either way the classes set by DragClassFor are removed.
        _draggingId = null;
        _dropTargetId = null;
        _dropAbove = false;
    }

    // ── Shelf story reorder ─────────────────────────────────────────────────

    private string DragClassForStory(AdminCollectionStoryDto s)
    {
        var classes = new List<string>();
        if (_draggingStoryId is int draggedId && draggedId == s.StoryId)
            classes.Add("admin-collections__story-row--dragging");
        if (_dropStoryTargetId is int dropId && dropId == s.StoryId)
            classes.Add(_dropStoryAbove ? "admin-collections__story-row--drop-above" : "admin-collections__story-row--drop-below");
        return string.Join(' ', classes);
    }

    /// <summary>
    /// Works like HandleDragStart, but for shelf stories, keyed by StoryId.
    /// </summary>
    private void HandleStoryDragStart(AdminCollectionStoryDto s)
    {
        _draggingStoryId = s.StoryId;
        _dropStoryTargetId = null;
    }

    private void HandleStoryDragOver(AdminCollectionStoryDto s, DragEventArgs args)
    {
        // As for collections, the pointer over the story being dragged, or a drag that did not
        // start on the shelf, changes nothing.
        if (_draggingStoryId is not int d || d == s.StoryId)
            return;
        // Uses the same fixed 18-pixel rule: OffsetY 5 marks the story as above and OffsetY 25 as
        // below.
        var above = args.OffsetY < 18;
        if (_dropStoryTargetId != s.StoryId || _dropStoryAbove != above)
        {
            _dropStoryTargetId = s.StoryId;
            _dropStoryAbove = above;
            StateHasChanged();
        }
    }

    private void HandleStoryDragLeave(AdminCollectionStoryDto s)
    {
        // Only clears the target if this story is still the current one, for the same ordering
        // reason as HandleDragLeave.
        if (_dropStoryTargetId == s.StoryId)
        {
            _dropStoryTargetId = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Unlike HandleDrop, this clears the drag state on every early exit and changes nothing
    /// locally. It sends the new StoryId order and reloads the list after every outcome.
    /// </summary>
    private async Task HandleStoryDrop(AdminCollectionStoryDto target)
    {
        if (_draggingStoryId is not int draggedId || _editingId is null)
        {
            HandleStoryDragEnd();
            return;
        }
        if (draggedId == target.StoryId)
        {
            HandleStoryDragEnd();
            return;
        }

        // Copied before HandleStoryDragEnd resets _dropStoryAbove to false.
        var above = _dropStoryAbove;
        HandleStoryDragEnd();

        var collection = EditingRow;
        if (collection is null)
            return;
        // Position order matches the shelf's rendering, so a drop index refers to the story the
        // user sees there. Stories X, Y and Z with X dropped below Z give Y, Z, X.
        var ordered = collection.Stories.OrderBy(s => s.Position).ToList();
        var dragged = ordered.FirstOrDefault(s => s.StoryId == draggedId);
        if (dragged is null)
            return;
        ordered.Remove(dragged);
        var targetIdx = ordered.FindIndex(s => s.StoryId == target.StoryId);
        if (targetIdx < 0)
            return;
        var insertAt = above ? targetIdx : targetIdx + 1;
        ordered.Insert(insertAt, dragged);

        // The full list of the collection's story ids is sent in its new order. The server's reply
        // chooses among the outcomes handled below.
        var storyIds = ordered.Select(s => s.StoryId).ToList();

        _busy = true;
        try
        {
            _ = AuthState.IsLoggedIn;
            var outcome = await ApiClient.ReorderAdminCollectionStoriesAsync(_editingId.Value, storyIds);
            switch (outcome)
            {
                case ReorderCollectionStoriesOutcome.Reordered:
                    ShowBanner(L["Collections_Banner_StoriesReordered"].Value, "ok");
                    await Reload();
                    break;
                case ReorderCollectionStoriesOutcome.IdSetMismatch:
                    ShowBanner(L["Collections_Banner_StoriesReorderMismatch"].Value, "error");
                    await Reload();
                    break;
                // The collection is gone, so the editor is closed and the list is reloaded.
                case ReorderCollectionStoriesOutcome.CollectionNotFound:
                    ShowBanner(L["Collections_Banner_CollectionNotFound"].Value, "error");
                    CancelEdit();
                    await Reload();
                    break;
                default:
                    ShowBanner(L["Collections_Banner_StoriesReorderFailed"].Value, "error");
                    await Reload();
                    break;
            }
        }
        finally
        {
            _busy = false;
        }
    }

    private void HandleStoryDragEnd()
    {
        _draggingStoryId = null;
        _dropStoryTargetId = null;
        _dropStoryAbove = false;
    }

    // ── Helpers ─────────────────────────────────────────────────────────────

    private void ShowBanner(string message, string kind)
    {
        // Only stores the text and its kind; the banner appears on the next render. The order
        // matters when this is paired with CancelEdit, which clears _banner.
        _banner = message;
        _bannerKind = kind;
    }

    /// <summary>
    /// An empty list gives 10; otherwise the result is the highest DisplayOrder plus 10. For
    /// example, orders 10, 20 and 30 give 40, the same gap of 10 that HandleDrop's renumbering
    /// uses.
    /// </summary>
    private int NextDisplayOrder() =>
        _all.Count == 0 ? 10 : _all.Max(c => c.DisplayOrder) + 10;
}
