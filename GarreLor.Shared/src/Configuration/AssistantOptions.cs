/*
 * Holds assistant settings with defaults: five anonymous conversations a day, a 24-hour sync
 * interval, a model name, and sync switched on.
 */
namespace GarreLor.Shared.Configuration;

public sealed class AssistantOptions
{
    public const string SectionName = "Assistant";

    public int AnonymousDailyConversationLimit { get; set; } = 5;
    public int SyncIntervalHours { get; set; } = 24;
    public string LlmModel { get; set; } = "claude-sonnet-4-6";
    public bool SyncEnabled { get; set; } = true;
}
