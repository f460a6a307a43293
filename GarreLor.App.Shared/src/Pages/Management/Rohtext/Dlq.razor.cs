/*
 * Lists the messages in the rohtext import dead-letter queue for staff and lets each one be
 * replayed. After the first render, the component fetches the list through the API client. It then
 * renders a loading line, an empty notice or one list item per message. Each item shows a
 * shortened message id, the dead-letter reason, a relative enqueue time and, when the JSON body
 * has one, a book id. Replay marks the row busy in _replaying and calls the API. On success it
 * drops the row; on failure it records a row error in _rowErrors and reloads the list.
 */
using System;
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
/// Betriebs-Sicht auf unzustellbare DLQ-Nachrichten.
/// Zeigt alle Service-Bus-DLQ-Messages inkl. DeadLetterReason als Diagnose.
/// Nur für Staff; AuthGate Policy=Platform.Staff.
/// </summary>
[Route("/management/rohtext/dlq")]
public class Dlq : ComponentBase
{
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Starts as an empty array so that code can count it before the first load has assigned the
    /// API result.
    /// </summary>
    private IReadOnlyList<RohtextDlqMessageDto> _messages = System.Array.Empty<RohtextDlqMessageDto>();
    /// <summary>
    /// True until the first load finishes, so the first render shows the loading line rather than
    /// the empty notice.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Holds the ids of messages whose replay request is in flight; their buttons render disabled
    /// with an ellipsis label.
    /// </summary>
    private readonly HashSet<string> _replaying = new();
    /// <summary>
    /// Holds the error text from a failed replay, keyed by message id; it is cleared when that
    /// message is replayed again.
    /// </summary>
    private readonly Dictionary<string, string> _rowErrors = new();

    // ── Layout ────────────────────────────────────────────

    private const string Scope = "b-eh9yhga1f7";

    /// <summary>
    /// Inline markup for the back button icon; Scope is spliced into the svg and path tags because
    /// raw markup added with AddMarkupContent gets no attributes from the builder.
    /// </summary>
    private const string BackIcon =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" " +
        "stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" " + Scope + ">" +
        "<path d=\"M19 12H5M12 5l-7 7 7 7\" " + Scope + "></path></svg>";

    /// <summary>
    /// The page body goes to AuthGate as ChildContent along with the policy name, so AuthGate
    /// decides whether the output of RenderPage appears.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddContent(0, "DLQ-Nachrichten — rohtext.org Import — GarreLor")));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(2);
        builder.AddComponentParameter(3, "Policy", "Platform.Staff");
        builder.AddComponentParameter(4, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the page from the current fields only and loads nothing itself; the branches are
    /// checked in order, so the loading line wins over an empty list.
    /// </summary>
    private void RenderPage(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "rohtext-dlq os-page");
        b.AddAttribute(2, "data-testid", "rohtext-dlq-page");
        b.AddAttribute(3, Scope);

        b.OpenElement(4, "header");
        b.AddAttribute(5, "class", "rohtext-dlq__header");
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
        b.AddMarkupContent(15, "<h1 " + Scope + ">DLQ-Nachrichten</h1>");
        b.CloseElement();

        if (_loading)
        {
            b.AddMarkupContent(16, "<p class=\"rohtext-dlq__empty\" " + Scope + ">Wird geladen …</p>");
        }
        else if (_messages.Count == 0)
        {
            b.AddMarkupContent(17, "<p class=\"rohtext-dlq__empty\" data-testid=\"rohtext-dlq-empty\" " + Scope + ">" +
                "Keine Nachrichten in der Dead-Letter-Queue.</p>");
        }
        else
        {
            b.OpenElement(18, "ul");
            b.AddAttribute(19, "class", "rohtext-dlq__list");
            b.AddAttribute(20, "data-testid", "rohtext-dlq-list");
            b.AddAttribute(21, Scope);
            foreach (var message in _messages)
            {
                // Each message gets its own region so that RenderMessage can number its frames
                // from 0 every time without repeating sequence numbers inside the loop.
                b.OpenRegion(22);
                RenderMessage(b, message);
                b.CloseRegion();
            }
            b.CloseElement();
        }

        b.CloseElement();
    }

    /// <summary>
    /// Renders one list item: a meta block, a replay button and, when one is stored, the replay
    /// error below them.
    /// </summary>
    private void RenderMessage(RenderTreeBuilder b, RohtextDlqMessageDto m)
    {
        b.OpenElement(0, "li");
        b.AddAttribute(1, "class", "rohtext-dlq__item");
        // The test id uses the raw message id, while the visible text is shortened by TruncateId
        // and the full id goes in the tooltip.
        b.AddAttribute(2, "data-testid", "rohtext-dlq-row-" + m.MessageId);
        b.AddAttribute(3, Scope);

        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "rohtext-dlq__row-main");
        b.AddAttribute(6, Scope);

        b.OpenElement(7, "div");
        b.AddAttribute(8, "class", "rohtext-dlq__meta");
        b.AddAttribute(9, Scope);

        b.OpenElement(10, "span");
        b.AddAttribute(11, "class", "rohtext-dlq__msg-id");
        b.AddAttribute(12, "title", "MessageId: " + m.MessageId);
        b.AddAttribute(13, Scope);
        b.AddContent(14, TruncateId(m.MessageId));
        b.CloseElement();

        // The reason span is left out for a null or empty reason; its tooltip carries the error
        // description.
        if (!string.IsNullOrEmpty(m.DeadLetterReason))
        {
            b.OpenElement(15, "span");
            b.AddAttribute(16, "class", "rohtext-dlq__reason");
            b.AddAttribute(17, "title", m.DeadLetterErrorDescription);
            b.AddAttribute(18, Scope);
            b.AddContent(19, m.DeadLetterReason);
            b.CloseElement();
        }

