namespace GarreLor.Shared.DTOs;

/// <summary>
/// Transport shape for <c>AppUser.ReaderSettings</c>. The contract of record is
/// <i>this file plus <see cref="Default"/> / <see cref="Coerce"/></i>.
/// </summary>
/// <param name="FontFamily">Reader font: <c>serif</c> | <c>sans</c> | <c>dyslexic</c>.</param>
/// <param name="FontSize">Reader font size in px, <c>14</c>..<c>22</c>.</param>
/// <param name="LineHeight">Line-height preset: <c>compact</c> | <c>normal</c> | <c>relaxed</c>.</param>
public record ReaderSettingsDto(
    string FontFamily,
    int FontSize,
    string LineHeight)
{
    /// <summary>The client defaults — shared so server and client can never drift.</summary>
    public static ReaderSettingsDto Default => new("serif", 16, "normal");

    /// <summary>True when every property is one of the values the client thinks exist.</summary>
    public static bool IsValid(ReaderSettingsDto? dto) => dto is not null
        && dto.FontFamily is "serif" or "sans" or "dyslexic"
        && dto.FontSize is >= 14 and <= 22
        && dto.LineHeight is "compact" or "normal" or "relaxed";

    /// <summary>
    /// Returns <paramref name="dto"/> unchanged when valid, <see cref="Default"/> when
    /// not — so the client is never handed a value it does not know.
    /// </summary>
    public static ReaderSettingsDto Coerce(ReaderSettingsDto? dto)
        => IsValid(dto) ? dto! : Default;
}
