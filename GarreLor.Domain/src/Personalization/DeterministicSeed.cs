/*
 * Builds seed strings per day and per ISO week from a stable id. It ranks ids by the first four
 * bytes of a SHA-256 hash of the seed and id, so an ordering stays fixed within one day or week.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace GarreLor.Domain.Personalization;

public static class DeterministicSeed
{
    public static string DayKey(string stableId, DateTime utcNow)
        => $"{stableId}|{utcNow:yyyy-MM-dd}";

    public static string WeekKey(string stableId, DateTime utcNow)
        => $"{stableId}|{ISOWeek.GetYear(utcNow)}-W{ISOWeek.GetWeekOfYear(utcNow):D2}";

    public static uint Rank(string seed, int id)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes($"{seed}:{id}"));
        return BitConverter.ToUInt32(hash, 0);
    }
}
