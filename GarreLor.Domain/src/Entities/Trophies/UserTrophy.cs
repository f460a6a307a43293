/*
 * Records that a user earned a trophy: when it was earned, the credits awarded and a nullable time
 * of notification.
 */
using System;

namespace GarreLor.Domain.Entities.Trophies;

public class UserTrophy : BaseEntity
{
    public string UserId { get; set; } = string.Empty;
    public int TrophyId { get; set; }
    public Trophy Trophy { get; set; }
    public DateTime EarnedAt { get; set; }
    public int CreditsAwarded { get; set; }
    public DateTime? NotifiedAt { get; set; }
}
