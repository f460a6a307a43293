using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Pages;
using GarreLor.App.Shared.Services;
using System.Reflection;

namespace GarreLor.App.Shared;

public partial class Routes : IDisposable
{
    /// <summary>
    /// State-persistence key for the gate-mode snapshot. Captured during
    /// prerendering and restored on the next render so the gate dispatch
    /// uses the same mode on both sides.
    /// </summary>
    private const string GateModePersistKey = "os:gateMode";

    /// <summary>
    /// Name under which the current gate mode is cascaded to descendants.
    /// </summary>
    public const string GateModeCascadeKey = "OS:GateMode";

    [Inject] private PersistentComponentState State { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IFormFactor FormFactor { get; set; } = default!;
    [Inject] private IGateModeProvider GateModeProvider { get; set; } = default!;

    /// <summary>
    /// Must stay declared before the type lookups below; static initializers run in textual order,
    /// so ResolveType would otherwise iterate a null array.
    /// </summary>
    private static readonly Assembly[] AdditionalAssembliesValue = ResolveAdditionalAssemblies();

    // Resolve the gate layout + gate pages via reflection so the Shared
    // project doesn't gain a hard compile-time reference to the Web
    // project. Any of these may be null when the type isn't found; a null
    // layout disables gate dispatch.
    private static readonly Type? GateLayoutType = ResolveType("GarreLor.App.Web.Components.Layout.GateLayout");
    private static readonly Type? ComingSoonPageType = ResolveType("GarreLor.App.Web.Components.Pages.Public.ComingSoon");
    private static readonly Type? MaintenancePageType = ResolveType("GarreLor.App.Web.Components.Pages.Public.Maintenance");

    private Type? _gatePageType;
    private Type _defaultLayout = typeof(Layout.AppLayout);
    private bool _useDirectGateDispatch;
    private GateMode? _gateMode;
    private PersistingComponentStateSubscription _subscription;

    protected override void OnInitialized()
    {
        // Restore the prerendered gate-mode snapshot when present;
        // otherwise ask the provider directly on the web form factor.
        if (State.TryTakeFromJson<GateMode?>(GateModePersistKey, out var restored))
        {
            _gateMode = restored;
        }
        else if (FormFactor.GetFormFactor() == "Web")
        {
            _gateMode = GateModeProvider.GetMode();
        }

        RecomputeDispatch(Navigation.Uri);

        Navigation.LocationChanged += OnLocationChanged;
        _subscription = State.RegisterOnPersisting(() =>
        {
            State.PersistAsJson(GateModePersistKey, _gateMode);
            return Task.CompletedTask;
        });
    }

    private void RecomputeDispatch(string uri)
    {
        var path = ExtractPath(uri);

        _defaultLayout = typeof(Layout.AppLayout);
        _gatePageType = null;
        _useDirectGateDispatch = false;

        // With no mode or no gate layout the normal router runs with AppLayout and nothing is
        // gated.
        if (_gateMode is null || GateLayoutType is null)
        {
            return;
        }

        _defaultLayout = GateLayoutType;

        // `/legal`, `/blog` and `/Error` stay reachable under any gate
        // mode; they render through the normal router with the gate layout.
        if (path.StartsWith("/legal", StringComparison.OrdinalIgnoreCase) ||
            path.StartsWith("/blog", StringComparison.OrdinalIgnoreCase) ||
            path.StartsWith("/Error", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Any mode other than Maintenance is treated as coming-soon.
        _gatePageType = _gateMode == GateMode.Maintenance
            ? MaintenancePageType
            : ComingSoonPageType;
        // If the chosen page type is missing, the router still runs but with the gate layout as
        // default.
        _useDirectGateDispatch = _gatePageType is not null;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        RecomputeDispatch(e.Location);
        // LocationChanged may be raised outside the renderer's sync context, so the re-render is
        // marshalled through InvokeAsync.
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        Navigation.LocationChanged -= OnLocationChanged;
        _subscription.Dispose();
    }

    private static string ExtractPath(string uri)
    {
        if (Uri.TryCreate(uri, UriKind.Absolute, out var absolute))
        {
            return absolute.AbsolutePath;
        }
        return uri;
    }

    private static Assembly[] ResolveAdditionalAssemblies()
    {
        var sharedAssembly = typeof(Layout.AppLayout).Assembly;
        var assemblies = new HashSet<Assembly>();
        var entryAssembly = Assembly.GetEntryAssembly();

        // The shared assembly is already the router's AppAssembly and is kept out of the
        // additional list.
        if (entryAssembly is not null && entryAssembly != sharedAssembly)
        {
            assemblies.Add(entryAssembly);
        }

        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            var assemblyName = assembly.GetName().Name;
            if (assemblyName is null)
            {
                continue;
            }

            // Ordinal and case-sensitive, so only assemblies named with this exact prefix are
            // added.
            if (!assemblyName.StartsWith("GarreLor.App", StringComparison.Ordinal))
            {
                continue;
            }

            if (assembly == sharedAssembly)
            {
                continue;
            }

            assemblies.Add(assembly);
        }

        return assemblies.ToArray();
    }

    /// <summary>
    /// Look up a type by full name across the same candidate assemblies
    /// the router uses for route discovery. Returns null when not found.
    /// </summary>
    private static Type? ResolveType(string fullName)
    {
        // Only the entry assembly and GarreLor.App* assemblies already loaded are searched, so a
        // gate type in an assembly not yet loaded resolves to null.
        foreach (var assembly in AdditionalAssembliesValue)
        {
            var type = assembly.GetType(fullName, throwOnError: false, ignoreCase: false);
            if (type is not null)
            {
                return type;
            }
        }
        return null;
    }
}
