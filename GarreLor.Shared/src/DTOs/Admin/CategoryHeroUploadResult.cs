namespace GarreLor.Shared.DTOs.Admin;

/// <summary>
/// Returned to the client after a category hero-image upload. The UpsertAdminCategoryRequest
/// DTO itself must NEVER grow a HeroImageUrl field — hero images have
/// exactly one channel (this endpoint, for new and existing categories
/// alike), so a second, request-body-settable source would be dead weight
/// and an argument against the security model the rest of this feature
/// relies on. BlobName here is returned purely so a not-yet-created
/// category can be saved with its hero image afterwards via the normal
/// create call.
/// </summary>
/// <param name="BlobName">Safe blob identity (just the filename). Store THIS, not DisplayUrl.</param>
/// <param name="DisplayUrl">Ready to render immediately — relative "/uploads/category/..." in staging, absolute Blob URL in production.</param>
public sealed record CategoryHeroUploadResult(string BlobName, string DisplayUrl);
