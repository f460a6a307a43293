/*
 * Names the three accepted IP retention mode strings and checks a value against them by exact,
 * case-sensitive match.
 */
using System;

namespace GarreLor.Domain.Entities;

public static class AnalyticsIpRetentionModes
{
    public const string Hashed = "hashed";
    public const string FirstOctet = "first-octet";
    public const string Full = "full";

    public static readonly string[] All = { Hashed, FirstOctet, Full };

    public static bool IsValid(string mode) => Array.IndexOf(All, mode) >= 0;
}
