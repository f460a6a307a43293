/*
 * Declares support-ticket vocabulary: a required-audience enum, the fixed status strings, and a
 * combinable set of channel groups to hide.
 */
using System;
using GarreLor.Domain.Entities.Legal;

namespace GarreLor.Domain.Entities.Support;

public enum RequiredAudience
{
    Public = 0,
    Management = 1,
    Moderation = 2,
    Developer = 3,
}

/// <summary>
/// Statuses are string constants, not an enum, so nothing in the type system rejects a stored value
/// outside these four.
/// </summary>
public static class TicketStatus
{
    public const string AwaitingStaff = "awaiting-staff";
    public const string AwaitingUser = "awaiting-user";
    public const string Resolved = "resolved";
    public const string Closed = "closed";
}

/// <summary>
/// Each member has its own bit and they combine with OR; for example, Web | GooglePlay is 1 + 16 =
/// 17. The names match LegalContentPolicyGroup, but the numbers differ (GooglePlay is 4 there), so
/// do not cast between the two.
/// </summary>
[Flags]
public enum HiddenChannelGroups
{
    None = 0,
    Web = 1 << 0,
    /// <summary>
    /// Retired — split into GooglePlay/AppleIos/AppleMac. Bit 1
    /// (value 2) retained so a stale persisted value still round-trips.
    /// </summary>
    [Obsolete(
        "Retired 2026-08-09 — split into GooglePlay/AppleIos/AppleMac. " +
        "Bit 1 (value 2) reserved so a stale persisted value still round-trips; " +
        "no repository's channel switch produces this anymore.")]
    StoreBilling = 1 << 1,
    NoPurchase = 1 << 2,
    OpenAndroid = 1 << 3,
    GooglePlay = 1 << 4,
    AppleIos = 1 << 5,
    AppleMac = 1 << 6,
    Windows = 1 << 7,
    AmazonIap = 1 << 8,
    SamsungIap = 1 << 9,
}
