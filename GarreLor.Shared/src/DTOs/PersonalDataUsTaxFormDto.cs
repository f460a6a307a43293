using System;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Personal-data-access payload projection for a US tax form record the platform retained on the author's behalf.
/// Only narrow fields cross the boundary; the PDF itself is not embedded, only its storage name.
/// </summary>
/// <param name="Id">Correlation key of the retained form row.</param>
/// <param name="Year">Calendar year the form covers.</param>
/// <param name="FormType">Short form code as stored on the row.</param>
/// <param name="StripeFormId">Stripe-issued form identifier, carried verbatim.</param>
/// <param name="StripeAccountId">Owning Stripe Connect account id (not the platform user id).</param>
/// <param name="GrossAmountCents">Gross amount in cents, or <c>null</c> when the value is unknown.</param>
/// <param name="WithholdingAmountCents">Withholding amount in cents, or <c>null</c> when the value is unknown.</param>
/// <param name="BlobName">Storage name of the retained PDF; consumers treat an empty string as "no blob stored".</param>
/// <param name="RetrievedAtUtc">UTC timestamp at which the form was retrieved.</param>
/// <param name="UpdatedAtUtc">UTC timestamp of the last update of the row.</param>
public sealed record PersonalDataUsTaxFormDto(
    Guid Id,
    int Year,
    string FormType,
    string StripeFormId,
    string StripeAccountId,
    long? GrossAmountCents,
    long? WithholdingAmountCents,
    string BlobName,
    DateTime RetrievedAtUtc,
    DateTime UpdatedAtUtc);
