// Stand-in for SkiaSharp.Views.Forms: SKCanvasView paints through the real SkiaSharp on an offscreen surface of the
// view's size (its own, else its parent's) whenever InvalidateSurface is called; Snapshot keeps the last picture.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public SKSize CanvasSize { get; private set; }

        // The picture painted last (the device and tests look at it).
        public SKImage Snapshot { get; private set; }

        public void InvalidateSurface()
        {
            double Size(Func<VisualElement, double> actual, Func<VisualElement, double> request)
            {
                for (var e = (Element)this; e != null; e = e.Parent)
                    if (e is VisualElement v && (actual(v) > 0 || request(v) > 0)) return actual(v) > 0 ? actual(v) : request(v);
                return 1;
            }
            var info = new SKImageInfo((int)Math.Ceiling(Size(v => v.Width, v => v.WidthRequest)), (int)Math.Ceiling(Size(v => v.Height, v => v.HeightRequest)));
            CanvasSize = new SKSize(info.Width, info.Height);
            using var surface = SKSurface.Create(info);
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            Snapshot?.Dispose();
            Snapshot = surface.Snapshot();
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) =>
            new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));

        public static SKRect ToSKRect(this Rectangle rect) => SKRect.Create((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
    }
}
