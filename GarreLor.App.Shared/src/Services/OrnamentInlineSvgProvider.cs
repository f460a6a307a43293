using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.Reader;

namespace GarreLor.App.Shared.Services;

public sealed class OrnamentInlineSvgProvider : IOrnamentInlineSvgProvider
{
   /// <summary>
   /// Caches failures too as null, so a missing or bad asset logs its warning once per id.
   /// </summary>
   private readonly ConcurrentDictionary<string, MarkupString?> _cache = new(StringComparer.Ordinal);
   /// <summary>
   /// Keyed by id plus "|" plus viewBox; each distinct viewBox is cached separately and never
   /// evicted.
   /// </summary>
   private readonly ConcurrentDictionary<string, MarkupString?> _sliceCache = new(StringComparer.Ordinal);
   private readonly ILogger<OrnamentInlineSvgProvider> _logger;
   private readonly Lazy<IReadOnlyDictionary<string, string>> _resourceNamesByFileName;

   public OrnamentInlineSvgProvider(ILogger<OrnamentInlineSvgProvider> logger)
   {
      _logger = logger;
      _resourceNamesByFileName = new Lazy<IReadOnlyDictionary<string, string>>(BuildResourceNameMap);
   }

   public bool TryGetMarkup(string ornamentId, out MarkupString markup)
   {
      markup = default;

      if (string.IsNullOrWhiteSpace(ornamentId))
         return false;

      // GetOrAdd may run Load more than once under a race; only one result is kept.
      var loaded = _cache.GetOrAdd(ornamentId, Load);
      if (loaded is not MarkupString value)
         return false;

      markup = value;
      return true;
   }

   /// <summary>
   /// Inline-SVG with a CALLER-SUPPLIED viewBox instead of the file's own one,
   /// so a single region of an ornament atlas can be rendered with the
   /// correct aspect ratio.
   /// </summary>
   public bool TryGetMarkup(string ornamentId, string viewBox, out MarkupString markup)
   {
      markup = default;
      if (string.IsNullOrWhiteSpace(ornamentId) || string.IsNullOrWhiteSpace(viewBox))
         return false;

      // The cache key itself is unused: ornamentId and viewBox are captured.
      var loaded = _sliceCache.GetOrAdd(ornamentId + "|" + viewBox, _ => LoadSlice(ornamentId, viewBox));
      if (loaded is not MarkupString value)
         return false;

      markup = value;
      return true;
   }

   /// <summary>
   /// Re-derives a slice from the full-file markup the provider already
   /// loads. File-level failures (unknown id, missing resource) warn once
   /// there and cache a null; this method only owns the slice-specific
   /// warning: a <c>&lt;svg</c> root with an unterminated <c>viewBox</c>
   /// attribute, which <c>Load</c> deliberately does not validate.
   /// </summary>
   private MarkupString? LoadSlice(string ornamentId, string viewBox)
   {
      if (!TryGetMarkup(ornamentId, out var full))
         return null;

      var markupText = full.Value;
      // Only the first tag is searched for a viewBox, so nested elements' viewBox attributes are
      // ignored.
      var rootTagEnd = markupText.IndexOf('>');

      var existingViewBoxAt = markupText.IndexOf("viewBox=\"", StringComparison.Ordinal);
      // A viewBox found after the first '>' belongs to a child element, so the root gets a new
      // attribute instead.
      if (existingViewBoxAt >= 0 && existingViewBoxAt < rootTagEnd)
      {
         // Replace the existing viewBox VALUE. Its closing quote must exist,
         // else this asset is malformed.
         var valueStart = existingViewBoxAt + "viewBox=\"".Length;
         var valueEnd = markupText.IndexOf('"', valueStart);
         if (valueEnd < 0)
         {
            _logger.LogWarning(
               "OrnamentInlineSvgProvider: unterminated viewBox attribute on ornament {OrnamentId}; rendering nothing for the slice request.",
               ornamentId);
            return null;
         }

         markupText = markupText[..valueStart] + viewBox + markupText[valueEnd..];
      }
      else
      {
         // No viewBox at all: inject one right after "<svg".
         markupText = markupText.Insert("<svg".Length, " viewBox=\"" + viewBox + "\"");
      }

      return new MarkupString(markupText);
   }

   private MarkupString? Load(string ornamentId)
   {
      if (!ReaderOrnamentCatalogue.TryGet(ornamentId, out var entry))
      {
         _logger.LogWarning(
            "OrnamentInlineSvgProvider: unknown ornament id {OrnamentId} — not in ReaderOrnamentCatalogue; rendering nothing.",
            ornamentId);
         return null;
      }

      // Only the file name after the last '/' is used, so two assets with the same file name in
      // different folders resolve to the same resource.
      var fileName = entry.AssetPath[(entry.AssetPath.LastIndexOf('/') + 1)..];
      if (!_resourceNamesByFileName.Value.TryGetValue(fileName, out var resourceName))
      {
         _logger.LogWarning(
            "OrnamentInlineSvgProvider: no embedded resource for ornament {OrnamentId} (asset {AssetPath}); rendering nothing.",
            ornamentId,
            entry.AssetPath);
         return null;
      }

      using var stream = typeof(OrnamentInlineSvgProvider).Assembly.GetManifestResourceStream(resourceName);
      if (stream is null)
      {
         _logger.LogWarning(
            "OrnamentInlineSvgProvider: embedded resource {ResourceName} vanished for ornament {OrnamentId}; rendering nothing.",
            resourceName,
            ornamentId);
         return null;
      }

      using var reader = new StreamReader(stream);
      var svgText = reader.ReadToEnd().Trim();
      // Anything not starting with an svg root is refused, since the attribute inserts rely on
      // that prefix.
      if (!svgText.StartsWith("<svg", StringComparison.Ordinal))
      {
         _logger.LogWarning(
            "OrnamentInlineSvgProvider: embedded asset for ornament {OrnamentId} does not start with <svg; refusing to inline it.",
            ornamentId);
         return null;
      }

      // Stretch the asset to the box it is rendered in: inject
      // preserveAspectRatio="none" only when the asset doesn't already
      // declare one, so a hand-set ratio is respected.
      if (!svgText.Contains("preserveAspectRatio", StringComparison.Ordinal))
         svgText = svgText.Insert("<svg".Length, " preserveAspectRatio=\"none\"");

      return new MarkupString(svgText);
   }

   private static IReadOnlyDictionary<string, string> BuildResourceNameMap()
   {
      var names = new Dictionary<string, string>(StringComparer.Ordinal);

      foreach (var resourceName in typeof(OrnamentInlineSvgProvider).Assembly.GetManifestResourceNames())
      {
         if (!resourceName.EndsWith(".svg", StringComparison.Ordinal))
            continue;

         // Takes the text between the last dot before ".svg" and the end; for "A.B.star.svg" the
         // key is "star.svg". A later resource with the same file name overwrites an earlier one.
         var fileStart = resourceName.LastIndexOf('.', resourceName.Length - ".svg".Length - 1);
         var fileName = resourceName[(fileStart + 1)..];
         names[fileName] = resourceName;
      }

      return names;
   }
}
