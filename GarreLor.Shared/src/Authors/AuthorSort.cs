namespace GarreLor.Shared.Authors;

/// <summary>Order of the paged author browse: by display name, or by last name.</summary>
public enum AuthorSort
{
    ByName,
    ByLastName,
}
