// Stand-in for SixLabors.ImageSharp.Drawing (paid, not served here): only the members that the pages call.
// DrawText lays the text out with SkiaSharp, in the font's own file, and blends it over the image.
using SixLabors.Fonts;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Processing.Processors;
using SkiaSharp;

namespace SixLabors.ImageSharp.Drawing.Processing
{
    public static class DrawTextExtensions
    {
        /// <summary>Draws the text with its top-left corner at location.</summary>
        public static IImageProcessingContext DrawText(this IImageProcessingContext source, string text, Font font, Color color, PointF location) =>
            source.ApplyProcessor(new DrawTextProcessor(text, font, color, location));
    }

    internal class DrawTextProcessor : IImageProcessor
    {
        private readonly string _text;
        private readonly Font _font;
        private readonly Color _color;
        private readonly PointF _location;

        public DrawTextProcessor(string text, Font font, Color color, PointF location)
        {
            _text = text;
            _font = font;
            _color = color;
            _location = location;
        }

        public IImageProcessor<TPixel> CreatePixelSpecificProcessor<TPixel>(Configuration configuration, Image<TPixel> source, Rectangle sourceRectangle)
            where TPixel : unmanaged, IPixel<TPixel> =>
            new Processor<TPixel>(this, configuration, source, sourceRectangle);

        private class Processor<TPixel> : ImageProcessor<TPixel> where TPixel : unmanaged, IPixel<TPixel>
        {
            private readonly DrawTextProcessor _definition;

            public Processor(DrawTextProcessor definition, Configuration configuration, Image<TPixel> source, Rectangle sourceRectangle)
                : base(configuration, source, sourceRectangle)
            {
                _definition = definition;
            }

            protected override void OnFrameApply(ImageFrame<TPixel> frame)
            {
                var d = _definition;
                // A font loaded without a file path is drawn in Skia's default typeface, not in
                // its own glyphs as ImageSharp.Drawing draws it.
                using var typeface = d._font.TryGetPath(out var path) ? SKTypeface.FromFile(path) : SKTypeface.Default;
                using var skFont = new SKFont(typeface, d._font.Size);
                using var paint = new SKPaint { Color = SKColors.White, IsAntialias = true };
                using var mask = new SKBitmap(new SKImageInfo(frame.Width, frame.Height, SKColorType.Alpha8, SKAlphaType.Premul));
                using (var canvas = new SKCanvas(mask))
                {
                    canvas.Clear(SKColors.Transparent);
                    // Skia's ascent is negative, so with ascent -18 and Y 10 the baseline lands at
                    // 28 and the line's top at 10. The text is drawn as one run, and line breaks
                    // do not start new lines as they do in ImageSharp.Drawing.
                    canvas.DrawText(d._text, d._location.X, d._location.Y - skFont.Metrics.Ascent, skFont, paint);
                }

                var ink = d._color.ToPixel<Rgba32>();
                for (int y = 0; y < frame.Height; y++)
                {
                    for (int x = 0; x < frame.Width; x++)
                    {
                        float coverage = mask.GetPixel(x, y).Alpha / 255f * ink.A / 255f;
                        if (coverage <= 0) continue;

                        Rgba32 under = default;
                        frame[x, y].ToRgba32(ref under);
                        var blended = new Rgba32(
                            (byte)(under.R + (ink.R - under.R) * coverage),
                            (byte)(under.G + (ink.G - under.G) * coverage),
                            (byte)(under.B + (ink.B - under.B) * coverage),
                            (byte)(under.A + (255 - under.A) * coverage));
                        var pixel = default(TPixel);
                        pixel.FromRgba32(blended);
                        frame[x, y] = pixel;
                    }
                }
            }
        }
    }
}
