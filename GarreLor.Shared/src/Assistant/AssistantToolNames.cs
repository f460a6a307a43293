namespace GarreLor.Shared.Assistant;

/// <summary>
/// Names of the client tools the assistant may call. The widget hands <see cref="All"/> to the
/// assistant script at init; each tool is answered by whichever provider registered it.
/// </summary>
public static class AssistantToolNames
{
    public const string Navigate = "navigate";
    public const string GetMyData = "get_my_data";
    public const string UpdateProfileField = "update_profile_field";
    public const string EditDisplayName = "edit_display_name";
    public const string PrefillSupportRequest = "prefill_support_request";
    public const string PrefillRefundRequest = "prefill_refund_request";
    public const string OpenAdminTool = "open_admin_tool";

    public static readonly IReadOnlyList<string> All =
    [
        Navigate,
        GetMyData,
        UpdateProfileField,
        EditDisplayName,
        PrefillSupportRequest,
        PrefillRefundRequest,
        OpenAdminTool,
    ];
}
