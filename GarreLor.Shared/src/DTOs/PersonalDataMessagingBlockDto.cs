/*
 * Bundles messaging-related personal data into five read-only lists; record equality compares the
 * list references, not their contents.
 */
namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataMessagingBlockDto(
    IReadOnlyList<PersonalDataNotificationDto> Notifications,
    IReadOnlyList<PersonalDataNotificationPreferenceDto> NotificationPreferences,
    IReadOnlyList<PersonalDataNewsletterSubscriptionDto> NewsletterSubscriptions,
    IReadOnlyList<PersonalDataSupportTicketDto> SupportTickets,
    IReadOnlyList<PersonalDataTestChallengeAttemptDto> TestChallengeAttempts);
