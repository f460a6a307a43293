/*
 * Hosts the assistant. It gates a session on consent, fetches the session from the API and hands
 * it to a JavaScript widget through the garreLorAssistant interop functions. OnAfterRenderAsync
 * runs once: it wires up the interop object, the global tools and the auth event, then either
 * starts a session or shows the consent dialog. Accepting consent, retrying, and finding consent
 * already stored all lead to StartSessionAsync, which moves _state from Loading to Active,
 * LimitReached or Error. ReconcileAuthGatedTools adds and removes the tools that need sign-in or
 * staff rights as auth changes, and DisposeAsync releases the JS side, every registration and
 * every subscription.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Assistant;
using GarreLor.Shared.Assistant;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components.Assistant;

public class AssistantWidget : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Raised when the user declines consent. The host drops the mount so
    /// unmounting disposes the widget.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IAnonIdProvider AnonId { get; set; } = default!;
    [Inject] private IAssistantVoiceCapability VoiceCapability { get; set; } = default!;
    [Inject] private IStringLocalizer<Resources.AssistantResource> L { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ILogger<AssistantWidget> Logger { get; set; } = default!;
    /// <summary>
    /// The same registry is passed to the interop object and to every tool provider created here,
    /// so all tool registrations land in one place.
    /// </summary>
    [Inject] private GarreLor.App.Shared.Services.Assistant.IAssistantToolRegistry ToolRegistry { get; set; } = default!;
    [Inject] private IClientTelemetry Telemetry { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IToastService Toast { get; set; } = default!;

    /// <summary>
    /// Starts as Loading, the enum's zero value, so the first render shows the spinner until
    /// OnAfterRenderAsync chooses between the consent dialog and a session.
    /// </summary>
    private WidgetState _state;
    /// <summary>
    /// Set only when the interop reports a failed conversation while Active. It selects the
    /// connect-failed text over the generic error, and a retry clears it.
    /// </summary>
    private bool _conversationFailed;
    /// <summary>
    /// Read by the render only for its Mode, to decide on the voice hint; it is assigned once a
    /// session reaches Active.
    /// </summary>
    private AssistantSessionDto? _session;
    private AssistantInterop? _interop;
    private DotNetObjectReference<AssistantInterop>? _interopRef;
    private AssistantGlobalTools? _globalTools;
    private IDisposable? _globalToolsRegistration;
    /// <summary>
    /// A non-null registration means its tools are currently registered. Disposing it and setting
    /// the field back to null is how those tools are removed.
    /// </summary>
    private IDisposable? _dataToolRegistration;
    private AssistantProfileToolProvider? _profileTools;
    private IDisposable? _profileToolsRegistration;
    private IDisposable? _staffToolsRegistration;
    /// <summary>
    /// Limits the server consent record to one attempt per widget instance; because it is set
    /// before the call, a failed post is not retried.
    /// </summary>
    private bool _serverConsentPosted;
    /// <summary>
    /// Set first in DisposeAsync so that auth callbacks already queued on the dispatcher do nothing
    /// afterwards.
    /// </summary>
    private bool _disposed;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "assistant-widget");
        __builder.AddAttribute(2, "data-testid", "assistant-widget");
        __builder.AddAttribute(3, "data-state", _state);
        if (_state == GarreLor.App.Shared.Components.Assistant.AssistantWidget.WidgetState.Consent)
        {
            __builder.OpenComponent<Components.Assistant.AssistantConsentDialog>(5);
            __builder.AddComponentParameter(6, "IsVisible", (object)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true)));
            __builder.AddComponentParameter(7, "OnAccept", (object)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new global::System.Func<global::System.Threading.Tasks.Task>(HandleAcceptAsync)))));
            __builder.AddComponentParameter(8, "OnDecline", (object)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new global::System.Func<global::System.Threading.Tasks.Task>(HandleDeclineAsync)))));
            __builder.CloseComponent();
        }
        // This dialog depends only on a pending profile change, not on _state, so it can appear
        // over the active widget. Its buttons route to ConfirmPendingAsync and CancelPending, and
        // PendingChanged triggers the re-render that shows or hides it.
        GarreLor.App.Shared.Services.Assistant.PendingProfileFieldChange? pending = _profileTools?.Pending;
        if ((object?)pending != null)
        {
            __builder.OpenComponent<Components.Assistant.AssistantConfirmDialog>(9);
            __builder.AddComponentParameter(10, "IsVisible", (object)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true)));
            __builder.AddComponentParameter(11, "FieldLabel", (object)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(pending.FieldLabel)));
            __builder.AddComponentParameter(12, "OldValue", (object)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(pending.OldValue)));
            __builder.AddComponentParameter(13, "NewValue", (object)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(pending.NewValueDisplay)));
            __builder.AddComponentParameter(14, "OnConfirm", (object)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new global::System.Func<global::System.Threading.Tasks.Task>(HandleProfileConfirmAsync)))));
            __builder.AddComponentParameter(15, "OnCancel", (object)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new global::System.Action(HandleProfileCancel)))));
            __builder.CloseComponent();
        }
        if (_state == GarreLor.App.Shared.Components.Assistant.AssistantWidget.WidgetState.Loading)
        {
            __builder.AddMarkupContent(16, "<div class=\"assistant-widget__loading\" data-testid=\"assistant-loading\" role=\"status\"><span class=\"assistant-widget__spinner\" aria-hidden=\"true\"></span></div>");
        }
        else if (_state == GarreLor.App.Shared.Components.Assistant.AssistantWidget.WidgetState.LimitReached)
        {
            __builder.OpenElement(17, "p");
            __builder.AddAttribute(18, "class", "assistant-widget__message");
            __builder.AddAttribute(19, "data-testid", "assistant-limit-reached");
            __builder.AddAttribute(20, "role", "status");
            __builder.AddContent(22, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L["AnonLimitReached"]));
            __builder.CloseElement();
        }
        else if (_state == GarreLor.App.Shared.Components.Assistant.AssistantWidget.WidgetState.Error)
        {
            __builder.OpenElement(23, "p");
            __builder.AddAttribute(24, "class", "assistant-widget__message assistant-widget__message--error");
            __builder.AddAttribute(25, "data-testid", "assistant-error");
            __builder.AddAttribute(26, "role", "alert");
            // Example: a failure reported by the interop while Active sets _conversationFailed, so
            // this shows AssistantConnectFailed; a null session fetch leaves the flag false, so
            // AssistantError is shown.
            __builder.AddContent(28, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(_conversationFailed
                        ? L["AssistantConnectFailed"]
                        : L["AssistantError"]));
            __builder.CloseElement();
            __builder.OpenElement(29, "button");
            __builder.AddAttribute(30, "type", "button");
            __builder.AddAttribute(31, "class", "assistant-widget__retry");
            __builder.AddAttribute(32, "data-testid", "assistant-retry");
            __builder.AddAttribute(33, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Func<global::System.Threading.Tasks.Task>(HandleRetryAsync)));
            __builder.AddContent(35, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L["AssistantRetry"]));
            __builder.CloseElement();
        }
        // Shown to signed-out users in chat mode, which includes a voice session that was switched
        // to chat after the microphone was refused.
        if (_state == GarreLor.App.Shared.Components.Assistant.AssistantWidget.WidgetState.Active && string.Equals(_session?.Mode, "chat", StringComparison.OrdinalIgnoreCase) && !AuthState.IsLoggedIn)
        {
            __builder.OpenElement(36, "p");
            __builder.AddAttribute(37, "class", "assistant-widget__voice-hint");
            __builder.AddAttribute(38, "data-testid", "assistant-voice-hint");
            __builder.AddContent(40, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L["VoiceRequiresSignIn"]));
            __builder.CloseElement();
        }
        // Rendered in every state, so the mount element exists in the DOM before
        // OnAfterRenderAsync calls init and open.
        __builder.AddMarkupContent(41, "<div id=\"assistant-widget-mount\" class=\"assistant-widget__mount\" data-testid=\"assistant-widget-mount\"></div>");
        __builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // All setup runs only once; a later render must not create a second interop object or
        // subscribe the handlers twice.
        if (!firstRender)
        {
            return;
        }

        _interop = new AssistantInterop(ToolRegistry, Telemetry, Logger);
        _interop.ConversationFailed += HandleConversationFailed;
        // This reference is what JS holds to call back into the interop object, and DisposeAsync
        // disposes it.
        _interopRef = DotNetObjectReference.Create(_interop);
        AuthState.OnAuthChanged += HandleAuthChanged;
        _globalTools = new AssistantGlobalTools(Navigation, AuthState, ToolRegistry);

        // A failed registration is logged and skipped, so the widget still loads without the
        // global tools.
        try
        {
            _globalToolsRegistration = _globalTools.Register();
        }
        catch (InvalidOperationException ex)
        {
            Logger.LogWarning(ex, "AssistantWidget: global tools registration failed.");
        }

        try
        {
            // The list of tool names goes to JS along with the reference. An init failure is only
            // logged, and the consent check still runs.
            await JS.InvokeVoidAsync("garreLorAssistant.init", _interopRef, new { toolNames = AssistantToolNames.All });
        }
        catch (JSException ex)
        {
            Logger.LogWarning(ex, "AssistantWidget: garreLorAssistant.init interop failed.");
        }

        bool hasConsent;
        try
        {
            // Any interop failure counts as no consent, so the user sees the dialog instead of a
            // session starting without it.
            hasConsent = await JS.InvokeAsync<bool>("garreLorAssistant.hasConsent");
        }
        catch (JSException)
        {
            hasConsent = false;
        }

        if (hasConsent)
        {
            await StartSessionAsync();
        }
        else
        {
            _state = WidgetState.Consent;
            StateHasChanged();
        }
    }

    private async Task HandleAcceptAsync()
    {
        Logger.LogInformation("Assistant consent accepted signedIn={SignedIn}", AuthState.IsLoggedIn);

        try
        {
            // Local consent is stored first; a failure here is logged and does not block the
            // session.
            await JS.InvokeVoidAsync("garreLorAssistant.grantConsent");
        }
        catch (JSException ex)
        {
            Logger.LogWarning(ex, "AssistantWidget: grantConsent interop failed.");
        }

        if (AuthState.IsLoggedIn)
        {
            // Set before the await so that StartSessionAsync, called below, skips its own consent
            // post.
            _serverConsentPosted = true;
            try
            {
                await Api.PostAssistantConsentAsync(CancellationToken.None);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "AssistantWidget: PostAssistantConsentAsync failed — proceeding with local consent.");
            }
        }

        await StartSessionAsync();
    }

    private async Task HandleDeclineAsync()
    {
        Logger.LogInformation("Assistant consent declined — closing without loading the widget.");
        // Leaving Consent removes the consent dialog from the render while the host handles
        // OnClose.
        _state = WidgetState.Loading;
        await OnClose.InvokeAsync();
    }

    private async Task StartSessionAsync()
    {
        _state = WidgetState.Loading;
        // The spinner is rendered before any network call, so accepting or retrying replaces the
        // consent or error UI at once.
        StateHasChanged();

        // Covers a signed-in user whose consent came from the local check, in which case
        // HandleAcceptAsync never posted it to the server.
        if (AuthState.IsLoggedIn && !_serverConsentPosted)
        {
            _serverConsentPosted = true;
            try
            {
                await Api.PostAssistantConsentAsync(CancellationToken.None);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "AssistantWidget: server-side consent record failed — proceeding with local consent.");
            }
        }

        // Tool registrations are brought in line with the current auth state before the session
        // opens.
        ReconcileAuthGatedTools();

        string? deviceId = null;
        // Only signed-out users send a device id; a signed-in request passes null.
        if (!AuthState.IsLoggedIn)
        {
            try
            {
                deviceId = await AnonId.GetAsync(CancellationToken.None);
            }
            catch
            {
                // The anonymous id is best-effort; the session request goes on without it.
            }
        }

        // A null result becomes the generic error state, which offers a retry.
        var session = await Api.GetAssistantSessionAsync(deviceId, CancellationToken.None);
        if (session is null)
        {
            Logger.LogWarning("AssistantWidget: session fetch returned null signedIn={SignedIn}.", AuthState.IsLoggedIn);
            _state = WidgetState.Error;
            StateHasChanged();
            return;
        }

        // Checked before the mode, so an anonymous user who has hit the limit never gets a
        // microphone prompt.
        if (session.LimitReached)
        {
            Logger.LogInformation("AssistantWidget: anonymous daily conversation limit reached.");
            _state = WidgetState.LimitReached;
            StateHasChanged();
            return;
        }

        // Example: the server returns mode voice and the permission prompt is refused. The mode is
        // rewritten to chat before opening, and the render shows the voice hint if the user is
        // signed out.
        if (string.Equals(session.Mode, "voice", StringComparison.OrdinalIgnoreCase)
            && !await VoiceCapability.EnsureMicPermissionAsync())
        {
            Logger.LogInformation("AssistantWidget: microphone permission denied — forcing chat mode instead of voice.");
            session.Mode = "chat";
        }

        // Active is set before open is awaited, so a conversation failure reported from this point
        // passes the Active check in HandleConversationFailed.
        _session = session;
        _state = WidgetState.Active;
        StateHasChanged();

        Logger.LogInformation("AssistantWidget: opening session mode={Mode} signedIn={SignedIn}.", session.Mode, AuthState.IsLoggedIn);

        try
        {
            // The UI strings come from the localizer in the current UI culture and are passed to
            // open together with the session.
            var uiOptions = AssistantWidgetUiOptionsBuilder.Build(L, CultureInfo.CurrentUICulture);
            await JS.InvokeVoidAsync("garreLorAssistant.open", session, uiOptions);
        }
        catch (JSException ex)
        {
            Logger.LogWarning(ex, "AssistantWidget: garreLorAssistant.open interop failed.");
            _state = WidgetState.Error;
            StateHasChanged();
        }
    }

    private void HandleConversationFailed(string kind)
    {
        // The interop event may arrive outside the renderer's context, so the work is marshalled
        // onto the dispatcher with InvokeAsync.
        _ = InvokeAsync(async () =>
        {
            // Only an active session is torn down; a failure reported in any other state is
            // ignored.
            if (_state != WidgetState.Active)
            {
                return;
            }

            Logger.LogInformation("AssistantWidget: conversation failed kind={Kind} — replacing the hanging widget with the retry UI.", kind);
            _conversationFailed = true;
            _state = WidgetState.Error;

            try
            {
                // Closing the JS widget removes the stalled conversation before the retry UI is
                // rendered.
                await JS.InvokeVoidAsync("garreLorAssistant.close");
            }
            catch (JSException ex)
            {
                Logger.LogWarning(ex, "AssistantWidget: close after conversation failure failed.");
            }

            StateHasChanged();
        });
    }

    private async Task HandleRetryAsync()
    {
        Logger.LogInformation("AssistantWidget: user retry after failure conversationFailed={ConversationFailed}.", _conversationFailed);
        // Cleared so that a later failure of the session fetch shows the generic error text, not
        // the connect-failed one.
        _conversationFailed = false;
        await StartSessionAsync();
    }

    private async Task HandleProfileConfirmAsync()
    {
        // Null while no signed-in profile provider exists, for example after the user signs out.
        if (_profileTools is null)
        {
            return;
        }

        await _profileTools.ConfirmPendingAsync();
    }

    private void HandleProfileCancel()
    {
        _profileTools?.CancelPending();
    }

    private void HandleProfileToolsPendingChanged()
    {
        // PendingChanged can fire from tool calls outside the render context; the re-render shows
        // or hides the confirm dialog.
        _ = InvokeAsync(StateHasChanged);
    }

    private void HandleAuthChanged()
    {
        _ = InvokeAsync(() =>
        {
            // A callback queued before disposal must not register tools again after DisposeAsync
            // has released them.
            if (_disposed)
            {
                return;
            }

            ReconcileAuthGatedTools();
            StateHasChanged();
        });
    }

    /// <summary>
    /// Safe to call repeatedly: each tool group is registered when its condition holds and its
    /// field is null, and removed when the condition fails and the field is set. Example: signing
    /// in without staff rights registers the data and profile tools; signing out later disposes
    /// both and drops the profile provider.
    /// </summary>
    private void ReconcileAuthGatedTools()
    {
        bool isLoggedIn = AuthState.IsLoggedIn;
        bool isStaff = AuthState.IsStaff;

        if (isLoggedIn && _dataToolRegistration is null)
        {
            try
            {
                _dataToolRegistration = new AssistantDataToolProvider(Api, AuthState, ToolRegistry).Register();
            }
            catch (InvalidOperationException ex)
            {
                Logger.LogWarning(ex, "AssistantWidget: get_my_data registration failed.");
            }
        }
        else if (!isLoggedIn && _dataToolRegistration is not null)
        {
            _dataToolRegistration.Dispose();
            _dataToolRegistration = null;
        }

        if (isLoggedIn && _profileToolsRegistration is null)
        {
            try
            {
                // The PendingChanged subscription drives the re-render of the confirm dialog.
                _profileTools = new AssistantProfileToolProvider(Api, AuthState, Navigation, Toast, L, ToolRegistry);
                _profileTools.PendingChanged += HandleProfileToolsPendingChanged;
                _profileToolsRegistration = _profileTools.Register();
            }
            catch (InvalidOperationException ex)
            {
                Logger.LogWarning(ex, "AssistantWidget: profile tools registration failed.");
            }
        }
        else if (!isLoggedIn && _profileToolsRegistration is not null)
        {
            _profileToolsRegistration.Dispose();
            _profileToolsRegistration = null;
            // Unsubscribing and dropping the provider makes Pending read as null, which hides the
            // confirm dialog on the next render.
            if (_profileTools is not null)
            {
                _profileTools.PendingChanged -= HandleProfileToolsPendingChanged;
                _profileTools = null;
            }
        }

        // Staff tools follow IsStaff on its own, separately from the IsLoggedIn checks above.
        if (isStaff && _staffToolsRegistration is null)
        {
            try
            {
                _staffToolsRegistration = new AssistantStaffToolProvider(AuthState, Navigation, ToolRegistry).Register();
            }
            catch (InvalidOperationException ex)
            {
                Logger.LogWarning(ex, "AssistantWidget: staff tools registration failed.");
            }
        }
        else if (!isStaff && _staffToolsRegistration is not null)
        {
            _staffToolsRegistration.Dispose();
            _staffToolsRegistration = null;
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The flag is set first so queued auth callbacks bail out before the tools below are
        // disposed.
        _disposed = true;
        AuthState.OnAuthChanged -= HandleAuthChanged;

        try
        {
            await JS.InvokeVoidAsync("garreLorAssistant.dispose");
        }
        catch
        {
            // The JS runtime may already be gone while the component is torn down.
        }

        // Each registration is disposed whether or not the JS dispose succeeded; a null field
        // means nothing is registered for that group.
        _globalToolsRegistration?.Dispose();
        _dataToolRegistration?.Dispose();
        _profileToolsRegistration?.Dispose();
        _staffToolsRegistration?.Dispose();

        if (_profileTools is not null)
        {
            _profileTools.PendingChanged -= HandleProfileToolsPendingChanged;
        }

        if (_interop is not null)
        {
            _interop.ConversationFailed -= HandleConversationFailed;
        }

        // Disposed last, after JS has been told to dispose and the event handlers are detached.
        _interopRef?.Dispose();
    }

    /// <summary>
    /// Transitions: Loading goes to Consent, Active, LimitReached or Error; Consent goes to Loading
    /// on accept or decline; Active goes to Error on a failed open or conversation; Error goes back
    /// to Loading on retry.
    /// </summary>
    private enum WidgetState
    {
        Loading = 0,
        Consent = 1,
        Active = 2,
        LimitReached = 3,
        Error = 4,
    }
}
