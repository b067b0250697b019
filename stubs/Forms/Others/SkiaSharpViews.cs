// Stand-in for SkiaSharp.Views.Forms: SKCanvasView paints through the real SkiaSharp on an offscreen surface of the
// view's size (its size request, else its parents', else its laid-out size) when shown and on InvalidateSurface;
// the view takes that size (its Bounds); Snapshot keeps the last picture.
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
        private EventHandler<SKPaintSurfaceEventArgs> _paintSurface;

        // A view on screen is painted as soon as it has a painter (and again when it moves to another parent).
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface
        {
            add
            {
                _paintSurface += value;
                if (Parent != null) InvalidateSurface();
            }
            remove => _paintSurface -= value;
        }

        // The picture painted last (the device and tests look at it).
        public SKImage Snapshot { get; private set; }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null && _paintSurface != null) InvalidateSurface();
        }

        /// <summary>
        /// Paints at once, inside this call, while SkiaSharp.Views.Forms only asks the platform to
        /// redraw and raises PaintSurface later.
        /// </summary>
        public void InvalidateSurface()
        {
            double Size(Func<VisualElement, double> request, double actual)
            {
                for (var e = (Element)this; e != null; e = e.Parent)
                    if (e is VisualElement v && request(v) > 0) return request(v);
                return actual > 0 ? actual : 1;
            }
            var info = new SKImageInfo((int)Math.Ceiling(Size(v => v.SizeRequest.Width, Width)), (int)Math.Ceiling(Size(v => v.SizeRequest.Height, Height)));
            SetValueCore(WidthProperty, (double)info.Width, Origin.Style); // laid out at the size it paints
            SetValueCore(HeightProperty, (double)info.Height, Origin.Style);
            using var surface = SKSurface.Create(info);
            _paintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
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
