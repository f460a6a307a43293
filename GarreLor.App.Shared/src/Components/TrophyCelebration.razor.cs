using System.Threading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Trophies;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// UX.B.2 — the trophy trigger moment. Announces a trophy the user has
/// just earned: code-driven confetti + an overlay with the trophy
/// name, description, and credit value.
///
/// <para>
/// <b>How it gets shown:</b> the host populates <see cref="Trophy"/>
/// and sets <see cref="IsVisible"/> true. When the overlay is dismissed
/// the component raises <see cref="OnDismissed"/>; the host uses that to
/// acknowledge the trophy and clear <see cref="Trophy"/> +
/// <see cref="IsVisible"/>.
/// </para>
///
/// <para>
/// <b>Language:</b> the overlay labels use the <c>Trophies</c>
/// resource (so EN/DE label + credit line follow the culture). The
/// trophy NAME and DESCRIPTION render from
/// <see cref="UnnotifiedTrophyDto.Name"/> /
/// <see cref="UnnotifiedTrophyDto.NameDe"/> /
/// <see cref="UnnotifiedTrophyDto.Description"/> /
/// <see cref="UnnotifiedTrophyDto.DescriptionDe"/>, with the German
/// column preferred whenever the active culture is German and not blank.
/// </para>
///
/// <para>
/// <b>Confetti:</b> code-driven particles in
/// <c>js/trophyCelebration.js</c>.
/// </para>
///
/// <para>
/// <b>Accessibility (Issue UX.H.6):</b> the overlay renders as a native
/// <c>&lt;dialog&gt;</c> opened and closed via the <c>garrelorDialog</c>
/// shim — NOT <c>role="dialog"</c> on a <c>&lt;div&gt;</c>;
/// <c>aria-labelledby</c> points at the title for the accessible name.
/// The overlay closes automatically after <see cref="AutoDismissMs"/> ms,
/// or earlier through the Dismiss button, a backdrop click or a native
/// close of the dialog.
/// </para>
/// </summary>
public class TrophyCelebration : ComponentBase, IAsyncDisposable
{
    private const string ModulePath = "./_content/GarreLor.App.Shared/js/trophyCelebration.js";

    // Backing field for the native <dialog> element, captured during render
    // and handed to the garrelorDialog shim.
    private ElementReference _dialogRef;

    // True after we have asked the JS shim to open the native <dialog> and
    // have not yet closed it. Acts as the single source of truth across
    // OnAfterRenderAsync calls so we never re-open on every render.
    private bool _modalOpen;

    // Marks that the one OnDismissed emit has been claimed. HandleDismiss
    // checks it after closing the dialog and sets it right before emitting,
    // so every later dismissal — native or programmatic — is a no-op on
    // that front. If the emit throws, the flag stays set: the failure is
    // logged and rethrown.
    private bool _dismissRaised;

    // ES-module reference to the confetti JS, imported on first use and
    // disposed with the component.
    private IJSObjectReference? _module;

    // Auto-dismiss timer (UX.B.2 contract: ~4s) plus the disposal guard
    // that keeps late timer callbacks and renders from touching a disposed
    // component.
    private CancellationTokenSource? _autoDismissCts;
    private volatile bool _disposed;

    // ==========================================================================
    //   Parameters
    // ==========================================================================

    /// <summary>
    /// The trophy to celebrate. Required while <see cref="IsVisible"/> is
    /// true; the overlay content is not rendered for a null trophy so a host
    /// can leave it mounted with the overlay closed.
    /// </summary>
    [Parameter] public UnnotifiedTrophyDto? Trophy { get; set; }

    /// <summary>
    /// Whether the overlay is shown. The host drives this from its own
    /// pending/current state.
    /// </summary>
    [Parameter] public bool IsVisible { get; set; }

    /// <summary>
    /// Fires once when the overlay is dismissed (the Dismiss button, a
    /// backdrop click, a native close of the dialog, or the auto-dismiss
    /// timer). The host uses this to acknowledge the pending trophy and
    /// advance to the next one.
    /// </summary>
    [Parameter] public EventCallback OnDismissed { get; set; }

    /// <summary>
    /// Auto-dismiss window in ms. Defaults to 4000 — the UX.B.2 spec.
    /// Test seam: tests can shorten or zero this to exercise the timer
    /// path without a real 4-second wait.
    /// </summary>
    [Parameter] public int AutoDismissMs { get; set; } = 4000;

