namespace GarreLor.Domain.Entities;

/// <summary>
/// Row in the unified <c>Reports</c> queue. Source of truth
/// until the ReportSanitizer / ReviewKillSwitch ref updates land.
///
/// <c>TargetKind</c> discriminates what's being reported: "author" | "story" |
/// "cover" | "chapter" | "comment" | "writingprompt". <c>TargetId</c> is the
/// row id of the reported thing (the live publication; the version id is in
/// <see cref="TargetVersionId"/>).
///
/// <c>RootStoryId</c> is denormalised with ON DELETE SET NULL so the admin queue
/// can answer "every report on story 42 this week" without a per-row stored-proc
/// expansion. Null-safe: untyped burst /unified-report submissions (no targetKind)
/// after a story delete leave stale story-kind rows with RootStoryId orphaned but
/// TargetId pointing at a (different) existing entity id, and the resolve endpoint
/// 404s on the expansion failure.
///
/// <c>Status</c> ∈ {"pending", "actioned", "dismissed", "auto-disabled"}. New rows
/// always start as "pending".
/// </summary>
public class Report : BaseEntity
{
    /// <summary>
    /// One of ReportTargetKinds.All; chooses what table TargetId refers to.
    /// </summary>
    public string TargetKind { get; set; } = string.Empty;
    /// <summary>
    /// Row id of the reported item, read in the meaning TargetKind gives it.
    /// </summary>
    public int TargetId { get; set; }
    /// <summary>
    /// Specific version of the target, when one is recorded.
    /// </summary>
    public int? TargetVersionId { get; set; }
    /// <summary>
    /// Denormalised story for per-story queries; becomes null if the story is deleted.
    /// </summary>
    public int? RootStoryId { get; set; }

    /// <summary>
    /// One of ReportReasons.All.
    /// </summary>
    public string Reason { get; set; } = string.Empty;
    /// <summary>
    /// Optional free text from the reporter.
    /// </summary>
    public string? Comment { get; set; }

    /// <summary>Auth0 user id of the (optionally logged-in) reporter; null for anonymous.</summary>
    public string? ReporterUserId { get; set; }

    /// <summary>
    /// Reporter's first name. For anonymous (burst/unified) reports the reporter types it
    /// into the report form; for logged-in reporters the form auto-populates it with the
    /// account's PenName, which the reporter can then edit before submitting.
    /// </summary>
    public string? ReporterFirstName { get; set; }

    /// <summary>
    /// Reporter's last name. Burst/unified flows always leave this null; the dedicated
    /// <c>POST /reviews/submit</c> path populates it from the report form and persists
    /// it on the row.
    /// </summary>
    public string? ReporterLastName { get; set; }

    /// <summary>
    /// Reporter contact address; required, so empty string rather than null when unset.
    /// </summary>
    public string ReporterEmail { get; set; } = string.Empty;

    /// <summary>Reporter's request IP, for repeated-abuse tracking.</summary>
    public string ReporterIp { get; set; } = string.Empty;

    /// <summary>
    /// One of ReportStatuses.All; new rows always start pending.
    /// </summary>
    public string Status { get; set; } = "pending";
    /// <summary>
    /// Defaults to the UTC time the object is constructed, not when the row is saved.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Set with ResolvedByUserId when the report leaves pending.
    /// </summary>
    public DateTime? ResolvedAt { get; set; }
    /// <summary>
    /// Admin who resolved it; null while pending.
    /// </summary>
    public string? ResolvedByUserId { get; set; }
    /// <summary>
    /// Optional admin notes on the resolution.
    /// </summary>
    public string? ResolutionNotes { get; set; }

    /// <summary>
    /// Test/e2e-seeded row. Excluded from the review dashboard by default;
    /// shown only when the admin sets the IncludeE2e-TestReports flag.
    /// </summary>
    public bool IsE2eTest { get; set; }
}

/// <summary>
/// The set of valid <see cref="Report.TargetKind"/> values.
/// </summary>
public static class ReportTargetKinds
{
    /// <summary>
    /// These values are persisted in Report.TargetKind, so renaming one orphans existing rows.
    /// </summary>
    public const string Author = "author";
    public const string Story = "story";
    public const string Cover = "cover";
    public const string Chapter = "chapter";
    public const string Comment = "comment";

    /// <summary>
    /// A solution to a "First Sentence" writing prompt, reported
    /// through the unified report surface like the other discoverable targets.
    /// </summary>
    public const string WritingPrompt = "writingprompt";

    /// <summary>
    /// Every valid kind; a new constant must be added here too or IsValid rejects it.
    /// </summary>
    public static readonly string[] All = [Author, Story, Cover, Chapter, Comment, WritingPrompt];

    /// <summary>
    /// Exact, case-sensitive match; "Story" does not validate.
    /// </summary>
    public static bool IsValid(string kind) => Array.IndexOf(All, kind) >= 0;
}

/// <summary>
/// The set of valid <see cref="Report.Status"/> values. <c>AutoDisabled</c>
/// is distinguishable from manually-dismissed and conclusively-actioned in
/// future analytics — anonymous double-report path takes it when
/// <c>IncludeReasonInAdminReviewPage=false</c>.
/// </summary>
public static class ReportStatuses
{
    /// <summary>
    /// Persisted in Report.Status; the only status a new row starts in.
    /// </summary>
    public const string Pending = "pending";
    public const string Actioned = "actioned";
    public const string Dismissed = "dismissed";
    /// <summary>
    /// Distinct from Dismissed so automatic disables can be told apart from manual ones.
    /// </summary>
    public const string AutoDisabled = "auto-disabled";

    /// <summary>
    /// Every valid status; keep in step with the constants above.
    /// </summary>
    public static readonly string[] All = [Pending, Actioned, Dismissed, AutoDisabled];

    /// <summary>
    /// Exact, case-sensitive match against All.
    /// </summary>
    public static bool IsValid(string status) => Array.IndexOf(All, status) >= 0;
}

/// <summary>
/// The closed set of report reasons. Mirrored in
/// <c>GarreLor.Server/wwwroot/shared/contentials.js</c> REPORT_REASONS so the page
/// can populate the reason list from a single source; keep both lists in sync.
/// </summary>
public static class ReportReasons
{
    /// <summary>
    /// Persisted reason values; they must match the client list exactly, so changing a string needs
    /// both sides updated.
    /// </summary>
    public const string Spam = "spam";
    public const string Harassment = "harassment";
    public const string HateSpeech = "hate-speech";
    public const string SexualContent = "sexual-content";
    public const string Violence = "violence";
    public const string SelfHarm = "self-harm";
    public const string Misinformation = "misinformation";
    public const string Copyright = "copyright";
    public const string PersonalInfo = "personal-info";
    public const string Other = "other";

    /// <summary>
    /// Order here is the order the closed list is kept in; entries must stay unique.
    /// </summary>
    public static readonly string[] All =
    [
        Spam, Harassment, HateSpeech, SexualContent, Violence,
        SelfHarm, Misinformation, Copyright, PersonalInfo, Other
    ];

    /// <summary>
    /// Exact, case-sensitive match against All.
    /// </summary>
    public static bool IsValid(string reason) => Array.IndexOf(All, reason) >= 0;
}
