/*
 * Hashes the UTF-8 bytes of a body with SHA-256 and returns the digest as 64 uppercase hex
 * characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace GarreLor.Domain.BabyLoveGrowth;

public static class BlgContentHash
{
    public static string Compute(string contentHtml)
    {
        var bytes = Encoding.UTF8.GetBytes(contentHtml);
        var hash = SHA256.HashData(bytes);
        return Convert.ToHexString(hash);
    }
}