    // ==========================================================================
    //   Injected services
    // ==========================================================================

    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private ICultureService CultureService { get; set; } = null!;
    [Inject] private IStringLocalizer<TrophiesResource> L { get; set; } = null!;
    [Inject] private ILogger<TrophyCelebration> Logger { get; set; } = null!;
    // Service provider, used ONLY to resolve an optional TimeProvider for the
    // auto-dismiss timer.
    [Inject] private IServiceProvider Services { get; set; } = null!;

    // ==========================================================================
    //   Language
    // ==========================================================================

    /// <summary>
    /// True when the active culture is German. Drives which trophy DTO
    /// columns (Name/Description vs NameDe/DescriptionDe) the overlay
    /// renders — both are in the sync payload, so flipping the language
    /// needs no re-fetch.
    /// </summary>
    private bool IsGerman =>
        CultureService.CurrentCulture.StartsWith("de", StringComparison.OrdinalIgnoreCase);

    /// <summary>Trophy name in the active language, falling back to EN.</summary>
    private string DisplayName =>
        Trophy is null
            ? string.Empty
            : (IsGerman && !string.IsNullOrWhiteSpace(Trophy.NameDe)
                ? Trophy.NameDe
                : Trophy.Name);

    /// <summary>Trophy description in the active language, falling back to EN.</summary>
    private string DisplayDescription =>
        Trophy is null
            ? string.Empty
            : (IsGerman && !string.IsNullOrWhiteSpace(Trophy.DescriptionDe)
                ? Trophy.DescriptionDe
                : Trophy.Description);

