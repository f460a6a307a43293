/*
 * Immutable record holding a guardian consent request's email, status, method, request time and
 * optional verification time.
 */
using System;
using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataParentalConsentDto(string GuardianEmail, string Status, string Method, DateTime RequestedAt, DateTime? VerifiedAt);
