/*
 * Code-behind for a management page that lists promo campaigns and lets staff create and edit them
 * in two dialogs. The list loads after the first render through the API client. Each dialog keeps
 * a wanted-open flag and a shown flag, and after every render JS interop brings the real dialog in
 * line with the wanted flag. Submits check the form strings, read dates as UTC, call the API, and
 * on success close the dialog and reload the list. Server error codes become localized messages,
 * and one shared _saving flag blocks overlapping submits.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.DTOs;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.Management;

public partial class PromoCodes
{
    /// <summary>
    /// Fills the date fields and is also the first format TryParseUtc accepts. It has no offset, so
    /// the DateTime kind is set when the text is parsed.
    /// </summary>
    private const string DateFormat = "yyyy-MM-ddTHH:mm:ss";

    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IStringLocalizer<PromoCodesResource> L { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private ILogger<PromoCodes> Logger { get; set; } = default!;

    private bool _loading = true;
    private bool _saving;
    /// <summary>
    /// Starts empty, and a failed reload leaves the last loaded list in place.
    /// </summary>
    private IReadOnlyList<PromoCampaignDto> _campaigns = [];

    private ElementReference _createDialogRef;
    /// <summary>
    /// _createOpen is the state the handlers want and _createShown is the state last applied
    /// through JS. ReconcileDialogsAsync acts only when the two differ.
    /// </summary>
    private bool _createOpen, _createShown;
    private string _cCode = string.Empty;
    private string _cPlatform = "Stripe";
    private string _cPercent = string.Empty;
    private string _cDuration = string.Empty;
    private string _cStart = string.Empty, _cEnd = string.Empty;
    private bool _cShowInfo;
    private string _cTitleEn = string.Empty, _cTitleDe = string.Empty;
    private string _cBodyEn = string.Empty, _cBodyDe = string.Empty;
    private string? _createError;

    private ElementReference _editDialogRef;
    private bool _editOpen, _editShown;
    private int _eId;
    private string _eCode = string.Empty;
    private bool _eEnabled;
    private string _eStart = string.Empty, _eEnd = string.Empty;
    private bool _eShowInfo;
    private string _eTitleEn = string.Empty, _eTitleDe = string.Empty;
    private string _eBodyEn = string.Empty, _eBodyDe = string.Empty;
    private string? _editError;

    /// <summary>
    /// Every render ends with a dialog reconcile, so a flag changed by a handler reaches the
    /// browser dialog on the next render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await ReloadAsync();
        }

        await ReconcileDialogsAsync();
    }

    private async Task ReloadAsync()
    {
        _ = AuthState.IsLoggedIn;
        _loading = true;
        StateHasChanged();
        try
        {
            // If this throws, the catch keeps the old _campaigns, and finally still clears the
            // loading flag.
            _campaigns = await Api.GetPromoCampaignsAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Loading promo campaigns failed; keeping the previous list.");
        }
        finally
        {
            _loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The checks run in order and the first match wins. A disabled campaign that has also expired
    /// shows as Disabled, and an AppStore or GooglePlay campaign never shows as Synced. A Stripe
    /// campaign with no promotion code id shows as PendingSync.
    /// </summary>
    private string StateKey(PromoCampaignDto c) =>
        !c.Enabled ? "Disabled"
        : c.EndUtc < DateTime.UtcNow ? "Expired"
        : (c.Platform is "AppStore" or "GooglePlay") ? "Manual"
        : !string.IsNullOrEmpty(c.StripePromotionCodeId) ? "Synced"
        : "PendingSync";

    /// <summary>
    /// Builds the resource key from the state, for example "PromoCodes_State_Expired".
    /// </summary>
    private string StateLabel(PromoCampaignDto c) => L["PromoCodes_State_" + StateKey(c)];

    /// <summary>
    /// Gives a CSS class name such as "pendingsync".
    /// </summary>
    private string StateClass(PromoCampaignDto c) => StateKey(c).ToLowerInvariant();

    /// <summary>
    /// A platform not listed here is shown as its raw string.
    /// </summary>
    private string PlatformLabel(string platform) => platform switch
    {
        "Stripe" => L["PromoCodes_Platform_Stripe"],
        "AppStore" => L["PromoCodes_Platform_AppStore"],
        "GooglePlay" => L["PromoCodes_Platform_GooglePlay"],
        _ => platform,
    };

    /// <summary>
    /// Any code not matched here, including one the server adds later, falls back to the generic
    /// message.
    /// </summary>
    private string ErrorMessageFor(string code) => code switch
    {
        "missing_code" => L["PromoCodes_Error_MissingCode"],
        "invalid_platform" => L["PromoCodes_Error_InvalidPlatform"],
        "invalid_percent" => L["PromoCodes_Error_InvalidPercent"],
        "invalid_duration" => L["PromoCodes_Error_InvalidDuration"],
        "invalid_window" => L["PromoCodes_Error_InvalidWindow"],
        "duplicate_code" => L["PromoCodes_Error_DuplicateCode"],
        "not_found" => L["PromoCodes_Error_NotFound"],
        _ => L["PromoCodes_Error_Generic"],
    };

    private async Task ReconcileDialogsAsync()
    {
        try
        {
            if (_createOpen != _createShown)
            {
                // If this call throws, _createShown stays as it was, so the next render tries
                // again. The edit dialog is then skipped for this pass.
                await Js.InvokeVoidAsync(
                    _createOpen ? "garrelorDialog.show" : "garrelorDialog.close", _createDialogRef);
                _createShown = _createOpen;
            }

            if (_editOpen != _editShown)
            {
                await Js.InvokeVoidAsync(
                    _editOpen ? "garrelorDialog.show" : "garrelorDialog.close", _editDialogRef);
                _editShown = _editOpen;
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Promo-codes dialog interop failed; falling back to inline markup.");
        }
    }

    // ---------------------------------------------------------------- create

    private void OpenCreateDialog()
    {
        _createError = null;
        _cCode = string.Empty;
        _cPlatform = "Stripe";
        _cPercent = string.Empty;
        _cDuration = string.Empty;
        // The start defaults to the current UTC time. The end is left blank, so the user must fill
        // it in before TryParseUtc will pass.
        _cStart = DateTime.UtcNow.ToString(DateFormat, CultureInfo.InvariantCulture);
        _cEnd = string.Empty;
        _cShowInfo = false;
        _cTitleEn = _cTitleDe = _cBodyEn = _cBodyDe = string.Empty;
        _createOpen = true;
    }

    private void CloseCreateDialog()
    {
        _createOpen = false;
        StateHasChanged();
    }

    // ------------------------------------------------------------------ edit

    private void OpenEditDialog(PromoCampaignDto c)
    {
        _editError = null;
        _eId = c.Id;
        _eCode = c.Code;
        _eEnabled = c.Enabled;
        // Formatting keeps whole seconds only, so any fractional seconds are dropped if the
        // campaign is saved again.
        _eStart = c.StartUtc.ToString(DateFormat, CultureInfo.InvariantCulture);
        _eEnd = c.EndUtc.ToString(DateFormat, CultureInfo.InvariantCulture);
        _eShowInfo = c.ShowInfoBox;
        // Null texts become empty strings for the inputs, and NullIfBlank turns them back into
        // null on submit.
        _eTitleEn = c.InfoTitleEn ?? string.Empty;
        _eTitleDe = c.InfoTitleDe ?? string.Empty;
        _eBodyEn = c.InfoBodyEn ?? string.Empty;
        _eBodyDe = c.InfoBodyDe ?? string.Empty;
        _editOpen = true;
    }

    private void CloseEditDialog()
    {
        _editOpen = false;
        StateHasChanged();
    }

    // ---------------------------------------------------------------- submit

    private async Task SubmitCreateAsync()
    {
        // Stops a second create or edit while any save is still in progress.
        if (_saving)
        {
            return;
        }

        // Only the first failed check is reported. These checks test format only, and range rules
        // come back as server error codes.
        if (string.IsNullOrWhiteSpace(_cCode))
        {
            _createError = ErrorMessageFor("missing_code");
            return;
        }

        // NumberStyles.Integer accepts surrounding spaces and a sign, so " -5 " passes here, while
        // "15%" fails with invalid_percent.
        if (!int.TryParse(_cPercent, NumberStyles.Integer, CultureInfo.InvariantCulture, out var percent))
        {
            _createError = ErrorMessageFor("invalid_percent");
            return;
        }

        if (!int.TryParse(_cDuration, NumberStyles.Integer, CultureInfo.InvariantCulture, out var duration))
        {
            _createError = ErrorMessageFor("invalid_duration");
            return;
        }

        // The check short-circuits, so a bad start means the end is never parsed. Both cases show
        // the same message.
        if (!TryParseUtc(_cStart, out var start) || !TryParseUtc(_cEnd, out var end))
        {
            _createError = L["PromoCodes_Error_InvalidDate"];
            return;
        }

        _ = AuthState.IsLoggedIn;
        _saving = true;
        _createError = null;
        StateHasChanged();
        try
        {
            // The code is sent trimmed, and the platform is sent exactly as selected.
            var result = await Api.CreatePromoCampaignAsync(new CreatePromoCampaignDto(
                _cCode.Trim(),
                _cPlatform,
                percent,
                duration,
                start,
                end,
                _cShowInfo,
                NullIfBlank(_cTitleEn),
                NullIfBlank(_cTitleDe),
                NullIfBlank(_cBodyEn),
                NullIfBlank(_cBodyDe)));

            if (result.Success)
            {
                // The dialog closes on a later render through the reconcile step. The reload runs
                // while _saving is still true.
                _createOpen = false;
                await ReloadAsync();
            }
            else
            {
                // The dialog stays open and shows the server's error.
                _createError = ErrorMessageFor(result.ErrorCode);
            }
        }
        finally
        {
            // This runs even when the API call throws. The exception is not caught here and goes
            // on to the caller.
            _saving = false;
            StateHasChanged();
        }
    }

    private async Task SubmitEditAsync()
    {
        if (_saving)
        {
            return;
        }

        // Only the dates are checked, because the update DTO carries no code, platform, percent or
        // duration.
        if (!TryParseUtc(_eStart, out var start) || !TryParseUtc(_eEnd, out var end))
        {
            _editError = L["PromoCodes_Error_InvalidDate"];
            return;
        }

        _ = AuthState.IsLoggedIn;
        _saving = true;
        _editError = null;
        StateHasChanged();
        try
        {
            // _eId was set when the dialog was opened, so the update goes to the campaign picked
            // then.
            var result = await Api.UpdatePromoCampaignAsync(_eId, new UpdatePromoCampaignDto(
                _eEnabled,
                start,
                end,
                _eShowInfo,
                NullIfBlank(_eTitleEn),
                NullIfBlank(_eTitleDe),
                NullIfBlank(_eBodyEn),
                NullIfBlank(_eBodyDe)));

            if (result.Success)
            {
                _editOpen = false;
                await ReloadAsync();
            }
            else
            {
                _editError = ErrorMessageFor(result.ErrorCode);
            }
        }
        finally
        {
            _saving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Text that is only whitespace becomes null, and other text is trimmed, so " Hi " becomes
    /// "Hi".
    /// </summary>
    private static string? NullIfBlank(string value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private static bool TryParseUtc(string value, out DateTime utc)
    {
        // Three formats are tried, so input that has a date but no time becomes midnight. A null
        // value is turned into an empty string, which fails to parse.
        var ok = DateTime.TryParseExact(
            value?.Trim() ?? string.Empty,
            [DateFormat, "yyyy-MM-ddTHH:mm", "yyyy-MM-dd"],
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out var parsed);
        // SpecifyKind only marks the value as UTC and does not convert it, so the typed time is
        // read as UTC wall-clock time. When parsing fails, utc is set to default.
        utc = ok ? DateTime.SpecifyKind(parsed, DateTimeKind.Utc) : default;
        return ok;
    }
}
