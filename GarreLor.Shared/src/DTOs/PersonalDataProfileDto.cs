/*
 * Bundles a required author with optional parental consent, interest profile and deletion notice,
 * each defaulting to null.
 */
namespace GarreLor.Shared.DTOs
{
    public sealed record PersonalDataProfileDto(
        PersonalDataAuthorDto Author,
        PersonalDataParentalConsentDto ParentalConsent = null,
        PersonalDataInterestProfileDto InterestProfile = null,
        string AccountDeletionNotice = null);
}
