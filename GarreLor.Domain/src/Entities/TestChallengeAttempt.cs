/*
 * One user's attempt at a test challenge. It records the app version and platforms as required
 * strings, defaulting to empty, and optional feedback, contact details and client environment
 * details. Extra data is kept as JSON text.
 */
namespace GarreLor.Domain.Entities;

public class TestChallengeAttempt : BaseEntity
{
    public string UserId { get; set; } = string.Empty;
    public int ChallengeId { get; set; }
    public TestChallenge Challenge { get; set; }
    public string AppVersion { get; set; } = string.Empty;
    public string Platforms { get; set; } = string.Empty;
    /// <summary>
    /// Every field from here down has no default, so each one stays null unless the submitter or
    /// the request supplies a value.
    /// </summary>
    public string FeedbackText { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public string SourcePlatform { get; set; }
    public string UserAgent { get; set; }
    public string OperatingSystem { get; set; }
    public string AppVersionDetail { get; set; }
    public string RuntimeVersion { get; set; }
    public string Ip { get; set; }
    public string ExtraJson { get; set; }
}
