namespace GarreLor.Shared.DTOs.Admin;

/// <summary>
/// One curated collection as the admin collections screen lists and edits it, with its stories
/// in position order.
/// </summary>
public class AdminCollectionDto
{
    public int Id { get; set; }
    public string Slug { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string? TitleDe { get; set; }
    public string? Intro { get; set; }
    public string? IntroDe { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsPublished { get; set; }
    public string? CoverImageUrl { get; set; }
    /// <summary>The cover as the browser can show it (the stored URL resolved by the server).</summary>
    public string? CoverImageDisplayUrl { get; set; }
    public int StoryCount { get; set; }
    public List<AdminCollectionStoryDto> Stories { get; set; } = new();
}

/// <summary>One story in a collection, at its position.</summary>
public class AdminCollectionStoryDto
{
    public int StoryId { get; set; }
    public int Position { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? AuthorDisplayName { get; set; }
}

/// <summary>Create/update payload for a curated collection.</summary>
public class UpsertAdminCollectionRequest
{
    public string Slug { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string? TitleDe { get; set; }
    public string? Intro { get; set; }
    public string? IntroDe { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsPublished { get; set; }
    public string? CoverImageUrl { get; set; }
}
