/*
 * Code-behind for a Blazor page that manages campaign leads. It covers a filterable list, an
 * add/edit form, a delete confirmation, a category panel and a two-step CSV import: upload for a
 * preview, then map columns and run the import. Each action that calls the server follows one
 * pattern. It reads AuthState.IsLoggedIn, sets a busy flag, re-renders and calls Api. On success
 * it reloads categories and/or leads, and on an exception it logs with the user's Sub and sets a
 * localized message. The finally block clears the busy flag and re-renders. Form and import state
 * live in fields that OpenAdd, OpenEdit and OpenImport reset.
 */
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs.Campaigns;

namespace GarreLor.App.Shared.Pages.Management.Campaigns.Leads;

public partial class Index
{
    /// <summary>
    /// Starts true so the page shows a loading state until OnAfterRenderAsync completes; it is
    /// cleared either in LoadAsync's finally or in the flag-off branch.
    /// </summary>
    private bool _loading = true;
    private bool _loadFailed;

    /// <summary>
    /// Empty arrays rather than null so the markup can enumerate before the first load; a failed
    /// load leaves the previous list in place because the catch does not reset it.
    /// </summary>
    private IReadOnlyList<LeadDto> _leads = Array.Empty<LeadDto>();
    private IReadOnlyList<LeadCategoryDto> _categories = Array.Empty<LeadCategoryDto>();
    /// <summary>
    /// Held as a string where "" means no filter; it is parsed only at request time, so any
    /// non-numeric value also sends no category.
    /// </summary>
    private string _filterCategoryId = "";
    private string _search = "";

    // Add/Edit form.
    private bool _formOpen;
    /// <summary>
    /// Null means the form is adding a lead, and an id means editing; SaveLeadAsync uses this to
    /// choose between CreateLeadAsync and UpdateLeadAsync.
    /// </summary>
    private int? _editingId;
    private string _fEmail = "";
    private string _fFirstName = "";
    private string _fLastName = "";
    private string _fCompany = "";
    private string _fLocale = "";
    private string _fCategoryId = "";
    private string _fSource = "";
    /// <summary>
    /// Defaults to "Unknown", the first entry of s_lawfulBases; OpenAdd resets it to the same
    /// value.
    /// </summary>
    private string _fLawfulBasis = "Unknown";
    private string _fConsentNote = "";
    private string _fNotes = "";
    private bool _saving;
    private string? _formMessage;
    private bool _formMessageOk;

    // Delete confirm.
    private LeadDto? _deleteTarget;
    /// <summary>
    /// Set when the API refuses or throws; _deleteTarget is left set on failure so the same lead
    /// can be retried.
    /// </summary>
    private bool _deleting;
    private bool _deleteFailed;

    // Categories management.
    private bool _categoriesOpen;
    private bool _catBusy;
    private string? _catMessage;
    private string _newCatName = "";
    /// <summary>
    /// Only one category can be in rename mode at a time because there is a single id; null means
    /// none.
    /// </summary>
    private int? _renameId;
    private string _renameName = "";

    // Lawful-basis dropdown order (matches LawfulBasis enum; label via resources).
    private static readonly string[] s_lawfulBases =
        ["Unknown", "DoubleOptIn", "ExistingCustomer", "B2BLegitimateInterest", "ManualConsent"];

    // ---- CSV import state ----
    private const long MaxImportBytes = 5 * 1024 * 1024;
    private bool _importOpen;
    private IBrowserFile? _importFile;
    private LeadImportPreviewDto? _preview;
    private LeadImportResultDto? _importResult;
    private bool _previewing;
    private bool _importing;
    private string? _importMessage;
    // Step 2 — column mapping (raw CSV header name, "" = not mapped).
    private string _mapEmail = "";
    private string _mapFirstName = "";
    private string _mapLastName = "";
    private string _mapCompany = "";
    private string _mapLocale = "";
    // Step 2 — column defaults.
    private string _importCategoryId = "";
    private string _importLawfulBasis = "Unknown";
    /// <summary>
    /// Default source for imported rows; if the user blanks it, Nz turns it into null before
    /// sending.
    /// </summary>
    private string _importSource = "csv-import";

    /// <summary>
    /// Ordinal comparison, so only the exact string "Unknown" counts; a value like "unknown" would
    /// not.
    /// </summary>
    private bool IsUnknownBasis =>
        string.Equals(_fLawfulBasis, "Unknown", StringComparison.Ordinal);

    private bool IsUnknownImportBasis =>
        string.Equals(_importLawfulBasis, "Unknown", StringComparison.Ordinal);

