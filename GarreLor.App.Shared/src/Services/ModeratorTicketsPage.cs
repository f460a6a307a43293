/*
 * Immutable page of support tickets: the items alongside Total, Skip and Take integers.
 */
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Services;

public sealed record ModeratorTicketsPage(IReadOnlyList<SupportTicketDto> Items, int Total, int Skip, int Take);
