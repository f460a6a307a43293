// Part of the host's part (a stand-in for the MAUI platform): plain implementations of the MAUI Essentials that
// GarreLor.App uses, and a dispatcher. On plain net10.0, Essentials has no platform code: each API throws until a
// platform installs its implementation. Install puts these in through MAUI's own seams (Preferences.SetDefault,
// SecureStorage.SetDefault, FileSystem.SetCurrent, AppInfo.SetCurrent, DeviceInfo.SetCurrent,
// DeviceDisplay.SetCurrent, Connectivity.SetCurrent, Launcher.SetDefault, Browser.SetDefault,
// MainThread.SetCustomImplementation; internal on net10.0, so called by reflection) and
// DispatcherProvider.SetCurrent (public).
// - Preferences and SecureStorage: JSON files in the data folder (SecureStorage unencrypted: no key store here).
// - FileSystem: AppDataDirectory and CacheDirectory under the data folder; the app package is the runner's output
//   folder, which holds GarreLor.App's bundled files (appsettings.json, featureflags.json, wwwroot/...).
// - AppInfo: from GarreLor.App's assembly. DeviceInfo: the Windows head's platform (WinUI, desktop), since the app is
//   built as its Windows head, on this machine. DeviceDisplay: no screen (the browser's is unknown here).
// - Connectivity: internet access. MainThread and the dispatcher: run inline on the calling thread.
// - Launcher and Browser: no desktop to open anything on; they log the address, for the user to open.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace GarreLor.App.Runner;

public static class Essentials
{
    /// <summary>Installs the implementations: app data under <paramref name="dataFolder"/>, the app package in
    /// <paramref name="packageFolder"/>.</summary>
    public static void Install(string dataFolder, string packageFolder)
    {
        Directory.CreateDirectory(dataFolder);
        SetSeam(typeof(Preferences), "SetDefault", new FilePreferences(new JsonFileStore(Path.Combine(dataFolder, "preferences.json"))));
        SetSeam(typeof(SecureStorage), "SetDefault", new FileSecureStorage(new JsonFileStore(Path.Combine(dataFolder, "securestorage.json"))));
        SetSeam(typeof(FileSystem), "SetCurrent", new FolderFileSystem(dataFolder, packageFolder));
        SetSeam(typeof(AppInfo), "SetCurrent", new AssemblyAppInfo(typeof(GarreLor.App.App).Assembly));
        SetSeam(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
        SetSeam(typeof(DeviceDisplay), "SetCurrent", new NoScreenDisplay());
        SetSeam(typeof(Connectivity), "SetCurrent", new InternetConnectivity());
        var urls = new LoggedUrlOpener();
        SetSeam(typeof(Launcher), "SetDefault", urls);
        SetSeam(typeof(Browser), "SetDefault", urls);
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, [(Func<bool>)(() => true), (Action<Action>)(action => action())]);
        DispatcherProvider.SetCurrent(new InlineDispatcher());
    }

    private static void SetSeam(Type essential, string seam, object implementation) =>
        (essential.GetMethod(seam, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(essential.FullName, seam))
            .Invoke(null, [implementation]);
}

/// <summary>A JSON file of sections (a preferences shared name, or one for secure storage), each a key/value object.</summary>
internal sealed class JsonFileStore(string path)
{
    private readonly object _gate = new();
    private readonly JsonObject _sections = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path))!.AsObject() : [];

    public JsonNode? Get(string section, string key)
    {
        lock (_gate)
            return _sections[section]?[key]?.DeepClone();
    }

    public bool ContainsKey(string section, string key)
    {
        lock (_gate)
            return _sections[section] is JsonObject values && values.ContainsKey(key);
    }

    public void Set(string section, string key, JsonNode? value)
    {
        lock (_gate)
        {
            if (_sections[section] is not JsonObject values)
                _sections[section] = values = [];
            values[key] = value;
            Save();
        }
    }

    public bool Remove(string section, string key)
    {
        lock (_gate)
        {
            var removed = _sections[section] is JsonObject values && values.Remove(key);
            if (removed)
                Save();
            return removed;
        }
    }

    public void Clear(string section)
    {
        lock (_gate)
        {
            if (_sections.Remove(section))
                Save();
        }
    }

    private void Save()
    {
        var temporary = path + ".tmp";
        File.WriteAllText(temporary, _sections.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        File.Move(temporary, path, overwrite: true);
    }
}

internal sealed class FilePreferences(JsonFileStore store) : IPreferences
{
    public bool ContainsKey(string key, string? sharedName = null) => store.ContainsKey(sharedName ?? "", key);