        b.OpenElement(20, "span");
        b.AddAttribute(21, "class", "rohtext-dlq__enqueued");
        // The tooltip holds the formatted timestamp, while the visible text is the relative age
        // from FormatEnqueuedTime.
        b.AddAttribute(22, "title", m.EnqueuedTime.ToString("yyyy-MM-dd HH:mm:ss") + " UTC");
        b.AddAttribute(23, Scope);
        b.AddContent(24, FormatEnqueuedTime(m.EnqueuedTime));
        b.CloseElement();

        // The body is parsed again on every render; a null result hides the book id span.
        var bookId = TryExtractBookId(m.Body);
        if (bookId != null)
        {
            b.OpenElement(25, "span");
            b.AddAttribute(26, "class", "rohtext-dlq__book-id");
            b.AddAttribute(27, "title", "Book-ID aus Message-Body");
            b.AddAttribute(28, Scope);
            b.AddContent(29, TruncateId(bookId));
            b.CloseElement();
        }

        b.CloseElement();
        b.AddContent(30, " ");

        // Read once so that the disabled state and the button label agree within this render.
        bool replaying = _replaying.Contains(m.MessageId);
        b.OpenElement(31, "div");
        b.AddAttribute(32, "class", "rohtext-dlq__actions");
        b.AddAttribute(33, Scope);
        b.OpenElement(34, "button");
        b.AddAttribute(35, "class", "os-btn os-btn--sm os-btn--primary");
        b.AddAttribute(36, "type", "button");
        // Blazor leaves out a boolean attribute whose value is false, so the button is enabled
        // when no replay is running.
        b.AddAttribute(37, "disabled", replaying);
        // The lambda captures this message's id; once the handler completes, the EventCallback
        // also triggers a re-render.
        b.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => ReplayAsync(m.MessageId)));
        b.AddAttribute(39, "data-testid", "rohtext-dlq-replay-" + m.MessageId);
        b.AddAttribute(40, Scope);
        b.AddContent(41, replaying ? "…" : "Replay");
        b.CloseElement();
        b.CloseElement();

        b.CloseElement();

        // The error is attached to the row, so it only shows while the message is still in
        // _messages.
        if (_rowErrors.TryGetValue(m.MessageId, out var error))
        {
            b.OpenElement(42, "div");
            b.AddAttribute(43, "class", "rohtext-dlq__row-error");
            b.AddAttribute(44, Scope);
            b.AddContent(45, error);
            b.CloseElement();
        }

        b.CloseElement();
    }

    /// <summary>
    /// Loading waits for the first render, so the loading line appears first; StateHasChanged is
    /// needed because the component does not re-render on its own when OnAfterRenderAsync
    /// completes.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        _ = AuthState.IsLoggedIn; // Gate-Pattern: StateHasChanged nach WASM-Zustellung
        await LoadAsync();
        StateHasChanged();
    }

    /// <summary>
    /// Used for the first load and after a failed replay; it does not re-render, so its callers
    /// call StateHasChanged.
    /// </summary>
    private async Task LoadAsync()
    {
        _loading = true;
        _ = AuthState.IsLoggedIn;
        _messages = await Api.ListRohtextDlqAsync();
        _loading = false;
    }

    /// <summary>
    /// The first StateHasChanged shows the busy button before the API call awaits. On success the
    /// row is removed locally without a reload. On failure the error is stored before the reload,
    /// so the row shows it if the message is still listed.
    /// </summary>
    private async Task ReplayAsync(string messageId)
    {
        _replaying.Add(messageId);
        _rowErrors.Remove(messageId);
        StateHasChanged();
        _ = AuthState.IsLoggedIn;

        bool ok = await Api.ReplayRohtextDlqMessageAsync(messageId);

        _replaying.Remove(messageId);
        if (ok)
        {
            // Builds a new list instead of changing the old one, since the field is typed as
            // read-only.
            _messages = _messages.Where(m => m.MessageId != messageId).ToList();
        }
        else
        {
            _rowErrors[messageId] = "Replay fehlgeschlagen. Nachricht ist möglicherweise nicht mehr in der DLQ.";
            await LoadAsync();
        }
        StateHasChanged();
    }

    // ── Display helpers ───────────────────────────────────

    private static string TruncateId(string id) =>
        id.Length > 20 ? id[..17] + "…" : id;

    /// <summary>
    /// Values are truncated to whole units. 26 hours ago gives TotalDays 1.08, so "vor 1 Tag(en)";
    /// 90 minutes gives "vor 1 Std."; 45 seconds gives "vor 0 Min.".
    /// </summary>
    private static string FormatEnqueuedTime(DateTimeOffset t)
    {
        var diff = DateTimeOffset.UtcNow - t;
        if (diff.TotalDays >= 1) return $"vor {(int)diff.TotalDays} Tag(en)";
        if (diff.TotalHours >= 1) return $"vor {(int)diff.TotalHours} Std.";
        return $"vor {(int)diff.TotalMinutes} Min.";
    }

    /// <summary>
    /// Looks for BookId and then bookId at the JSON root. A body that is not JSON, a root that is
    /// not an object or a value that is not a string all land in the empty catch, and like a
    /// missing property they yield null.
    /// </summary>
    private static string? TryExtractBookId(string body)
    {
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(body);
            if (doc.RootElement.TryGetProperty("BookId", out var prop))
                return prop.GetString();
            if (doc.RootElement.TryGetProperty("bookId", out var prop2))
                return prop2.GetString();
        }
        catch { }
        return null;
    }
}
