namespace GarreLor.Domain.Entities;

/// <summary>Kind of search-index maintenance run.</summary>
public enum SearchIndexOperationKind
{
}
