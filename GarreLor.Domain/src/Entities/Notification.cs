namespace GarreLor.Domain.Entities;

/// <summary>A notification sent to one or more recipients.</summary>
public class Notification : BaseEntity
{
}
