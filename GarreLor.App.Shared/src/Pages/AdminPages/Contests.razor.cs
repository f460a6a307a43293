/*
 * Renders the admin list of contests and lets a user who passes the Contests.Manage policy
 * publish, unpublish or delete them. On first initialization Reload fetches the list from the API
 * into _contests, and BuildRenderTree draws a loading note, an empty note or a table from it.
 * Unpublish calls the API straight away. Publish and delete first store the chosen contest in a
 * pending field, which makes a dialog appear; confirming clears that field, calls the API and
 * reloads the list only when the call reports success. The render tree is built by hand with fixed
 * sequence numbers, which the renderer uses to diff one render against the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Markup;
using GarreLor.Shared.DTOs;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.AdminPages;

[Route("/admin/contests")]
public class Contests : ComponentBase
{
    /// <summary>
    /// Added as a bare attribute to every element built here and also written literally into every
    /// raw markup string; the two spellings must match so that elements from either path carry the
    /// same attribute.
    /// </summary>
    private const string Scope = "b-nyn29s50ld";
    /// <summary>
    /// Month abbreviations follow the current culture, so in English cultures a start on the fifth
    /// of March shows as Mar 5 followed by the four-digit year.
    /// </summary>
    private const string DateFormat = "MMM d, yyyy";

    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IServiceProvider Services { get; set; } = default!;

    /// <summary>
    /// Starts true because the first render can happen before the list arrives, and that render
    /// should show the loading note rather than the empty-list message.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Each Reload replaces this list as a whole. It starts empty rather than null, so Count and
    /// foreach never need a null check.
    /// </summary>
    private IReadOnlyList<ContestAdminListItemDto> _contests = Array.Empty<ContestAdminListItemDto>();
    /// <summary>
    /// When this is non-null, the delete dialog is shown for that contest. A row's Delete button
    /// sets it, and cancel or confirm clears it.
    /// </summary>
    private ContestAdminListItemDto? _pendingDelete;
    /// <summary>
    /// When this is non-null, the publish dialog is shown. The contest is looked up by id in the
    /// current list.
    /// </summary>
    private ContestAdminListItemDto? _pendingPublish;
    /// <summary>
    /// Two-way bound to the dialog's push checkbox. It is reset to false when the dialog opens, is
    /// cancelled or is confirmed, so one contest's choice never carries over to the next.
    /// </summary>
    private bool _publishSendPush;

    protected override async Task OnInitializedAsync()
    {
        await Reload();
    }

    /// <summary>
    /// Sets the loading flag, waits for the full admin list and swaps it in. A render during the
    /// await shows the loading note instead of the stale table.
    /// </summary>
    private async Task Reload()
    {
        _ = AuthState.IsLoggedIn;
        _loading = true;
        var list = await ApiClient.ListAdminContestsAsync();
        _contests = list;
        _loading = false;
    }

    /// <summary>
    /// Opens the publish dialog for the contest with this id. If no contest in the current list
    /// matches, FirstOrDefault yields null and no dialog appears.
    /// </summary>
    private void Publish(int id)
    {
        _pendingPublish = _contests.FirstOrDefault(c => c.Id == id);
        _publishSendPush = false;
    }

    private void CancelPublish()
    {
        _pendingPublish = null;
        _publishSendPush = false;
    }

    /// <summary>
    /// Copies the pending contest and the checkbox value, then clears both before the API call. The
    /// dialog therefore disappears in the render after the first await, and a repeated confirm
    /// finds nothing pending and returns.
    /// </summary>
    private async Task ConfirmPublish()
    {
        if (_pendingPublish is null)
        {
            return;
        }
        var contest = _pendingPublish;
        var sendPush = _publishSendPush;
        _pendingPublish = null;
        _publishSendPush = false;

        _ = AuthState.IsLoggedIn;
        // On a reported failure the list stays as it was and the dialog stays closed. Only success
        // triggers a Reload that shows the new visibility.
        var ok = await ApiClient.PublishContestAsync(contest.Id, sendPushNotification: sendPush);
        if (ok)
        {
            await Reload();
        }
    }

    /// <summary>
    /// Acts at once with no confirmation dialog, using the id captured by the row's button.
    /// </summary>
    private async Task Unpublish(int id)
    {
        _ = AuthState.IsLoggedIn;
        var ok = await ApiClient.UnpublishContestAsync(id);

        if (ok)
        {
            await Reload();
        }
    }

    /// <summary>
    /// Stores the whole row object rather than an id, so the dialog text and slug come from the
    /// list as it was when the button was clicked.
    /// </summary>
    private void RequestDelete(ContestAdminListItemDto contest)
    {
        _pendingDelete = contest;
    }

    private void CancelDelete()
    {
        _pendingDelete = null;
    }

    /// <summary>
    /// Takes the id and clears the pending field before awaiting the delete call. This hides the
    /// dialog while the request runs and makes a second confirm return early; the list reloads only
    /// after a reported success.
    /// </summary>
    private async Task ConfirmDelete()
    {
        if (_pendingDelete is null)
        {
            return;
        }
        var id = _pendingDelete.Id;
        _pendingDelete = null;

        _ = AuthState.IsLoggedIn;
        var ok = await ApiClient.DeleteContestAsync(id);

        if (ok)
        {
            await Reload();
        }
    }

    /// <summary>
    /// Jury and Hybrid criteria count jurors. For example, a Hybrid contest with JuryCount 3 shows
    /// "3 jurors" in its row, while any other criterion shows a dash.
    /// </summary>
    private static bool UsesJury(WinningCriterionCode criterion) =>
        criterion is WinningCriterionCode.Jury or WinningCriterionCode.Hybrid;

    /// <summary>
    /// The title and the AuthGate wrapper come first. The two dialogs are siblings of the gate
    /// rather than its children, but they only become active through row buttons rendered inside
    /// the gate's child content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Contests — Admin")));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(4);
        builder.AddComponentParameter(5, "Policy", "Contests.Manage");
        builder.AddComponentParameter(6, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();

        // The publish dialog exists in the tree only while a contest is pending. The delete dialog
        // below is always rendered and is toggled by its IsVisible parameter.
        if (_pendingPublish is { } contest)
        {
            RenderPublishDialog(builder, contest);
        }

        RenderDeleteDialog(builder);
    }

    /// <summary>
    /// Produces the gate's child content: a header with back and new buttons, then exactly one of
    /// the loading note, the empty note or the table.
    /// </summary>
    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "admin-contests os-page");
        builder.AddAttribute(10, "data-testid", "admin-contests-page");
        builder.AddAttribute(11, Scope);

        builder.OpenElement(12, "header");
        builder.AddAttribute(13, "class", "admin-contests__header");
        builder.AddAttribute(14, Scope);

        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "class", "os-page__back-btn");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
        builder.AddAttribute(19, "aria-label", "Back to admin");
        builder.AddAttribute(20, Scope);
        builder.AddMarkupContent(21, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-nyn29s50ld><path d=\"M19 12H5M12 5l-7 7 7 7\" b-nyn29s50ld></path></svg>");
        builder.CloseElement();

        builder.AddMarkupContent(23, "<h1 b-nyn29s50ld>Contests</h1>");

        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "class", "admin-contests__primary");
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin/contests/new")));
        builder.AddAttribute(27, "data-testid", "admin-contests-new-btn");
        builder.AddAttribute(28, Scope);
        builder.AddContent(29, "+ New contest");
        builder.CloseElement();

        builder.CloseElement();

        // Loading takes precedence over an empty list, so a Reload in progress never flashes the
        // empty note.
        if (_loading)
        {
            builder.AddMarkupContent(30, "<p b-nyn29s50ld>Loading…</p>");
        }
        else if (_contests.Count == 0)
        {
            builder.AddMarkupContent(31, "<p class=\"admin-contests__empty\" b-nyn29s50ld>\r\n                No contests yet. The seeded sample contest should appear after the\r\n                next Init.Data run; meanwhile you can create one with the\r\n                \"+ New contest\" button above.\r\n            </p>");
        }
        else
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "admin-contests__list-wrap");
            builder.AddAttribute(34, Scope);

            builder.OpenElement(35, "table");
            builder.AddAttribute(36, "class", "admin-contests__table");
            builder.AddAttribute(37, Scope);
            builder.AddMarkupContent(38, "<thead b-nyn29s50ld><tr b-nyn29s50ld><th b-nyn29s50ld>Year</th>\r\n                            <th b-nyn29s50ld>Title</th>\r\n                            <th b-nyn29s50ld>Slug</th>\r\n                            <th b-nyn29s50ld>Tag</th>\r\n                            <th b-nyn29s50ld>Schedule</th>\r\n                            <th b-nyn29s50ld>Status</th>\r\n                            <th b-nyn29s50ld>Jury</th>\r\n                            <th b-nyn29s50ld>Visibility</th>\r\n                            <th class=\"admin-contests__col-actions\" b-nyn29s50ld>Actions</th></tr></thead>");

            builder.OpenElement(39, "tbody");
            builder.AddAttribute(40, Scope);
            // Emits one row per contest, in the order the API returned them; nothing is sorted
            // here.
            foreach (var contest in _contests)
            {
                RenderRow(builder, contest);
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Every event handler in the row closes over this row's c. Each row's buttons therefore act on
    /// their own contest, even though all rows share the same sequence numbers.
    /// </summary>
    private void RenderRow(RenderTreeBuilder builder, ContestAdminListItemDto c)
    {
        builder.OpenElement(41, "tr");
        builder.AddAttribute(42, "data-testid", "admin-contest-row");
        // Carries the numeric id, so a row can be found by contest rather than by position.
        builder.AddAttribute(43, "data-contest-id", c.Id);
        builder.AddAttribute(44, Scope);

        builder.OpenElement(45, "td");
        builder.AddAttribute(46, Scope);
        builder.AddContent(47, c.Year);
        builder.CloseElement();

        builder.OpenElement(49, "td");
        builder.AddAttribute(50, Scope);
        builder.OpenElement(51, "strong");
        builder.AddAttribute(52, Scope);
        builder.AddContent(53, c.TitleEn);
        builder.CloseElement();
        // Sample contests get an extra pill next to the English title. The German title follows on
        // its own line.
        if (c.IsSample)
        {
            builder.AddMarkupContent(54, "<span class=\"admin-contests__pill admin-contests__pill--sample\" data-testid=\"admin-contest-sample-pill\" b-nyn29s50ld>SAMPLE</span>");
        }
        builder.AddMarkupContent(55, "<br b-nyn29s50ld>");
        builder.OpenElement(56, "small");
        builder.AddAttribute(57, Scope);
        builder.AddContent(58, c.TitleDe);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(60, "td");
        builder.AddAttribute(61, Scope);
        builder.OpenElement(62, "code");
        builder.AddAttribute(63, Scope);
        builder.AddContent(64, c.Slug);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(66, "td");
        builder.AddAttribute(67, Scope);
        builder.OpenElement(68, "code");
        builder.AddAttribute(69, Scope);
        builder.AddContent(70, c.TagSlug);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(72, "td");
        builder.AddAttribute(73, Scope);
        builder.OpenElement(74, "small");
        builder.AddAttribute(75, Scope);
        // Both ends use DateFormat and are joined by an arrow, so the schedule shows start and end
        // dates with no times.
        builder.AddContent(76, c.StartsAt.ToString(DateFormat));
        builder.AddMarkupContent(77, " → ");
        builder.AddContent(78, c.EndsAt.ToString(DateFormat));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(80, "td");
        builder.AddAttribute(81, Scope);
        builder.OpenElement(82, "span");
        builder.AddAttribute(83, "class", "admin-contests__pill");
        // The status is written unchanged twice: as visible text and as the data-status attribute.
        builder.AddAttribute(84, "data-status", c.Status);
        builder.AddAttribute(85, Scope);
        builder.AddContent(86, c.Status);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(88, "td");
        builder.AddAttribute(89, Scope);
        builder.AddContent(90, UsesJury(c.WinningCriterion) ? $"{c.JuryCount} jurors" : "—");
        builder.CloseElement();

        builder.OpenElement(92, "td");
        builder.AddAttribute(93, Scope);
        // IsPublished decides both this Visibility pill and, further down, whether the row offers
        // Unpublish or Publish.
        if (c.IsPublished)
        {
            builder.AddMarkupContent(94, "<span class=\"admin-contests__pill admin-contests__pill--published\" b-nyn29s50ld>Published</span>");
        }
        else
        {
            builder.AddMarkupContent(95, "<span class=\"admin-contests__pill admin-contests__pill--draft\" b-nyn29s50ld>Draft</span>");
        }
        builder.CloseElement();

        builder.OpenElement(97, "td");
        builder.AddAttribute(98, "class", "admin-contests__col-actions");
        builder.AddAttribute(99, Scope);

        builder.OpenElement(100, "a");
        builder.AddAttribute(101, "class", "admin-contests__btn");
        builder.AddAttribute(102, "href", $"/admin/contests/{c.Id}/edit");
        builder.AddAttribute(103, "data-testid", "admin-contest-edit-link");
        builder.AddAttribute(104, Scope);
        builder.AddContent(105, "Edit");
        builder.CloseElement();

        // Published rows unpublish immediately, while draft rows only open the publish dialog.
        if (c.IsPublished)
        {
            builder.OpenElement(106, "button");
            builder.AddAttribute(107, "class", "admin-contests__btn");
            builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Unpublish(c.Id)));
            builder.AddAttribute(109, "data-testid", "admin-contest-unpublish-btn");
            builder.AddAttribute(110, Scope);
            builder.AddContent(111, "Unpublish");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(112, "button");
            builder.AddAttribute(113, "class", "admin-contests__btn admin-contests__btn--primary");
            builder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Publish(c.Id)));
            builder.AddAttribute(115, "data-testid", "admin-contest-publish-btn");
            builder.AddAttribute(116, Scope);
            builder.AddContent(117, "Publish");
            builder.CloseElement();
        }

        builder.OpenElement(118, "a");
        builder.AddAttribute(119, "class", "admin-contests__btn");
        // Points to the same public path the publish dialog announces, built from Year and Slug.
        builder.AddAttribute(120, "href", $"/contests/{c.Year}/{c.Slug}");
        builder.AddAttribute(121, "target", InAppLink.NewTabTarget(Services));
        builder.AddAttribute(122, "rel", "noopener noreferrer");
        builder.AddAttribute(123, Scope);
        builder.AddContent(124, "View");
        builder.CloseElement();
        builder.AddMarkupContent(125, " ");

        builder.OpenElement(126, "button");
        builder.AddAttribute(127, "class", "admin-contests__btn admin-contests__btn--danger");
        builder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RequestDelete(c)));
        builder.AddAttribute(129, "data-testid", "admin-contest-delete-btn");
        builder.AddAttribute(130, Scope);
        builder.AddContent(131, "Delete");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the public path the contest will take and the push checkbox. Cancel and Publish map to
    /// CancelPublish and ConfirmPublish.
    /// </summary>
    private void RenderPublishDialog(RenderTreeBuilder builder, ContestAdminListItemDto contest)
    {
        builder.OpenElement(132, "div");
        builder.AddAttribute(133, "class", "os-modal-backdrop");
        builder.AddAttribute(134, "data-testid", "admin-contest-publish-dialog");
        builder.AddAttribute(135, Scope);

        builder.OpenElement(136, "div");
        builder.AddAttribute(137, "class", "os-modal");
        builder.AddAttribute(138, Scope);
        builder.AddMarkupContent(139, "<h2 b-nyn29s50ld>Publish contest?</h2>");

        builder.OpenElement(140, "p");
        builder.AddAttribute(141, Scope);
        builder.OpenElement(142, "strong");
        builder.AddAttribute(143, Scope);
        builder.AddContent(144, contest.TitleEn);
        builder.CloseElement();
        builder.AddMarkupContent(145, " will become visible at\r\n                ");
        builder.OpenElement(146, "code");
        builder.AddAttribute(147, Scope);
        // The path is emitted as four text pieces, so Year and Slug go in as encoded text rather
        // than as markup.
        builder.AddContent(148, "/contests/");
        builder.AddContent(149, contest.Year);
        builder.AddContent(150, "/");
        builder.AddContent(151, contest.Slug);
        builder.CloseElement();
        builder.AddMarkupContent(152, ".");
        builder.CloseElement();

        builder.OpenElement(154, "label");
        builder.AddAttribute(155, "class", "os-modal__checkbox");
        builder.AddAttribute(156, Scope);
        builder.OpenElement(157, "input");
        builder.AddAttribute(158, "type", "checkbox");
        builder.AddAttribute(159, "data-testid", "admin-contest-publish-send-push");
        // Standard Blazor checkbox binding: checked renders the field, the change binder writes
        // the new bool back, and SetUpdatesAttributeName tells the renderer that the browser
        // itself updates checked.
        builder.AddAttribute(160, "checked", BindConverter.FormatValue(_publishSendPush));
        builder.AddAttribute(161, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => _publishSendPush = value, _publishSendPush));
        builder.SetUpdatesAttributeName("checked");
        builder.AddAttribute(162, Scope);
        builder.CloseElement();
        builder.AddMarkupContent(163, " ");
        builder.AddMarkupContent(164, "<span b-nyn29s50ld>Also send a push notification to all subscribed devices (anonymous + signed-in).</span>");
        builder.CloseElement();

        builder.OpenElement(166, "div");
        builder.AddAttribute(167, "class", "os-modal__actions");
        builder.AddAttribute(168, Scope);

        builder.OpenElement(169, "button");
        builder.AddAttribute(170, "class", "os-btn os-btn--secondary");
        builder.AddAttribute(171, "type", "button");
        builder.AddAttribute(172, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelPublish));
        builder.AddAttribute(173, "data-testid", "admin-contest-publish-cancel");
        builder.AddAttribute(174, Scope);
        builder.AddContent(175, "Cancel");
        builder.CloseElement();
        builder.AddMarkupContent(176, " ");

        builder.OpenElement(177, "button");
        builder.AddAttribute(178, "class", "os-btn os-btn--primary");
        builder.AddAttribute(179, "type", "button");
        builder.AddAttribute(180, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmPublish));
        builder.AddAttribute(181, "data-testid", "admin-contest-publish-confirm");
        builder.AddAttribute(182, Scope);
        builder.AddContent(183, "Publish");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Always renders ConfirmDialog. With nothing pending it is invisible and receives an empty
    /// message and a null slug and prompt.
    /// </summary>
    private void RenderDeleteDialog(RenderTreeBuilder builder)
    {
        // Read once into a local, so every parameter below is computed from the same value.
        var pending = _pendingDelete;

        builder.OpenComponent<ConfirmDialog>(184);
        builder.AddComponentParameter(185, "IsVisible", pending is not null);
        builder.AddComponentParameter(186, "Title", "Delete contest?");
        builder.AddComponentParameter(187, "Message", pending is not null
            ? $"{pending.Year} \"{pending.TitleEn}\" will be removed along with its jury, schedule, and image links. This cannot be undone."
            : string.Empty);
        // The slug is passed as the required typed text and repeated in the prompt, so the user
        // sees exactly what to type.
        builder.AddComponentParameter(188, "RequireTypedConfirmation", pending?.Slug);
        builder.AddComponentParameter(189, "TypedConfirmationPrompt", pending is not null
            ? "Type the slug (" + pending.Slug + ") to confirm"
            : null);
        builder.AddComponentParameter(190, "ConfirmText", "Delete contest");
        builder.AddComponentParameter(191, "CancelText", "Cancel");
        // Confirm and cancel route back to ConfirmDelete and CancelDelete, which own the pending
        // state.
        builder.AddComponentParameter(192, "OnConfirm", EventCallback.Factory.Create(this, ConfirmDelete));
        builder.AddComponentParameter(193, "OnCancel", EventCallback.Factory.Create(this, CancelDelete));
        builder.CloseComponent();
    }
}
