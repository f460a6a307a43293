/*
 * Holds one digest recipient's email, optional display name, an enabled flag, a locale defaulting
 * to "de" and the UTC time of the last send.
 */
using System;

namespace GarreLor.Domain.Entities;

public class AnalyticsDigestRecipient : BaseEntity
{
    public string Email { get; set; } = string.Empty;

    public string? DisplayName { get; set; }

    public bool IsEnabled { get; set; } = true;

    public string Locale { get; set; } = "de";

    public DateTime? LastSentAtUtc { get; set; }

    public string? UpdatedBy { get; set; }
}
