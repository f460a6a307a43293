namespace GarreLor.Domain.Entities;

/// <summary>State of a search-index maintenance run; new rows start as Running.</summary>
public enum SearchIndexOperationState
{
    Running,
}
