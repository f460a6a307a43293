namespace GarreLor.Domain.Entities;

/// <summary>A pen name an author publishes under.</summary>
public class Pseudonym : BaseEntity
{
}
