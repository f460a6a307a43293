/*
 * Renders a developer page that shows the identity the API reports for the caller: a summary
 * table, then a table of every claim type and value. Three fields drive the output: _loading,
 * _echo and _lastFailure. OnInitializedAsync fills them either from persisted state or by calling
 * the API client, and BuildPage reads them to choose between the loading, failure and claims
 * views. When OnInitializedAsync does the fetch itself, it also registers a persisting callback
 * that serialises whichever outcome the fields hold. RetryAsync repeats the fetch from the failure
 * view, and Dispose releases the persisting registration.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.DeveloperPages;

/// <summary>
/// Platform Developer diagnostic page showing the identity the API sees for the caller:
/// authentication type, IsAuthenticated, name/role claim types and all claims.
/// </summary>
/// <remarks>
/// <para>
/// The page is wrapped in an AuthGate with the <c>Platform.Developer</c> policy.
/// OnInitializedAsync reads the identity server-side via
/// <c>/api/developer/me/api-claims</c>. The prerender result (success or failure) is
/// persisted and reused by the interactive render; failures are rendered with status
/// diagnostics and a retry button.
/// </para>
/// </remarks>
[Route("/developer/api-claims")]
public class ApiClaims : ComponentBase, IDisposable
{
    [Inject]
    private ILogger<ApiClaims> Logger { get; set; } = default!;

    [Inject]
    private IStringLocalizer<DeveloperResource> L { get; set; } = default!;

    [Inject]
    private PersistentComponentState ComponentState { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IAuthState AuthState { get; set; } = default!;

    [Inject]
    private IGarreLorApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Starts true, so any render before OnInitializedAsync finishes shows the loading paragraph.
    /// It also disables the retry button and makes RetryAsync return early, so two fetches cannot
    /// overlap.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// A non-null value means the last completed fetch succeeded. BuildPage treats a null value
    /// with _loading false as the failure view, even when _lastFailure is also null.
    /// </summary>
    private ClaimsEchoDto? _echo;
    /// <summary>
    /// Holds a failed result so BuildFailure can list its status and reason. Every path that sets
    /// _echo on success clears this field.
    /// </summary>
    private ApiClaimsFetchResult? _lastFailure;
    /// <summary>
    /// Assigned only when OnInitializedAsync performs the fetch itself. On the rehydration path it
    /// keeps its default value.
    /// </summary>
    private PersistingComponentStateSubscription _persistSubscription;

    /// <summary>
    /// The same key is used for both PersistAsJson and TryTakeFromJson. Changing one without the
    /// other would stop the stored result from ever being found.
    /// </summary>
    private const string PersistKey = "Developer.ApiClaims";

    /// <summary>
    /// Added as a valueless attribute on every element this component builds, including inside the
    /// raw SVG markup. Any style rule keyed on this attribute therefore applies to all of the
    /// page's elements.
    /// </summary>
    private const string CssScope = "b-mid05cylt8";

    /// <summary>
    /// The title joins two localized strings with a dash. The page body is passed to AuthGate as
    /// child content. The fetch lives in this component's OnInitializedAsync, not inside the gate,
    /// so it runs whatever the gate decides to render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Developer_ApiClaimsTitle"].Value);
            title.AddContent(3, " — ");
            title.AddContent(4, L["Developer_Title"].Value);
        }));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(5);
        builder.AddComponentParameter(6, "Policy", "Platform.Developer");
        builder.AddComponentParameter(7, "DeniedTestId", "developer-gate-denied");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers restart at 0 because this method builds a separate RenderFragment. The
    /// three branches are checked in order: loading first, then a missing echo means failure,
    /// otherwise the claims are shown.
    /// </summary>
    private void BuildPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "os-page");
        builder.AddAttribute(2, "data-testid", "developer-api-claims");
        builder.AddAttribute(3, CssScope);

        // Each helper runs inside its own region, so it can number its frames from 0 without
        // clashing with the numbers used here.
        builder.OpenRegion(4);
        BuildHeader(builder);
        builder.CloseRegion();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "os-page__content");
        builder.AddAttribute(7, CssScope);

        builder.OpenElement(8, "section");
        builder.AddAttribute(9, "class", "os-page__section");
        builder.AddAttribute(10, "aria-labelledby", "developer-api-claims-heading");
        builder.AddAttribute(11, CssScope);

        builder.OpenElement(12, "h2");
        builder.AddAttribute(13, "id", "developer-api-claims-heading");
        builder.AddAttribute(14, "class", "os-page__section-heading");
        builder.AddAttribute(15, CssScope);
        builder.AddContent(16, L["Developer_ApiClaims_Heading"].Value);
        builder.CloseElement();

        // Loading must be tested first. During a retry, _echo is still null, and testing it first
        // would keep showing the failure view.
        if (_loading)
        {
            builder.OpenElement(17, "p");
            builder.AddAttribute(18, "data-testid", "developer-api-claims-loading");
            builder.AddAttribute(19, CssScope);
            builder.AddContent(20, L["Developer_ApiClaims_Loading"].Value);
            builder.CloseElement();
        }
        else if (_echo is null)
        {
            builder.OpenRegion(21);
            BuildFailure(builder);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenRegion(22);
            BuildClaims(builder, _echo);
            builder.CloseRegion();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "os-page__header");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", "os-page__back-btn");
        builder.AddAttribute(5, "type", "button");
        // NavigateTo is wrapped in an EventCallback bound to this component, so the component
        // re-renders after the click is handled.
        builder.AddAttribute(6, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/developer")));
        builder.AddAttribute(7, "aria-label", L["Developer_BackToProfile"].Value);
        builder.AddAttribute(8, CssScope);
        // Raw markup is not processed by AddAttribute, so the scope attribute is concatenated
        // directly into the SVG and path tags.
        builder.AddMarkupContent(9,
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" " +
            "stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" " +
            "aria-hidden=\"true\" " + CssScope + "><path d=\"M19 12H5M12 5l-7 7 7 7\" " + CssScope + "></path></svg>");
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "os-page__header-text");
        builder.AddAttribute(12, CssScope);

        builder.OpenElement(13, "h1");
        builder.AddAttribute(14, "class", "os-page__title");
        builder.AddAttribute(15, CssScope);
        builder.AddContent(16, L["Developer_ApiClaims_Heading"].Value);
        builder.CloseElement();

        builder.OpenElement(17, "p");
        builder.AddAttribute(18, "class", "os-page__subtitle");
        builder.AddAttribute(19, CssScope);
        builder.AddContent(20, L["Developer_ApiClaims_Description"].Value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The localized error text always appears. The diagnostic list appears only when a failure
    /// object exists, and its status and reason rows are each optional. For example, a transport
    /// failure with no status code shows only the Reason row.
    /// </summary>
    private void BuildFailure(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "developer-claims__anon");
        builder.AddAttribute(2, "data-testid", "developer-api-claims-error");
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "p");
        builder.AddAttribute(5, CssScope);
        builder.AddContent(6, L["Developer_ApiClaims_Error"].Value);
        builder.CloseElement();

        if (_lastFailure is not null)
        {
            builder.OpenElement(7, "dl");
            builder.AddAttribute(8, "class", "developer-claims__diagnostic");
            builder.AddAttribute(9, "data-testid", "developer-api-claims-diagnostic");
            builder.AddAttribute(10, CssScope);

            // The pattern match both checks for null and unwraps the value. A result carrying
            // status 403 renders "HTTP status" over 403.
            if (_lastFailure.StatusCode is int status)
            {
                builder.OpenElement(11, "dt");
                builder.AddAttribute(12, CssScope);
                builder.AddContent(13, "HTTP status");
                builder.CloseElement();

                builder.OpenElement(14, "dd");
                builder.AddAttribute(15, "data-testid", "developer-api-claims-diagnostic-status");
                builder.AddAttribute(16, CssScope);
                builder.AddContent(17, status);
                builder.CloseElement();
            }

            // Reasons that are empty or only whitespace are skipped, so the list can render with
            // no rows at all.
            if (!string.IsNullOrWhiteSpace(_lastFailure.Reason))
            {
                builder.OpenElement(18, "dt");
                builder.AddAttribute(19, CssScope);
                builder.AddContent(20, "Reason");
                builder.CloseElement();

                builder.OpenElement(21, "dd");
                builder.AddAttribute(22, "data-testid", "developer-api-claims-diagnostic-reason");
                builder.AddAttribute(23, CssScope);
                builder.AddContent(24, _lastFailure.Reason);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "class", "os-btn os-btn-outline");
        builder.AddAttribute(27, "type", "button");
        builder.AddAttribute(28, "data-testid", "developer-api-claims-retry");
        // Bound to _loading for completeness, but the loading branch in BuildPage replaces this
        // view during a fetch. RetryAsync keeps its own guard.
        builder.AddAttribute(29, "disabled", _loading);
        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
        builder.AddAttribute(31, CssScope);
        builder.AddContent(32, L["Developer_ApiClaims_Retry"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Null strings from the DTO render as an em dash. IsAuthenticated is rendered with
    /// bool.ToString, so it shows the unlocalized "True" or "False".
    /// </summary>
    private void BuildClaims(RenderTreeBuilder builder, ClaimsEchoDto echo)
    {
        builder.OpenElement(0, "table");
        builder.AddAttribute(1, "class", "developer-claims developer-claims--summary");
        builder.AddAttribute(2, "data-testid", "developer-api-claims-summary");
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "tbody");
        builder.AddAttribute(5, CssScope);

        builder.OpenRegion(6);
        BuildSummaryRow(builder, L["Developer_ApiClaims_AuthenticationType"].Value, echo.AuthenticationType ?? "—");
        builder.CloseRegion();

        builder.OpenRegion(7);
        BuildSummaryRow(builder, L["Developer_ApiClaims_IsAuthenticated"].Value, echo.IsAuthenticated.ToString());
        builder.CloseRegion();

        builder.OpenRegion(8);
        BuildSummaryRow(builder, L["Developer_ApiClaims_NameClaimType"].Value, echo.NameClaimType ?? "—");
        builder.CloseRegion();

        builder.OpenRegion(9);
        BuildSummaryRow(builder, L["Developer_ApiClaims_RoleClaimType"].Value, echo.RoleClaimType ?? "—");
        builder.CloseRegion();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(10, "table");
        builder.AddAttribute(11, "class", "developer-claims");
        builder.AddAttribute(12, "data-testid", "developer-api-claims-list");
        builder.AddAttribute(13, CssScope);

        builder.OpenElement(14, "thead");
        builder.AddAttribute(15, CssScope);
        builder.OpenElement(16, "tr");
        builder.AddAttribute(17, CssScope);
        builder.OpenElement(18, "th");
        builder.AddAttribute(19, CssScope);
        builder.AddContent(20, "Type");
        builder.CloseElement();
        builder.OpenElement(21, "th");
        builder.AddAttribute(22, CssScope);
        builder.AddContent(23, "Value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(24, "tbody");
        builder.AddAttribute(25, CssScope);
        // Rows follow the order of echo.Claims. Claims that repeat a type each get their own row.
        // Rows carry no key, so re-renders match them by position. An empty collection leaves only
        // the header row.
        foreach (var claim in echo.Claims)
        {
            builder.OpenElement(26, "tr");
            builder.AddAttribute(27, CssScope);

            builder.OpenElement(28, "td");
            builder.AddAttribute(29, CssScope);
            builder.AddContent(30, claim.Type);
            builder.CloseElement();

            builder.OpenElement(31, "td");
            builder.AddAttribute(32, CssScope);
            builder.AddContent(33, claim.Value);
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Declared static because it needs nothing but its arguments and the CssScope constant. It is
    /// called inside a fresh region each time, so its fixed sequence numbers never collide.
    /// </summary>
    private static void BuildSummaryRow(RenderTreeBuilder builder, string label, string value)
    {
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, CssScope);

        builder.OpenElement(2, "th");
        builder.AddAttribute(3, CssScope);
        builder.AddContent(4, label);
        builder.CloseElement();

        builder.OpenElement(5, "td");
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, value);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Runs from the retry button. It follows the same success, failure and exception paths as
    /// OnInitializedAsync, but it triggers renders explicitly because it runs as an event handler
    /// rather than a lifecycle method. It does not touch persisted state.
    /// </summary>
    private async Task RetryAsync()
    {
        // Stops a second click from starting another fetch while one is still running.
        if (_loading)
        {
            return;
        }
        _loading = true;
        _lastFailure = null;
        // Renders the loading paragraph before the await. Without this call, the failure view
        // would stay on screen until the fetch completes.
        StateHasChanged();
        var dbg = AuthState.IsLoggedIn;
        // The subject identifier is logged alongside the signed-in flag so a failed retry can be
        // matched to the caller's client-side auth state.
        Logger.LogInformation(
            "ApiClaims retry clicked signedIn={SignedIn} sub={Sub}",
            dbg,
            AuthState.CurrentUser?.Sub);
        try
        {
            var result = await ApiClient.GetMyApiClaimsAsync();
            if (result.IsSuccess)
            {
                _echo = result.Echo;
                _lastFailure = null;
                // The null-forgiving operator relies on a successful result always carrying an
                // Echo.
                Logger.LogInformation(
                    "ApiClaims retry success — received {ClaimCount} claims",
                    result.Echo!.Claims.Count);
            }
            else
            {
                _lastFailure = result;
                Logger.LogWarning(
                    "ApiClaims retry failed status={Status} reason={Reason}",
                    result.StatusCode,
                    result.Reason);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "ApiClaims retry threw unexpectedly");
            // Only the exception's type name reaches the on-screen Reason. The full exception goes
            // to the log entry above.
            _lastFailure = ApiClaimsFetchResult.TransportFailure(
                "Unexpected client-side exception: " + ex.GetType().Name);
        }
        finally
        {
            // Runs on every outcome, so the loading state always clears and the retry button comes
            // back.
            _loading = false;
            StateHasChanged();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // TryTakeFromJson removes the entry as it reads it, so the stored result can be consumed
        // at most once. A missing entry or a null value falls through to a live fetch.
        if (ComponentState.TryTakeFromJson<ApiClaimsFetchResult>(PersistKey, out var cached)
            && cached is not null)
        {
            if (cached.IsSuccess)
            {
                _echo = cached.Echo;
            }
            else
            {
                _lastFailure = cached;
            }
            // The rehydrated outcome is already complete, so loading ends without any API call.
            _loading = false;

            Logger.LogDebug(
                "ApiClaims rehydrated from prerender state — skipping interactive API call. success={Success}",
                cached.IsSuccess);
            // Returning here also skips the persisting registration below. A rehydrated render
            // never persists state again.
            return;
        }

        var dbg = AuthState.IsLoggedIn;
        Logger.LogInformation(
            "ApiClaims OnInitializedAsync — calling GET /api/developer/me/api-claims signedIn={SignedIn} sub={Sub}",
            dbg,
            AuthState.CurrentUser?.Sub);
        try
        {
            var result = await ApiClient.GetMyApiClaimsAsync();
            if (result.IsSuccess)
            {
                _echo = result.Echo;
                _lastFailure = null;
                Logger.LogInformation(
                    "ApiClaims OnInitializedAsync — received {ClaimCount} claims (auth={IsAuth})",
                    result.Echo!.Claims.Count,
                    result.Echo.IsAuthenticated);
            }
            else
            {
                _lastFailure = result;
                Logger.LogWarning(
                    "ApiClaims OnInitializedAsync — fetch failed status={Status} reason={Reason}",
                    result.StatusCode,
                    result.Reason);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "ApiClaims OnInitializedAsync — unexpected exception");
            // Wraps an exception as a transport failure so the render and persist paths only ever
            // deal with ApiClaimsFetchResult values.
            _lastFailure = ApiClaimsFetchResult.TransportFailure(
                "Unexpected client-side exception: " + ex.GetType().Name);
        }
        finally
        {
            // No StateHasChanged here; the framework re-renders once OnInitializedAsync completes.
            _loading = false;
        }

        // The callback reads the fields when persistence happens, not when it is registered. If
        // the echo is present, it is wrapped as a success. Otherwise the stored failure is used.
        // If neither exists, a transport failure saying no result was captured is stored instead.
        _persistSubscription = ComponentState.RegisterOnPersisting(() =>
        {
            var payload = _echo is not null
                ? ApiClaimsFetchResult.Success(_echo)
                : _lastFailure ?? ApiClaimsFetchResult.TransportFailure("No prerender result captured.");
            ComponentState.PersistAsJson(PersistKey, payload);
            return Task.CompletedTask;
        });
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Releases the persisting callback so it is not kept after the component is gone. On the
        // rehydration path the subscription was never assigned and still holds its default value.
        _persistSubscription.Dispose();
    }
}
