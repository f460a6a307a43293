/*
 * Speaker profile record that links to a user by UserId and holds English and German headline and
 * bio text, invite timing and token fields, a rate with its model, a status, and a collection of
 * samples. The text fields default to empty strings. UserId, InviteToken and PhotoUrl have no
 * default, so they start null.
 */
using System;
using System.Collections.Generic;

namespace GarreLor.Domain.Entities;

public class Speaker : BaseEntity
{
    public string UserId { get; set; }

    public string Slug { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string HeadlineEn { get; set; } = "";
    public string HeadlineDe { get; set; } = "";
    public string BioEn { get; set; } = "";
    public string BioDe { get; set; } = "";
    public string Languages { get; set; } = "";
    public string Specialties { get; set; } = "";

    /// <summary>
    /// Unlike the DateTime fields on the other entities, these timestamps are nullable
    /// DateTimeOffset values that keep their offset, and each stays null until it is set.
    /// </summary>
    public DateTimeOffset? InvitedAtUtc { get; set; }
    public DateTimeOffset? AcceptedAtUtc { get; set; }
    public string InviteToken { get; set; }
    public DateTimeOffset? InviteTokenUsedAtUtc { get; set; }
    public DateTimeOffset? InviteTokenExpiresUtc { get; set; }

    public string PhotoUrl { get; set; }

    /// <summary>
    /// A whole number named in cents, paired with RateModel, so no fractional amount can be stored.
    /// </summary>
    public long IndicativeRateCents { get; set; }
    public SpeakerRateModel RateModel { get; set; }
    public SpeakerStatus Status { get; set; }

    public bool IsSeeded { get; set; }
    public bool IsE2eTest { get; set; }

    public ICollection<SpeakerSample> Samples { get; set; } = new List<SpeakerSample>();
}
