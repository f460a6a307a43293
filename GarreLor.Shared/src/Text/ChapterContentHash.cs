/*
 * Hashes text to a 64-character lowercase hex SHA-256 digest of its UTF-8 bytes.
 */
using System.Security.Cryptography;
using System.Text;

namespace GarreLor.Shared.Text;

public static class ChapterContentHash
{
    /// <summary>Hex-encoded SHA-256 of the UTF-8 bytes.</summary>
    public static string Of(string content)
    {
        // A null content hashes the same as an empty string.
        var bytes = Encoding.UTF8.GetBytes(content ?? string.Empty);
        return Convert.ToHexStringLower(SHA256.HashData(bytes));
    }
}
