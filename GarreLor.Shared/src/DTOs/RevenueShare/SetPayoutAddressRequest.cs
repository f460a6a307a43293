/*
 * Carries the five address fields sent to set a payout address.
 */
namespace GarreLor.Shared.DTOs.RevenueShare;
public sealed record SetPayoutAddressRequest(string AddressLine1,string AddressLine2,string PostalCode,string City,string AddressCountry);
