namespace GarreLor.Domain.Entities;

/// <summary>A cloned voice held by an author.</summary>
public class AuthorVoice : BaseEntity
{
}
