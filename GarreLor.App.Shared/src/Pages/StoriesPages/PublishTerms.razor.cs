/*
 * Renders the writer-terms step by hand with a RenderTreeBuilder and moves the writer on to review
 * once the terms are accepted. OnInitializedAsync asks the API whether the current terms are
 * already accepted: if so it redirects at once, and otherwise it clears the loading flag so the
 * form renders. The checkbox, busy flag and error text are fields shared between the render tree
 * and AcceptAndContinueAsync, which posts AgreementVersion and either navigates or stores a
 * localized error. Back chooses the previous step from the audio-generation feature flag.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Markup;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>
/// Writer-terms acceptance step of the publish flow: the writer must accept the current writer
/// terms (<c>/legal/writer-terms</c>) before the story goes to review. When the current version
/// is already accepted this step skips straight to review. Otherwise the writer ticks the
/// checkbox and accepts, then continues to <c>/write/{id}/publish/review</c>. Back returns to the
/// audio step (<c>…/audio</c>), or to the cover step (<c>…/cover</c>) when audio generation is off.
/// </summary>
[Route("/write/{Id:int}/publish/terms")]
public class PublishTerms : ComponentBase
{
    /// <summary>
    /// The same constant goes into the checkbox label through string.Format and into the accept
    /// request, so the version the writer sees is the version posted.
    /// </summary>
    private const int AgreementVersion = 2;

    /// <summary>
    /// Two-way bound to the checkbox; it enables the Accept button and is checked again inside
    /// AcceptAndContinueAsync.
    /// </summary>
    private bool _termsCheckbox;
    /// <summary>
    /// True only while the accept call is awaited; it disables the button and swaps its label, and
    /// is reset in a finally block so a failed call re-enables the form.
    /// </summary>
    private bool _termsBusy;
    /// <summary>
    /// Null or empty hides the alert paragraph; each accept attempt clears it before calling the
    /// API.
    /// </summary>
    private string? _termsError;
    /// <summary>
    /// Starts true so the first render shows the loading text instead of the form; only
    /// OnInitializedAsync clears it, and only when the terms are not yet current.
    /// </summary>
    private bool _termsLoading = true;

    [Parameter]
    public int Id { get; set; }

    [Inject] private IStringLocalizer<StoriesResource> L { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IServiceProvider Services { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed literals per source position and Blazor diffs on them, so a new
    /// node needs its own unused number rather than one already taken in another branch.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageStylesheets>(0);
        builder.AddComponentParameter(1, "Stylesheets", PageStylesheetSets.WriteSurface);
        builder.CloseComponent();

        builder.OpenComponent<PageTitle>(3);
        builder.AddAttribute(4, "ChildContent",
            (RenderFragment)(title => title.AddContent(5, L["PublishTerms_Title"].Value)));
        builder.CloseComponent();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "publish-page publish-audio-page");

        // A logged-out visitor gets only the login gate; OnInitializedAsync also returns early for
        // them, so no API call is made.
        if (!AuthState.IsLoggedIn)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "write-page__auth-gate");
            builder.OpenElement(11, "h1");
            builder.AddAttribute(12, "class", "write-page__auth-title");
            builder.AddContent(13, L["Write_Title"].Value);
            builder.CloseElement();
            builder.OpenComponent<LoginPrompt>(15);
            builder.AddComponentParameter(16, "Message", L["Write_AuthMessage"].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "publish-page__content");

            if (_termsLoading)
            {
                builder.OpenElement(19, "p");
                builder.AddAttribute(20, "class", "publish-audio-page__writer-terms-loading");
                builder.AddContent(21, L["PublishCover_LoadingCandidates"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<PublishStepper>(22);
                builder.AddComponentParameter(23, "CurrentStep", 3);
                builder.CloseComponent();

                builder.OpenElement(24, "header");
                builder.AddAttribute(25, "class", "publish-page__header");
                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "class", "os-btn os-btn-ghost os-btn-sm");
                builder.AddAttribute(28, "type", "button");
                builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
                builder.AddContent(30, L["PublishAudio_BackToCover"].Value);
                builder.CloseElement();
                builder.OpenElement(32, "h1");
                builder.AddAttribute(33, "class", "publish-page__title");
                builder.AddContent(34, L["PublishTerms_Title"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(35, "section");
                builder.AddAttribute(36, "class", "publish-audio-page__writer-terms os-card");
                builder.AddAttribute(37, "aria-labelledby", "writer-terms-heading");
                builder.AddAttribute(38, "data-testid", "writer-terms-step");

                builder.OpenElement(39, "h2");
                builder.AddAttribute(40, "id", "writer-terms-heading");
                builder.AddAttribute(41, "class", "publish-audio-page__writer-terms-heading");
                builder.AddContent(42, L["PublishAudio_WriterTerms_Heading"].Value);
                builder.CloseElement();

                builder.OpenElement(44, "p");
                builder.AddAttribute(45, "class", "publish-audio-page__writer-terms-body");
                builder.AddContent(46, L["PublishAudio_WriterTerms_Body"].Value);
                builder.CloseElement();

                builder.OpenElement(48, "p");
                builder.AddAttribute(49, "class", "publish-audio-page__writer-terms-link");
                builder.OpenElement(50, "a");
                builder.AddAttribute(51, "href", "/legal/writer-terms");
                // The target value comes from InAppLink.NewTabTarget; rel noopener noreferrer
                // stops the opened page from reaching this one through window.opener.
                builder.AddAttribute(52, "target", InAppLink.NewTabTarget(Services));
                builder.AddAttribute(53, "rel", "noopener noreferrer");
                builder.AddAttribute(54, "data-testid", "writer-terms-open-link");
                builder.AddContent(55, L["PublishAudio_WriterTerms_OpenLink"].Value);
                builder.AddMarkupContent(56, " ↗");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(58, "label");
                builder.AddAttribute(59, "class", "publish-audio-page__writer-terms-check");
                builder.OpenElement(60, "input");
                builder.AddAttribute(61, "type", "checkbox");
                builder.AddAttribute(62, "data-testid", "writer-terms-checkbox");
                // The value is formatted for the DOM and the binder writes changes back to
                // _termsCheckbox; SetUpdatesAttributeName tells the renderer that onchange updates
                // "checked", so the DOM state stays in sync with the field.
                builder.AddAttribute(63, "checked", BindConverter.FormatValue(_termsCheckbox));
                builder.AddAttribute(64, "onchange",
                    EventCallback.Factory.CreateBinder(this, value => _termsCheckbox = value, _termsCheckbox));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.AddMarkupContent(65, " ");
                builder.OpenElement(66, "span");
                builder.AddContent(67, string.Format(L["PublishAudio_WriterTerms_Checkbox"].Value, AgreementVersion));
                builder.CloseElement();
                builder.CloseElement();

                if (!string.IsNullOrEmpty(_termsError))
                {
                    builder.OpenElement(68, "p");
                    builder.AddAttribute(69, "class", "publish-audio-page__writer-terms-error");
                    builder.AddAttribute(70, "role", "alert");
                    builder.AddAttribute(71, "data-testid", "writer-terms-error");
                    builder.AddContent(72, _termsError);
                    builder.CloseElement();
                }

                builder.OpenElement(73, "button");
                builder.AddAttribute(74, "type", "button");
                builder.AddAttribute(75, "class", "os-btn os-btn-primary os-btn-lg");
                builder.AddAttribute(76, "data-testid", "writer-terms-accept");
                // Disabled until the box is ticked and while a request is in flight, so a second
                // click cannot start another accept call.
                builder.AddAttribute(77, "disabled", _termsBusy || !_termsCheckbox);
                builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AcceptAndContinueAsync));
                builder.AddContent(79, _termsBusy
                    ? L["PublishAudio_WriterTerms_Accepting"].Value
                    : L["PublishAudio_WriterTerms_Accept"].Value);
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Runs once per component instance; it leaves _termsLoading true when redirecting, so the form
    /// is never rendered on that path.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!AuthState.IsLoggedIn)
        {
            return;
        }

        _ = AuthState.IsLoggedIn;
        var acceptance = await ApiClient.GetWriterTermsAcceptanceAsync(default);
        // The property pattern treats a null response like a not-current one, so the form is
        // shown; replace: true drops this step from history, so browser Back from review does not
        // land here and bounce forward again.
        if (acceptance is { IsCurrent: true })
        {
            // Already accepted the current version — straight on to review.
            Navigation.NavigateTo($"/write/{Id}/publish/review", forceLoad: false, replace: true);
            return;
        }

        _termsLoading = false;
    }

    /// <summary>
    /// Only this handler clears the busy flag and sets the error; Blazor re-renders after the
    /// awaited task completes, so the disabled state and the error text update without an explicit
    /// StateHasChanged.
    /// </summary>
    private async Task AcceptAndContinueAsync()
    {
        // Guards against a stale click with the box unticked even though the button is disabled in
        // that state.
        if (!_termsCheckbox)
        {
            return;
        }

        _ = AuthState.IsLoggedIn;
        _termsBusy = true;
        _termsError = null;
        try
        {
            var response = await ApiClient.AcceptWriterTermsAsync(AgreementVersion, default);
            if (response is { Success: true })
            {
                // Unlike the automatic skip, this navigation keeps the terms step in history, so
                // the writer can return to it.
                Navigation.NavigateTo($"/write/{Id}/publish/review", forceLoad: false, replace: false);
            }
            else
            {
                // Only the "version_mismatch" error code gets its own message; a null response or
                // any other error falls through to the generic text.
                _termsError = response?.Error == "version_mismatch"
                    ? L["PublishAudio_WriterTerms_Error_VersionMismatch"]
                    : L["PublishAudio_WriterTerms_Error_Generic"];
            }
        }
        finally
        {
            // Runs on success, failure and exception alike; an exception still propagates after
            // the button is re-enabled.
            _termsBusy = false;
        }
    }

    /// <summary>
    /// With AudioGeneration on, Back goes to the audio step, e.g. Id 7 gives
    /// /write/7/publish/audio; with it off, the audio step is skipped and Back goes to
    /// /write/7/publish/cover.
    /// </summary>
    private void Back()
    {
        var prev = Flags.AudioGeneration
            ? $"/write/{Id}/publish/audio"
            : $"/write/{Id}/publish/cover";
        Navigation.NavigateTo(prev, forceLoad: false);
    }
}