    public void Remove(string key, string? sharedName = null) => store.Remove(sharedName ?? "", key);

    public void Clear(string? sharedName = null) => store.Clear(sharedName ?? "");

    // As on the platforms, setting null removes the key.
    public void Set<T>(string key, T value, string? sharedName = null)
    {
        if (value is null)
            store.Remove(sharedName ?? "", key);
        else
            store.Set(sharedName ?? "", key, JsonSerializer.SerializeToNode(value));
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        store.Get(sharedName ?? "", key) is { } value ? value.Deserialize<T>()! : defaultValue;
}

internal sealed class FileSecureStorage(JsonFileStore store) : ISecureStorage
{
    private const string Section = "secure";

    public Task<string?> GetAsync(string key) => Task.FromResult(store.Get(Section, key)?.GetValue<string>());

    public Task SetAsync(string key, string value)
    {
        store.Set(Section, key, value);
        return Task.CompletedTask;
    }

    public bool Remove(string key) => store.Remove(Section, key);

    public void RemoveAll() => store.Clear(Section);
}

internal sealed class FolderFileSystem(string dataFolder, string packageFolder) : IFileSystem
{
    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "cache")).FullName;

    public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "data")).FullName;

    // Throws FileNotFoundException for a missing file, as the platforms do.
    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(packageFolder, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(packageFolder, filename)));
}

internal sealed class AssemblyAppInfo(Assembly app) : IAppInfo
{
    public string PackageName => app.GetName().Name!;

    public string Name => app.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? PackageName;

    public Version Version => app.GetName().Version!;

    public string VersionString => Version.ToString();

    public string BuildString => Version.Build.ToString(CultureInfo.InvariantCulture);

    public AppTheme RequestedTheme => AppTheme.Light;

    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;

    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    public void ShowSettingsUI() => Console.WriteLine("[platform] The app asked for its system settings page; there is none here.");
}

internal sealed class HostDeviceInfo : IDeviceInfo
{
    public string Model => ReadDmi("product_name");

    public string Manufacturer => ReadDmi("sys_vendor");

    public string Name => Environment.MachineName;

    public string VersionString => Version.ToString();

    public Version Version => Environment.OSVersion.Version;

    public DevicePlatform Platform => DevicePlatform.WinUI;

    public DeviceIdiom Idiom => DeviceIdiom.Desktop;

    public DeviceType DeviceType => DeviceType.Physical;

    // The machine's vendor and product as Linux reports them; empty where it doesn't.
    private static string ReadDmi(string name)
    {
        var path = Path.Combine("/sys/class/dmi/id", name);
        try
        {
            return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
        }
        catch (IOException)
        {
            return "";
        }
        catch (UnauthorizedAccessException)
        {
            return "";
        }
    }
}

internal sealed class NoScreenDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }

    public DisplayInfo MainDisplayInfo => new(0, 0, 1, DisplayOrientation.Unknown, DisplayRotation.Unknown);

    // The (absent) display never changes.
    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
}

internal sealed class InternetConnectivity : IConnectivity
{
    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.Ethernet];

    public NetworkAccess NetworkAccess => NetworkAccess.Internet;

    // The access never changes here.
    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
}

internal sealed class LoggedUrlOpener : ILauncher, IBrowser
{
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri.IsAbsoluteUri);

    public Task<bool> OpenAsync(Uri uri) => Log(uri.ToString());

    public Task<bool> OpenAsync(OpenFileRequest request) => Log(request.File?.FullPath ?? "");

    public Task<bool> TryOpenAsync(Uri uri) => Log(uri.ToString());

    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Log(uri.ToString());

    private static Task<bool> Log(string target)
    {
        Console.WriteLine("[platform] The app opens " + target + " (no desktop here: open it yourself).");
        return Task.FromResult(true);
    }
}

/// <summary>The dispatcher of every thread: runs the work inline; timers and delays run on the thread pool.</summary>
internal sealed class InlineDispatcher : IDispatcher, IDispatcherProvider
{
    public bool IsDispatchRequired => false;

    public IDispatcher GetForCurrentThread() => this;

    public bool Dispatch(Action action)
    {
        action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => action(), TaskScheduler.Default);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new ThreadPoolTimer();

    private sealed class ThreadPoolTimer : IDispatcherTimer
    {
        private Timer? _timer;

        public TimeSpan Interval { get; set; }

        public bool IsRepeating { get; set; } = true;

        public bool IsRunning => _timer is not null;

        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new Timer(_ =>
            {
                if (!IsRepeating)
                    Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }, null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            Interlocked.Exchange(ref _timer, null)?.Dispose();
        }
    }
}
