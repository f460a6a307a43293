/*
 * Shows a status box with a message and two buttons, sign in and create account. The Message
 * parameter overrides a localized default and is resolved again on every parameter pass. Each
 * button navigates according to the form factor. On "Web" it does a full page load of an account
 * endpoint, and create account adds a signup screen hint. Any other form factor uses in-app
 * routes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components;

public class LoginPrompt : ComponentBase
{
    private string _resolvedMessage = string.Empty;

    [Parameter] public string? Message { get; set; }
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = null!;
    [Inject] private IFormFactor FormFactor { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    protected override void OnParametersSet()
    {
        // Recomputed on every parameter pass, so setting Message back to null restores the
        // localized default.
        _resolvedMessage = Message ?? L["Component_SignInMessage"];
    }

    private void HandleSignIn()
    {
        if (FormFactor.GetFormFactor() == "Web")
        {
            // forceLoad true bypasses the client router so the request reaches the server endpoint
            // rather than a client page.
            Navigation.NavigateTo("/Account/Login", true);
        }
        else
        {
            // Client-side navigation; no page reload.
            Navigation.NavigateTo("/signin");
        }
    }

    private void HandleCreateAccount()
    {
        if (FormFactor.GetFormFactor() == "Web")
        {
            // Same endpoint as sign in; only the screenHint query value differs.
            Navigation.NavigateTo("/Account/Login?screenHint=signup", true);
        }
        else
        {
            Navigation.NavigateTo("/signup");
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "login-prompt");
        __builder.AddAttribute(2, "role", "status");
        __builder.AddAttribute(3, "aria-label", "Authentication required");
        __builder.OpenElement(4, "p");
        __builder.AddAttribute(5, "class", "login-prompt__message");
        __builder.AddContent(6, _resolvedMessage);
        __builder.CloseElement();
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "login-prompt__actions");
        __builder.OpenElement(9, "button");
        __builder.AddAttribute(10, "class", "os-btn os-btn--primary login-prompt__btn");
        __builder.AddAttribute(11, "type", "button");
        // The receiver is this component, so it re-renders after the handler runs.
        __builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSignIn));
        __builder.AddContent(13, L["Component_SignIn"]);
        __builder.CloseElement();
        __builder.OpenElement(14, "button");
        __builder.AddAttribute(15, "class", "os-btn os-btn--outline login-prompt__btn");
        __builder.AddAttribute(16, "type", "button");
        __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCreateAccount));
        __builder.AddContent(18, L["Component_CreateAccount"]);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
