using System;

namespace GarreLor.Shared.DTOs;

/// <summary>String constants for the target-kind taxonomy a report can name. Mirrors CategoryCodes used elsewhere so the server can validate without re-hardcoding the strings in controllers.</summary>
public static class ReportTargetKindCodes
{
    public const string Author = "author";
    public const string Story = "story";
    public const string Cover = "cover";
    public const string Chapter = "chapter";
    public const string Comment = "comment";
    public const string WritingPrompt = "writingprompt";

    /// <summary>
    /// Membership list for IsValid; a constant added above must also be added here or it will be
    /// rejected.
    /// </summary>
    public static readonly string[] All =
    [
        Author, Story, Cover, Chapter, Comment, WritingPrompt
    ];

    /// <summary>True when <paramref name="kind"/> is one of the canonical lowercase tokens.</summary>
    public static bool IsValid(string? kind) =>
        kind is not null && Array.IndexOf(All, kind) >= 0;
}

/// <summary>Canonical reason codes the submitter picks from a fixed list — fixed vocabulary keeps triage filtering cheap and avoids abusive free-text reasons.</summary>
public static class ReportReasonCodes
{
    public const string Spam = "spam";
    public const string Harassment = "harassment";
    /// <summary>
    /// Reason tokens are hyphenated, unlike the unhyphenated "writingprompt" target kind; values
    /// must match exactly.
    /// </summary>
    public const string HateSpeech = "hate-speech";
    public const string SexualContent = "sexual-content";
    public const string Violence = "violence";
    public const string SelfHarm = "self-harm";
    public const string Misinformation = "misinformation";
    public const string Copyright = "copyright";
    public const string PersonalInfo = "personal-info";
    public const string Other = "other";

    /// <summary>
    /// Order here is only the listing order; validity depends on membership alone.
    /// </summary>
    public static readonly string[] All =
    [
        Spam, Harassment, HateSpeech, SexualContent, Violence, SelfHarm,
        Misinformation, Copyright, PersonalInfo, Other
    ];

    /// <summary>
    /// Ordinal, case-sensitive match against All; null returns false rather than throwing.
    /// </summary>
    public static bool IsValid(string? reason) =>
        reason is not null && Array.IndexOf(All, reason) >= 0;
}

/// <summary>String constants for the admin-moderated report status lifecycle. <see cref="AutoDisabled"/> is set by the counter once the three-distinct-reporters threshold is crossed; an admin can later re-enable the target (resetting the row to <see cref="Pending"/>) or action it.</summary>
public static class ReportStatusCodes
{
    public const string Pending = "pending";
    public const string Actioned = "actioned";
    public const string Dismissed = "dismissed";
    /// <summary>
    /// Hyphenated token, so a caller comparing against "autodisabled" will not match.
    /// </summary>
    public const string AutoDisabled = "auto-disabled";

    public static readonly string[] All =
    [
        Pending, Actioned, Dismissed, AutoDisabled
    ];

    /// <summary>
    /// Same exact-match rule as the other lists; any status stored under another spelling fails
    /// this check.
    /// </summary>
    public static bool IsValid(string? status) =>
        status is not null && Array.IndexOf(All, status) >= 0;
}

/// <summary>String constants for the actions an admin can take on a pending report.</summary>
public static class ReportDecisionActions
{
    public const string Disable = "disable";
    public const string Warn = "warn";
    public const string Dismiss = "dismiss";
    /// <summary>
    /// Written as one word, while the status tokens use hyphens; the two lists are checked
    /// separately.
    /// </summary>
    public const string Reenable = "reenable";

    public static readonly string[] All =
    [
        Disable, Warn, Dismiss, Reenable
    ];

    /// <summary>
    /// Checks vocabulary only; whether an action fits the report's current status is not decided
    /// here.
    /// </summary>
    public static bool IsValid(string? action) =>
        action is not null && Array.IndexOf(All, action) >= 0;
}

/// <summary>Submitter-supplied report payload. Anonymous endpoint — <see cref="ReporterFirstName"/>, <see cref="ReporterLastName"/>, <see cref="ReporterEmail"/> are mandatory for the triager.</summary>
/// <param name="TargetKind">One of <see cref="ReportTargetKindCodes"/>.</param>
/// <param name="TargetId">Native id of the entity being reported (author id / story id / chapter version id / comment id / writing-prompt id / cover = story id). For <c>"chapter"</c>, pass the <see cref="ChapterVersion.Id"/> and set <paramref name="RootStoryId"/>.</param>
/// <param name="TargetVersionId">Required only for <c>"chapter"</c>; ignored otherwise.</param>
/// <param name="RootStoryId">Optional — pass when <see cref="TargetKind"/> is <c>"chapter"</c> so the triager sees which story; otherwise server-resolved from the version row.</param>
/// <param name="Reason">One of <see cref="ReportReasonCodes"/>.</param>
/// <param name="Comment">Optional free-text elaboration; persisted but never published.</param>
public record SubmitReportDto(
    string TargetKind,
    int TargetId,
    int? TargetVersionId,
    int? RootStoryId,
    string Reason,
    string? Comment,
    string ReporterFirstName,
    string ReporterLastName,
    string ReporterEmail);
