/*
 * Shows a six-column table of social posts from the last 30 days, loaded once from the API after
 * the first render at which the user is logged in. The component subscribes to auth changes only
 * to re-render, so a later sign-in produces a render whose OnAfterRenderAsync starts the load.
 * Each row links to its story page and, for Bluesky and Facebook posts with an external id, to the
 * post on that network. The table's data-loaded attribute turns "true" once rows are assigned, and
 * Dispose removes the auth subscription.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using GarreLor.App.Shared.Markup;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Social;
using Microsoft.Extensions.Localization;

namespace GarreLor.App.Shared.Pages.Management.Components;

/// <summary>Read-only table of the social posts of the last 30 days.</summary>
public class SocialPostHistoryTable : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a bare attribute to every element, including those written as raw markup strings,
    /// so the component's scoped CSS reaches all of them.
    /// </summary>
    private const string ScopeAttribute = "b-y846nr0lzq";

    [Inject] private IServiceProvider                Services { get; set; } = default!;
    [Inject] private IGarreLorApiClient             Api      { get; set; } = default!;
    [Inject] private IStringLocalizer<SocialResource> L       { get; set; } = default!;
    [Inject] private IAuthState                       AuthState { get; set; } = default!;

    /// <summary>
    /// _initialLoadDone guards against starting the load twice, and _loadComplete drives
    /// data-loaded only after rows arrive.
    /// </summary>
    private bool _initialLoadDone;
    private List<SocialPostDto> _posts = [];
    private bool _loadComplete;

    /// <summary>
    /// AddCell uses three sequence numbers per cell, so the header cells start at 18, 21, 24, 27,
    /// 30 and 33, and tbody continues at 36.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "social-page__section");
        builder.AddAttribute(2, ScopeAttribute);
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, ScopeAttribute);
        builder.AddContent(5, L["History_Heading"].Value);
        builder.CloseElement();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "social-history__table-wrap");
        builder.AddAttribute(8, ScopeAttribute);
        builder.OpenElement(9, "table");
        builder.AddAttribute(10, "class", "social-history");
        builder.AddAttribute(11, "data-testid", "social-history-table");
        // Shows "true" even when the load returned zero rows, so the empty row and a finished load
        // can be told apart from the loading state.
        builder.AddAttribute(12, "data-loaded", _loadComplete ? "true" : "false");
        builder.AddAttribute(13, ScopeAttribute);

        builder.OpenElement(14, "thead");
        builder.AddAttribute(15, ScopeAttribute);
        builder.OpenElement(16, "tr");
        builder.AddAttribute(17, ScopeAttribute);
        AddCell(builder, 18, "th", L["History_Date"].Value);
        AddCell(builder, 21, "th", L["Connections_Network"].Value);
        AddCell(builder, 24, "th", L["Connections_Locale"].Value);
        AddCell(builder, 27, "th", L["History_Story"].Value);
        AddCell(builder, 30, "th", L["Connections_Status"].Value);
        AddCell(builder, 33, "th", L["History_Link"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(36, "tbody");
        builder.AddAttribute(37, ScopeAttribute);
        // Every row reuses sequences 38–77 and sets no key, so rows are diffed by position.
        foreach (var post in _posts)
        {
            builder.OpenElement(38, "tr");
            builder.AddAttribute(39, "data-testid", $"social-history-row-{post.Id}");
            builder.AddAttribute(40, ScopeAttribute);
            // Formatted as "yyyy-MM-dd HH:mm" with a literal " UTC" suffix, for example ending in
            // "14:05 UTC".
            AddCell(builder, 41, "td", post.PostedUtc.ToString("yyyy-MM-dd HH:mm 'UTC'"));
            AddCell(builder, 44, "td", post.Network);
            AddCell(builder, 47, "td", post.Locale);

            builder.OpenElement(50, "td");
            builder.AddAttribute(51, ScopeAttribute);
            builder.OpenElement(52, "a");
            builder.AddAttribute(53, "href", "/stories/" + post.StorySlug);
            builder.AddAttribute(54, "target", InAppLink.NewTabTarget(Services));
            builder.AddAttribute(55, "rel", "noopener");
            builder.AddAttribute(56, ScopeAttribute);
            builder.AddContent(57, post.StoryTitle);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(58, "td");
            builder.AddAttribute(59, ScopeAttribute);
            builder.OpenElement(60, "span");
            // The class uses the lowercased Status and the localizer key uses it unchanged: Status
            // "Failed" gives class "social-history__status--failed" and key
            // "History_Status_Failed". ErrorMessage becomes the hover title.
            builder.AddAttribute(61, "class", "social-history__status social-history__status--" + post.Status.ToLowerInvariant());
            builder.AddAttribute(62, "title", post.ErrorMessage);
            builder.AddAttribute(63, ScopeAttribute);
            builder.AddContent(64, L["History_Status_" + post.Status].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(65, "td");
            builder.AddAttribute(66, "class", "social-history__link");
            builder.AddAttribute(67, ScopeAttribute);
            // A null URL renders a dash placeholder instead of a link.
            var externalUrl = BuildExternalUrl(post.Network, post.ExternalPostId);
            if (externalUrl is not null)
            {
                var linkTitle = L["History_Link_Title"].Value;
                builder.OpenElement(68, "a");
                builder.AddAttribute(69, "href", externalUrl);
                builder.AddAttribute(70, "target", "_blank");
                builder.AddAttribute(71, "rel", "noopener noreferrer");
                builder.AddAttribute(72, "title", linkTitle);
                builder.AddAttribute(73, "data-testid", $"social-history-link-{post.Id}");
                builder.AddAttribute(74, "aria-label", linkTitle);
                builder.AddAttribute(75, ScopeAttribute);
                builder.AddMarkupContent(76, "↗");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(77, "<span class=\"social-history__link-empty\" aria-hidden=\"true\" " + ScopeAttribute + ">—</span>");
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // The placeholder spans six columns, one for each header cell.
        if (_posts.Count == 0)
        {
            builder.AddMarkupContent(78,
                "<tr data-testid=\"social-history-empty\" " + ScopeAttribute + "><td colspan=\"6\" class=\"social-history__empty\" " + ScopeAttribute + ">—</td></tr>");
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes the element at sequence, the scope attribute at sequence + 1 and the content at
    /// sequence + 2, which is why callers step by three.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string element, object? content)
    {
        builder.OpenElement(sequence, element);
        builder.AddAttribute(sequence + 1, ScopeAttribute);
        builder.AddContent(sequence + 2, content);
        builder.CloseElement();
    }

    // A sign-in that completes after the first render re-renders the table, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    /// <summary>
    /// The event may be raised outside the renderer's context, so InvokeAsync marshals the
    /// re-render, and its task is discarded.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Removes the handler so the AuthState event no longer holds a reference to the disposed
    /// component.
    /// </summary>
    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    /// <summary>
    /// Loaded after the first render at which the user is logged in rather than in OnInitialized.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Admin-only data: load once, after the first render at which the user is logged in.
        if (AuthState.IsLoggedIn && !_initialLoadDone)
        {
            // Set before the await, so renders that happen while the request is pending skip this
            // block.
            _initialLoadDone = true;
            var since = DateTime.UtcNow.AddDays(-30);
            // The range runs from 30 days before now (UTC) to the present; the second argument is
            // passed as null.
            var rows  = await Api.ListSocialPostsAsync(since, null);
            _posts = rows.ToList();
            _loadComplete = true;
            // The render this triggers runs OnAfterRenderAsync again, which now returns at once
            // because the flag is set.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Builds the public link of a post from its network and external id
    /// (<c>at://did/app.bsky.feed.post/rkey</c> for Bluesky, plain
    /// post id for Facebook). Other networks get no link.
    /// </summary>
    private static string? BuildExternalUrl(string network, string? externalPostId)
    {
        // A blank network or external id means no link, whatever the network.
        if (string.IsNullOrWhiteSpace(network) || string.IsNullOrWhiteSpace(externalPostId))
            return null;

        switch (network)
        {
            case "Bluesky":
                // at://<did>/app.bsky.feed.post/<rkey> → https://bsky.app/profile/<did>/post/<rkey>
                if (!externalPostId.StartsWith("at://", StringComparison.Ordinal))
                    return null;
                var afterScheme = externalPostId.Substring("at://".Length);
                var firstSlash  = afterScheme.IndexOf('/');
                // With no slash after the scheme there is no collection path, so there is no link.
                if (firstSlash < 0) return null;
                var did    = afterScheme.Substring(0, firstSlash);
                var rest   = afterScheme.Substring(firstSlash + 1);
                const string collection = "app.bsky.feed.post/";
                // Records in any other collection get no link.
                if (!rest.StartsWith(collection, StringComparison.Ordinal))
                    return null;
                var rkey = rest.Substring(collection.Length);
                if (string.IsNullOrWhiteSpace(did) || string.IsNullOrWhiteSpace(rkey))
                    return null;
                return $"https://bsky.app/profile/{did}/post/{rkey}";

            // The id is inserted exactly as stored.
            case "Facebook":
                // Post id → https://www.facebook.com/<id>.
                return $"https://www.facebook.com/{externalPostId}";

            // Network names match case-sensitively, so "bluesky" or "facebook" in another casing
            // also falls through to no link.
            case "Instagram":
                return null;

            default:
                return null;
        }
    }
}
