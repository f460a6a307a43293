/*
 * Holds the signed-in user in memory only. LoginAsync and LoginWithConnectionAsync store a fixed
 * profile whose role list includes Premium Member, and LogoutAsync drops it; each then raises
 * OnAuthChanged so subscribers re-read IsLoggedIn and CurrentUser. InitializeAsync restores
 * nothing, so every process starts signed out.
 */
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Development authentication state: <see cref="LoginAsync"/> signs in a fixed mock profile,
/// <see cref="LogoutAsync"/> clears it; every change raises <see cref="IAuthState.OnAuthChanged"/>.
/// </summary>
public class AuthStateService : IAuthState
{
    /// <summary>
    /// Null means signed out; IsLoggedIn and CurrentUser both read this one field, so they cannot
    /// disagree.
    /// </summary>
    private UserProfileDto? _currentUser;

    /// <inheritdoc/>
    public event Action? OnAuthChanged;

    /// <inheritdoc/>
    public bool IsLoggedIn => _currentUser is not null;

    /// <inheritdoc/>
    public UserProfileDto? CurrentUser => _currentUser;

    /// <inheritdoc/>
    public Task LoginAsync(string? screenHint = null)
    {
        // Dev-Mock — always signed in with a static profile.
        _currentUser = new UserProfileDto(
            "auth0|000000000000000000000000",
            "Jordan Sample",
            "jordan.sample@mail.example",
            "+00 000 0000000",
            string.Empty,
            "Musterstraße 1",
            "Hamburg",
            true,
            new DateTime(2027, 01, 01),
            null,
            ["Developer", "Admin", "Moderator", "Member", "Premium Member"],
            null,
            null);
        // Raised after the field is set, so handlers already see the new user.
        NotifyAuthChanged();
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task LoginWithConnectionAsync(string connection, string? screenHint = null) =>
        LoginAsync(screenHint);

    /// <inheritdoc/>
    public Task LogoutAsync()
    {
        _currentUser = null;
        NotifyAuthChanged();
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task InitializeAsync() => Task.CompletedTask;

    private void NotifyAuthChanged() => OnAuthChanged?.Invoke();

    /// <summary>
    /// Initials from the first and last word: "alpha beta gamma" gives "ag", a single word gives
    /// its first one or two characters ("x" gives "x"), and null or blank gives "?".
    /// </summary>
    private static string GetInitials(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return "?";
        // Splitting on spaces with RemoveEmptyEntries collapses runs of spaces; since the name is
        // not blank, parts has at least one entry.
        var parts = name.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length >= 2
            ? $"{parts[0][0]}{parts[^1][0]}"
            : parts[0][..Math.Min(2, parts[0].Length)];
    }
}
