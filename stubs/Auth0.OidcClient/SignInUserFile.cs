// Part of the Auth0.OidcClient stand-in: the settings file that describes the user to sign in as (see Auth0Client.cs).
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Auth0.OidcClient;

internal sealed class SignInUserFile(string? configuredPath)
{
    public const string EnvironmentVariable = "AUTH0_SIGNIN_USER_FILE";
    public const string DefaultFileName = "signin-user.json";
    private const string LifetimeProperty = "expires_in";
    private static readonly TimeSpan DefaultLifetime = TimeSpan.FromHours(1);

    public string Path =>
        !string.IsNullOrWhiteSpace(configuredPath) ? configuredPath
        : Environment.GetEnvironmentVariable(EnvironmentVariable) is { Length: > 0 } fromEnvironment ? fromEnvironment
        : System.IO.Path.Combine(AppContext.BaseDirectory, DefaultFileName);

    public bool Exists => File.Exists(Path);

    /// <summary>Reads the user's claims; the file must hold a JSON object with a string "sub".</summary>
    public JsonObject Read()
    {
        var node = JsonNode.Parse(File.ReadAllText(Path));
        if (node is not JsonObject user)
            throw new InvalidDataException($"The sign-in user file '{Path}' does not hold a JSON object.");
        if (user["sub"] is not JsonValue sub || sub.GetValueKind() != JsonValueKind.String || string.IsNullOrEmpty(sub.GetValue<string>()))
            throw new InvalidDataException($"The sign-in user file '{Path}' has no \"sub\".");
        return user;
    }

    public TimeSpan LifetimeOf(JsonObject user) =>
        user[LifetimeProperty] is JsonValue value && value.TryGetValue<double>(out var seconds) && seconds > 0
            ? TimeSpan.FromSeconds(seconds)
            : DefaultLifetime;

    public static bool IsClaim(string propertyName) => propertyName != LifetimeProperty;
}
