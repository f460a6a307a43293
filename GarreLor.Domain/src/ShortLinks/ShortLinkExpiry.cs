/*
 * A link counts as expired once utcNow reaches or passes its expiry time; a null expiry never
 * expires.
 */
using GarreLor.Domain.Entities;

namespace GarreLor.Domain.ShortLinks;

public static class ShortLinkExpiry
{
    public static bool IsExpired(ShortLink link, DateTime utcNow) =>
        IsExpired(link.ExpiresAt, utcNow);

    public static bool IsExpired(DateTime? expiresAt, DateTime utcNow) =>
        expiresAt is not null && expiresAt.Value <= utcNow;
}
