using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

/// <summary>
/// <see cref="IResumeStateStorage"/> over <see cref="Preferences.Default"/>, stored under the single
/// <see cref="Key"/>. Reads/writes are non-throwing so a storage failure skips persisting instead of
/// failing the app.
/// </summary>
public sealed class PreferencesResumeStateStorage : IResumeStateStorage
{
    public const string Key = "os.audio.resume";

    /// <inheritdoc />
    public string? Read()
    {
        try
        {
            // A missing key and a read failure both return null, so callers see "no saved state"
            // either way.
            return Preferences.Default.Get<string?>(Key, null);
        }
        catch
        {
            return null;
        }
    }

    /// <inheritdoc />
    public void Write(string json)
    {
        try
        {
            // The JSON is stored as given; nothing here checks it.
            Preferences.Default.Set(Key, json);
        }
        catch
        {
            // Never fatal.
        }
    }

    /// <inheritdoc />
    public void Delete()
    {
        try
        {
            Preferences.Default.Remove(Key);
        }
        catch
        {
            // Never fatal (mirrors Write).
        }
    }
}
