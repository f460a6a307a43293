namespace GarreLor.Shared.Authors;

/// <summary>How the author browse orders and shows names: first name first, or last name first.</summary>
public enum AuthorNameOrder
{
    First,
    Last,
}
