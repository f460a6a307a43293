/*
 * Holds the flat, editable models that the cover designer's controls bind to, and converts them to
 * and from the concrete cover layer types. A saved text, shape or image layer is read into a
 * LayerEdit by FromText, FromShape or FromImage, edited field by field, and turned back into a
 * CoverLayer by ToLayer, which picks the concrete type from Type. Optional parts such as stroke,
 * shadow, image filter and gradient become on/off flags and plain values, with fallback values
 * filled in when absent. EditorState exposes the page's background, prompt, layer and logo fields
 * as properties that read and write the page's own fields.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using GarreLor.Ads.Advertica.Web;
using GarreLor.Ads.Google.Web;
using GarreLor.Ads.House.Web;
using GarreLor.Ads.MediaNet.Web;
using GarreLor.Ads.PropellerAds.Web;
using GarreLor.App.Shared.Layout;
using GarreLor.CoverDesign.Model;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>Full-screen cover designer for a story.</summary>
public partial class CoverDesigner : IAsyncDisposable
{
    /// <summary>An editable gradient colour stop.</summary>
    private sealed class GradientStopEdit
    {
        public string Color { get; set; } = "#000000";
        public double Pos { get; set; }

        /// <summary>
        /// Builds a new stop, so stops copied by LayerEdit.Clone can be edited without changing the
        /// source layer's stops.
        /// </summary>
        public GradientStopEdit Clone() => new() { Color = Color, Pos = Pos };
    }

    /// <summary>Flat, editable mirror of one cover layer (so an Inspector can bind to it).
    /// The matching concrete <see cref="CoverLayer"/> is rebuilt via <see cref="ToLayer"/> per kind.</summary>
    private sealed class LayerEdit
    {
        /// <summary>
        /// Id passes unchanged through the From methods and back through ToLayer, so a round trip
        /// keeps the same layer Id.
        /// </summary>
        public string Id { get; set; } = string.Empty;
        /// <summary>
        /// ToLayer picks its conversion from this value: Shape and Image map to their own layer
        /// types, and every other value builds a text layer.
        /// </summary>
        public LayerEditType Type { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool Hidden { get; set; }
        public bool Locked { get; set; }
        public double Opacity { get; set; } = 1;
        /// <summary>
        /// The 0.5, 0.5 and 0.8 defaults for X, Y and W apply only to a LayerEdit created directly,
        /// because each From method overwrites all three.
        /// </summary>
        public double X { get; set; } = 0.5;
        public double Y { get; set; } = 0.5;
        public double W { get; set; } = 0.8;
        public double Rotation { get; set; }
        // text
        public CoverLayerKind Kind { get; set; } = CoverLayerKind.Title;
        /// <summary>
        /// Kind, Text, Font, SizePct, Align, Color and the Bold, Italic and Underline flags are
        /// filled only by FromText and read only by ToTextLayer, so shape and image edits keep
        /// these defaults.
        /// </summary>
        public string Text { get; set; } = string.Empty;
        public string Font { get; set; } = "inter";
        public double SizePct { get; set; } = 0.06;
        public CoverTextAlign Align { get; set; } = CoverTextAlign.Center;
        public string Color { get; set; } = "#FFFFFF";
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        // shape
        public CoverShapeKind Shape { get; set; } = CoverShapeKind.Rect;
        /// <summary>
        /// H is copied by the shape and image conversions only; ToTextLayer writes no height.
        /// </summary>
        public double H { get; set; } = 0.2;
        /// <summary>
        /// Shared by shape and image layers, and both FromShape and FromImage copy it in and out.
        /// </summary>
        public double CornerRadiusPct { get; set; }
        /// <summary>
        /// Points and Sides are both stored and written back whatever Shape is set to.
        /// </summary>
        public int Points { get; set; } = 5;
        public int Sides { get; set; } = 6;
        public CoverFillKind FillKind { get; set; } = CoverFillKind.Color;
        /// <summary>
        /// FillColor is written back even when FillKind is Gradient, so the solid colour stays on
        /// the saved fill.
        /// </summary>
        public string FillColor { get; set; } = "#FFFFFF";
        public CoverGradientType FillGradientType { get; set; }
        public double FillGradientAngle { get; set; }
        public List<GradientStopEdit> FillGradientStops { get; set; } = DefaultGradientStops();
        // image
        public string? ImageBlobName { get; set; }
        /// <summary>
        /// Upload is the starting value until an image layer is loaded from a saved layer.
        /// </summary>
        public CoverImageSource ImageSource { get; set; } = CoverImageSource.Upload;
        public CoverImageFit ImageFit { get; set; } = CoverImageFit.Cover;
        /// <summary>
        /// The filter defaults 1, 1, 1, 0 and 0 match the fallbacks FromImage uses when a saved
        /// image layer has no filter.
        /// </summary>
        public double FilterBrightness { get; set; } = 1;
        public double FilterContrast { get; set; } = 1;
        public double FilterSaturation { get; set; } = 1;
        public double FilterHueDeg { get; set; }
        public double FilterBlurPct { get; set; }
        // stroke / shadow
        public bool StrokeOn { get; set; }
        /// <summary>
        /// Stroke and shadow values stay on the edit model while StrokeOn or ShadowOn is false. The
        /// To methods then emit a null stroke or shadow, so turning the flag back on restores the
        /// last values.
        /// </summary>
        public string StrokeColor { get; set; } = "#000000";
        public double StrokeWidthPct { get; set; } = 0.003;
        public bool ShadowOn { get; set; }
        public string ShadowColor { get; set; } = "#000000A0";
        public double ShadowDxPct { get; set; } = 0.004;
        public double ShadowDyPct { get; set; } = 0.006;
        public double ShadowBlurPct { get; set; } = 0.008;

        /// <summary>
        /// Copies every property and builds new gradient stops, so the copy shares no mutable list
        /// with the source. A property added to LayerEdit must also be added here and in the From
        /// and To methods, or copies and saves drop it.
        /// </summary>
        public LayerEdit Clone() => new()
        {
            Type = Type,
            Id = Id,
            Name = Name,
            Hidden = Hidden,
            Locked = Locked,
            Opacity = Opacity,
            X = X,
            Y = Y,
            W = W,
            Rotation = Rotation,
            Kind = Kind,
            Text = Text,
            Font = Font,
            SizePct = SizePct,
            Align = Align,
            Color = Color,
            Bold = Bold,
            Italic = Italic,
            Underline = Underline,
            H = H,
            Shape = Shape,
            CornerRadiusPct = CornerRadiusPct,
            Points = Points,
            Sides = Sides,
            FillKind = FillKind,
            FillColor = FillColor,
            FillGradientType = FillGradientType,
            FillGradientAngle = FillGradientAngle,
            FillGradientStops = [.. FillGradientStops.Select(s => s.Clone())],
            ImageBlobName = ImageBlobName,
            ImageSource = ImageSource,
            ImageFit = ImageFit,
            FilterBrightness = FilterBrightness,
            FilterContrast = FilterContrast,
            FilterSaturation = FilterSaturation,
            FilterHueDeg = FilterHueDeg,
            FilterBlurPct = FilterBlurPct,
            StrokeOn = StrokeOn,
            StrokeColor = StrokeColor,
            StrokeWidthPct = StrokeWidthPct,
            ShadowOn = ShadowOn,
            ShadowColor = ShadowColor,
            ShadowDxPct = ShadowDxPct,
            ShadowDyPct = ShadowDyPct,
            ShadowBlurPct = ShadowBlurPct,
        };

        /// <summary>
        /// Fills only the shared and text fields; shape and image fields keep their defaults. A
        /// missing stroke becomes StrokeOn false with colour #000000 and width 0.003, and a missing
        /// shadow is handled the same way with its own fallback values.
        /// </summary>
        public static LayerEdit FromText(CoverTextLayer layer) => new()
        {
            Type = LayerEditType.Text,
            Id = layer.Id,
            Name = layer.Name,
            Hidden = layer.Hidden,
            Locked = layer.Locked,
            Opacity = layer.Opacity,
            X = layer.X,
            Y = layer.Y,
            W = layer.W,
            Rotation = layer.Rotation,
            Kind = layer.Kind,
            Text = layer.Text,
            Font = layer.Font,
            SizePct = layer.SizePct,
            Align = layer.Align,
            Color = layer.Color,
            Bold = layer.Bold,
            Italic = layer.Italic,
            Underline = layer.Underline,
            StrokeOn = layer.Stroke is not null,
            StrokeColor = layer.Stroke?.Color ?? "#000000",
            StrokeWidthPct = layer.Stroke?.WidthPct ?? 0.003,
            ShadowOn = layer.Shadow is not null,
            ShadowColor = layer.Shadow?.Color ?? "#000000A0",
            ShadowDxPct = layer.Shadow?.DxPct ?? 0.004,
            ShadowDyPct = layer.Shadow?.DyPct ?? 0.006,
            ShadowBlurPct = layer.Shadow?.BlurPct ?? 0.008,
        };

        /// <summary>
        /// Reads layer.Fill without a null check. A null fill colour becomes #FFFFFF, and a missing
        /// gradient becomes Linear at angle 0. Saved stops are taken only when the list has at
        /// least one entry; a gradient with zero stops comes back with DefaultGradientStops
        /// instead.
        /// </summary>
        public static LayerEdit FromShape(CoverShapeLayer layer)
        {
            var e = new LayerEdit
            {
                Type = LayerEditType.Shape,
                Id = layer.Id,
                Name = layer.Name,
                Hidden = layer.Hidden,
                Locked = layer.Locked,
                Opacity = layer.Opacity,
                X = layer.X,
                Y = layer.Y,
                W = layer.W,
                Rotation = layer.Rotation,
                H = layer.H,
                Shape = layer.Shape,
                CornerRadiusPct = layer.CornerRadiusPct,
                Points = layer.Points,
                Sides = layer.Sides,
                FillKind = layer.Fill.Kind,
                FillColor = layer.Fill.Color ?? "#FFFFFF",
                FillGradientType = layer.Fill.Gradient?.Type ?? CoverGradientType.Linear,
                FillGradientAngle = layer.Fill.Gradient?.Angle ?? 0,
                FillGradientStops = layer.Fill.Gradient?.Stops is { Count: > 0 } st
                    ? [.. st.Select(s => new GradientStopEdit { Color = s.Color, Pos = s.Pos })]
                    : DefaultGradientStops(),
                StrokeOn = layer.Stroke is not null,
                StrokeColor = layer.Stroke?.Color ?? "#000000",
                StrokeWidthPct = layer.Stroke?.WidthPct ?? 0.003,
                ShadowOn = layer.Shadow is not null,
                ShadowColor = layer.Shadow?.Color ?? "#000000A0",
                ShadowDxPct = layer.Shadow?.DxPct ?? 0.004,
                ShadowDyPct = layer.Shadow?.DyPct ?? 0.006,
                ShadowBlurPct = layer.Shadow?.BlurPct ?? 0.008,
            };
            return e;
        }

        /// <summary>
        /// Takes the image source from the saved layer, replacing the Upload starting value. A null
        /// filter becomes the neutral values 1, 1, 1, 0 and 0, so the filter controls always have
        /// numbers to bind to.
        /// </summary>
        public static LayerEdit FromImage(CoverImageLayer layer) => new()
        {
            Type = LayerEditType.Image,
            Id = layer.Id,
            Name = layer.Name,
            Hidden = layer.Hidden,
            Locked = layer.Locked,
            Opacity = layer.Opacity,
            X = layer.X,
            Y = layer.Y,
            W = layer.W,
            Rotation = layer.Rotation,
            H = layer.H,
            ImageBlobName = layer.BlobName,
            ImageSource = layer.Source,
            ImageFit = layer.Fit,
            CornerRadiusPct = layer.CornerRadiusPct,
            FilterBrightness = layer.Filter?.Brightness ?? 1,
            FilterContrast = layer.Filter?.Contrast ?? 1,
            FilterSaturation = layer.Filter?.Saturation ?? 1,
            FilterHueDeg = layer.Filter?.HueDeg ?? 0,
            FilterBlurPct = layer.Filter?.BlurPct ?? 0,
            StrokeOn = layer.Stroke is not null,
            StrokeColor = layer.Stroke?.Color ?? "#000000",
            StrokeWidthPct = layer.Stroke?.WidthPct ?? 0.003,
            ShadowOn = layer.Shadow is not null,
            ShadowColor = layer.Shadow?.Color ?? "#000000A0",
            ShadowDxPct = layer.Shadow?.DxPct ?? 0.004,
            ShadowDyPct = layer.Shadow?.DyPct ?? 0.006,
            ShadowBlurPct = layer.Shadow?.BlurPct ?? 0.008,
        };

        /// <summary>
        /// Callers get the base CoverLayer, built fresh from the current edit values on each call.
        /// </summary>
        public CoverLayer ToLayer() => Type switch
        {
            LayerEditType.Shape => ToShapeLayer(),
            LayerEditType.Image => ToImageLayer(),
            _ => ToTextLayer(),
        };

        /// <summary>
        /// Builds a text layer from the shared and text fields only, so H, fill and image values on
        /// the edit model are not carried over.
        /// </summary>
        private CoverTextLayer ToTextLayer() => new()
        {
            Id = Id,
            Name = Name,
            Hidden = Hidden,
            Locked = Locked,
            Opacity = Opacity,
            X = X,
            Y = Y,
            W = W,
            Rotation = Rotation,
            Kind = Kind,
            Text = Text,
            Font = Font,
            SizePct = SizePct,
            Align = Align,
            Color = Color,
            Bold = Bold,
            Italic = Italic,
            Underline = Underline,
            Stroke = StrokeOn ? new CoverStroke { Color = StrokeColor, WidthPct = StrokeWidthPct } : null,
            Shadow = ShadowOn
                ? new CoverShadow { Color = ShadowColor, DxPct = ShadowDxPct, DyPct = ShadowDyPct, BlurPct = ShadowBlurPct }
                : null,
        };

        /// <summary>
        /// The fill always carries Kind and Color, but a gradient is built only when FillKind is
        /// Gradient. For example, a shape switched from Gradient back to Color saves with a null
        /// gradient, while its stops stay on the edit model and return if Gradient is chosen again.
        /// The stops are copied into new CoverGradientStop objects.
        /// </summary>
        private CoverShapeLayer ToShapeLayer() => new()
        {
            Id = Id,
            Name = Name,
            Hidden = Hidden,
            Locked = Locked,
            Opacity = Opacity,
            X = X,
            Y = Y,
            W = W,
            Rotation = Rotation,
            H = H,
            Shape = Shape,
            CornerRadiusPct = CornerRadiusPct,
            Points = Points,
            Sides = Sides,
            Fill = new CoverFill
            {
                Kind = FillKind,
                Color = FillColor,
                Gradient = FillKind == CoverFillKind.Gradient
                    ? new CoverGradient
                    {
                        Type = FillGradientType,
                        Angle = FillGradientAngle,
                        Stops = [.. FillGradientStops.Select(s => new CoverGradientStop { Color = s.Color, Pos = s.Pos })],
                    }
                    : null,
            },
            Stroke = StrokeOn ? new CoverStroke { Color = StrokeColor, WidthPct = StrokeWidthPct } : null,
            Shadow = ShadowOn
                ? new CoverShadow { Color = ShadowColor, DxPct = ShadowDxPct, DyPct = ShadowDyPct, BlurPct = ShadowBlurPct }
                : null,
        };

        /// <summary>
        /// Always creates a filter, even at neutral values, unlike stroke and shadow, which become
        /// null when switched off. An image loaded with no filter therefore saves with a filter
        /// object holding 1, 1, 1, 0 and 0.
        /// </summary>
        private CoverImageLayer ToImageLayer() => new()
        {
            Id = Id,
            Name = Name,
            Hidden = Hidden,
            Locked = Locked,
            Opacity = Opacity,
            X = X,
            Y = Y,
            W = W,
            Rotation = Rotation,
            H = H,
            BlobName = ImageBlobName,
            Source = ImageSource,
            Fit = ImageFit,
            CornerRadiusPct = CornerRadiusPct,
            Filter = new CoverImageFilter
            {
                Brightness = FilterBrightness,
                Contrast = FilterContrast,
                Saturation = FilterSaturation,
                HueDeg = FilterHueDeg,
                BlurPct = FilterBlurPct,
            },
            Stroke = StrokeOn ? new CoverStroke { Color = StrokeColor, WidthPct = StrokeWidthPct } : null,
            Shadow = ShadowOn
                ? new CoverShadow { Color = ShadowColor, DxPct = ShadowDxPct, DyPct = ShadowDyPct, BlurPct = ShadowBlurPct }
                : null,
        };
    }

    /// <summary>Canned colour filters offered for image layers.</summary>
    private enum FilterPreset
    {
        BlackAndWhite,
        Sepia,
        Vintage,
        Cool,
        Warm,
        HighContrast,
    }

    /// <summary>Which kind of cover layer a <see cref="LayerEdit"/> mirrors.</summary>
    private enum LayerEditType
    {
        /// <summary>
        /// Text is the first member, so default(LayerEditType) is Text, and a new LayerEdit's Type
        /// starts as Text.
        /// </summary>
        Text,
        Shape,
        Image,
    }

    private sealed partial class EditorState
    {
        /// <summary>
        /// Each property forwards to a field on the page, so writes through EditorState change the
        /// page at once and no copy needs syncing back.
        /// </summary>
        public string BgColor { get => _page._bgColor; set => _page._bgColor = value; }
        public CoverGradientType BgGradientType { get => _page._bgGradientType; set => _page._bgGradientType = value; }
        public double BgGradientAngle { get => _page._bgGradientAngle; set => _page._bgGradientAngle = value; }
        /// <summary>
        /// BgGradientStops and Layers only have getters, so callers can edit the page's lists in
        /// place but cannot replace them.
        /// </summary>
        public List<GradientStopEdit> BgGradientStops => _page._bgGradientStops;
        public bool PromptUseCategory { get => _page._promptUseCategory; set => _page._promptUseCategory = value; }
        public bool PromptUseDescription { get => _page._promptUseDescription; set => _page._promptUseDescription = value; }
        public string PromptCustom { get => _page._promptCustom; set => _page._promptCustom = value; }
        public List<LayerEdit> Layers => _page._layers;
        public CoverLogoCorner LogoCorner { get => _page._logoCorner; set => _page._logoCorner = value; }
        public bool LogoHidden { get => _page._logoHidden; set => _page._logoHidden = value; }
    }
}
