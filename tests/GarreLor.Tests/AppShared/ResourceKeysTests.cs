/*
 * Scans every .cs and .razor file under GarreLor.App.Shared/src. It maps each localizer variable
 * to its resource class, then asks the app's own localization for every literal key looked up
 * through that variable. Declarations are pooled across the pieces of one component, so a lookup
 * in X.razor can use a localizer declared in X.razor.cs. Lookups through unknown variables, or for
 * classes without a neutral .resx, are skipped, and every miss is listed in one failure.
 */
using System.Text.RegularExpressions;
using GarreLor.App.Shared.Resources;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace GarreLor.Tests.AppShared;

/// <summary>
/// The literal keys that GarreLor.App.Shared's sources look up through an <c>IStringLocalizer&lt;XResource&gt;</c> resolve, through the
/// app's own localization, for every resource class that has its neutral <c>.resx</c>.
/// </summary>
public sealed class ResourceKeysTests
{
    /// <summary>
    /// Group 1 is the resource class name after any namespace or alias qualifier, and group 2 is
    /// the variable name; for example "IStringLocalizer&lt;AboutResource&gt; L" gives AboutResource
    /// and L.
    /// </summary>
    private static readonly Regex Declaration = new(@"IStringLocalizer<\s*(?:[\w.:]+[.:])?(\w+)\s*>\??\s+(\w+)");
    /// <summary>
    /// Group 1 is the receiver name, and the key is group 2 for indexer lookups such as L["Key"] or
    /// group 3 for L.GetString("Key"). Computed keys and keys containing a quote or backslash do
    /// not match, so they are never checked.
    /// </summary>
    private static readonly Regex Lookup = new(@"\b(\w+)\)?!?\s*(?:\[\s*""([^""\\]+)""\s*[\],]|\.GetString\(\s*""([^""\\]+)""\s*[),])");

    [Fact]
    public void Every_literal_localizer_key_is_in_the_resx_of_its_class()
    {
        var src = Path.Combine(RepositoryRoot(), "GarreLor.App.Shared", "src");
        // A component's pieces (X.razor, X.razor.cs, X.Rendering.cs) share its localizers; a piece in another folder that
        // declares none takes those of the pieces of the same name.
        var pieces = Directory.EnumerateFiles(src, "*.*", SearchOption.AllDirectories)
            .Where(p => p.EndsWith(".cs") || p.EndsWith(".razor"))
            .Select(p => (Path: p, Group: Path.GetDirectoryName(p) + "|" + Path.GetFileName(p).Split('.')[0],
                Name: Path.GetFileName(p).Split('.')[0], Text: File.ReadAllText(p)))
            .ToList();
        var byGroup = pieces.ToLookup(p => p.Group, p => Declaration.Matches(p.Text));
        var byName = pieces.ToLookup(p => p.Name, p => Declaration.Matches(p.Text));

        using var services = new ServiceCollection().AddLogging().AddLocalization().BuildServiceProvider();
        var factory = services.GetRequiredService<IStringLocalizerFactory>();
        var missing = new List<string>();
        foreach (var piece in pieces)
        {
            // Same-name declarations from any folder are laid down first, and the file's own
            // folder group is applied after, so it wins on a clash.
            var names = Names(byName[piece.Name]);
            foreach (var (name, resource) in Names(byGroup[piece.Group])) names[name] = resource;
            foreach (Match m in Lookup.Matches(piece.Text))
            {
                var key = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                if (!names.TryGetValue(m.Groups[1].Value, out var resource)
                    || !File.Exists(Path.Combine(src, "Resources", resource + ".resx"))) continue;
                // Resource classes are looked up by name in the assembly that holds AboutResource.
                var type = typeof(AboutResource).Assembly.GetType("GarreLor.App.Shared.Resources." + resource)!;
                // Localization is registered with its defaults, and ResourceNotFound marks a key
                // the neutral resources lack.
                if (factory.Create(type)[key].ResourceNotFound)
                    missing.Add($"{resource}: {key} ({Path.GetRelativePath(src, piece.Path)})");
            }
        }

        // Distinct collapses the same miss that several pieces of one component report.
        Assert.True(missing.Count == 0, "Keys missing:\n" + string.Join("\n", missing.Distinct()));
    }

    /// <summary>
    /// Builds a variable-to-class map from the matches; if a name is declared twice, the later
    /// declaration wins.
    /// </summary>
    private static Dictionary<string, string> Names(IEnumerable<MatchCollection> declarations)
    {
        var names = new Dictionary<string, string>();
        foreach (var d in declarations.SelectMany(m => m))
            names[d.Groups[2].Value] = d.Groups[1].Value;
        return names;
    }

    /// <summary>
    /// Walks up from the test's output folder until it reaches the folder that contains
    /// GarreLor.slnx.
    /// </summary>
    private static string RepositoryRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "GarreLor.slnx"))) dir = Path.GetDirectoryName(dir)!;
        return dir;
    }
}
