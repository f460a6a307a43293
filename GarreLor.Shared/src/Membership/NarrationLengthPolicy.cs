namespace GarreLor.Shared.Membership;

/// <summary>
/// The cap the narration surface enforces. Free and premium differ in the cap
/// itself, never in whether the surface is reachable.
/// </summary>
public readonly record struct NarrationCap(int MaxChars, bool IsPremium)
{
    /// <summary>
    /// True when a combined chapter body of <paramref name="totalChars"/> would
    /// push the book past this cap. The bound is inclusive: exactly at the cap
    /// still fits.
    /// </summary>
    /// <param name="totalChars">Combined character count of every chapter in the book's narration scope.</param>
    public bool Exceeds(int totalChars) => totalChars > MaxChars;
}

/// <summary>
/// Resolves the narration cap from the free/premium knob pair and the
/// current membership signal. The premium cap is defined in the same currency
/// as the free cap — characters of chapter text — so a subscriber gets
/// materially more of the same metered resource.
/// </summary>
public static class NarrationLengthPolicy
{
    /// <summary>
    /// Selects the free or premium cap. A negative free cap is treated as
    /// zero, and the premium cap never falls below the free cap.
    /// </summary>
    public static NarrationCap Resolve(int freeMaxChars, int premiumMaxChars, bool isPremium)
    {
        // A negative free knob becomes zero, so the cap is never negative and every positive total
        // exceeds a zero cap.
        var freeCap = Math.Max(0, freeMaxChars);
        // Clamping to the free cap keeps a misconfigured premium knob from leaving subscribers
        // worse off, e.g. free 5000 and premium 3000 gives a premium cap of 5000.
        var premiumCap = Math.Max(freeCap, premiumMaxChars);
        // Only the selected cap is kept; IsPremium records which tier produced it.
        return new NarrationCap(isPremium ? premiumCap : freeCap, isPremium);
    }
}
