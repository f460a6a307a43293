namespace GarreLor.Domain.Entities;

/// <summary>A tester challenge that attempts are recorded against.</summary>
public class TestChallenge : BaseEntity
{
}
