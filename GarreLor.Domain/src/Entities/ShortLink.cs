using System;

namespace GarreLor.Domain.Entities;

/// <summary>A short link; a null ExpiresAt never expires.</summary>
public class ShortLink : BaseEntity
{
    public DateTime? ExpiresAt { get; set; }
}
