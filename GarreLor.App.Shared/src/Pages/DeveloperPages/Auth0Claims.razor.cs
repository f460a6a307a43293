/*
 * Renders a developer page by hand in BuildRenderTree that shows the signed-in user's profile
 * values from IAuthState as a two-column table. BuildRenderTree sets the browser title and wraps
 * RenderPage inside an AuthGate that is given the Platform.Developer policy. RenderPage draws the
 * header and back button, then shows either an anonymous notice or RenderClaimsTable, which emits
 * one AddClaimRow per field. OrDash and ShortenToken turn missing or long values into display
 * text. Each helper opens its own region, so its sequence numbers can restart at zero without
 * clashing with the caller's.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.DeveloperPages;

/// <summary>
/// Developer claims-inspector page for the current Auth0 JWT. Lives under
/// <c>/developer/auth0-claims</c> and is authorised via the
/// <c>Platform.Developer</c> policy.
/// </summary>
[Route("/developer/auth0-claims")]
public class Auth0Claims : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute on every element so the scoped stylesheet rules apply. The
    /// inline SVG markup in the back button repeats this literal by hand, so both must change
    /// together.
    /// </summary>
    private const string Scope = "b-kurztngqes";
    /// <summary>
    /// Placeholder shown for empty or missing values by OrDash, ShortenToken, the expiry row and
    /// the roles row.
    /// </summary>
    private const string Dash = "—";

    /// <summary>Localised string provider for the developer surface.</summary>
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;

    /// <summary>Used by the back button to return to the developer profile page.</summary>
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>Auth state source for the inspected <see cref="UserProfileDto"/> payload.</summary>
    [Inject] private IAuthState AuthState { get; set; } = default!;

    /// <summary>
    /// The title reads as the claims title, a spaced dash, then the developer title. Sequence
    /// numbers are fixed literals per call site so that diffing stays stable across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Developer_Auth0ClaimsTitle"].Value);
            title.AddMarkupContent(3, " — ");
            title.AddContent(4, L["Developer_Title"].Value);
        }));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(5);
        builder.AddComponentParameter(6, "Policy", "Platform.Developer");
        builder.AddComponentParameter(7, "DeniedTestId", "developer-gate-denied");
        // The page body is handed to the gate as child content, not rendered directly, together
        // with the policy name and the test id for the denied view.
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "os-page");
        builder.AddAttribute(2, "data-testid", "developer-auth0-claims");
        builder.AddAttribute(3, Scope);

        builder.OpenElement(4, "header");
        builder.AddAttribute(5, "class", "os-page__header");
        builder.AddAttribute(6, Scope);

        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "class", "os-page__back-btn");
        builder.AddAttribute(9, "type", "button");
        // Returns to the developer profile page. The callback is bound to this component, so the
        // component re-renders after the click.
        builder.AddAttribute(10, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/developer")));
        builder.AddAttribute(11, "aria-label", L["Developer_BackToProfile"].Value);
        builder.AddAttribute(12, Scope);
        builder.AddMarkupContent(13,
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-kurztngqes><path d=\"M19 12H5M12 5l-7 7 7 7\" b-kurztngqes></path></svg>");
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "os-page__header-text");
        builder.AddAttribute(16, Scope);
        builder.OpenElement(17, "h1");
        builder.AddAttribute(18, "class", "os-page__title");
        builder.AddAttribute(19, Scope);
        builder.AddContent(20, L["Developer_Auth0Claims_Heading"].Value);
        builder.CloseElement();
        builder.OpenElement(21, "p");
        builder.AddAttribute(22, "class", "os-page__subtitle");
        builder.AddAttribute(23, Scope);
        builder.AddContent(24, L["Developer_Auth0Claims_Description"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "os-page__content");
        builder.AddAttribute(27, Scope);

        builder.OpenElement(28, "section");
        builder.AddAttribute(29, "class", "os-page__section");
        // Must match the h2 id below so that screen readers name the section by its heading.
        builder.AddAttribute(30, "aria-labelledby", "developer-auth0-claims-heading");
        builder.AddAttribute(31, Scope);

        builder.OpenElement(32, "h2");
        builder.AddAttribute(33, "id", "developer-auth0-claims-heading");
        builder.AddAttribute(34, "class", "os-page__section-heading");
        builder.AddAttribute(35, Scope);
        builder.AddContent(36, L["Developer_Auth0Claims_Heading"].Value);
        builder.CloseElement();

        // Read on each render. A null user gets the anonymous notice instead of the table.
        var user = AuthState.CurrentUser;
        if (user == null)
        {
            builder.OpenElement(37, "p");
            builder.AddAttribute(38, "class", "developer-claims__anon");
            builder.AddAttribute(39, Scope);
            builder.AddContent(40, L["Developer_Auth0Claims_Anonymous"].Value);
            builder.CloseElement();
        }
        else
        {
            // Sequence 41 follows the last literal used above. The region inside keeps the table's
            // own numbers separate.
            RenderClaimsTable(builder, 41, user);
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private static void RenderClaimsTable(RenderTreeBuilder builder, int sequence, UserProfileDto user)
    {
        // A region starts a new sequence scope, so the table's numbers 0 to 5 and the row numbers
        // 10 to 20 cannot collide with RenderPage's.
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "table");
        builder.AddAttribute(1, "class", "developer-claims");
        builder.AddAttribute(2, "data-testid", "developer-auth0-claims-table");
        builder.AddAttribute(3, Scope);
        builder.OpenElement(4, "tbody");
        builder.AddAttribute(5, Scope);

        // Sub, Name, Email and AvatarUrl are shown as they are. The optional contact fields go
        // through OrDash so that empty ones show the dash.
        AddClaimRow(builder, 10, "Sub", user.Sub);
        AddClaimRow(builder, 11, "Name", user.Name);
        AddClaimRow(builder, 12, "Email", user.Email);
        AddClaimRow(builder, 13, "AvatarUrl", user.AvatarUrl);
        AddClaimRow(builder, 14, "Phone", OrDash(user.Phone));
        AddClaimRow(builder, 15, "Address", OrDash(user.Address));
        AddClaimRow(builder, 16, "City", OrDash(user.City));
        // bool.ToString yields True or False.
        AddClaimRow(builder, 17, "IsPremium", user.IsPremium.ToString());
        // The u format gives the sortable universal pattern yyyy-MM-dd HH:mm:ssZ. A missing expiry
        // shows the dash.
        AddClaimRow(builder, 18, "PremiumExpiry", user.PremiumExpiry?.ToString("u") ?? Dash);

        var roles = user.Roles;
        // A null or empty role list shows the dash. Otherwise the roles are joined with a comma
        // and a space, so admin and dev become "admin, dev".
        AddClaimRow(builder, 19, "Roles",
            roles != null && roles.Count > 0 ? string.Join(", ", roles) : Dash);

        // Only the token row gets an extra cell class.
        AddClaimRow(builder, 20, "AccessToken", ShortenToken(user.AccessToken), "developer-claims__token");

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseRegion();
    }

    private static void AddClaimRow(RenderTreeBuilder builder, int sequence, string label, string? value, string? cellClass = null)
    {
        // Each row is its own region keyed by the caller's sequence, so every row reuses the same
        // inner numbers 0 to 8.
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, Scope);

        builder.OpenElement(2, "th");
        builder.AddAttribute(3, Scope);
        builder.AddContent(4, label);
        builder.CloseElement();

        builder.OpenElement(5, "td");
        // The class attribute is added only when one is given. Skipping sequence 6 leaves the
        // other numbers unchanged.
        if (cellClass != null)
        {
            builder.AddAttribute(6, "class", cellClass);
        }
        builder.AddAttribute(7, Scope);
        builder.AddContent(8, value);
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseRegion();
    }

    /// <summary>
    /// Treats null and empty alike. Whitespace-only strings pass through unchanged.
    /// </summary>
    private static string OrDash(string? value) => string.IsNullOrEmpty(value) ? Dash : value;

    private static string ShortenToken(string? token)
    {
        if (string.IsNullOrEmpty(token))
        {
            return Dash;
        }

        // Keeps the first 12 and the last 6 characters around an ellipsis, so a 40-character token
        // shows 19 characters. Tokens shorter than 18 characters overlap: a 10-character token
        // comes out as all 10 characters, the ellipsis, then its last 6 characters again.
        return token.Substring(0, Math.Min(12, token.Length))
            + "…"
            + token.Substring(Math.Max(0, token.Length - 6));
    }
}
