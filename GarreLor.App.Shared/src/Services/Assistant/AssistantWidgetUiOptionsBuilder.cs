/*
 * Builds the assistant widget's UI options from localized strings and the UI culture. Each widget
 * text key is paired with a resource key in a fixed table, and each resource key is looked up
 * through the localizer. The language is reduced to one of two codes.
 */
using System.Globalization;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Services.Assistant;

public static class AssistantWidgetUiOptionsBuilder
{
    /// <summary>
    /// Left side is the widget's text key and right side is the AssistantResource entry. Adding a
    /// widget label needs a row here and a matching resource entry.
    /// </summary>
    private static readonly (string Key, string ResKey)[] s_textContentMap =
    [
        ("main_label",              "WidgetMainLabel"),
        ("start_call",              "WidgetStartCall"),
        ("start_chat",              "WidgetStartChat"),
        ("send_message",            "WidgetSendMessage"),
        ("new_call",                "WidgetNewCall"),
        ("end_call",                "WidgetEndCall"),
        ("mute_microphone",         "WidgetMuteMicrophone"),
        ("text_mode",               "WidgetTextMode"),
        ("voice_mode",              "WidgetVoiceMode"),
        ("switched_to_text_mode",   "WidgetSwitchedToTextMode"),
        ("switched_to_voice_mode",  "WidgetSwitchedToVoiceMode"),
        ("change_language",         "WidgetChangeLanguage"),
        ("collapse",                "WidgetCollapse"),
        ("expand",                  "WidgetExpand"),
        ("copied",                  "WidgetCopied"),
        ("accept_terms",            "WidgetAcceptTerms"),
        ("dismiss_terms",           "WidgetDismissTerms"),
        ("listening_status",        "WidgetListeningStatus"),
        ("speaking_status",         "WidgetSpeakingStatus"),
        ("connecting_status",       "WidgetConnectingStatus"),
        ("chatting_status",         "WidgetChattingStatus"),
        ("input_label",             "WidgetInputLabel"),
        ("input_placeholder",       "WidgetInputPlaceholder"),
        ("input_placeholder_text_only", "WidgetInputPlaceholderTextOnly"),
        ("input_placeholder_new_conversation", "WidgetInputPlaceholderNewConversation"),
        ("user_ended_conversation",  "WidgetUserEndedConversation"),
        ("agent_ended_conversation", "WidgetAgentEndedConversation"),
        ("conversation_id",         "WidgetConversationId"),
        ("error_occurred",          "WidgetErrorOccurred"),
        ("copy_id",                 "WidgetCopyId"),
        ("submit",                  "WidgetSubmit"),
        ("go_back",                 "WidgetGoBack"),
        ("copy",                    "WidgetCopy"),
        ("typing_indicator",        "WidgetTypingIndicator"),
    ];

    public static AssistantWidgetUiOptions Build(IStringLocalizer<AssistantResource> localizer, CultureInfo uiCulture)
    {
        // The capacity is the table length, with one entry per row. If two rows shared a widget
        // key, the later row would overwrite the earlier one.
        var textContents = new Dictionary<string, string>(s_textContentMap.Length);
        foreach ((string key, string resKey) in s_textContentMap)
            textContents[key] = localizer[resKey];

        // Only German cultures give "de", and every other language falls back to "en". For
        // example, "de-AT" gives "de" and "fr-FR" gives "en".
        string lang = string.Equals(uiCulture.TwoLetterISOLanguageName, "de", StringComparison.OrdinalIgnoreCase)
            ? "de"
            : "en";

        return new AssistantWidgetUiOptions { Language = lang, TextContents = textContents };
    }
}
