/*
 * Builds the profile hub and keeps it in step with sign-in state: OnInitialized subscribes
 * HandleAuthChanged to AuthState.OnAuthChanged, and Dispose removes that handler. While signed out
 * the content area holds only LoginPrompt; while signed in it lists every entry of Links followed
 * by a sign-out button. Each link label is the destination page's own title, looked up in that
 * page's resource type through IStringLocalizerFactory, so the hub text matches the page headings.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// Profile hub at <c>/profile</c>: links to the profile and settings pages, each labelled with its
/// own page title, and the sign-out button. Signed out, it shows the sign-in prompt.
/// </summary>
[Route("/profile")]
public class Index : ComponentBase, IDisposable
{
    /// <summary>
    /// Each entry names the resource type and key of the destination page's title;
    /// Localizers.Create turns the type into a localizer at render time, so a new entry needs a
    /// type whose resources hold that key.
    /// </summary>
    private static readonly (string Href, Type Resource, string Key)[] Links =
    [
        ("/profile/account", typeof(ProfileResource), "MyAccount_Title"),
        ("/profile/public", typeof(ProfileResource), "PublicProfile_Title"),
        ("/profile/security", typeof(SecurityResource), "Security_Heading"),
        ("/profile/privacy", typeof(ProfileResource), "Privacy_Title"),
        ("/profile/pen-names", typeof(PseudonymsResource), "PenNames_PageTitle"),
        ("/profile/favorites", typeof(ProfileResource), "Favorites_Title"),
        ("/profile/downloads", typeof(DownloadsResource), "Downloads_Title"),
        ("/profile/trophies", typeof(TrophiesResource), "Trophies_Title"),
        ("/profile/insights", typeof(DeveloperResource), "Profile_Insights_Title"),
        ("/profile/earnings", typeof(ProfileResource), "Earnings_PageTitle"),
        ("/profile/disputes", typeof(ProfileResource), "Disputes_PageTitle"),
        ("/profile/narration-voice", typeof(NarrationVoiceResource), "PageTitle"),
        ("/profile/professional-voice", typeof(ProfessionalVoiceResource), "PageTitle"),
        ("/profile/reader-settings", typeof(ComponentsResource), "Component_ReaderSettings_Title"),
        ("/profile/theme", typeof(ProfileResource), "ThemePicker_Title"),
        ("/profile/ai-content", typeof(ProfileResource), "AiContent_Title"),
        ("/settings/language", typeof(GeneralResource), "Language_Title"),
        ("/settings/notifications", typeof(NotificationsResource), "Notifications_Preferences_PageTitle"),
        ("/profile/tickets", typeof(SupportResource), "Support_MyTickets_Title"),
        ("/profile/tester", typeof(TesterResource), "Tester_Title"),
        ("/profile/close-account", typeof(ProfileResource), "CloseAccount_PageTitle"),
    ];

    [Inject] private IStringLocalizer<ProfileResource> L { get; set; } = default!;
    [Inject] private IStringLocalizer<LayoutResource> LayoutL { get; set; } = default!;
    /// <summary>
    /// Needed because Links spans many resource types, which a single injected IStringLocalizer of
    /// one type cannot cover.
    /// </summary>
    [Inject] private IStringLocalizerFactory Localizers { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Paired with Dispose; without the unsubscribe, the AuthState instance would keep a reference
    /// to this component and call it after it is gone.
    /// </summary>
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, LayoutL["SideNav_Profile"].Value)));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "os-page profile-page");
        builder.AddAttribute(5, "data-testid", "profile-page");

        builder.OpenComponent<PageHero>(6);
        builder.AddComponentParameter(7, "Title", LayoutL["SideNav_Profile"].Value);
        builder.CloseComponent();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "os-page__content");
        // Checked on every render; HandleAuthChanged triggers the re-render that switches between
        // the two branches when sign-in state changes.
        if (!AuthState.IsLoggedIn)
        {
            builder.OpenComponent<LoginPrompt>(10);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(11, "ul");
            builder.AddAttribute(12, "class", "os-page__list");
            foreach (var link in Links)
            {
                builder.OpenElement(13, "li");
                builder.OpenElement(14, "a");
                builder.AddAttribute(15, "href", link.Href);
                // A localizer is created for the entry's resource type once per Links entry on
                // each render.
                builder.AddContent(16, Localizers.Create(link.Resource)[link.Key].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "class", "os-btn os-btn-outline");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "data-testid", "profile-sign-out");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SignOutAsync));
            builder.AddContent(22, L["Profile_SignOut"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Navigates to / only after LogoutAsync completes; if LogoutAsync throws, no navigation
    /// happens.
    /// </summary>
    private async Task SignOutAsync()
    {
        await AuthState.LogoutAsync();
        Navigation.NavigateTo("/");
    }

    /// <summary>
    /// OnAuthChanged may be raised off the renderer's synchronization context, so StateHasChanged
    /// is dispatched through InvokeAsync.
    /// </summary>
    private void HandleAuthChanged() => InvokeAsync(StateHasChanged);

    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;
}
