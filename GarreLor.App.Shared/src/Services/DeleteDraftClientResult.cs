/*
 * Models draft deletion results as a closed set of four nested record cases.
 */
namespace GarreLor.App.Shared.Services;

public abstract record DeleteDraftClientResult
{
    /// <summary>
    /// With a private constructor only the nested records can derive, so a switch over these four
    /// cases covers every result.
    /// </summary>
    private DeleteDraftClientResult()
    {
    }

    public sealed record Deleted : DeleteDraftClientResult;

    public sealed record NotFound : DeleteDraftClientResult;

    /// <summary>
    /// Blocked adds a Reason alongside the Message that Failed also carries.
    /// </summary>
    public sealed record Blocked(string Reason, string Message) : DeleteDraftClientResult;

    public sealed record Failed(string Message) : DeleteDraftClientResult;
}
