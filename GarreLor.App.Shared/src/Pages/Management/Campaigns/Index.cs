/*
 * Renders the campaign management list page as a hand-built render tree and loads its data after
 * the first render. BuildRenderTree sets the page title and hands BuildPage to AuthGate as child
 * content under the Marketing.Manage policy. BuildPage picks one of five bodies from the
 * email-campaigns flag and the shared _loading, _loadFailed and _campaigns fields: a disabled
 * notice, loading text, an error with retry, an empty message or a table. OnAfterRenderAsync
 * starts LoadAsync on first render when the flag is on, and LoadAsync sets those fields around the
 * API call and re-renders at each step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs.Campaigns;

namespace GarreLor.App.Shared.Pages.Management.Campaigns
{
    [Route("/management/campaigns")]
    public class Index : ComponentBase
    {
        [Inject]
        private IGarreLorApiClient Api { get; set; }

        [Inject]
        private IAuthState AuthState { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private IFeatureFlags Flags { get; set; }

        [Inject]
        private IStringLocalizer<CampaignsResource> L { get; set; }

        [Inject]
        private ILogger<Index> Logger { get; set; }

        /// <summary>
        /// Starts true so the first render, which happens before any load, shows the loading text
        /// rather than the empty message.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Set only by a failed API call and cleared at the start of each LoadAsync, so a retry
        /// replaces the error view with the loading view.
        /// </summary>
        private bool _loadFailed;
        /// <summary>
        /// Starts empty rather than null so Count and foreach work before any load; after a failed
        /// load it keeps whatever the last successful load returned.
        /// </summary>
        private IReadOnlyList<CampaignSummaryDto> _campaigns
            = Array.Empty<CampaignSummaryDto>();

        /// <summary>
        /// Sequence numbers here and in BuildPage are fixed per source position so Blazor can diff
        /// renders; they must stay constant literals, not values computed at run time.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["PageTitle"].Value)));
            builder.CloseComponent();

            builder.OpenComponent<AuthGate>(3);
            builder.AddComponentParameter(4, "Policy", "Marketing.Manage");
            builder.AddComponentParameter(5, "DeniedTestId", "management-gate-denied");
            // The whole page body, including the flag check, is given to AuthGate as its child
            // content rather than rendered directly.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildPage);
            builder.CloseComponent();
        }

        private void BuildPage(RenderTreeBuilder page)
        {
            page.OpenElement(10, "div");
            page.AddAttribute(11, "class", "campaigns os-page");
            page.AddAttribute(12, "data-testid", "management-campaigns-page");

            page.OpenElement(13, "header");
            page.AddAttribute(14, "class", "campaigns__header");

            page.OpenElement(15, "button");
            page.AddAttribute(16, "class", "os-page__back-btn");
            page.AddAttribute(17, "type", "button");
            // The back button navigates in code to the admin area instead of being a link.
            page.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
            page.AddAttribute(19, "aria-label", L["BackToAdmin"].Value);
            // The icon is raw markup marked aria-hidden, so the aria-label above is what assistive
            // technology announces.
            page.AddMarkupContent(20,
                "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" " +
                "viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" " +
                "stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" " +
                "aria-hidden=\"true\"><path d=\"M19 12H5M12 5l-7 7 7 7\"></path></svg>");
            page.CloseElement();

            page.OpenElement(21, "h1");
            page.AddAttribute(22, "class", "campaigns__title");
            page.AddContent(23, L["ListTitle"].Value);
            page.CloseElement();

            // Flag on only. The route stays live while disabled so a shared
            // link still lands, but the affordance and API are gone.
            if (Flags.EmailCampaignsEnabled)
            {
                page.OpenElement(24, "a");
                page.AddAttribute(25, "class", "os-btn os-btn-primary campaigns__new");
                page.AddAttribute(26, "href", "/management/campaigns/new");
                page.AddAttribute(27, "data-testid", "campaigns-new");
                page.AddContent(28, L["NewCampaign"].Value);
                page.CloseElement();
            }

            page.CloseElement();

            // Branches are checked in order: flag, loading, failure, empty. A disabled flag
            // therefore wins even while _loading is still true.
            if (!Flags.EmailCampaignsEnabled)
            {
                // Flag off: no API call, no working compose path.
                page.OpenElement(30, "div");
                page.AddAttribute(31, "class", "campaigns__disabled");
                page.AddAttribute(32, "data-testid", "campaigns-disabled");

                page.OpenElement(33, "h2");
                page.AddAttribute(34, "class", "campaigns__disabled-title");
                page.AddContent(35, L["Disabled_Title"].Value);
                page.CloseElement();

                page.OpenElement(36, "p");
                page.AddAttribute(37, "class", "campaigns__disabled-body");
                page.AddContent(38, L["Disabled_Body"].Value);
                page.CloseElement();

                page.CloseElement();
            }
            else if (_loading)
            {
                page.OpenElement(40, "p");
                page.AddAttribute(41, "class", "campaigns__loading");
                page.AddContent(42, L["Loading"].Value);
                page.CloseElement();
            }
            else if (_loadFailed)
            {
                page.OpenElement(50, "div");
                page.AddAttribute(51, "class", "campaigns__error");
                page.AddAttribute(52, "aria-live", "polite");

                page.OpenElement(53, "p");
                page.AddContent(54, L["LoadFailed"].Value);
                page.CloseElement();

                page.OpenElement(55, "button");
                page.AddAttribute(56, "class", "os-btn os-btn-outline");
                page.AddAttribute(57, "type", "button");
                // Retry reuses LoadAsync. The EventCallback also re-renders the component when the
                // returned task completes, on top of LoadAsync's own StateHasChanged calls.
                page.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                page.AddContent(59, L["Retry"].Value);
                page.CloseElement();

                page.CloseElement();
            }
            else if (_campaigns.Count == 0)
            {
                page.OpenElement(60, "p");
                page.AddAttribute(61, "class", "campaigns__empty");
                page.AddAttribute(62, "data-testid", "campaigns-empty");
                page.AddContent(63, L["Empty"].Value);
                page.CloseElement();
            }
            else
            {
                page.OpenElement(70, "div");
                page.AddAttribute(71, "class", "campaigns__table-wrap");

                page.OpenElement(72, "table");
                page.AddAttribute(73, "class", "campaigns__table");

                page.OpenElement(74, "thead");
                page.OpenElement(75, "tr");
                page.OpenElement(76, "th");
                page.AddContent(77, L["Col_Name"].Value);
                page.CloseElement();
                page.OpenElement(78, "th");
                page.AddContent(79, L["Col_Status"].Value);
                page.CloseElement();
                page.OpenElement(80, "th");
                page.AddContent(81, L["Col_Recipients"].Value);
                page.CloseElement();
                page.OpenElement(82, "th");
                page.AddContent(83, L["Col_Sent"].Value);
                page.CloseElement();
                page.OpenElement(84, "th");
                page.AddContent(85, L["Col_OpenRate"].Value);
                page.CloseElement();
                page.OpenElement(86, "th");
                page.AddContent(87, L["Col_ClickRate"].Value);
                page.CloseElement();
                page.OpenElement(88, "th");
                page.AddContent(89, L["Col_Actions"].Value);
                page.CloseElement();
                page.CloseElement();
                page.CloseElement();

                page.OpenElement(90, "tbody");
                // Each row reuses the same sequence numbers and has no key, so Blazor matches rows
                // by position when the list changes.
                foreach (var campaign in _campaigns)
                {
                    // Built once per row and shared by the name link, the View action and the Edit
                    // action. For example, Id 42 gives /management/campaigns/42 and
                    // /management/campaigns/42/edit.
                    var detailsHref = $"/management/campaigns/{campaign.Id}";

                    page.OpenElement(100, "tr");
                    page.AddAttribute(101, "data-testid", "campaigns-row");

                    page.OpenElement(102, "td");
                    page.OpenElement(103, "a");
                    page.AddAttribute(104, "href", detailsHref);
                    page.AddAttribute(105, "class", "campaigns__name-link");
                    page.AddContent(106, campaign.Name);
                    page.CloseElement();
                    page.OpenElement(107, "div");
                    page.AddAttribute(108, "class", "campaigns__subject");
                    page.AddContent(109, campaign.Subject);
                    page.CloseElement();
                    page.CloseElement();

                    page.OpenElement(110, "td");
                    page.OpenElement(111, "span");
                    // The badge modifier class is the raw status in lower case, e.g. Scheduled
                    // gives campaigns__badge--scheduled, so statuses StatusLabel does not know
                    // still get a class.
                    page.AddAttribute(112, "class", "campaigns__badge campaigns__badge--" + campaign.Status.ToLowerInvariant());
                    page.AddContent(113, StatusLabel(campaign.Status));
                    page.CloseElement();
                    page.CloseElement();

                    page.OpenElement(114, "td");
                    // N0 formats with group separators and no decimals in the current culture,
                    // e.g. 12345 becomes 12,345 under en-US.
                    page.AddContent(115, campaign.RecipientCount.ToString("N0"));
                    page.CloseElement();

                    page.OpenElement(116, "td");
                    page.AddContent(117, campaign.SentCount.ToString("N0"));
                    page.CloseElement();

                    page.OpenElement(118, "td");
                    // Open and click rates are both taken over SentCount, not RecipientCount.
                    page.AddContent(119, FormatRate(campaign.OpenCount, campaign.SentCount));
                    page.CloseElement();

                    page.OpenElement(120, "td");
                    page.AddContent(121, FormatRate(campaign.ClickCount, campaign.SentCount));
                    page.CloseElement();

                    page.OpenElement(122, "td");
                    page.OpenElement(123, "a");
                    page.AddAttribute(124, "href", detailsHref);
                    page.AddAttribute(125, "class", "campaigns__action");
                    page.AddContent(126, L["Action_View"].Value);
                    page.CloseElement();
                    // Only drafts get an Edit link. This check ignores case, unlike the exact
                    // matches in StatusLabel.
                    if (string.Equals(campaign.Status, "Draft", StringComparison.OrdinalIgnoreCase))
                    {
                        page.OpenElement(127, "a");
                        page.AddAttribute(128, "href", detailsHref + "/edit");
                        page.AddAttribute(129, "class", "campaigns__action");
                        page.AddContent(130, L["Action_Edit"].Value);
                        page.CloseElement();
                    }
                    page.CloseElement();

                    page.CloseElement();
                }
                page.CloseElement();

                page.CloseElement();
                page.CloseElement();
            }

            page.CloseElement();
        }

        /// <summary>
        /// Loading waits for the first render so the loading text is visible. Later renders return
        /// at once, so data is fetched once per component instance apart from Retry.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender)
            {
                return;
            }

            if (!Flags.EmailCampaignsEnabled)
            {
                // No API call while the feature is off.
                _loading = false;
                // Needed because the framework does not re-render after OnAfterRenderAsync on its
                // own; without it the loading text would stay on screen.
                StateHasChanged();
                return;
            }

            await LoadAsync();
        }

        /// <summary>
        /// Shared by first render and the Retry button. It resets state and re-renders before
        /// awaiting so the loading view replaces any error. The finally block then clears _loading
        /// and re-renders on success and failure alike.
        /// </summary>
        private async Task LoadAsync()
        {
            _ = AuthState.IsLoggedIn;
            _loading = true;
            _loadFailed = false;
            StateHasChanged();

            try
            {
                // On success the list is replaced wholesale, and _loadFailed stays false from the
                // reset above.
                _campaigns = await Api.ListCampaignsAsync();
            }
            catch (Exception ex)
            {
                _loadFailed = true;
                // Logs the exception with the signed-in user's Sub, or null when there is no
                // current user. The page itself shows only the generic LoadFailed text.
                Logger.LogError(ex, "Campaigns list load failed sub={Sub}", AuthState.CurrentUser?.Sub);
            }
            finally
            {
                _loading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Maps known status values to localized labels by exact, case-sensitive match. Any other
        /// value, including a different casing, is shown as received. The localized results convert
        /// implicitly to string.
        /// </summary>
        private string StatusLabel(string status) => status switch
        {
            "Draft" => L["Status_Draft"],
            "Scheduled" => L["Status_Scheduled"],
            "Sending" => L["Status_Sending"],
            "Sent" => L["Status_Sent"],
            "Failed" => L["Status_Failed"],
            "Cancelled" => L["Status_Cancelled"],
            _ => status,
        };

        /// <summary>
        /// Returns a whole-number percentage, or a dash when nothing was sent. Example: 37 opens
        /// over 120 sent gives 30.83, which rounds to 31%. Math.Round uses banker's rounding by
        /// default, so 1 over 8 gives 12.5 and shows 12%.
        /// </summary>
        private static string FormatRate(int numerator, int denominator)
        {
            if (denominator == 0)
            {
                return "—";
            }

            // Multiplying by 100.0 makes the division floating-point. Integer division would floor
            // 37 * 100 / 120 to 30.
            var percent = (int)Math.Round(numerator * 100.0 / denominator);
            return $"{percent}%";
        }
    }
}
