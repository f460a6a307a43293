namespace GarreLor.Shared.Moderation;

/// <summary>
/// A contact-detail kind that <see cref="ContactDetailDetector"/> can flag: an external contact
/// lane or a concealment attempt. A case is a field of this Flags enum, and the set is the
/// extension point: a new detector is one entry here and one pattern in
/// <see cref="ContactDetailDetector"/>, nothing else.
/// </summary>
[Flags]
public enum ContactDetailKinds
{
    /// <summary>
    /// Zero is the empty result, so a set tests clean by equality with None; every other case takes
    /// its own bit, so several kinds combine in one value.
    /// </summary>
    None = 0,
    Email = 1 << 0,
    Url = 1 << 1,
    Domain = 1 << 2,
    SocialHandle = 1 << 3,
    PhoneNumber = 1 << 4,

    /// <summary>
    /// Content that <i>tries</i> to conceal contact detail from this scanner — an invisible
    /// character or a long unspaced token — where no pattern alone is decisive, so this is the
    /// whole signal.
    /// </summary>
    Unscannable = 1 << 5,
}
