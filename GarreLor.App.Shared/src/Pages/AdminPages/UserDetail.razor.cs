/*
 * Renders an admin page for one user account and runs the account actions offered on it: editing
 * the profile, sending a password-reset link, changing roles, newsletter settings, blocking or
 * unblocking, and requesting or cancelling deletion. OnParametersSetAsync fetches the user through
 * the API client and copies the fetched values into editable request objects that the form inputs
 * bind to. Each action handler sets a busy flag, clears the shared banner, calls the API and
 * writes a result message into the banner. On success it calls Reload, which fetches the user
 * again and re-renders. Deletion requests go through a native dialog that OnAfterRenderAsync opens
 * through JavaScript once its markup has been rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Authorization;
using GarreLor.Shared.DTOs.Admin;

namespace GarreLor.App.Shared.Pages.AdminPages
{
    /// <summary>
    /// The {UserId} route segment fills the UserId parameter, and the same string is passed to
    /// every API call on this page.
    /// </summary>
    [Route("/admin/users/{UserId}")]
    public class UserDetail : ComponentBase
    {
        // Scoped-CSS attribute stamped on every element of this page.
        private const string CssScope = "b-bfvlz6jb0f";

        /// <summary>
        /// Changing this value while the component stays mounted runs OnParametersSetAsync again
        /// and reloads every section for the new user.
        /// </summary>
        [Parameter]
        public string UserId { get; set; } = string.Empty;

        /// <summary>
        /// Supplies every visible string. Some keys take format arguments, such as the
        /// pending-deletion and scheduled-deletion messages.
        /// </summary>
        [Inject]
        private IStringLocalizer<AdminUsersResource> L { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// Read only by CanAdministerUsers to decide whether the deletion controls are offered.
        /// </summary>
        [Inject]
        private IAuthState AuthState { get; set; } = default!;

        [Inject]
        private IGarreLorApiClient ApiClient { get; set; } = default!;

        /// <summary>
        /// Opens and closes the confirmation dialog through the garrelorDialog.show and
        /// garrelorDialog.close functions.
        /// </summary>
        [Inject]
        private IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// Starts true so the first render shows the loading text rather than the not-found message
        /// while _data is still null.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Null after loading means the API returned no user, and the page then shows the not-found
        /// heading. Reload replaces this object but leaves the edit copies below alone.
        /// </summary>
        private AdminUserDetailDto? _data;
        /// <summary>
        /// Editable copy of name, email and bio that the profile inputs bind to. It is rebuilt only
        /// in OnParametersSetAsync, so after a save the fields keep the values that were typed.
        /// </summary>
        private UpdateAdminUserProfileRequest _profile = new();
        /// <summary>
        /// The catalogue of assignable roles, filled asynchronously by LoadRolesAsync. While it is
        /// empty, the roles section shows its loading text instead of checkboxes.
        /// </summary>
        private IReadOnlyList<AdminUserRoleDto> _roles = Array.Empty<AdminUserRoleDto>();
        /// <summary>
        /// Roles ticked for this user. The comparer ignores case, so a catalogue name matches a
        /// user role that differs only in letter case when the checkbox state is computed.
        /// </summary>
        private HashSet<string> _selectedRoleNames = new(StringComparer.OrdinalIgnoreCase);
        private UpdateAdminUserNewsletterRequest _newsletter = new();
        /// <summary>
        /// One status message shared by all sections. Every action clears it first and sets it from
        /// its own outcome, so only the latest action's result is visible.
        /// </summary>
        private string? _banner;
        private bool _savingProfile;
        private bool _sendingReset;
        /// <summary>
        /// Kept after a successful reset so the link stays visible. A later failed reset sets it
        /// back to null and hides the link box.
        /// </summary>
        private string? _lastTicketUrl;
        private bool _savingRoles;
        private bool _savingNewsletter;
        /// <summary>
        /// A single reason box serves both block and unblock. ToggleBlock clears it only after a
        /// successful call.
        /// </summary>
        private string _blockReason = "";
        private bool _blocking;
        /// <summary>
        /// Shared by the request-deletion and cancel-deletion forms, because only one of them is
        /// rendered at a time.
        /// </summary>
        private string _deleteReason = "";
        private bool _deleting;
        /// <summary>
        /// Controls whether the dialog markup is rendered at all.
        /// </summary>
        private bool _confirmDeleteOpen;
        /// <summary>
        /// Records whether garrelorDialog.show has already run for the dialog now rendered. This
        /// keeps OnAfterRenderAsync from opening it again on later renders and tells
        /// CloseDeleteConfirm whether a JavaScript close is needed.
        /// </summary>
        private bool _confirmDialogShown;
        /// <summary>
        /// Valid only after a render in which the dialog markup exists. BuildDeleteConfirmDialog
        /// captures it for the JavaScript show and close calls.
        /// </summary>
        private ElementReference _confirmDialog;

        /// <summary>
        /// Builds the render tree by hand. The integer passed to every builder call is a sequence
        /// number that must stay fixed for its source position so the diff can match frames between
        /// renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                // The tab title shows the user's email once loaded, otherwise the fallback text,
                // followed by the admin breadcrumb label.
                title.AddContent(2, _data?.User.Email ?? L["Detail_PageTitleFallback"].Value);
                title.AddMarkupContent(3, " — ");
                title.AddContent(4, L["Detail_Crumb_Admin"].Value);
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n\r\n");
            // The page body is passed as child content to AuthGate together with the "User.Manage"
            // policy and a test id used when access is denied.
            builder.OpenComponent<AuthGate>(6);
            builder.AddComponentParameter(7, "Policy", "User.Manage");
            builder.AddComponentParameter(8, "DeniedTestId", "management-gate-denied");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)BuildGatedContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits the breadcrumb, then one of three bodies: loading text, a not-found message with a
        /// link back to the list, or the full detail sections.
        /// </summary>
        private void BuildGatedContent(RenderTreeBuilder b)
        {
            b.OpenElement(10, "div");
            b.AddAttribute(11, "class", "admin-user-detail os-page");
            b.AddAttribute(12, CssScope);

            b.OpenElement(13, "nav");
            b.AddAttribute(14, "class", "admin-user-detail__breadcrumb");
            b.AddAttribute(15, CssScope);
            b.OpenElement(16, "a");
            b.AddAttribute(17, "href", "/admin");
            b.AddAttribute(18, CssScope);
            b.AddContent(19, L["Detail_Crumb_Admin"].Value);
            b.CloseElement();
            b.AddMarkupContent(20, "\r\n            ");
            // This literal span carries the scope attribute written out in full, so it must be
            // edited along with CssScope if that value ever changes.
            b.AddMarkupContent(21, "<span b-bfvlz6jb0f>/</span>\r\n            ");
            b.OpenElement(22, "a");
            b.AddAttribute(23, "href", "/admin/users");
            b.AddAttribute(24, CssScope);
            b.AddContent(25, L["Detail_Crumb_Users"].Value);
            b.CloseElement();
            b.AddMarkupContent(26, "\r\n            ");
            b.AddMarkupContent(27, "<span b-bfvlz6jb0f>/</span>\r\n            ");
            b.OpenElement(28, "span");
            b.AddAttribute(29, CssScope);
            // The last crumb shows the email once loaded and the raw route id before that, or when
            // the user is not found.
            b.AddContent(30, _data?.User.Email ?? UserId);
            b.CloseElement();
            b.CloseElement();

            // Order matters: _data is also null while loading, so the loading check has to come
            // before the not-found check.
            if (_loading)
            {
                b.OpenElement(31, "p");
                b.AddAttribute(32, CssScope);
                b.AddContent(33, L["Users_Loading"].Value);
                b.CloseElement();
            }
            else if (_data == null)
            {
                b.OpenElement(34, "h1");
                b.AddAttribute(35, CssScope);
                b.AddContent(36, L["Detail_NotFound"].Value);
                b.CloseElement();
                b.AddMarkupContent(37, "\r\n            ");
                b.OpenElement(38, "a");
                b.AddAttribute(39, "href", "/admin/users");
                b.AddAttribute(40, CssScope);
                b.AddContent(41, L["Detail_BackToList"].Value);
                b.CloseElement();
            }
            else
            {
                // The helpers use consecutive sequence ranges in the order they are called: header
                // 42–86, banner 87–91, profile from 92, and so on up to the dialog at 421–456. A
                // new element needs an unused number that fits this order.
                BuildHeader(b, _data);

                // The banner is rendered only when it holds text, so clearing it to null at the
                // start of an action hides the previous message.
                if (!string.IsNullOrEmpty(_banner))
                {
                    b.OpenElement(87, "div");
                    b.AddAttribute(88, "class", "admin-user-detail__banner os-card");
                    b.AddAttribute(89, "data-testid", "user-detail-banner");
                    b.AddAttribute(90, CssScope);
                    b.AddContent(91, _banner);
                    b.CloseElement();
                }

                BuildProfileSection(b, _data);
                BuildPasswordSection(b);
                BuildRolesSection(b);
                BuildNewsletterSection(b);

                // The credits panel is rendered only for users with an author profile. Its
                // sequence numbers 252–254 fall between the newsletter section (207–251) and the
                // block section (255 onward).
                if (_data.AuthorProfile != null)
                {
                    b.OpenComponent<GrantCreditsPanel>(252);
                    b.AddComponentParameter(253, "TargetAuthorId", _data.AuthorProfile.AuthorId);
                    b.AddComponentParameter(254, "TargetAuthorName", _data.AuthorProfile.Name);
                    b.CloseComponent();
                }

                BuildBlockSection(b, _data);
                BuildDeleteSection(b, _data);

                // The dialog markup exists only while _confirmDeleteOpen is true.
                // OnAfterRenderAsync then opens it after the first render that contains it.
                if (_confirmDeleteOpen)
                {
                    BuildDeleteConfirmDialog(b);
                }
            }

            b.CloseElement();
        }

        /// <summary>
        /// Shows the avatar, name, email, user id and status chips. The data-blocked attribute
        /// carries the blocked state as "true" or "false" next to the visible chip.
        /// </summary>
        private void BuildHeader(RenderTreeBuilder b, AdminUserDetailDto data)
        {
            b.OpenElement(42, "header");
            b.AddAttribute(43, "class", "admin-user-detail__header");
            b.AddAttribute(44, CssScope);
            // The avatar is skipped when there is no picture URL, so no empty image element is
            // rendered.
            if (!string.IsNullOrEmpty(data.User.PictureUrl))
            {
                b.OpenElement(45, "img");
                b.AddAttribute(46, "src", data.User.PictureUrl);
                b.AddAttribute(47, "alt", "");
                b.AddAttribute(48, "class", "admin-user-detail__avatar");
                b.AddAttribute(49, "width", "64");
                b.AddAttribute(50, "height", "64");
                b.AddAttribute(51, CssScope);
                b.CloseElement();
            }
            b.OpenElement(52, "div");
            b.AddAttribute(53, CssScope);
            b.OpenElement(54, "h1");
            b.AddAttribute(55, CssScope);
            // The heading falls back to the email when the user has no name.
            b.AddContent(56, data.User.Name ?? data.User.Email);
            b.CloseElement();
            b.AddMarkupContent(57, "\r\n                    ");
            b.OpenElement(58, "p");
            b.AddAttribute(59, "class", "admin-user-detail__sub");
            b.AddAttribute(60, CssScope);
            b.AddContent(61, data.User.Email);
            b.CloseElement();
            b.AddMarkupContent(62, "\r\n                    ");
            b.OpenElement(63, "p");
            b.AddAttribute(64, "class", "admin-user-detail__sub admin-user-detail__sub--mono");
            b.AddAttribute(65, CssScope);
            b.AddContent(66, data.User.UserId);
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(67, "\r\n                ");
            b.OpenElement(68, "div");
            b.AddAttribute(69, "class", "admin-user-detail__status-block");
            b.AddAttribute(70, CssScope);
            // Exactly one status chip is rendered, danger for blocked and ok for active, and both
            // use the same test id.
            if (data.User.Blocked)
            {
                b.OpenElement(71, "span");
                b.AddAttribute(72, "class", "admin-users__chip admin-users__chip--danger");
                b.AddAttribute(73, "data-testid", "admin-user-status");
                b.AddAttribute(74, "data-blocked", "true");
                b.AddAttribute(75, CssScope);
                b.AddContent(76, L["Users_Chip_Blocked"].Value);
                b.CloseElement();
            }
            else
            {
                b.OpenElement(77, "span");
                b.AddAttribute(78, "class", "admin-users__chip admin-users__chip--ok");
                b.AddAttribute(79, "data-testid", "admin-user-status");
                b.AddAttribute(80, "data-blocked", "false");
                b.AddAttribute(81, CssScope);
                b.AddContent(82, L["Users_Chip_Active"].Value);
                b.CloseElement();
            }
            // The unverified chip is added beside the status chip, so an unverified blocked user
            // shows two chips.
            if (!data.User.EmailVerified)
            {
                b.OpenElement(83, "span");
                b.AddAttribute(84, "class", "admin-users__chip admin-users__chip--warn");
                b.AddAttribute(85, CssScope);
                b.AddContent(86, L["Users_Chip_Unverified"].Value);
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
        }

        /// <summary>
        /// Binds name, email and bio inputs to _profile and saves through SaveProfile. The bio
        /// field is shown only when an author profile exists.
        /// </summary>
        private void BuildProfileSection(RenderTreeBuilder b, AdminUserDetailDto data)
        {
            b.OpenElement(92, "section");
            b.AddAttribute(93, "class", "admin-user-detail__section os-card");
            b.AddAttribute(94, CssScope);
            b.OpenElement(95, "h2");
            b.AddAttribute(96, CssScope);
            b.AddContent(97, L["Detail_Profile_Heading"].Value);
            b.CloseElement();
            b.AddMarkupContent(98, "\r\n                ");

            b.OpenElement(99, "label");
            b.AddAttribute(100, CssScope);
            b.AddContent(101, L["Detail_Profile_DisplayName"].Value);
            b.OpenElement(102, "input");
            // The binder writes the typed value back into _profile on change.
            // SetUpdatesAttributeName tells the renderer which DOM property that event updates.
            b.AddAttribute(103, "value", BindConverter.FormatValue(_profile.Auth0Name));
            b.AddAttribute(104, "onchange", EventCallback.Factory.CreateBinder(this, value => _profile.Auth0Name = value, _profile.Auth0Name));
            b.SetUpdatesAttributeName("value");
            b.AddAttribute(105, CssScope);
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(106, "\r\n                ");

            b.OpenElement(107, "label");
            b.AddAttribute(108, CssScope);
            b.AddContent(109, L["Detail_Profile_Email"].Value);
            b.OpenElement(110, "input");
            b.AddAttribute(111, "type", "email");
            b.AddAttribute(112, "value", BindConverter.FormatValue(_profile.Auth0Email));
            b.AddAttribute(113, "onchange", EventCallback.Factory.CreateBinder(this, value => _profile.Auth0Email = value, _profile.Auth0Email));
            b.SetUpdatesAttributeName("value");
            b.AddAttribute(114, CssScope);
            b.CloseElement();
            b.CloseElement();

            // Without an author profile a hint replaces the bio box. _profile.Bio was then
            // initialised from a missing profile and is sent as null.
            if (data.AuthorProfile != null)
            {
                b.OpenElement(115, "label");
                b.AddAttribute(116, CssScope);
                b.AddContent(117, L["Detail_Profile_Bio"].Value);
                b.OpenElement(118, "textarea");
                b.AddAttribute(119, "rows", "3");
                b.AddAttribute(120, "value", BindConverter.FormatValue(_profile.Bio));
                b.AddAttribute(121, "onchange", EventCallback.Factory.CreateBinder(this, value => _profile.Bio = value, _profile.Bio));
                b.SetUpdatesAttributeName("value");
                b.AddAttribute(122, CssScope);
                b.CloseElement();
                b.CloseElement();
            }
            else
            {
                b.OpenElement(123, "p");
                b.AddAttribute(124, "class", "admin-user-detail__hint");
                b.AddAttribute(125, CssScope);
                b.AddContent(126, L["Detail_Profile_NoAuthor"].Value);
                b.CloseElement();
            }

            b.OpenElement(127, "button");
            b.AddAttribute(128, "type", "button");
            b.AddAttribute(129, "class", "admin-user-detail__primary");
            b.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveProfile));
            // The button is disabled while the save is in flight, which stops a second concurrent
            // save from the same click.
            b.AddAttribute(131, "disabled", _savingProfile);
            b.AddAttribute(132, CssScope);
            b.AddContent(133, _savingProfile ? L["Detail_Profile_Save_Busy"].Value : L["Detail_Profile_Save"].Value);
            b.CloseElement();
            b.CloseElement();
        }

        /// <summary>
        /// Sends a reset through SendPasswordReset and, when the API returned a ticket URL, shows
        /// that URL as text for the admin to copy.
        /// </summary>
        private void BuildPasswordSection(RenderTreeBuilder b)
        {
            b.OpenElement(134, "section");
            b.AddAttribute(135, "class", "admin-user-detail__section os-card");
            b.AddAttribute(136, CssScope);
            b.OpenElement(137, "h2");
            b.AddAttribute(138, CssScope);
            b.AddContent(139, L["Detail_Password_Heading"].Value);
            b.CloseElement();
            b.AddMarkupContent(140, "\r\n                ");
            b.OpenElement(141, "p");
            b.AddAttribute(142, CssScope);
            b.AddContent(143, L["Detail_Password_Intro"].Value);
            b.CloseElement();
            b.AddMarkupContent(144, "\r\n                ");
            b.OpenElement(145, "button");
            b.AddAttribute(146, "type", "button");
            b.AddAttribute(147, "class", "admin-user-detail__primary");
            b.AddAttribute(148, "data-testid", "password-reset-send");
            b.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendPasswordReset));
            b.AddAttribute(150, "disabled", _sendingReset);
            b.AddAttribute(151, CssScope);
            b.AddContent(152, _sendingReset ? L["Detail_Password_Send_Busy"].Value : L["Detail_Password_Send"].Value);
            b.CloseElement();

            // The link block depends only on _lastTicketUrl, so it stays visible across banner
            // changes and reloads until another reset overwrites the value.
            if (!string.IsNullOrEmpty(_lastTicketUrl))
            {
                b.OpenElement(153, "div");
                b.AddAttribute(154, "class", "admin-user-detail__ticket");
                b.AddAttribute(155, "data-testid", "password-reset-link");
                b.AddAttribute(156, CssScope);
                b.OpenElement(157, "p");
                b.AddAttribute(158, "class", "admin-user-detail__ticket-label");
                b.AddAttribute(159, CssScope);
                b.AddContent(160, L["Detail_Password_LinkLabel"].Value);
                b.CloseElement();
                b.AddMarkupContent(161, "\r\n                        ");
                b.OpenElement(162, "code");
                b.AddAttribute(163, CssScope);
                b.AddContent(164, _lastTicketUrl);
                b.CloseElement();
                b.AddMarkupContent(165, "\r\n                        ");
                b.OpenElement(166, "p");
                b.AddAttribute(167, "class", "admin-user-detail__hint");
                b.AddAttribute(168, CssScope);
                b.AddContent(169, L["Detail_Password_LinkHint"].Value);
                b.CloseElement();
                b.CloseElement();
            }

            b.CloseElement();
        }

        /// <summary>
        /// Lists every catalogue role as a checkbox ticked from _selectedRoleNames. SaveRoles sends
        /// the whole ticked set.
        /// </summary>
        private void BuildRolesSection(RenderTreeBuilder b)
        {
            b.OpenElement(170, "section");
            b.AddAttribute(171, "class", "admin-user-detail__section os-card");
            b.AddAttribute(172, CssScope);
            b.OpenElement(173, "h2");
            b.AddAttribute(174, CssScope);
            b.AddContent(175, L["Detail_Roles_Heading"].Value);
            b.CloseElement();

            // An empty catalogue shows the loading text and hides the save button, whether the
            // fetch is still running or returned no roles.
            if (_roles.Count == 0)
            {
                b.OpenElement(176, "p");
                b.AddAttribute(177, CssScope);
                b.AddContent(178, L["Detail_Roles_Loading"].Value);
                b.CloseElement();
            }
            else
            {
                b.OpenElement(179, "div");
                b.AddAttribute(180, "class", "admin-user-detail__role-grid");
                b.AddAttribute(181, CssScope);
                // A C# foreach variable is fresh on each pass, so every change handler below
                // captures its own role rather than the last one.
                foreach (var role in _roles)
                {
                    b.OpenElement(182, "label");
                    b.AddAttribute(183, "class", "admin-user-detail__role-row");
                    b.AddAttribute(184, CssScope);
                    b.OpenElement(185, "input");
                    b.AddAttribute(186, "type", "checkbox");
                    b.AddAttribute(187, "checked", _selectedRoleNames.Contains(role.Name));
                    // For a checkbox change event the value arrives as a bool, and the cast relies
                    // on that.
                    b.AddAttribute(188, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                        (ChangeEventArgs e) => ToggleRole(role.Name, (bool)e.Value!)));
                    b.AddAttribute(189, CssScope);
                    b.CloseElement();
                    b.AddMarkupContent(190, "\r\n                                ");
                    b.OpenElement(191, "span");
                    b.AddAttribute(192, "class", "admin-user-detail__role-name");
                    b.AddAttribute(193, CssScope);
                    b.AddContent(194, role.Name);
                    b.CloseElement();
                    if (!string.IsNullOrEmpty(role.Description))
                    {
                        b.OpenElement(195, "span");
                        b.AddAttribute(196, "class", "admin-user-detail__role-desc");
                        b.AddAttribute(197, CssScope);
                        b.AddContent(198, role.Description);
                        b.CloseElement();
                    }
                    b.CloseElement();
                }
                b.CloseElement();
                b.AddMarkupContent(199, "\r\n                    ");
                b.OpenElement(200, "button");
                b.AddAttribute(201, "type", "button");
                b.AddAttribute(202, "class", "admin-user-detail__primary");
                b.AddAttribute(203, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveRoles));
                b.AddAttribute(204, "disabled", _savingRoles);
                b.AddAttribute(205, CssScope);
                b.AddContent(206, _savingRoles ? L["Detail_Roles_Save_Busy"].Value : L["Detail_Roles_Save"].Value);
                b.CloseElement();
            }

            b.CloseElement();
        }

        /// <summary>
        /// Binds the daily and weekly flags and the locale to _newsletter and saves them through
        /// SaveNewsletter.
        /// </summary>
        private void BuildNewsletterSection(RenderTreeBuilder b)
        {
            b.OpenElement(207, "section");
            b.AddAttribute(208, "class", "admin-user-detail__section os-card");
            b.AddAttribute(209, CssScope);
            b.OpenElement(210, "h2");
            b.AddAttribute(211, CssScope);
            b.AddContent(212, L["Detail_Newsletter_Heading"].Value);
            b.CloseElement();
            b.AddMarkupContent(213, "\r\n                ");

            b.OpenElement(214, "label");
            b.AddAttribute(215, "class", "admin-user-detail__check");
            b.AddAttribute(216, CssScope);
            b.OpenElement(217, "input");
            b.AddAttribute(218, "type", "checkbox");
            // Checkboxes bind through the checked attribute, so SetUpdatesAttributeName names
            // "checked" rather than "value".
            b.AddAttribute(219, "checked", BindConverter.FormatValue(_newsletter.DailyEnabled));
            b.AddAttribute(220, "onchange", EventCallback.Factory.CreateBinder(this, value => _newsletter.DailyEnabled = value, _newsletter.DailyEnabled));
            b.SetUpdatesAttributeName("checked");
            b.AddAttribute(221, CssScope);
            b.CloseElement();
            b.AddMarkupContent(222, "\r\n                    ");
            b.AddContent(223, L["Detail_Newsletter_Daily"].Value);
            b.CloseElement();
            b.AddMarkupContent(224, "\r\n                ");

            b.OpenElement(225, "label");
            b.AddAttribute(226, "class", "admin-user-detail__check");
            b.AddAttribute(227, CssScope);
            b.OpenElement(228, "input");
            b.AddAttribute(229, "type", "checkbox");
            b.AddAttribute(230, "checked", BindConverter.FormatValue(_newsletter.WeeklyEnabled));
            b.AddAttribute(231, "onchange", EventCallback.Factory.CreateBinder(this, value => _newsletter.WeeklyEnabled = value, _newsletter.WeeklyEnabled));
            b.SetUpdatesAttributeName("checked");
            b.AddAttribute(232, CssScope);
            b.CloseElement();
            b.AddMarkupContent(233, "\r\n                    ");
            b.AddContent(234, L["Detail_Newsletter_Weekly"].Value);
            b.CloseElement();
            b.AddMarkupContent(235, "\r\n                ");

            b.OpenElement(236, "label");
            b.AddAttribute(237, CssScope);
            b.AddContent(238, L["Detail_Newsletter_Locale"].Value);
            b.OpenElement(239, "input");
            // The locale input starts from the loaded locale, or "en-US" when the user has no
            // newsletter record.
            b.AddAttribute(240, "placeholder", L["Detail_Newsletter_LocalePh"].Value);
            b.AddAttribute(241, "value", BindConverter.FormatValue(_newsletter.Locale));
            b.AddAttribute(242, "onchange", EventCallback.Factory.CreateBinder(this, value => _newsletter.Locale = value, _newsletter.Locale));
            b.SetUpdatesAttributeName("value");
            b.AddAttribute(243, CssScope);
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(244, "\r\n                ");

            b.OpenElement(245, "button");
            b.AddAttribute(246, "type", "button");
            b.AddAttribute(247, "class", "admin-user-detail__primary");
            b.AddAttribute(248, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveNewsletter));
            b.AddAttribute(249, "disabled", _savingNewsletter);
            b.AddAttribute(250, CssScope);
            b.AddContent(251, _savingNewsletter ? L["Detail_Newsletter_Save_Busy"].Value : L["Detail_Newsletter_Save"].Value);
            b.CloseElement();
            b.CloseElement();
        }

        /// <summary>
        /// One form both blocks and unblocks. The current blocked flag picks the heading, intro and
        /// button text, and the block history is listed below.
        /// </summary>
        private void BuildBlockSection(RenderTreeBuilder b, AdminUserDetailDto data)
        {
            b.OpenElement(255, "section");
            b.AddAttribute(256, "class", "admin-user-detail__section os-card admin-user-detail__danger");
            b.AddAttribute(257, CssScope);
            b.OpenElement(258, "h2");
            b.AddAttribute(259, CssScope);
            b.AddContent(260, data.User.Blocked ? L["Detail_Block_UnblockHeading"].Value : L["Detail_Block_BlockHeading"].Value);
            b.CloseElement();

            if (data.User.Blocked)
            {
                b.OpenElement(261, "p");
                b.AddAttribute(262, CssScope);
                b.AddContent(263, L["Detail_Block_Currently"].Value);
                b.CloseElement();
            }
            else
            {
                b.OpenElement(264, "p");
                b.AddAttribute(265, CssScope);
                b.AddContent(266, L["Detail_Block_Intro"].Value);
                b.CloseElement();
            }

            b.OpenElement(267, "label");
            b.AddAttribute(268, CssScope);
            b.AddContent(269, L["Detail_Block_ReasonLabel"].Value);
            b.OpenElement(270, "textarea");
            b.AddAttribute(271, "rows", "2");
            b.AddAttribute(272, "data-testid", "admin-user-block-reason");
            b.AddAttribute(273, "placeholder", L["Detail_Block_ReasonPh"].Value);
            b.AddAttribute(274, "value", BindConverter.FormatValue(_blockReason));
            b.AddAttribute(275, "onchange", EventCallback.Factory.CreateBinder(this, value => _blockReason = value, _blockReason));
            b.SetUpdatesAttributeName("value");
            b.AddAttribute(276, CssScope);
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(277, "\r\n                ");

            b.OpenElement(278, "button");
            b.AddAttribute(279, "type", "button");
            b.AddAttribute(280, "class", "admin-user-detail__danger-btn");
            b.AddAttribute(281, "data-testid", "admin-user-toggle-block");
            // The button stays disabled until the reason has non-whitespace text. ToggleBlock
            // checks the same condition again before calling the API.
            b.AddAttribute(282, "disabled", _blocking || string.IsNullOrWhiteSpace(_blockReason));
            b.AddAttribute(283, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleBlock));
            b.AddAttribute(284, CssScope);
            b.AddContent(285, _blocking
                ? L["Detail_Block_Working"].Value
                : data.User.Blocked ? L["Detail_Block_ActionUnblock"].Value : L["Detail_Block_ActionBlock"].Value);
            b.CloseElement();

            // The history heading and list are omitted entirely when there are no entries.
            if (data.BlockHistory.Count > 0)
            {
                b.OpenElement(286, "h3");
                b.AddAttribute(287, CssScope);
                b.AddContent(288, L["Detail_Block_History"].Value);
                b.CloseElement();
                b.AddMarkupContent(289, "\r\n                    ");
                b.OpenElement(290, "ul");
                b.AddAttribute(291, "class", "admin-user-detail__block-history");
                b.AddAttribute(292, CssScope);
                foreach (var entry in data.BlockHistory)
                {
                    b.OpenElement(293, "li");
                    b.AddAttribute(294, CssScope);
                    b.OpenElement(295, "strong");
                    // Only the exact string "block" gets the block style. Every other action
                    // value, including differently cased text, is styled as unblock.
                    b.AddAttribute(296, "class", entry.Action == "block" ? "admin-user-detail__action--block" : "admin-user-detail__action--unblock");
                    b.AddAttribute(297, CssScope);
                    b.AddContent(298, entry.Action.ToUpperInvariant());
                    b.CloseElement();
                    b.AddMarkupContent(299, "\r\n                                ");
                    b.OpenElement(300, "span");
                    b.AddAttribute(301, "class", "admin-user-detail__history-meta");
                    b.AddAttribute(302, CssScope);
                    // Uses a fixed pattern with the current culture's month abbreviation, and the
                    // time is shown as stored without any zone conversion.
                    b.AddContent(303, entry.CreatedAt.ToString("MMM d, yyyy HH:mm"));
                    b.AddMarkupContent(304, " ·\r\n                                    by ");
                    // Falls back to the actor's user id when no display name was recorded.
                    b.AddContent(305, entry.ActorDisplayName ?? entry.ActorUserId);
                    b.CloseElement();
                    b.AddMarkupContent(306, "\r\n                                ");
                    b.OpenElement(307, "p");
                    b.AddAttribute(308, "class", "admin-user-detail__history-reason");
                    b.AddAttribute(309, CssScope);
                    b.AddContent(310, entry.Reason);
                    b.CloseElement();

                    // The collapsible audit block appears only when at least one of IP address or
                    // user agent is present, and each row inside is shown only if its own value is
                    // present.
                    if (!string.IsNullOrEmpty(entry.ActorIpAddress) || !string.IsNullOrEmpty(entry.ActorUserAgent))
                    {
                        b.OpenElement(311, "details");
                        b.AddAttribute(312, "class", "admin-user-detail__history-audit");
                        b.AddAttribute(313, CssScope);
                        b.OpenElement(314, "summary");
                        b.AddAttribute(315, CssScope);
                        b.AddContent(316, L["Detail_Block_AuditDetails"].Value);
                        b.CloseElement();
                        if (!string.IsNullOrEmpty(entry.ActorIpAddress))
                        {
                            b.OpenElement(317, "p");
                            b.AddAttribute(318, CssScope);
                            b.OpenElement(319, "strong");
                            b.AddAttribute(320, CssScope);
                            b.AddContent(321, L["Detail_Block_AuditIp"].Value);
                            b.CloseElement();
                            b.AddMarkupContent(322, "\r\n                                                ");
                            b.OpenElement(323, "code");
                            b.AddAttribute(324, CssScope);
                            b.AddContent(325, entry.ActorIpAddress);
                            b.CloseElement();
                            b.CloseElement();
                        }
                        if (!string.IsNullOrEmpty(entry.ActorUserAgent))
                        {
                            b.OpenElement(326, "p");
                            b.AddAttribute(327, CssScope);
                            b.OpenElement(328, "strong");
                            b.AddAttribute(329, CssScope);
                            b.AddContent(330, L["Detail_Block_AuditUserAgent"].Value);
                            b.CloseElement();
                            b.AddMarkupContent(331, "\r\n                                                ");
                            b.OpenElement(332, "code");
                            b.AddAttribute(333, "class", "admin-user-detail__history-ua");
                            b.AddAttribute(334, CssScope);
                            b.AddContent(335, entry.ActorUserAgent);
                            b.CloseElement();
                            b.CloseElement();
                        }
                        b.CloseElement();
                    }

                    b.CloseElement();
                }
                b.CloseElement();
            }

            b.CloseElement();
        }

        /// <summary>
        /// Chooses one of three states from the author profile: already purged, deletion pending,
        /// or not requested. Within that, login roles and eligibility decide which controls appear.
        /// </summary>
        private void BuildDeleteSection(RenderTreeBuilder b, AdminUserDetailDto data)
        {
            b.OpenElement(336, "section");
            b.AddAttribute(337, "class", "admin-user-detail__section os-card admin-user-detail__danger");
            b.AddAttribute(338, "data-testid", "admin-user-delete-card");
            b.AddAttribute(339, CssScope);

            var author = data.AuthorProfile;
            // A purged author shows only a notice with no controls. This is checked before the
            // pending state because it takes priority.
            if (author != null && author.IsDeleted)
            {
                b.OpenElement(340, "h2");
                b.AddAttribute(341, CssScope);
                b.AddContent(342, L["Detail_Delete_Heading"].Value);
                b.CloseElement();
                b.AddMarkupContent(343, "\r\n                    ");
                b.OpenElement(344, "p");
                b.AddAttribute(345, "data-testid", "admin-user-delete-purged");
                b.AddAttribute(346, CssScope);
                b.AddContent(347, L["Detail_Delete_Purged"].Value);
                b.CloseElement();
            }
            else if (author != null && author.DeletionRequestedAt.HasValue)
            {
                // Pending means a request time exists but the author is not yet purged. From here
                // the deletion can be cancelled with a reason.
                b.OpenElement(348, "h2");
                b.AddAttribute(349, CssScope);
                b.AddContent(350, L["Detail_Delete_PendingHeading"].Value);
                b.CloseElement();
                b.AddMarkupContent(351, "\r\n                    ");
                b.OpenElement(352, "p");
                b.AddAttribute(353, "data-testid", "admin-user-delete-pending");
                b.AddAttribute(354, CssScope);
                // The localized text receives the effective time as its first argument and the
                // request time as its second, each formatted by FormatUtc, which shows "—" when
                // the time is missing.
                b.AddContent(355, L["Detail_Delete_Pending",
                    FormatUtc(author.DeletionEffectiveAt),
                    FormatUtc(author.DeletionRequestedAt)].Value);
                b.CloseElement();

                // Cancelling needs the "User.Administer" policy. Without it only a hint is shown
                // and no reason box is rendered.
                if (!CanAdministerUsers)
                {
                    b.OpenElement(356, "p");
                    b.AddAttribute(357, "class", "admin-user-detail__hint");
                    b.AddAttribute(358, "data-testid", "admin-user-delete-needs-administer");
                    b.AddAttribute(359, CssScope);
                    b.AddContent(360, L["Detail_Delete_NeedsAdminister"].Value);
                    b.CloseElement();
                }
                else
                {
                    b.OpenElement(361, "label");
                    b.AddAttribute(362, CssScope);
                    b.AddContent(363, L["Detail_Delete_CancelReasonLabel"].Value);
                    b.OpenElement(364, "textarea");
                    b.AddAttribute(365, "rows", "2");
                    b.AddAttribute(366, "data-testid", "admin-user-delete-reason");
                    b.AddAttribute(367, "placeholder", L["Detail_Delete_ReasonPh"].Value);
                    b.AddAttribute(368, "value", BindConverter.FormatValue(_deleteReason));
                    b.AddAttribute(369, "onchange", EventCallback.Factory.CreateBinder(this, value => _deleteReason = value, _deleteReason));
                    b.SetUpdatesAttributeName("value");
                    b.AddAttribute(370, CssScope);
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(371, "\r\n                    ");
                    b.OpenElement(372, "button");
                    b.AddAttribute(373, "type", "button");
                    b.AddAttribute(374, "class", "admin-user-detail__danger-btn");
                    b.AddAttribute(375, "data-testid", "admin-user-cancel-deletion");
                    // CancelDeletion runs directly from this button, with no confirmation dialog.
                    b.AddAttribute(376, "disabled", _deleting || string.IsNullOrWhiteSpace(_deleteReason));
                    b.AddAttribute(377, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeletion));
                    b.AddAttribute(378, CssScope);
                    b.AddContent(379, _deleting ? L["Detail_Delete_Working"].Value : L["Detail_Delete_CancelAction"].Value);
                    b.CloseElement();
                }
            }
            else
            {
                b.OpenElement(380, "h2");
                b.AddAttribute(381, CssScope);
                b.AddContent(382, L["Detail_Delete_Heading"].Value);
                b.CloseElement();
                b.AddMarkupContent(383, "\r\n                    ");
                b.OpenElement(384, "p");
                b.AddAttribute(385, CssScope);
                b.AddContent(386, L["Detail_Delete_Intro"].Value);
                b.CloseElement();

                // The checks run in order: missing permission first, then no author profile, then
                // staff roles. Only a non-staff author reaches the reason box.
                if (!CanAdministerUsers)
                {
                    b.OpenElement(387, "p");
                    b.AddAttribute(388, "class", "admin-user-detail__hint");
                    b.AddAttribute(389, "data-testid", "admin-user-delete-needs-administer");
                    b.AddAttribute(390, CssScope);
                    b.AddContent(391, L["Detail_Delete_NeedsAdminister"].Value);
                    b.CloseElement();
                }
                else if (data.AuthorProfile == null)
                {
                    b.OpenElement(392, "p");
                    b.AddAttribute(393, "class", "admin-user-detail__hint");
                    b.AddAttribute(394, "data-testid", "admin-user-delete-ineligible");
                    b.AddAttribute(395, CssScope);
                    b.AddContent(396, L["Detail_Delete_IneligibleNoAuthor"].Value);
                    b.CloseElement();
                }
                else if (PolicyRoleMap.SatisfiesAnyStaff(data.User.RoleNames))
                {
                    // Accounts whose roles satisfy any staff policy cannot be deleted from here,
                    // and the hint says why.
                    b.OpenElement(397, "p");
                    b.AddAttribute(398, "class", "admin-user-detail__hint");
                    b.AddAttribute(399, "data-testid", "admin-user-delete-ineligible");
                    b.AddAttribute(400, CssScope);
                    b.AddContent(401, L["Detail_Delete_IneligibleStaff"].Value);
                    b.CloseElement();
                }
                else
                {
                    b.OpenElement(402, "label");
                    b.AddAttribute(403, CssScope);
                    b.AddContent(404, L["Detail_Delete_ReasonLabel"].Value);
                    b.OpenElement(405, "textarea");
                    b.AddAttribute(406, "rows", "2");
                    b.AddAttribute(407, "data-testid", "admin-user-delete-reason");
                    b.AddAttribute(408, "placeholder", L["Detail_Delete_ReasonPh"].Value);
                    b.AddAttribute(409, "value", BindConverter.FormatValue(_deleteReason));
                    b.AddAttribute(410, "onchange", EventCallback.Factory.CreateBinder(this, value => _deleteReason = value, _deleteReason));
                    b.SetUpdatesAttributeName("value");
                    b.AddAttribute(411, CssScope);
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(412, "\r\n                        ");
                    b.OpenElement(413, "button");
                    b.AddAttribute(414, "type", "button");
                    b.AddAttribute(415, "class", "admin-user-detail__danger-btn");
                    b.AddAttribute(416, "data-testid", "admin-user-request-deletion");
                    b.AddAttribute(417, "disabled", _deleting || string.IsNullOrWhiteSpace(_deleteReason));
                    // This button only opens the confirmation dialog through OpenDeleteConfirm.
                    // The API is called later by ConfirmRequestDeletion.
                    b.AddAttribute(418, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDeleteConfirm));
                    b.AddAttribute(419, CssScope);
                    b.AddContent(420, _deleting ? L["Detail_Delete_Working"].Value : L["Detail_Delete_Action"].Value);
                    b.CloseElement();
                }
            }

            b.CloseElement();
        }

        /// <summary>
        /// Shows the trimmed reason back to the admin, with keep and confirm buttons. Keep closes
        /// the dialog and confirm submits the request.
        /// </summary>
        private void BuildDeleteConfirmDialog(RenderTreeBuilder b)
        {
            b.OpenElement(421, "dialog");
            b.AddAttribute(422, "class", "admin-user-detail__dialog");
            b.AddAttribute(423, "data-testid", "admin-user-delete-confirm");
            b.AddAttribute(424, CssScope);
            // Captures the DOM element so the JavaScript show and close calls can target this
            // dialog.
            b.AddElementReferenceCapture(425, reference => _confirmDialog = reference);
            b.OpenElement(426, "h2");
            b.AddAttribute(427, CssScope);
            b.AddContent(428, L["Detail_Delete_Confirm_Title"].Value);
            b.CloseElement();
            b.AddMarkupContent(429, "\r\n                    ");
            b.OpenElement(430, "p");
            b.AddAttribute(431, CssScope);
            b.AddContent(432, L["Detail_Delete_Confirm_Body"].Value);
            b.CloseElement();
            b.AddMarkupContent(433, "\r\n                    ");
            b.OpenElement(434, "blockquote");
            b.AddAttribute(435, "class", "admin-user-detail__dialog-reason");
            b.AddAttribute(436, CssScope);
            // The reason is shown trimmed, which is the same string ConfirmRequestDeletion sends.
            b.AddContent(437, _deleteReason.Trim());
            b.CloseElement();
            b.AddMarkupContent(438, "\r\n                    ");
            b.OpenElement(439, "div");
            b.AddAttribute(440, "class", "admin-user-detail__dialog-actions");
            b.AddAttribute(441, CssScope);
            b.OpenElement(442, "button");
            b.AddAttribute(443, "type", "button");
            b.AddAttribute(444, "class", "os-btn os-btn-outline");
            b.AddAttribute(445, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDeleteConfirm));
            b.AddAttribute(446, "data-testid", "admin-user-delete-confirm-keep");
            b.AddAttribute(447, CssScope);
            b.AddContent(448, L["Detail_Delete_Confirm_Keep"].Value);
            b.CloseElement();
            b.AddMarkupContent(449, "\r\n                        ");
            b.OpenElement(450, "button");
            b.AddAttribute(451, "type", "button");
            b.AddAttribute(452, "class", "admin-user-detail__danger-btn");
            // Confirm calls ConfirmRequestDeletion, which closes the dialog before making the API
            // call.
            b.AddAttribute(453, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmRequestDeletion));
            b.AddAttribute(454, "data-testid", "admin-user-delete-confirm-yes");
            b.AddAttribute(455, CssScope);
            b.AddContent(456, L["Detail_Delete_Confirm_Yes"].Value);
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }

        /// <summary>
        /// Runs on first load and whenever UserId changes. It fetches the user, builds the edit
        /// copies from it, then starts the role catalogue load without awaiting it.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            _loading = true;
            // _loading was just set true, so a render during this await shows the loading text.
            _data = await ApiClient.GetAdminUserAsync(UserId);
            if (_data == null)
            {
                _loading = false;
                return;
            }
            // The profile copy is taken from the freshly loaded user. Any unsaved edits from a
            // previous user are replaced.
            _profile = new UpdateAdminUserProfileRequest
            {
                Auth0Name = _data.User.Name,
                Auth0Email = _data.User.Email,
                Bio = _data.AuthorProfile?.Bio,
            };
            // A new set is built rather than edited in place, so the checkboxes show exactly the
            // roles the server returned.
            _selectedRoleNames = new HashSet<string>(_data.User.RoleNames, StringComparer.OrdinalIgnoreCase);
            // A missing newsletter record becomes both flags off with the "en-US" locale.
            _newsletter = new UpdateAdminUserNewsletterRequest
            {
                DailyEnabled = _data.Newsletter?.DailyEnabled ?? false,
                WeeklyEnabled = _data.Newsletter?.WeeklyEnabled ?? false,
                Locale = _data.Newsletter?.Locale ?? "en-US",
            };
            // Roles are a nice-to-have on this page; fire-and-forget so a slow
            // Management API call doesn't stall the rest of the detail.
            LoadRolesAsync();
            // This runs before the role catalogue arrives, so the page renders with the roles
            // section still showing its loading text.
            _loading = false;
        }

        /// <summary>
        /// Fetches the full role catalogue, which is the same for every user. It replaces _roles on
        /// every parameter set.
        /// </summary>
        private async Task LoadRolesAsync()
        {
            _roles = await ApiClient.GetAdminUserRoleCatalogueAsync();
            // This completes outside any event handler or lifecycle step, so an explicit
            // StateHasChanged is needed for the checkboxes to appear.
            StateHasChanged();
        }

        /// <summary>
        /// Called from each checkbox change. Add and Remove are no-ops when the name is already
        /// present or absent, so repeated events leave the set consistent.
        /// </summary>
        private void ToggleRole(string name, bool selected)
        {
            if (selected)
            {
                _selectedRoleNames.Add(name);
            }
            else
            {
                _selectedRoleNames.Remove(name);
            }
        }

        /// <summary>
        /// Sends the bound profile copy. The banner is set before Reload so that Reload's re-render
        /// already shows it, and the finally block re-enables the button even if the call throws.
        /// </summary>
        private async Task SaveProfile()
        {
            _savingProfile = true;
            _banner = null;
            try
            {
                var ok = await ApiClient.UpdateAdminUserProfileAsync(UserId, _profile);
                // The API reports only a bool, so the banner can say only saved or failed, with no
                // detail.
                _banner = ok ? L["Detail_Profile_Saved"].Value : L["Detail_Profile_SaveFailed"].Value;
                if (ok)
                {
                    // Reload refreshes _data for the header and other sections, but _profile keeps
                    // the values just sent.
                    await Reload();
                }
            }
            finally
            {
                // Clearing the flag in finally means an exception from the API or from Reload
                // still leaves the button usable once the handler's render runs.
                _savingProfile = false;
            }
        }

        /// <summary>
        /// A null ticket means failure. A non-null ticket means success, even when it carries no
        /// URL, in which case no link box appears.
        /// </summary>
        private async Task SendPasswordReset()
        {
            _sendingReset = true;
            _banner = null;
            try
            {
                var ticket = await ApiClient.SendAdminUserPasswordResetAsync(UserId);
                // A failed call sets this to null, which hides any link from an earlier reset.
                _lastTicketUrl = ticket?.TicketUrl;
                _banner = ticket == null ? L["Detail_Password_Failed"].Value : L["Detail_Password_Sent"].Value;
            }
            finally
            {
                _sendingReset = false;
            }
        }

        /// <summary>
        /// Sends the whole ticked set as the user's roles rather than a list of changes.
        /// </summary>
        private async Task SaveRoles()
        {
            _savingRoles = true;
            _banner = null;
            try
            {
                // ToList takes a snapshot of the set. Its order follows the hash set's enumeration
                // and is not meaningful.
                var req = new UpdateAdminUserRolesRequest
                {
                    RoleNames = _selectedRoleNames.ToList(),
                };
                var ok = await ApiClient.UpdateAdminUserRolesAsync(UserId, req);
                _banner = ok ? L["Detail_Roles_Saved"].Value : L["Detail_Roles_SaveFailed"].Value;
                if (ok)
                {
                    await Reload();
                }
            }
            finally
            {
                _savingRoles = false;
            }
        }

        /// <summary>
        /// Sends the bound newsletter copy with the same busy-flag, banner and reload pattern as
        /// SaveProfile.
        /// </summary>
        private async Task SaveNewsletter()
        {
            _savingNewsletter = true;
            _banner = null;
            try
            {
                var ok = await ApiClient.UpdateAdminUserNewsletterAsync(UserId, _newsletter);
                _banner = ok ? L["Detail_Newsletter_Saved"].Value : L["Detail_Newsletter_SaveFail"].Value;
                if (ok)
                {
                    await Reload();
                }
            }
            finally
            {
                _savingNewsletter = false;
            }
        }

        /// <summary>
        /// Blocks or unblocks depending on the current state. The guards repeat the button's
        /// disabled conditions so a stale click with no data or a blank reason does nothing.
        /// </summary>
        private async Task ToggleBlock()
        {
            if (_data == null)
            {
                return;
            }
            // Whitespace-only input counts as blank here, matching the check that disables the
            // button.
            if (string.IsNullOrWhiteSpace(_blockReason))
            {
                return;
            }
            _blocking = true;
            _banner = null;
            try
            {
                bool ok;
                // The direction comes from the state as last loaded: a user shown as blocked is
                // unblocked, otherwise blocked. The reason is sent trimmed either way.
                if (_data.User.Blocked)
                {
                    ok = await ApiClient.UnblockAdminUserAsync(UserId, _blockReason.Trim());
                }
                else
                {
                    ok = await ApiClient.BlockAdminUserAsync(UserId, _blockReason.Trim());
                }
                if (ok)
                {
                    // _data still holds the old state at this point, so a user who was blocked
                    // yields the unblocked message. It must be computed before Reload replaces
                    // _data.
                    _banner = _data.User.Blocked
                        ? L["Detail_Block_BannerUnblocked"].Value
                        : L["Detail_Block_BannerBlocked"].Value;
                    // The reason is cleared only on success, so after a failure the admin can
                    // retry without typing it again.
                    _blockReason = "";
                    await Reload();
                }
                else
                {
                    _banner = L["Detail_Block_Failed"].Value;
                }
            }
            finally
            {
                _blocking = false;
            }
        }

        /// <summary>
        /// True only for a logged-in user whose roles satisfy "User.Administer". When CurrentUser
        /// is null, null roles are passed to the policy check.
        /// </summary>
        private bool CanAdministerUsers =>
            AuthState.IsLoggedIn
            && PolicyRoleMap.IsAuthorized("User.Administer", AuthState.CurrentUser?.Roles);

        /// <summary>
        /// Formats as year-month-day and 24-hour hours:minutes followed by " UTC". The value is
        /// printed as given, without conversion, and a missing value gives "—".
        /// </summary>
        private static string FormatUtc(DateTime? utc) =>
            utc.HasValue ? $"{utc.Value:yyyy-MM-dd HH:mm} UTC" : "—";

        // Two-step confirm: the request button only arms this native
        // <dialog>. The deletion runs from the dialog's explicit confirm button.
        private void OpenDeleteConfirm()
        {
            // Refuses to open the dialog without loaded data or a non-blank reason, the same
            // conditions that disable the request button.
            if (_data == null || string.IsNullOrWhiteSpace(_deleteReason))
            {
                return;
            }
            _banner = null;
            _confirmDeleteOpen = true;
            // Resetting this flag makes the next OnAfterRenderAsync call garrelorDialog.show on
            // the newly rendered dialog.
            _confirmDialogShown = false;
        }

        /// <summary>
        /// Closes the native dialog through JavaScript if it was shown, then clears both flags so
        /// the next render removes the dialog markup.
        /// </summary>
        private async Task CloseDeleteConfirm()
        {
            // If show never ran, there is no open dialog to close, and only the flags need
            // resetting.
            if (_confirmDialogShown)
            {
                try
                {
                    await JS.InvokeVoidAsync("garrelorDialog.close", _confirmDialog);
                }
                catch (JSException)
                {
                    // Detached already — the conditional markup removes it.
                }
            }
            // Clearing _confirmDeleteOpen removes the dialog markup on the next render, which
            // happens after the event handler or after ConfirmRequestDeletion's own renders.
            _confirmDeleteOpen = false;
            _confirmDialogShown = false;
        }

        /// <summary>
        /// Opens the dialog once per arming. The element reference is filled only after a render
        /// that contains the dialog, which is why this runs after render rather than in
        /// OpenDeleteConfirm.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (_confirmDeleteOpen && !_confirmDialogShown)
            {
                // The flag is set before the await so a render that finishes during the JavaScript
                // call does not trigger a second show. A JSException is ignored and leaves the
                // flag true.
                _confirmDialogShown = true;
                try
                {
                    await JS.InvokeVoidAsync("garrelorDialog.show", _confirmDialog);
                }
                catch (JSException)
                {
                }
            }
        }

        /// <summary>
        /// Submits the deletion request after the dialog is confirmed. It re-checks data and the
        /// trimmed reason, because the reason can change between opening the dialog and confirming.
        /// </summary>
        private async Task ConfirmRequestDeletion()
        {
            if (_data == null)
            {
                return;
            }
            var reason = _deleteReason.Trim();
            if (reason.Length == 0)
            {
                return;
            }
            // The dialog is closed before the API call, so it is not left open while the request
            // runs or if it fails.
            await CloseDeleteConfirm();
            _deleting = true;
            _banner = null;
            try
            {
                var result = await ApiClient.RequestAdminUserDeletionAsync(UserId, reason);
                // Success alone is not enough: the banner needs the scheduled details. A success
                // without them falls through to the error message with the generic fallback.
                if (result.Success && result.Scheduled != null)
                {
                    _banner = L["Detail_Delete_Scheduled",
                        FormatUtc(result.Scheduled.DeletionEffectiveAtUtc),
                        result.Scheduled.GraceDays].Value;
                    _deleteReason = "";
                    await Reload();
                }
                else
                {
                    // A recognised error code picks a specific message, and anything else shows
                    // the generic request-failed text.
                    _banner = DeletionErrorMessage(result.ErrorCode, L["Detail_Delete_Failed"].Value);
                }
            }
            finally
            {
                _deleting = false;
            }
        }

        /// <summary>
        /// Cancels a pending deletion with the trimmed reason. It uses the same busy flag and
        /// reason field as the request path, and no confirmation step.
        /// </summary>
        private async Task CancelDeletion()
        {
            if (_data == null)
            {
                return;
            }
            var reason = _deleteReason.Trim();
            if (reason.Length == 0)
            {
                return;
            }
            _deleting = true;
            _banner = null;
            try
            {
                // On success the reason is cleared and the user reloaded, so the delete card falls
                // back to its not-requested state if the server cleared the request time.
                var result = await ApiClient.CancelAdminUserDeletionAsync(UserId, reason);
                if (result.Success)
                {
                    _banner = L["Detail_Delete_Cancelled"].Value;
                    _deleteReason = "";
                    await Reload();
                }
                else
                {
                    _banner = DeletionErrorMessage(result.ErrorCode, L["Detail_Delete_CancelFailed"].Value);
                }
            }
            finally
            {
                _deleting = false;
            }
        }

        /// <summary>
        /// Maps known deletion error codes to resource keys by suffix, for example "self" to
        /// "Detail_Delete_Err_self". A null or unlisted code returns the fallback passed in.
        /// </summary>
        private string DeletionErrorMessage(string? code, string fallback) => code switch
        {
            "self" or "not_eligible" or "already_requested" or "already_deleted"
                or "reason_too_long" or "not_requested" or "not_found"
                or "missing_reason" => L[$"Detail_Delete_Err_{code}"].Value,
            _ => fallback,
        };

        /// <summary>
        /// Fetches the user again after a successful change and forces a re-render. If the user is
        /// now gone, _data becomes null and the page shows the not-found message, while _loading
        /// stays false.
        /// </summary>
        private async Task Reload()
        {
            // Only _data is replaced. The profile, role selection and newsletter copies keep their
            // current values.
            _data = await ApiClient.GetAdminUserAsync(UserId);
            StateHasChanged();
        }
    }
}
