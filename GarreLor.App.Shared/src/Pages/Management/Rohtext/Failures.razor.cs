/*
 * Lists failed AI calls from the rohtext import for staff and lets each one be retried. The list
 * loads after the first render, and the page then shows a loading line, an empty notice or one
 * item per failure. Each item shows a shortened book id, the call type, the attempt count, an
 * optional relative last-attempt time and a shortened error message. Retry tracks busy ids in
 * _retrying. On success it removes the row; on failure it stores a row error in _rowErrors and
 * reloads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Rohtext;

namespace GarreLor.App.Shared.Pages.Management.Rohtext;

/// <summary>
/// Betriebs-Sicht auf fehlgeschlagene KI-Calls (rohtext_ai_failures).
/// Nur für Staff; AuthGate Policy=Platform.Staff.
/// </summary>
[Route("/management/rohtext/failures")]
public class Failures : ComponentBase
{
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Empty until LoadAsync assigns the API result, so the first render can count it.
    /// </summary>
    private IReadOnlyList<RohtextAiFailureDto> _failures = System.Array.Empty<RohtextAiFailureDto>();
    /// <summary>
    /// Stays true until the first load completes, which keeps the empty notice from flashing before
    /// data arrives.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Holds the ids of failures with a retry in flight; their buttons render disabled and show an
    /// ellipsis.
    /// </summary>
    private readonly HashSet<int> _retrying = new();
    /// <summary>
    /// Holds the retry error text per failure id; it is removed when that id is retried again.
    /// </summary>
    private readonly Dictionary<int, string> _rowErrors = new();

    // ── Layout ────────────────────────────────────────────

    private const string Scope = "b-4rjh6jngeg";

    /// <summary>
    /// Raw icon markup; Scope must be written into the tags by hand because AddMarkupContent adds
    /// the string unchanged.
    /// </summary>
    private const string BackIcon =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" " +
        "stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" " + Scope + ">" +
        "<path d=\"M19 12H5M12 5l-7 7 7 7\" " + Scope + "></path></svg>";

    /// <summary>
    /// The title is set through PageTitle, and everything else goes through AuthGate with the staff
    /// policy as its child content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddContent(0, "AI-Failures — rohtext.org Import — GarreLor")));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(2);
        builder.AddComponentParameter(3, "Policy", "Platform.Staff");
        builder.AddComponentParameter(4, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders only from the fields; the loading check comes first, so an unloaded empty list never
    /// shows the empty notice.
    /// </summary>
    private void RenderPage(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "rohtext-failures os-page");
        b.AddAttribute(2, "data-testid", "rohtext-failures-page");
        b.AddAttribute(3, Scope);

        b.OpenElement(4, "header");
        b.AddAttribute(5, "class", "rohtext-failures__header");
        b.AddAttribute(6, Scope);
        b.OpenElement(7, "button");
        b.AddAttribute(8, "class", "os-page__back-btn");
        b.AddAttribute(9, "type", "button");
        b.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => Navigation.NavigateTo("/management/rohtext")));
        b.AddAttribute(11, "aria-label", "Zurück zur Übersicht");
        b.AddAttribute(12, Scope);
        b.AddMarkupContent(13, BackIcon);
        b.CloseElement();
        b.AddContent(14, " ");
        b.AddMarkupContent(15, "<h1 " + Scope + ">AI-Failures</h1>");
        b.CloseElement();

        if (_loading)
        {
            b.AddMarkupContent(16, "<p class=\"rohtext-failures__empty\" " + Scope + ">Wird geladen …</p>");
        }
        else if (_failures.Count == 0)
        {
            b.AddMarkupContent(17, "<p class=\"rohtext-failures__empty\" data-testid=\"rohtext-failures-empty\" " + Scope + ">" +
                "Keine AI-Failures vorhanden.</p>");
        }
        else
        {
            b.OpenElement(18, "ul");
            b.AddAttribute(19, "class", "rohtext-failures__list");
            b.AddAttribute(20, "data-testid", "rohtext-failures-list");
            b.AddAttribute(21, Scope);
            foreach (var failure in _failures)
            {
                // The region gives each failure its own sequence-number space, so RenderFailure
                // can start at 0 for every row.
                b.OpenRegion(22);
                RenderFailure(b, failure);
                b.CloseRegion();
            }
            b.CloseElement();
        }

        b.CloseElement();
    }

    /// <summary>
    /// Renders one list item in this order: the meta line, the retry button, the stored error
    /// message, then any retry error.
    /// </summary>
    private void RenderFailure(RenderTreeBuilder b, RohtextAiFailureDto f)
    {
        b.OpenElement(0, "li");
        b.AddAttribute(1, "class", "rohtext-failures__item");
        b.AddAttribute(2, "data-testid", "rohtext-failure-row-" + f.Id);
        b.AddAttribute(3, Scope);

        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "rohtext-failures__row-main");
        b.AddAttribute(6, Scope);

        b.OpenElement(7, "div");
        b.AddAttribute(8, "class", "rohtext-failures__meta");
        b.AddAttribute(9, Scope);

        b.OpenElement(10, "span");
        b.AddAttribute(11, "class", "rohtext-failures__book-id");
        b.AddAttribute(12, "title", "Book-ID: " + f.BookId);
        b.AddAttribute(13, Scope);
        // TruncateId shortens the book id to at most 14 characters, and the tooltip keeps the full
        // value.
        b.AddContent(14, TruncateId(f.BookId));
        b.CloseElement();
        b.AddContent(15, " ");

        b.OpenElement(16, "span");
        b.AddAttribute(17, "class", "rohtext-failures__call-type");
        b.AddAttribute(18, Scope);
        b.AddContent(19, f.CallType);
        b.CloseElement();
        b.AddContent(20, " ");

        b.OpenElement(21, "span");
        b.AddAttribute(22, "class", "rohtext-failures__attempts");
        b.AddAttribute(23, Scope);
        // The count and the suffix are separate text frames, so an AttemptCount of 3 renders as "3
        // ×".
        b.AddContent(24, f.AttemptCount);
        b.AddContent(25, " ×");
        b.CloseElement();

        // The last-attempt span appears only when a time is set; its tooltip shows the formatted
        // timestamp.
        if (f.LastAttemptAt.HasValue)
        {
            b.OpenElement(26, "span");
            b.AddAttribute(27, "class", "rohtext-failures__last-attempt");
            b.AddAttribute(28, "title", f.LastAttemptAt.Value.ToString("yyyy-MM-dd HH:mm:ss") + " UTC");
            b.AddAttribute(29, Scope);
            b.AddContent(30, RelativeTime(f.LastAttemptAt.Value));
            b.CloseElement();
        }

        b.CloseElement();
        b.AddContent(31, " ");

        bool retrying = _retrying.Contains(f.Id);
        b.OpenElement(32, "div");
        b.AddAttribute(33, "class", "rohtext-failures__actions");
        b.AddAttribute(34, Scope);
        b.OpenElement(35, "button");
        b.AddAttribute(36, "class", "os-btn os-btn--sm os-btn--primary");
        b.AddAttribute(37, "type", "button");
        // A false value leaves the disabled attribute off, so the button is clickable unless this
        // id is retrying.
        b.AddAttribute(38, "disabled", retrying);
        // Each button captures its own failure id; the EventCallback re-renders the page once
        // RetryAsync completes.
        b.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => RetryAsync(f.Id)));
        b.AddAttribute(40, "data-testid", "rohtext-retry-" + f.Id);
        b.AddAttribute(41, Scope);
        b.AddContent(42, retrying ? "…" : "Retry");
        b.CloseElement();
        b.CloseElement();

        b.CloseElement();

        // The error block is skipped for a null or empty message; long text is cut by
        // TruncateError, and the tooltip holds the full text.
        if (!string.IsNullOrEmpty(f.ErrorMessage))
        {
            b.OpenElement(43, "div");
            b.AddAttribute(44, "class", "rohtext-failures__error");
            b.AddAttribute(45, "title", f.ErrorMessage);
            b.AddAttribute(46, Scope);
            b.AddContent(47, TruncateError(f.ErrorMessage));
            b.CloseElement();
        }

        // Rendered only while the failure is still listed, since the error sits inside its row.
        if (_rowErrors.TryGetValue(f.Id, out var error))
        {
            b.OpenElement(48, "div");
            b.AddAttribute(49, "class", "rohtext-failures__row-error");
            b.AddAttribute(50, Scope);
            b.AddContent(51, error);
            b.CloseElement();
        }

        b.CloseElement();
    }

    /// <summary>
    /// Data is fetched after the first render, and the explicit StateHasChanged shows the result.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        _ = AuthState.IsLoggedIn; // Gate-Pattern: StateHasChanged nach WASM-Zustellung
        await LoadAsync();
        StateHasChanged();
    }

    /// <summary>
    /// Serves both the first load and the reload after a failed retry; the caller re-renders
    /// afterwards.
    /// </summary>
    private async Task LoadAsync()
    {
        _loading = true;
        _ = AuthState.IsLoggedIn;
        _failures = await Api.ListRohtextFailuresAsync();
        _loading = false;
    }

    /// <summary>
    /// Marks the row busy and re-renders before the call. On success the row is filtered out
    /// locally. On failure the message is set first and the list reloaded, so the error shows if
    /// the failure is still returned.
    /// </summary>
    private async Task RetryAsync(int id)
    {
        _retrying.Add(id);
        _rowErrors.Remove(id);
        StateHasChanged();
        _ = AuthState.IsLoggedIn;

        bool ok = await Api.RetryRohtextFailureAsync(id);

        _retrying.Remove(id);
        if (ok)
        {
            _failures = _failures.Where(f => f.Id != id).ToList();
        }
        else
        {
            _rowErrors[id] = "Retry fehlgeschlagen. Bitte erneut versuchen.";
            await LoadAsync();
        }
        StateHasChanged();
    }

    // ── Display helpers ───────────────────────────────────

    private static string TruncateId(string id) =>
        id.Length > 16 ? id[..13] + "…" : id;

    /// <summary>
    /// A message over 200 characters keeps its first 197 plus an ellipsis, 198 in all; 200
    /// characters or fewer pass unchanged.
    /// </summary>
    private static string TruncateError(string msg) =>
        msg.Length > 200 ? msg[..197] + "…" : msg;

    /// <summary>
    /// Gives the whole days, then whole hours, then whole minutes since the time. 3 days and 5
    /// hours gives "vor 3 Tag(en)"; 59 minutes gives "vor 59 Min.".
    /// </summary>
    private static string RelativeTime(System.DateTime utc)
    {
        var diff = System.DateTime.UtcNow - utc;
        if (diff.TotalDays >= 1) return $"vor {(int)diff.TotalDays} Tag(en)";
        if (diff.TotalHours >= 1) return $"vor {(int)diff.TotalHours} Std.";
        return $"vor {(int)diff.TotalMinutes} Min.";
    }
}
