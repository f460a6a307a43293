using System;
using GarreLor.Domain.Entities.Support;

namespace GarreLor.Domain.Entities.Legal;

/// <summary>Published legal-surface group.</summary>
public enum LegalContentPolicyGroup
{
    /// <summary>
    /// Values are persisted by number, so new groups take the next unused slot and existing numbers
    /// never change.
    /// </summary>
    Web = 0,
    /// <summary>
    /// Retired — split into GooglePlay/AppleIos/AppleMac.
    /// Numeric slot 1 retained so previously persisted values still
    /// deserialise cleanly.
    /// </summary>
    [Obsolete(
        "Retired 2026-08-09 — split into GooglePlay/AppleIos/AppleMac. " +
        "Numeric slot 1 reserved so a stale persisted value still round-trips; " +
        "LegalContentPolicyGroupMapper never produces this from a fresh value anymore.")]
    StoreBilling = 1,
    /// <summary>
    /// Slot 1 is skipped here because the retired member above still holds it.
    /// </summary>
    NoPurchase = 2,
    OpenAndroid = 3,
    GooglePlay = 4,
    AppleIos = 5,
    AppleMac = 6,
    Windows = 7,
    AmazonIap = 8,
    SamsungIap = 9,
}
