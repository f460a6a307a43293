/*
 * Defines the fixed set of profile field keys, with All listing each key once.
 * ProfileVisibilityMap builds its known-key set from All and compares keys ordinally, so these
 * camelCase spellings must match stored keys exactly.
 */
namespace GarreLor.Shared.Profile;

public static class ProfileFieldKeys
{
    public const string Headline = "headline";
    public const string Pronouns = "pronouns";
    public const string AboutMe = "aboutMe";
    public const string Website = "website";
    public const string SocialLinks = "socialLinks";
    public const string SpokenLanguages = "spokenLanguages";
    public const string Location = "location";
    public const string Birthday = "birthday";
    public const string Gender = "gender";
    public const string Relationship = "relationship";
    public const string Interests = "interests";
    public const string Highlights = "highlights";

    public static readonly IReadOnlyList<string> All = new[]
    {
        Headline,
        Pronouns,
        AboutMe,
        Website,
        SocialLinks,
        SpokenLanguages,
        Location,
        Birthday,
        Gender,
        Relationship,
        Interests,
        Highlights,
    };
}
