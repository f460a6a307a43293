using System;

namespace GarreLor.Domain.Entities;

/// <summary>
/// Base of the persisted entities: the integer key and the audit stamps.
/// </summary>
public abstract class BaseEntity
{
    public int Id { get; set; }
    public DateTime DateCreated { get; set; }
    public DateTime DateUpdated { get; set; }
}