    /// <summary>
    /// Whitespace-only values count as no filter, matching LoadAsync, which sends a null search for
    /// whitespace.
    /// </summary>
    private bool HasActiveFilter =>
        !string.IsNullOrWhiteSpace(_filterCategoryId) || !string.IsNullOrWhiteSpace(_search);

    /// <summary>
    /// Loads run once, after the first render; later renders return immediately so data is not
    /// refetched. Categories load before leads so CategoryName can resolve names when the list
    /// appears.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        // Flag-dark: no fetch, no auth-wake — just render the disabled notice.
        if (!Flags.EmailCampaignsEnabled)
        {
            // With the flag off no API call is made, and StateHasChanged is called explicitly
            // because nothing else re-renders after OnAfterRenderAsync.
            _loading = false;
            StateHasChanged();
            return;
        }

        await LoadCategoriesAsync();
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Touch authority BEFORE the request.
        _ = AuthState.IsLoggedIn;
        _loading = true;
        _loadFailed = false;
        StateHasChanged();
        try
        {
            // For example "3" becomes 3, while "" becomes null and lists every category.
            var cat = int.TryParse(_filterCategoryId, out var c) ? c : (int?)null;
            // For example "  acme " is sent as "acme", and a blank box is sent as null.
            var search = string.IsNullOrWhiteSpace(_search) ? null : _search.Trim();
            _leads = await Api.ListLeadsAsync(cat, search);
        }
        catch (Exception ex)
        {
            _loadFailed = true;
            Logger.LogError(ex, "Leads list load failed sub={Sub}", AuthState.CurrentUser?.Sub);
        }
        finally
        {
            _loading = false;
            StateHasChanged();
        }
    }

    // Load the lead categories reference list.
    private async Task LoadCategoriesAsync()
    {
        _ = AuthState.IsLoggedIn;
        try
        {
            // On failure _categories keeps its previous value and no failure flag is set; the
            // error is only logged.
            _categories = await Api.ListLeadCategoriesAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Lead categories load failed sub={Sub}", AuthState.CurrentUser?.Sub);
        }
    }

    /// <summary>
    /// Clears both filters and reloads directly, so the reset does not depend on an input event.
    /// </summary>
    private async Task ClearFiltersAsync()
    {
        _filterCategoryId = "";
        _search = "";
        await LoadAsync();
    }

    /// <summary>
    /// Search reloads only on Enter, not on every keystroke.
    /// </summary>
    private async Task OnSearchKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await LoadAsync();
        }
    }

    // ---- Add / Edit form ----

    private void OpenAdd()
    {
        _editingId = null;
        // Every field is reset so values from a previous edit do not leak into a new lead.
        _fEmail = ""; _fFirstName = ""; _fLastName = ""; _fCompany = ""; _fLocale = "";
        _fCategoryId = ""; _fSource = ""; _fLawfulBasis = "Unknown";
        _fConsentNote = ""; _fNotes = "";
        _formMessage = null;
        _formOpen = true;
    }

    private void OpenEdit(LeadDto l)
    {
        _editingId = l.Id;
        _fEmail = l.Email;
        _fFirstName = l.FirstName ?? "";
        _fLastName = l.LastName ?? "";
        _fCompany = l.Company ?? "";
        _fLocale = l.Locale ?? "";
        // The id is turned into a string to match the dropdown binding; null becomes "", meaning
        // no category.
        _fCategoryId = l.LeadCategoryId?.ToString() ?? "";
        _fSource = l.Source ?? "";
        // A blank stored basis is shown as "Unknown" so the dropdown always has a valid selection.
        _fLawfulBasis = string.IsNullOrWhiteSpace(l.LawfulBasis) ? "Unknown" : l.LawfulBasis;
        _fConsentNote = l.ConsentNote ?? "";
        _fNotes = l.Notes ?? "";
        _formMessage = null;
        _formOpen = true;
    }

    private void CloseForm()
    {
        _formOpen = false;
        _formMessage = null;
    }

    private async Task SaveLeadAsync()
    {
        // A non-blank email is the only check made before sending; the form stays open with the
        // message.
        if (string.IsNullOrWhiteSpace(_fEmail))
        {
            _formMessage = L["Msg_EmailRequired"];
            _formMessageOk = false;
            return;
        }

        _ = AuthState.IsLoggedIn;
        _saving = true;
        _formMessage = null;
        StateHasChanged();
        try
        {
            // The email is trimmed, and optional fields go through Nz so blanks are sent as null;
            // the category "" becomes null, and the lawful basis is sent as selected.
            var request = new SaveLeadRequest(
                _fEmail.Trim(),
                Nz(_fFirstName), Nz(_fLastName), Nz(_fCompany), Nz(_fLocale),
                int.TryParse(_fCategoryId, out var cat) ? cat : (int?)null,
                Nz(_fSource),
                _fLawfulBasis,
                Nz(_fConsentNote),
                Nz(_fNotes));

            var result = _editingId is null
                ? await Api.CreateLeadAsync(request)
                : await Api.UpdateLeadAsync(_editingId.Value, request);

            if (result is null)
            {
                // Create returns null on a duplicate email; edit just failed.
                _formMessage = _editingId is null ? L["Msg_DuplicateEmail"] : L["Msg_SaveFailed"];
                _formMessageOk = false;
                return;
            }

            // The form closes only after a non-null result; on a null result or an exception it
            // stays open with its values intact.
            _formOpen = false;
            await LoadCategoriesAsync();
            await LoadAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Lead save failed id={Id} sub={Sub}", _editingId, AuthState.CurrentUser?.Sub);
            _formMessage = L["Msg_SaveFailed"];
            _formMessageOk = false;
        }
        finally
        {
            _saving = false;
            StateHasChanged();
        }
    }

    // ---- Delete ----

    private void AskDelete(LeadDto l)
    {
        _deleteTarget = l;
        _deleteFailed = false;
    }

    private async Task ConfirmDeleteAsync()
    {
        // Guards against a confirm with no lead chosen.
        if (_deleteTarget is null)
        {
            return;
        }

        _ = AuthState.IsLoggedIn;
        _deleting = true;
        _deleteFailed = false;
        StateHasChanged();
        try
        {
            // A refused delete (false) surfaces an error rather than a
            // misleading "deleted".
            if (!await Api.DeleteLeadAsync(_deleteTarget.Id))
            {
                // A false result keeps the dialog's target and marks the failure without
                // reloading.
                _deleteFailed = true;
                return;
            }

            // The target is cleared only after a successful delete, before the reloads.
            _deleteTarget = null;
            await LoadCategoriesAsync();
            await LoadAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Lead delete failed id={Id} sub={Sub}", _deleteTarget?.Id, AuthState.CurrentUser?.Sub);
            _deleteFailed = true;
        }
        finally
        {
            _deleting = false;
            StateHasChanged();
        }
    }

    // ---- Manage categories ----

    // flag-dark: opened only from the header button, which is hidden while
    // EmailCampaignsEnabled=false.
    private void OpenCategories()
    {
        _catMessage = null;
        _newCatName = "";
        _renameId = null;
        _categoriesOpen = true;
    }

    private void StartRename(LeadCategoryDto c)
    {
        // Copies the current name into the edit buffer; starting a rename on another category
        // replaces this one.
        _renameId = c.Id;
        _renameName = c.Name;
    }

    private async Task AddCategoryAsync()
    {
        if (string.IsNullOrWhiteSpace(_newCatName))
        {
            _catMessage = L["Cat_NameRequired"];
            return;
        }
        _ = AuthState.IsLoggedIn;
        _catBusy = true;
        _catMessage = null;
        StateHasChanged();
        try
        {
            // The new category is placed after the current highest order taken from the loaded
            // list. For example, orders 0, 2 and 5 give 6, and an empty list gives 0.
            var order = _categories.Count == 0 ? 0 : _categories.Max(c => c.DisplayOrder) + 1;
            var created = await Api.CreateLeadCategoryAsync(new SaveLeadCategoryRequest(_newCatName.Trim(), order));
            // A null result counts as a refusal; the typed name stays in the box for another try.
            if (created is null)
            {
                _catMessage = L["Cat_SaveFailed"];
                return;
            }
            _newCatName = "";
            await LoadCategoriesAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Lead category add failed sub={Sub}", AuthState.CurrentUser?.Sub);
            _catMessage = L["Cat_SaveFailed"];
        }
        finally
        {
            _catBusy = false;
            StateHasChanged();
        }
    }

    private async Task SaveRenameAsync(LeadCategoryDto c)
    {
        if (string.IsNullOrWhiteSpace(_renameName))
        {
            _catMessage = L["Cat_NameRequired"];
            return;
        }
        _ = AuthState.IsLoggedIn;
        _catBusy = true;
        _catMessage = null;
        StateHasChanged();
        try
        {
            // A rename sends the category's existing DisplayOrder, so its position is unchanged.
            var ok = await Api.UpdateLeadCategoryAsync(c.Id, new SaveLeadCategoryRequest(_renameName.Trim(), c.DisplayOrder));
            if (ok is null)
            {
                _catMessage = L["Cat_SaveFailed"];
                return;
            }
            _renameId = null;
            await LoadCategoriesAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Lead category rename failed id={Id} sub={Sub}", c.Id, AuthState.CurrentUser?.Sub);
            _catMessage = L["Cat_SaveFailed"];
        }
        finally
        {
            _catBusy = false;
            StateHasChanged();
        }
    }

    private async Task DeleteCategoryAsync(LeadCategoryDto c)
    {
        _ = AuthState.IsLoggedIn;
        _catBusy = true;
        _catMessage = null;
        StateHasChanged();
        try
        {
            var ok = await Api.DeleteLeadCategoryAsync(c.Id);
            // A refused delete shows Cat_DeleteFailed and skips both reloads.
            if (!ok)
            {
                _catMessage = L["Cat_DeleteFailed"];
                return;
            }
            // If the deleted category is the active filter, the filter is cleared so the reload
            // does not ask for a removed id. For example, filter "4" and deleted id 4 give "".
            if (int.TryParse(_filterCategoryId, out var f) && f == c.Id)
            {
                _filterCategoryId = "";
            }
            await LoadCategoriesAsync();
            await LoadAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Lead category delete failed id={Id} sub={Sub}", c.Id, AuthState.CurrentUser?.Sub);
            _catMessage = L["Cat_DeleteFailed"];
        }
        finally
        {
            _catBusy = false;
            StateHasChanged();
        }
    }

    // ---- CSV import (flag-dark; unreachable while EmailCampaignsEnabled=false) ----

    private void OpenImport()
    {
        // Resets the whole wizard, including column mappings and defaults, so a reopened import
        // starts clean.
        _importFile = null;
        _preview = null;
        _importResult = null;
        _importMessage = null;
        _previewing = false;
        _importing = false;
        _mapEmail = "";
        _mapFirstName = "";
        _mapLastName = "";
        _mapCompany = "";
        _mapLocale = "";
        _importCategoryId = "";
        _importLawfulBasis = "Unknown";
        _importSource = "csv-import";
        _importOpen = true;
    }

    private void CloseImport()
    {
        // Only hides the dialog; the state remains until the next OpenImport resets it.
        _importOpen = false;
    }

    // User picked a CSV file → upload it for a server-side preview (headers +
    // sample rows). Preassignment to a var drops nullability.
    private async Task HandleFileSelectedAsync(InputFileChangeEventArgs e)
    {
        var file = e.File;
        if (file is null)
        {
            return;
        }

        _importMessage = null;
        _preview = null;
        _importResult = null;

        // MaxImportBytes is 5 * 1024 * 1024 = 5,242,880 bytes, so a 6,000,000-byte file is
        // rejected before upload. _importFile is cleared so RunImportAsync will refuse to run.
        if (file.Size > MaxImportBytes)
        {
            _importFile = null;
            _importMessage = L["Import_FileTooLarge"];
            return;
        }

        _importFile = file;
        _previewing = true;
        StateHasChanged();
        try
        {
            _ = AuthState.IsLoggedIn;
            // The same limit is passed to OpenReadStream, so reading is capped at the size already
            // checked; the stream is disposed once the preview returns.
            await using var stream = file.OpenReadStream(MaxImportBytes);
            _preview = await Api.PreviewLeadImportAsync(stream, file.Name);
            if (_preview is null)
            {
                _importMessage = L["Import_PreviewFailed"];
                return;
            }

            // Auto-mapping runs only after a successful preview, using the headers the server
            // returned.
            AutoMapColumns(_preview.Headers);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Lead import preview failed sub={Sub}", AuthState.CurrentUser?.Sub);
            _importMessage = L["Import_PreviewFailed"];
        }
        finally
        {
            _previewing = false;
            StateHasChanged();
        }
    }

    // Best-effort auto-mapping by HEADER NAME (case- and punctuation-insensitive)
    // against common field names; anything unmatched stays "" (not mapped).
    // The user can always correct via the dropdowns.
    private void AutoMapColumns(IReadOnlyList<string> headers)
    {
        // The email column matches any header containing "email" or "e-mail"; the first such
        // header in CSV order wins, so "Work Email" would be picked.
        _mapEmail = FindHeader(headers, h => h.Contains("email", StringComparison.OrdinalIgnoreCase)
                                              || h.Contains("e-mail", StringComparison.OrdinalIgnoreCase));
        // Each field takes the first header, in CSV order, for which any of its needles matches.
        // For example "First-Name" normalizes to "FirstName" and matches "firstname" ignoring
        // case.
        _mapFirstName = FindHeader(headers, h => MatchesAny(h, "firstname", "first_name", "first name", "first", "vorname", "given"));
        _mapLastName = FindHeader(headers, h => MatchesAny(h, "lastname", "last_name", "last name", "last", "surname", "nachname", "family"));
        _mapCompany = FindHeader(headers, h => MatchesAny(h, "company", "organisation", "organization", "firma", "org"));
        _mapLocale = FindHeader(headers, h => MatchesAny(h, "locale", "language", "lang", "sprache"));
    }

    /// <summary>
    /// Returns the header text unchanged, since it is sent as the mapping key; blank headers are
    /// skipped, and "" means no match.
    /// </summary>
    private static string FindHeader(IReadOnlyList<string> headers, Func<string, bool> predicate)
    {
        foreach (var h in headers)
        {
            if (!string.IsNullOrWhiteSpace(h) && predicate(h))
            {
                return h;
            }
        }

        return "";
    }

    private static bool MatchesAny(string header, params string[] needles)
    {
        // Underscores, spaces and hyphens are stripped from both the header and each needle, so
        // "first_name", "first name" and "first-name" all reduce to "firstname".
        var norm = header.Replace("_", "").Replace(" ", "").Replace("-", "");
        foreach (var needle in needles)
        {
            var n = needle.Replace("_", "").Replace(" ", "").Replace("-", "");
            if (string.Equals(norm, n, StringComparison.OrdinalIgnoreCase)
                || norm.Contains(n, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private async Task RunImportAsync()
    {
        // An import needs both a retained file and a mapped email column; either missing shows the
        // same message.
        if (_importFile is null || string.IsNullOrEmpty(_mapEmail))
        {
            _importMessage = L["Import_Map_EmailRequired"];
            return;
        }

        _ = AuthState.IsLoggedIn;
        _importing = true;
        _importMessage = null;
        StateHasChanged();
        try
        {
            var options = new LeadImportOptions(
                _mapEmail,
                _importLawfulBasis,
                Nz(_mapFirstName),
                Nz(_mapLastName),
                Nz(_mapCompany),
                Nz(_mapLocale),
                int.TryParse(_importCategoryId, out var cat) ? cat : (int?)null,
                Nz(_importSource));

            // The chosen file is read again for the import upload, under the same size cap as the
            // preview.
            await using var stream = _importFile.OpenReadStream(MaxImportBytes);
            _importResult = await Api.ImportLeadsAsync(stream, _importFile.Name, options);
            // A null result shows Import_Failed and skips the reloads; a non-null result stays in
            // _importResult for display.
            if (_importResult is null)
            {
                _importMessage = L["Import_Failed"];
                return;
            }

            // Leads were added server-side — refresh the list and the category
            // reference data.
            await LoadCategoriesAsync();
            await LoadAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Lead CSV import failed sub={Sub}", AuthState.CurrentUser?.Sub);
            _importMessage = L["Import_Failed"];
        }
        finally
        {
            _importing = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// For example "  x " becomes "x", while "   " and null both become null.
    /// </summary>
    private static string? Nz(string? s) => string.IsNullOrWhiteSpace(s) ? null : s!.Trim();

    // ---- Derived display values ----

    private string FullName(LeadDto l)
    {
        // Joins only the non-blank parts with a space. For example ("Ana", null) gives "Ana", and
        // two blanks give L["None"].
        var name = string.Join(" ", new[] { l.FirstName, l.LastName }
            .Where(s => !string.IsNullOrWhiteSpace(s)))!;
        return string.IsNullOrWhiteSpace(name) ? L["None"] : name;
    }

    private string CategoryName(int? id)
    {
        if (id is null)
        {
            return L["Filter_NoCategory"];
        }

        // An id missing from the loaded list, such as a category deleted elsewhere, falls back to
        // the no-category label.
        return _categories.FirstOrDefault(c => c.Id == id.Value)?.Name ?? L["Filter_NoCategory"];
    }

    /// <summary>
    /// A basis outside the five known values is shown as its raw string.
    /// </summary>
    private string LawfulLabel(string basis) => basis switch
    {
        "Unknown" => L["Lawful_Unknown"],
        "DoubleOptIn" => L["Lawful_DoubleOptIn"],
        "ExistingCustomer" => L["Lawful_ExistingCustomer"],
        "B2BLegitimateInterest" => L["Lawful_B2BLegitimateInterest"],
        "ManualConsent" => L["Lawful_ManualConsent"],
        _ => basis
    };
}