    // ==========================================================================
    //   Markup
    // ==========================================================================

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", "trophy-celebration-native");
        builder.AddAttribute(2, "aria-labelledby", "trophy-celebration-title");
        builder.AddAttribute(3, "onclose", EventCallback.Factory.Create<EventArgs>(this, HandleNativeClose));
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackdropClick));
        // The reference is only valid after render, which is why show and close run from
        // OnAfterRenderAsync and later, never from parameter setting.
        builder.AddElementReferenceCapture(5, reference => _dialogRef = reference);

        // The dialog element itself always renders so _dialogRef exists before any show call; only
        // the card content depends on visibility and a non-null trophy.
        if (IsVisible && Trophy is not null)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "trophy-celebration");
            builder.AddAttribute(8, "data-testid", "trophy-celebration");
            // Clicks inside the card must not reach the backdrop handler.
            builder.AddEventStopPropagationAttribute(9, "onclick", true);
            builder.AddMarkupContent(10, "<div class=\"trophy-celebration__icon\" aria-hidden=\"true\">🏆</div>");

            builder.OpenElement(11, "h2");
            builder.AddAttribute(12, "class", "trophy-celebration__title");
            builder.AddAttribute(13, "id", "trophy-celebration-title");
            // The h2 id matches the dialog's aria-labelledby, so changing one requires changing
            // the other.
            builder.AddContent(14, L["Trophies_Celebration_Title"].Value);
            builder.CloseElement();

            builder.OpenElement(16, "p");
            builder.AddAttribute(17, "class", "trophy-celebration__name");
            builder.AddAttribute(18, "data-testid", "trophy-celebration-name");
            builder.AddContent(19, DisplayName);
            builder.CloseElement();

            builder.OpenElement(21, "p");
            builder.AddAttribute(22, "class", "trophy-celebration__description");
            builder.AddAttribute(23, "data-testid", "trophy-celebration-description");
            builder.AddContent(24, DisplayDescription);
            builder.CloseElement();

            builder.OpenElement(26, "p");
            builder.AddAttribute(27, "class", "trophy-celebration__credits");
            builder.AddAttribute(28, "data-testid", "trophy-celebration-credits");
            // Trophies_CreditsEarned is expected to carry a single {0} slot for the credit amount.
            builder.AddContent(29, string.Format(L["Trophies_CreditsEarned"].Value, Trophy.Credits));
            builder.CloseElement();

            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "type", "button");
            builder.AddAttribute(33, "class", "os-btn os-btn-primary trophy-celebration__dismiss");
            builder.AddAttribute(34, "data-testid", "trophy-celebration-dismiss");
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDismissClick));
            builder.AddContent(36, L["Trophies_Celebration_Dismiss"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    // ==========================================================================
    //   Per-render reaction
    // ==========================================================================

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_disposed)
        {
            return;
        }

        // Only the rising edge acts: an open dialog is not reopened on later renders, and closing
        // happens only once the host clears IsVisible while the dialog is still marked open.
        if (IsVisible && !_modalOpen && Trophy is not null)
        {
            // Set before the first await so a render arriving during the interop call does not
            // open the dialog and start confetti a second time.
            _modalOpen = true;
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.show", _dialogRef);
            }
            catch (JSException jsx)
            {
                // Test environment without JS (no module mocked). Modal
                // stays open desired-intent; the close path still runs.
                Logger.LogWarning(jsx, "TrophyCelebration: garrelorDialog.show interop failed.");
            }
            // Confetti and the timer run even when the show call failed, so a JS-less host still
            // gets a dismissal through the timer.
            await StartConfettiAsync();
            StartAutoDismissTimer();
        }
        else if (!IsVisible && _modalOpen)
        {
            await CloseNativeAsync();
        }
    }

    private async Task StartConfettiAsync()
    {
        try
        {
            // Imported lazily and cached; a failed import leaves _module null so the next
            // celebration retries the import.
            _module ??= await JS.InvokeAsync<IJSObjectReference>("import", ModulePath);
            // The confetti receives the same duration as the auto-dismiss window so the animation
            // and the overlay end together.
            await _module.InvokeVoidAsync("startConfetti", AutoDismissMs);
        }
        catch (JSDisconnectedException)
        {
            // Circuit dropped — the module reference is already gone.
            // The overlay still shows and the host's dismissal path
            // works; only the confetti is skipped.
        }
        catch (JSException jsx)
        {
            // Module missing or a runtime failure — confetti is
            // cosmeticness, not the contract. Log and move on so the
            // trophy callout still appears.
            Logger.LogWarning(jsx, "TrophyCelebration: confetti module failed to load/run.");
        }
        catch (InvalidOperationException)
        {
            // Host disposed mid-flight (circuit tear-down) — the
            // captured module reference can no longer be invoked. The
            // overlay itself still works; only the confetti is
            // skipped, matching the JSDisconnectedException arm above.
        }
    }

    /// <summary>
    /// Starts (or restarts) the auto-dismiss window. Each call cancels any
    /// previous timer first so an <see cref="IsVisible"/> flip or a
    /// <see cref="Trophy"/> swap retarget cleanly without overlapping
    /// dispatches.
    /// </summary>
    private void StartAutoDismissTimer()
    {
        // A host racing into DisposeAsync between OnAfterRenderAsync and
        // here would otherwise allocate a fresh CTS whose ownership
        // nobody picks up — the timer would fire ~4 s later into a
        // disposed host.
        if (_disposed)
        {
            return;
        }

        var cts = new CancellationTokenSource();
        var ct = cts.Token;
        // Exchange installs the new source and hands back the old one in one step, so two
        // overlapping starts never both keep a live timer; the old one is cancelled so its pending
        // delay ends without dismissing.
        var previous = Interlocked.Exchange(ref _autoDismissCts, cts);
        previous?.Cancel();
        previous?.Dispose();

        // Disposal may have flipped _disposed during the Exchange window
        // above; the just-installed CTS would then sit in _autoDismissCts
        // forever (DisposeAsync has already cancelled-and-exchanged the
        // previous slot, so it never sees this one). Retire it ourselves
        // and skip the wait.
        if (_disposed)
        {
            // Goes through the shared cancel path, which exchanges the slot to null, so neither
            // this method nor DisposeAsync can dispose the same source twice.
            CancelAutoDismissTimer();
            return;
        }

        // Fire-and-forget: the timer task is not awaited, so render completion does not wait the
        // full dismiss window. Its token comes from this call's source only, so a later restart
        // cancels exactly this wait.
        _ = AutoDismissAfterDelayAsync(ct);
    }

    private void CancelAutoDismissTimer()
    {
        var cts = Interlocked.Exchange(ref _autoDismissCts, null);
        if (cts is null)
        {
            return;
        }
        cts.Cancel();
        cts.Dispose();
    }

    private async Task AutoDismissAfterDelayAsync(CancellationToken ct)
    {
        try
        {
            // A registered TimeProvider (e.g. a fake one in tests) drives the
            // wait; without one the system clock is used.
            TimeProvider timeProvider =
                (TimeProvider?)Services.GetService(typeof(TimeProvider))
                ?? TimeProvider.System;
            // With AutoDismissMs at 0 the delay completes at once and the overlay dismisses
            // straight after opening; a negative value other than -1 makes Task.Delay throw, which
            // is not caught here.
            await Task.Delay(TimeSpan.FromMilliseconds(AutoDismissMs), timeProvider, ct);
        }
        catch (TaskCanceledException)
        {
            // Cancelled — typically the host re-targeted before the timer
            // elapsed, or DisposeAsync ran. No dismiss fires here.
            return;
        }

        // The delay can complete just as cancellation or disposal happens; this recheck stops a
        // dismissal from firing after either.
        if (ct.IsCancellationRequested || _disposed)
        {
            return;
        }

        // The timer resumes off the renderer's context, so HandleDismiss is marshalled back
        // through InvokeAsync before it touches state or raises OnDismissed.
        await InvokeAsync(HandleDismiss);
    }

    // ==========================================================================
    //   Native <dialog> close lifecycle (UX.H.6)
    // ==========================================================================

    // The `close` event fires on the <dialog> for every close mechanism —
    // Escape included — so this handler turns a native dialog close into
    // the component's OnDismissed callback. HandleDismiss emits at most once
    // thanks to its _dismissRaised guard.
    private Task HandleNativeClose()
    {
        // The native dialog is already closed, so CloseNativeAsync must not
        // ask the shim to close it again.
        _modalOpen = false;
        // Reached for any close of the native dialog, including Escape, so all of these take the
        // single dismissal path.
        return HandleDismiss();
    }

    /// <summary>
    /// Backdrop click (clicks on the dialog outside the card, which stops
    /// propagation of its own clicks) and the Dismiss button both route here.
    /// </summary>
    private Task HandleBackdropClick() => HandleDismiss();
    /// <summary>
    /// Both handlers just forward, so each one gets the same timer stop, close and once-only emit
    /// as every other dismissal.
    /// </summary>
    private Task HandleDismissClick() => HandleDismiss();

    // ==========================================================================
    //   Dismissal
    // ==========================================================================

    /// <summary>
    /// Dismissal path shared by the Dismiss button, a backdrop click,
    /// the native close event and the auto-dismiss timer. It always stops
    /// the timer and closes the dialog; the <see cref="_dismissRaised"/>
    /// guard makes sure <see cref="OnDismissed"/> fires only once.
    /// </summary>
    private async Task HandleDismiss()
    {
        CancelAutoDismissTimer();
        // Timer stop and dialog close happen on every call, before the once-only guard, so a
        // repeat dismissal still tidies the dialog even though it emits nothing.
        await CloseNativeAsync();

        if (_dismissRaised)
        {
            return;
        }

        // Claimed before the await so a second dismissal arriving while the host's handler is
        // still running returns at the guard above.
        _dismissRaised = true;

        try
        {
            await OnDismissed.InvokeAsync();
        }
        catch (Exception ex)
        {
            // The emit is claimed before awaiting, so even a failed
            // acknowledge is never emitted twice. Log with the exact trophy
            // code — the acknowledge may not have run — and rethrow.
            Logger.LogError(ex, "TrophyCelebration: OnDismissed handler threw for trophy {Code} — the acknowledge may not have run, so it can celebrate again.", Trophy?.Code);
            // The flag stays set, so the failed emit is not retried by this component instance.
            throw;
        }
    }

    /// <summary>
    /// Closes the native <c>&lt;dialog&gt;</c> through the JS shim. No-op
    /// when nothing is open; safe in jsdom / mock / headless (the catch
    /// keeps the dismissal contract while the dialog itself is moot there).
    /// </summary>
    private async Task CloseNativeAsync()
    {
        if (!_modalOpen) return;
        // Cleared before the interop call so a concurrent close or a native close event arriving
        // meanwhile does not issue a second close.
        _modalOpen = false;
        try
        {
            await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
        }
        catch (JSException) { /* no JS registered (mocked / headless host); dismissal contract still fires */ }
    }

    // ==========================================================================
    //   Disposal
    // ==========================================================================

    public async ValueTask DisposeAsync()
    {
        // Set first so any timer callback or render that races with disposal sees it and bails out
        // before touching the component.
        _disposed = true;
        CancelAutoDismissTimer();

        // A disposal mid-animation must drop the native <dialog> out of the
        // top layer via the same shim close, so the overlay cannot stay
        // covering the host page.
        if (_modalOpen)
        {
            try
            {
                // The bare catch also swallows disconnects and other failures here, since the
                // component is going away regardless.
                await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
            }
            catch
            {
                // Already torn down or no JS host; moot.
            }
        }

        if (_module is not null)
        {
            try
            {
                // Only JS-side failures are absorbed; disposing the module on an already dropped
                // circuit must not fail the component's disposal.
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // Circuit already gone — the module object reference is
                // invalid; dispose silently.
            }
            catch (JSException)
            {
                // No JS runtime (mocked host) or unwound client.
            }
        }
    }
}
