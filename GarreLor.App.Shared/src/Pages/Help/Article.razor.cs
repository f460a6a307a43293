/*
 * Renders one help article for the route slug, along with Open Graph tags and structured data
 * built from whichever article is loaded. OnParametersSetAsync fetches through the public API once
 * per new slug. On a hit, loading ends. An anonymous miss calls NotFound, while a signed-in miss
 * records the slug in `_staffFetchSlug` and keeps the skeleton up. OnAfterRenderAsync picks up
 * that slug after the next render and retries through the staff API. It then shows the article,
 * the not-found empty state, or the access-denied view when HelpAccessDeniedException is thrown.
 * `_publicFetchedSlug` links the two phases so that a staff result for an outdated slug is
 * dropped.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Entities.Support;
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Pages.Help;

// Per-article reading view at `/help/articles/{Slug}`. Fetches via
// `GetHelpArticleAsync` (the public path). Anonymous misses go to the host
// 404; signed-in users retry via the staff path and see an empty-state if
// the article still isn't found.
[Route("/help/articles/{Slug}")]
public class Article : ComponentBase
{
    /// <summary>
    /// Also builds the share URL, so that URL exists before any article loads.
    /// </summary>
    [Parameter] public string Slug { get; set; } = "";

    [Inject] private IStringLocalizer<HelpResource> H { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Stays true after a signed-in public miss until the staff retry finishes.
    /// </summary>
    private bool _loading = true;
    private HelpArticleDto? _article;
    /// <summary>
    /// When set, the access-denied view replaces both the hero and the content. The audience is
    /// always Management in this code.
    /// </summary>
    private bool _denied;
    private RequiredAudience _deniedAudience = RequiredAudience.Management;
    /// <summary>
    /// The slug last sent to the public fetch. It blocks repeat fetches for the same slug and marks
    /// staff results as outdated when the slug has since changed.
    /// </summary>
    private string? _publicFetchedSlug;
    /// <summary>
    /// Slug waiting for the staff-path fetch after a signed-in public miss; null when none is due.
    /// </summary>
    private string? _staffFetchSlug;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", _article?.Title ?? H["Help_Article_PageTitleFallback"].Value);
        builder.AddComponentParameter(2, "Description", _article?.Summary ?? H["Help_Subtitle"].Value);
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl("/help/articles/" + Slug));
        // Structured data is emitted only once an article is loaded; otherwise the parameter is
        // null.
        builder.AddComponentParameter(4, "JsonLdDocument", _article is not null ? SchemaOrgBuilder.BuildHelpArticleDocument(_article, ShareUrls) : null);
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "help-article-page help-article-page--v2");
        builder.AddAttribute(8, "data-testid", "help-article-page");

        if (_denied)
        {
            builder.OpenComponent<HelpAccessDenied>(10);
            builder.AddComponentParameter(11, "Audience", _deniedAudience);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<PageHero>(12);
            builder.AddComponentParameter(13, "Title", _article?.Title ?? H["Help_Article_PageTitleFallback"].Value);
            builder.AddComponentParameter(14, "Breadcrumb", (RenderFragment)(crumb =>
            {
                crumb.OpenElement(15, "a");
                crumb.AddAttribute(16, "href", "/help");
                crumb.AddAttribute(17, "data-testid", "help-article-back");
                crumb.AddContent(19, H["Help_Breadcrumb_Help"].Value);
                crumb.CloseElement();
                // The category crumb appears only after the article supplies its slug and name.
                if (_article is not null)
                {
                    crumb.OpenElement(20, "a");
                    crumb.AddAttribute(21, "href", "/help/categories/" + _article.CategorySlug);
                    crumb.AddContent(23, _article.CategoryName);
                    crumb.CloseElement();
                }
            }));
            builder.CloseComponent();

            if (_loading)
            {
                builder.OpenComponent<LoadingSkeleton>(24);
                builder.AddComponentParameter(25, "Variant", "text");
                builder.AddComponentParameter(26, "Count", 4);
                builder.CloseComponent();
            }
            else if (_article is null)
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "data-testid", "help-article-notfound");
                builder.OpenComponent<EmptyState>(30);
                builder.AddComponentParameter(31, "Title", H["Help_Article_NotFound_Title"].Value);
                builder.AddComponentParameter(32, "Description", H["Help_Article_NotFound_Body"].Value);
                builder.AddComponentParameter(33, "Action", (RenderFragment)(action =>
                {
                    action.OpenElement(34, "a");
                    action.AddAttribute(35, "class", "os-btn os-btn-primary");
                    action.AddAttribute(36, "href", "/help");
                    action.AddContent(38, H["Help_Article_BackToHelp"].Value);
                    action.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(39, "header");
                builder.AddAttribute(40, "class", "help-article-page__header os-page__section");
                if (!string.IsNullOrWhiteSpace(_article.Summary))
                {
                    builder.OpenElement(42, "p");
                    builder.AddAttribute(43, "class", "help-article-page__summary");
                    builder.AddContent(45, _article.Summary);
                    builder.CloseElement();
                }
                builder.OpenElement(46, "small");
                builder.AddAttribute(47, "class", "help-article-page__updated");
                builder.AddContent(49, H["Help_Category_UpdatedPrefix"].Value);
                builder.AddContent(50, _article.UpdatedAt.ToString("MMM d, yyyy"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(51, "article");
                builder.AddAttribute(52, "class", "help-article-page__body os-prose os-page__section");
                // A null body renders as empty markup.
                builder.AddContent(54, (MarkupString)(_article.BodyHtml ?? ""));
                builder.CloseElement();

                builder.OpenElement(55, "footer");
                builder.AddAttribute(56, "class", "help-article-page__footer os-card");
                builder.OpenElement(58, "strong");
                builder.AddContent(60, H["Help_Article_StillNeedHelp_Title"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(61, " ");
                builder.OpenElement(62, "p");
                builder.AddContent(64, H["Help_Article_StillNeedHelp_Body"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(65, " ");
                builder.OpenElement(66, "a");
                builder.AddAttribute(67, "href", "/help/contact");
                builder.AddAttribute(68, "class", "help-article-page__cta");
                builder.AddContent(70, H["Help_Article_StillNeedHelp_Cta"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Set before the await, so another parameter pass with the same slug during the fetch does
        // not start a second request.
        if (_publicFetchedSlug == Slug) return;
        _publicFetchedSlug = Slug;
        _loading = true;
        _denied = false;
        // Drops any pending staff retry from a previous slug.
        _staffFetchSlug = null;

        var publicData = await ApiClient.GetHelpArticleAsync(Slug);
        _article = publicData;

        if (_article is not null)
        {
            _loading = false;
            return;
        }

        // Signed-in miss: `_loading` stays true, and the staff fetch waits for OnAfterRenderAsync.
        if (AuthState.IsLoggedIn)
        {
            _staffFetchSlug = Slug;
        }
        else
        {
            // Anonymous + not found → straight to the host 404.
            _loading = false;
            // Hands the request to the host's not-found handling instead of rendering the empty
            // state.
            Navigation.NotFound();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Authed-only branch: re-fetch via the staff path after the render that follows a public miss.
        if (_staffFetchSlug is null) return;
        // Any render after a signed-in public miss runs this, so a later slug change that misses
        // publicly is also retried through the staff path.
        var slug = _staffFetchSlug;
        // Cleared before any await so renders that happen during the staff call do not trigger it
        // again.
        _staffFetchSlug = null;
        // If a newer public fetch already found an article, there is nothing left to retry.
        if (_article is not null) return;

        // Rechecked because the user may have signed out since the miss. In that case loading just
        // ends and the empty state shows.
        if (AuthState.IsLoggedIn)
        {
            try
            {
                var staffData = await ApiClient.GetStaffHelpArticleAsync(slug);
                // The slug changed while awaiting, so this result is discarded and the newer
                // slug's own flow manages `_loading`.
                if (slug != _publicFetchedSlug) return;
                _article = staffData;
            }
            catch (HelpAccessDeniedException)
            {
                if (slug != _publicFetchedSlug) return;
                _denied = true;
                _deniedAudience = RequiredAudience.Management;
            }
        }

        // A null staff result leaves `_article` null, so this render shows the not-found empty
        // state.
        _loading = false;
        // Needed because OnAfterRenderAsync does not re-render on its own after changing state.
        StateHasChanged();
    }
}
