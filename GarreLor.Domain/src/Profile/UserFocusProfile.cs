namespace GarreLor.Domain.Profile;

/// <summary>Gender selection. Stored as the enumerated int (0..3).</summary>
public enum Gender
{
    /// <summary>
    /// Stored values run 0..3; anything outside that range is not a defined choice.
    /// </summary>
    Female = 0,
    Male = 1,
    NonBinary = 2,
    PreferNotToSay = 3,
}

/// <summary>Marital status. Stored as the enumerated int (0..9).</summary>
public enum MaritalStatus
{
    /// <summary>
    /// Stored values run 0..9; new options must be appended after PreferNotToSay.
    /// </summary>
    Single = 0,
    InARelationship = 1,
    Engaged = 2,
    Married = 3,
    InACivilPartnership = 4,
    Separated = 5,
    Divorced = 6,
    Widowed = 7,
    ItsComplicated = 8,
    PreferNotToSay = 9,
}
