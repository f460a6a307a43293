using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Centralises the member-facing label for each voice-offer state so every
/// surface that shows a voice-offer status speaks with the same words.
/// Labels are resolved through the <see cref="IStringLocalizer{T}"/> for
/// <see cref="SpeakersResource"/> using flat <c>Status_*</c> keys.
/// </summary>
public static class VoiceOfferStatusLabels
{
    /// <summary>
    /// Resolves a wire status name to the member-facing label, falling back to
    /// the name itself for anything unrecognised.
    /// </summary>
    public static string? Resolve(string? status, IStringLocalizer<SpeakersResource> l) =>
        status switch
        {
            "Requested" => l["Status_Requested"].Value,
            "Quoted" => l["Status_Quoted"].Value,
            "DeclinedBySpeaker" => l["Status_DeclinedBySpeaker"].Value,
            "WithdrawnByAuthor" => l["Status_WithdrawnByAuthor"].Value,
            "Accepted" => l["Status_Accepted"].Value,
            "QuoteRejected" => l["Status_QuoteRejected"].Value,
            "Expired" => l["Status_Expired"].Value,
            "PaidEscrowed" => l["Status_PaidEscrowed"].Value,
            "InProgress" => l["Status_InProgress"].Value,
            "Delivered" => l["Status_Delivered"].Value,
            "RevisionRequested" => l["Status_RevisionRequested"].Value,
            "Approved" => l["Status_Approved"].Value,
            "Completed" => l["Status_Completed"].Value,
            "Refunded" => l["Status_Refunded"].Value,
            _ => status
        };
}
