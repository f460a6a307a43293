/*
 * Carries one partner inquiry's company, contact name, email, phone and message as an immutable
 * positional record.
 */
namespace GarreLor.Shared.DTOs;

public record PartnerInquiryRequest(
    string Company,
    string FirstName,
    string LastName,
    string Email,
    string Phone,
    string Message);
