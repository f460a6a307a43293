/*
 * Shows the device's ad-consent state, one button that either asks for consent or reopens the
 * privacy options, and a policy link. The consent service and the localizer are both resolved from
 * the service provider in OnInitialized without requiring them. Rendering stops at the top when
 * either is missing or the service reports itself unavailable. The click handler sets busy and
 * error flags that the next render reads to disable the button, swap its label and show an alert.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// GDPR/ePrivacy controls: the consent status, the consent prompt and "Privacy options".
/// The panel renders nothing where <see cref="IAdConsentService.IsAvailable"/> is false.
/// </summary>
public class AdPrivacyPanel : ComponentBase
{
    /// <summary>
    /// Null when no consent service is registered, because OnInitialized uses GetService rather
    /// than injection; each use checks for that.
    /// </summary>
    private IAdConsentService? _consent;
    private IStringLocalizer<AdPrivacyResource> L = default!;
    /// <summary>
    /// True while OpenAsync runs; it disables the button, switches the label to the working text
    /// and makes a second click return early.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Set when the last consent or options call threw, and cleared at the start of the next
    /// attempt.
    /// </summary>
    private bool _error;

    [Inject] public IServiceProvider Services { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The localizer check matters because OnInitialized assigns it through a null-forgiving
        // GetService, so an unregistered localizer arrives here as null.
        if (_consent is not { IsAvailable: true } || L is null) return;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "ad-privacy-panel os-page__section");
        builder.AddAttribute(2, "data-testid", "ad-privacy-panel");

        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "class", "ad-privacy-panel__title");
        builder.AddContent(5, L["AdPrivacy_Title"].Value);
        builder.CloseElement();

        builder.OpenElement(6, "p");
        builder.AddAttribute(7, "class", "ad-privacy-panel__desc");
        builder.AddContent(8, L["AdPrivacy_Intro"].Value);
        builder.CloseElement();

        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "ad-privacy-panel__desc");
        builder.AddContent(11, L["AdPrivacy_LawfulBasis"].Value);
        builder.CloseElement();

        builder.OpenElement(12, "p");
        builder.AddAttribute(13, "class", "ad-privacy-panel__status");
        builder.AddAttribute(14, "data-testid", "ad-privacy-status");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "ad-privacy-panel__status-label");
        builder.AddContent(17, L["AdPrivacy_Status_Label"].Value);
        builder.AddContent(18, ":");
        builder.CloseElement();
        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "ad-privacy-panel__status-value");
        builder.AddContent(21, StatusText);
        builder.CloseElement();
        builder.CloseElement();

        // Rendered only after a failed OpenAsync; role alert lets assistive technology announce
        // it.
        if (_error)
        {
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "ad-privacy-panel__error");
            builder.AddAttribute(24, "role", "alert");
            builder.AddAttribute(25, "data-testid", "ad-privacy-error");
            builder.AddContent(26, L["AdPrivacy_Error"].Value);
            builder.CloseElement();
        }

        builder.OpenElement(27, "button");
        builder.AddAttribute(28, "type", "button");
        builder.AddAttribute(29, "class", "os-btn os-btn-secondary ad-privacy-panel__button");
        builder.AddAttribute(30, "data-testid", "ad-privacy-manage");
        builder.AddAttribute(31, "disabled", _busy);
        // The callback is created with this component as receiver, so Blazor re-renders the panel
        // after the handler, which is what makes the cleared busy flag and any error visible.
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync));
        builder.OpenElement(33, "span");
        builder.AddContent(34, _busy
            ? L["AdPrivacy_Working"].Value
            : NeedsFirstAnswer ? L["AdPrivacy_ConsentButton"].Value : L["AdPrivacy_ManageButton"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(35, "p");
        builder.AddAttribute(36, "class", "ad-privacy-panel__policy");
        builder.OpenElement(37, "a");
        builder.AddAttribute(38, "href", "/legal/privacy");
        builder.AddAttribute(39, "data-testid", "ad-privacy-policy-link");
        builder.AddContent(40, L["AdPrivacy_PolicyLink"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        _consent = Services.GetService<IAdConsentService>();
        L = Services.GetService<IStringLocalizer<AdPrivacyResource>>()!;
    }

    /// <summary>
    /// On-device state shapes the primary action: before the first answer the panel asks
    /// for consent; once an answer exists (decided or explicitly not required) the same
    /// button becomes the "privacy options" re-open path.
    /// </summary>
    private bool NeedsFirstAnswer =>
        _consent?.Status is AdConsentStatus.Unknown or AdConsentStatus.Required;

    /// <summary>
    /// A null service, or any status not matched below (Unknown included), falls through to the
    /// unknown text.
    /// </summary>
    private string StatusText => (_consent?.Status) switch
    {
        AdConsentStatus.Obtained => L["AdPrivacy_Status_Obtained"],
        AdConsentStatus.NotRequired => L["AdPrivacy_Status_NotRequired"],
        AdConsentStatus.Required => L["AdPrivacy_Status_Required"],
        _ => L["AdPrivacy_Status_Unknown"],
    };

    private async Task OpenAsync()
    {
        // Re-entry guard: a click that arrives before the previous call finishes returns without
        // opening another prompt.
        if (_consent is null || _busy) return;
        _busy = true;
        _error = false;
        try
        {
            // Status is read at click time: Unknown or Required calls RequestAsync, while Obtained
            // or NotRequired calls ShowPrivacyOptionsAsync.
            if (NeedsFirstAnswer)
                await _consent.RequestAsync();
            else
                await _consent.ShowPrivacyOptionsAsync();
        }
        catch
        {
            // Any exception is turned into the flag, so the panel shows its alert instead of
            // letting the handler fail.
            _error = true;
        }
        finally
        {
            _busy = false;
        }
    }
}
