using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Google.Web;
using GarreLor.Shared.DTOs;

using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Pages.StoriesPages;

public partial class Write : ComponentBase, IAsyncDisposable
{
    private enum SaveState { Idle, Saving, Saved, Error }
    private enum SerialConfirmKind { None, Release, TurnOff }

    /// <summary>
    /// Pick the default category for a brand-new draft. Selection order:
    ///   1. The first of the author's top categories from the personalised
    ///      home feed that is a top-level category.
    ///   2. The top-level category with slug "short-story".
    ///   3. Last resort: 0.
    /// A failure while reading the personalised home is logged and falls
    /// through to the "short-story" default.
    /// </summary>
    private async Task<int> ResolveNewDraftCategoryIdAsync()
    {
        try
        {
            _ = AuthState.IsLoggedIn;
            var home = await ApiClient.GetPersonalizedHomeAsync(null, null, null);
            // Only a top-level category counts; a favourite id that names a subcategory or is
            // absent from _categories is skipped, and a null feed or list yields 0.
            var favouriteId = home?.TopCategoryIds?.FirstOrDefault(id =>
                _categories.Any(c => c.Id == id && !c.ParentCategoryId.HasValue)) ?? 0;
            if (favouriteId > 0)
                return favouriteId;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Write: could not resolve favourite category for a new draft; falling back to short-story.");
        }

        // Reached on no usable favourite or any exception; 0 is returned when no top-level
        // "short-story" category is loaded.
        return _categories.FirstOrDefault(c => c.Slug == "short-story" && !c.ParentCategoryId.HasValue)?.Id ?? 0;
    }
}
