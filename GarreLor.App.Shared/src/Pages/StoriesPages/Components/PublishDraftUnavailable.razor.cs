/*
 * Shown when a route-supplied draft id does not load as an editable draft. On initialization it
 * asks the API once for the owned story with that id and logs what it found, treating an exception
 * the same as no story. A loading status shows until that lookup ends. A published story then gets
 * links to its public page and its editor. Anything else, null or unpublished, gets a warning with
 * a retry button that hands control to the parent's OnRetry, plus a link to the author's stories.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.StoriesPages.Components;

/// <summary>
/// Explains why a route-supplied write surface is not an editable local draft.
/// A completed publish can legitimately make the same URL stale; it must never
/// become an endless "Loading draft" spinner and must never synthesize a draft.
/// </summary>
public class PublishDraftUnavailable : ComponentBase
{
    [Parameter, EditorRequired] public int DraftId { get; set; }
    [Parameter] public EventCallback OnRetry { get; set; }

    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IStringLocalizer<StoriesResource> L { get; set; } = default!;
    [Inject] private ILogger<PublishDraftUnavailable> Logger { get; set; } = default!;

    /// <summary>
    /// _story is the lookup result, null when absent or on error. _checked flips once the lookup
    /// ends and moves the view off the loading message. _retrying blocks overlapping retries and
    /// disables the retry button.
    /// </summary>
    private StoryDetailDto? _story;
    private bool _checked;
    private bool _retrying;

    protected override async Task OnInitializedAsync()
    {
        // CheckAsync runs only here, so a later change to DraftId on the same instance does not
        // trigger another lookup.
        await CheckAsync();
    }

    private async Task CheckAsync()
    {
        _ = AuthState.IsLoggedIn;
        try
        {
            _story = await ApiClient.GetOwnedStoryAsync(DraftId);
        }
        catch (Exception ex)
        {
            // The exception is logged with the draft id and treated as a missing story rather than
            // rethrown, so the component still moves past loading.
            Logger.LogWarning(ex, "PublishDraftUnavailable: owned-story lookup threw draftId={DraftId}.", DraftId);
            _story = null;
        }

        // The logged state is already_published only for a published story; a null result and an
        // unpublished story are both logged as missing.
        Logger.LogInformation(
            "PublishDraftUnavailable: draft did not load draftId={DraftId} state={State}.",
            DraftId,
            _story is { IsPublished: true } ? "already_published" : "missing");
        _checked = true;
    }

    private async Task RetryAsync()
    {
        _ = AuthState.IsLoggedIn;
        // Ignores clicks while the parent's callback is still running. This component does not
        // repeat its own lookup, so what a retry does is up to the parent.
        if (_retrying) return;
        _retrying = true;
        // finally clears the flag even if the callback throws, so the button is enabled again.
        try { await OnRetry.InvokeAsync(); }
        finally { _retrying = false; }
    }

    private static string StoryHref(StoryDetailDto story)
    {
        // Blank slugs and slugs starting with draft- (compared ordinally) fall back to the numeric
        // id. Slug draft-12 on story 12 gives /stories/12, while slug my-tale gives
        // /stories/my-tale.
        if (string.IsNullOrWhiteSpace(story.Slug) || story.Slug.StartsWith("draft-", StringComparison.Ordinal))
            return "/stories/" + story.Id;
        return "/stories/" + story.Slug;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Until _checked is set, only the loading status is rendered.
        if (!_checked)
        {
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "write-page__chapters-empty");
            builder.AddAttribute(2, "role", "status");
            builder.AddContent(3, (string)L["Publish_LoadingDraft"]);
            builder.CloseElement();
            return;
        }

        // A published story gets an informational status, and both links use the id the lookup
        // returned.
        if (_story is { IsPublished: true } story)
        {
            builder.OpenElement(4, "section");
            builder.AddAttribute(5, "class", "publish-result publish-result--info");
            builder.AddAttribute(6, "data-testid", "publish-already-published");
            builder.AddAttribute(7, "role", "status");

            builder.OpenElement(8, "h1");
            builder.AddAttribute(9, "class", "publish-result__title");
            builder.AddContent(10, (string)L["PublishUnavailable_PublishedTitle"]);
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n        ");

            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "publish-result__body");
            builder.AddContent(14, (string)L["PublishUnavailable_PublishedBody"]);
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n        ");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "publish-result__actions");

            builder.OpenElement(18, "a");
            builder.AddAttribute(19, "class", "os-btn os-btn-primary");
            builder.AddAttribute(20, "data-testid", "publish-already-published-view");
            builder.AddAttribute(21, "href", StoryHref(story));
            builder.AddContent(22, (string)L["PublishUnavailable_ViewStory"]);
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n            ");

            builder.OpenElement(24, "a");
            builder.AddAttribute(25, "class", "os-btn os-btn-outline");
            builder.AddAttribute(26, "data-testid", "publish-already-published-editor");
            builder.AddAttribute(27, "href", $"/write/{story.Id}");
            builder.AddContent(28, (string)L["PublishUnavailable_OpenEditor"]);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // A null story or one that is not published gets the warning alert with retry and a route
        // back to the author's story list.
        builder.OpenElement(29, "section");
        builder.AddAttribute(30, "class", "publish-result publish-result--warning");
        builder.AddAttribute(31, "data-testid", "publish-draft-missing");
        builder.AddAttribute(32, "role", "alert");

        builder.OpenElement(33, "h1");
        builder.AddAttribute(34, "class", "publish-result__title");
        builder.AddContent(35, (string)L["PublishUnavailable_MissingTitle"]);
        builder.CloseElement();
        builder.AddMarkupContent(36, "\r\n        ");

        builder.OpenElement(37, "p");
        builder.AddAttribute(38, "class", "publish-result__body");
        builder.AddContent(39, (string)L["PublishUnavailable_MissingBody"]);
        builder.CloseElement();
        builder.AddMarkupContent(40, "\r\n        ");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "publish-result__actions");

        builder.OpenElement(43, "button");
        builder.AddAttribute(44, "type", "button");
        builder.AddAttribute(45, "class", "os-btn os-btn-primary");
        builder.AddAttribute(46, "data-testid", "publish-draft-missing-retry");
        builder.AddAttribute(47, "disabled", _retrying);
        builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
        builder.AddContent(49, (string)L["PublishUnavailable_Retry"]);
        builder.CloseElement();
        builder.AddMarkupContent(50, "\r\n            ");

        builder.OpenElement(51, "a");
        builder.AddAttribute(52, "class", "os-btn os-btn-outline");
        builder.AddAttribute(53, "data-testid", "publish-draft-missing-my-stories");
        builder.AddAttribute(54, "href", "/my-stories");
        builder.AddContent(55, (string)L["PublishUnavailable_MyStories"]);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
