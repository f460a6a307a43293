/*
 * Wraps the framework ErrorBoundary so that a caught exception renders a localized fallback card
 * with a retry button, styled by scope. The fallback fragment reports the exception as it renders.
 * Because that fragment can render more than once for the same failure, the last reported instance
 * is kept so that each exception is reported once. Retry clears that record and asks the captured
 * inner boundary to recover, so a later failure is reported again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Product error boundary. It captures the exception once and emits a privacy-safe
/// telemetry event containing only the boundary scope. No route, title, HTML, prompt or
/// message content is included.
/// </summary>
public class AppErrorBoundary : ComponentBase
{
    /// <summary>
    /// Filled by the component reference capture while rendering. It is null before the first
    /// render, which Reset tolerates.
    /// </summary>
    private ErrorBoundary? _errorBoundary;
    /// <summary>
    /// The exception last sent to telemetry. It is non-null from the first fallback render until
    /// Reset, which is what HasError exposes.
    /// </summary>
    private Exception? _reportedException;

    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// <see cref="ErrorBoundaryScope.Page"/> renders the page fallback; any other scope
    /// renders the application-wide fallback.
    /// </summary>
    [Parameter] public ErrorBoundaryScope Scope { get; set; }

    [Inject] private IClientTelemetry Telemetry { get; set; } = default!;
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    /// <summary>
    /// The coordinator that gates the in-app review prompt; a boundary catch is reported
    /// to it as an error.
    /// </summary>
    [Inject] private IReviewPromptCoordinator ReviewPrompt { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ErrorBoundary>(0);
        // Child content is passed through a wrapper fragment, so the inner boundary owns it and
        // catches exceptions thrown while it renders.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(child => child.AddContent(0, ChildContent)));
        builder.AddAttribute(2, "ErrorContent", (RenderFragment<Exception>)(exception => fallback => RenderFallback(fallback, exception)));
        builder.AddComponentReferenceCapture(3, value => _errorBoundary = (ErrorBoundary)value);
        builder.CloseComponent();
    }

    private void RenderFallback(RenderTreeBuilder builder, Exception exception)
    {
        Report(exception);
        var isPage = Scope == ErrorBoundaryScope.Page;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", isPage
            ? "app-error-boundary app-error-boundary--page"
            : "app-error-boundary app-error-boundary--app");
        builder.AddAttribute(2, "data-testid", isPage ? "page-error-boundary" : "app-error-boundary");
        builder.AddAttribute(3, "role", "alert");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "app-error-boundary__card");

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "app-error-boundary__title");
        builder.AddContent(8, L["ErrorBoundary_Title"].Value);
        builder.CloseElement();

        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "app-error-boundary__detail");
        builder.AddContent(11, L["ErrorBoundary_Detail"].Value);
        builder.CloseElement();

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "class", "app-error-boundary__retry os-btn os-btn-primary");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reset));
        builder.AddContent(16, L["ErrorBoundary_Retry"].Value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void Report(Exception exception)
    {
        // Comparison is by reference, not by message: a re-render of the same fallback is skipped,
        // while a new exception instance, even an identical one, is reported.
        if (ReferenceEquals(_reportedException, exception)) return;
        _reportedException = exception;
        // Fire-and-forget: the task is discarded because rendering cannot await, and only the
        // scope name is attached.
        _ = Telemetry.CaptureExceptionAsync(exception, new Dictionary<string, object?>
        {
            ["boundary.scope"] = Scope.ToString(),
        });
        ReviewPrompt.NoteError();
    }

    public bool HasError => _reportedException is not null;

    public void Recover() => Reset();

    private void Reset()
    {
        // Cleared before recovering so that a repeat failure, even one with the same exception
        // instance, is reported and noted to the review prompt again.
        _reportedException = null;
        _errorBoundary?.Recover();
    }
}
