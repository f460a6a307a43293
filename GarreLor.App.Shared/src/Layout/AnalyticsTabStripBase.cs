using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Layout;

/// <summary>
/// Shared base for the management analytics tab strips
/// (<c>ManagementAnalyticsTabStrip</c> and <c>AuthorAnalyticsTabStrip</c>),
/// so the two share one implementation of scrolling the active tab into view.
/// </summary>
public abstract class AnalyticsTabStripBase : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The JS module that scrolls the active tab into view.
    /// </summary>
    private const string ModulePath = "./_content/GarreLor.App.Shared/js/tabStrip.js";

    [Inject]
    protected NavigationManager Nav { get; set; } = default!;

    [Inject]
    protected IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// The nav element reference handed to <c>scrollActiveIntoView</c>.
    /// </summary>
    protected ElementReference Strip;

    private IJSObjectReference? _module;
    private bool _moduleLoadAttempted;
    private string? _scrolledForPath;

    /// <summary>
    /// The CSS selector the shared scroll module uses to find the
    /// active tab inside <see cref="Strip"/>.
    /// </summary>
    protected abstract string ActiveTabSelector { get; }

    /// <summary>The nav's trailing-slash-free URI path.</summary>
    protected string CurrentPath()
    {
        return new Uri(Nav.Uri).AbsolutePath.TrimEnd('/');
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Scrolling runs only once per observed path change, so a
        // re-render caused by any other event does not re-scroll the
        // active tab into view.
        var path = CurrentPath();
        // _scrolledForPath is set only once a module exists, so renders before a successful import
        // keep trying for the same path.
        if (string.Equals(_scrolledForPath, path, StringComparison.Ordinal))
            return;

        // The module import is attempted once; an
        // InvalidOperationException (JS interop not available yet)
        // allows another attempt on a later render.
        if (!_moduleLoadAttempted)
        {
            _moduleLoadAttempted = true;
            try
            {
                // A JSException falls through with _module still null, and _moduleLoadAttempted
                // stays true. Every later render then stops at the null check, and no scroll ever
                // happens.
                _module = await JS.InvokeAsync<IJSObjectReference>("import", ModulePath);
            }
            catch (JSDisconnectedException)
            {
                // Disconnection leaves the attempt flagged as done, so the import is not retried.
                return;
            }
            catch (JSException)
            {
            }
            catch (InvalidOperationException)
            {
                // Interop is not available yet, for example during prerendering, so the flag
                // resets and the next render retries.
                _moduleLoadAttempted = false;
                return;
            }
        }

        if (_module is null)
            return;

        // The path is recorded before the call, so a scroll that throws is not retried until the
        // path changes.
        _scrolledForPath = path;
        try
        {
            await _module.InvokeVoidAsync("scrollActiveIntoView", Strip, ActiveTabSelector);
        }
        catch (JSDisconnectedException)
        {
        }
        catch (JSException)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        // No finalizer work remains once disposal starts, and finalization is suppressed even when
        // no module was loaded.
        GC.SuppressFinalize(this);
        if (_module is null)
            return;

        // Best-effort: the circuit may already be gone.
        try
        {
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
        catch (JSException)
        {
        }
    }
}
