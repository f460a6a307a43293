/*
 * Picks the localized title and subtitle for the sign-in failure page from the Reason query value.
 * Both properties match the same four strings, and any other value, including a missing one, falls
 * through to the Unknown resources.
 */
using Microsoft.AspNetCore.Components;
using GarreLor.App.Shared.Layout;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.Auth;

/// <summary>
/// User-facing destination when OAuth sign-in cannot complete. The reason
/// query value only branches the (localized) copy; it is never displayed.
/// </summary>
public partial class SignInFailed : ComponentBase
{
    /// <summary>
    /// Bound from the query string, so a visitor-supplied value only selects between fixed resource
    /// keys.
    /// </summary>
    [SupplyParameterFromQuery]
    public string? Reason { get; set; }

    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Resources.AuthResource> L { get; set; } = default!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;

    /// <summary>
    /// String patterns compare exactly and case-sensitively, so "Cancelled" or a null Reason gets
    /// the Unknown title.
    /// </summary>
    private string Title => Reason switch
    {
        "cancelled" => L["SignInFailed_Cancelled_Title"],
        "session_expired" => L["SignInFailed_SessionExpired_Title"],
        "account_blocked" => L["SignInFailed_AccountBlocked_Title"],
        "provider_error" => L["SignInFailed_ProviderError_Title"],
        _ => L["SignInFailed_Unknown_Title"],
    };

    private string Subtitle => Reason switch
    {
        "cancelled" => L["SignInFailed_Cancelled_Subtitle"],
        "session_expired" => L["SignInFailed_SessionExpired_Subtitle"],
        "account_blocked" => L["SignInFailed_AccountBlocked_Subtitle"],
        "provider_error" => L["SignInFailed_ProviderError_Subtitle"],
        _ => L["SignInFailed_Unknown_Subtitle"],
    };
}
