using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace UXForms
{
    /// <summary>
    /// Decorable by setting borders, roundings and background.
    /// </summary>
    [ContentProperty("Content")]
    public class UXView : Grid
    {
        protected View m_contentLayer;
        protected SKCanvasView m_bgLayer = new SKCanvasView();

        /// <summary>
        /// -1 means unset. The value is a fraction of the parent's width and is applied only in
        /// OnParentSet.
        /// </summary>
        public double RelativeSize { get; set; } = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="UXView"/> class.
        /// </summary>
        public UXView()
        {
            // The background canvas is added first so it stays at index 0, under the content. The
            // Content setter relies on the content always sitting at index 1.
            this.Children.Add(m_bgLayer);
            m_bgLayer.PaintSurface += DrawBackground;
        }

        /// <summary>
        /// Gets or sets the content of this <see cref="UXView"/>.
        /// </summary>
        /// <value>The content.</value>
        public View Content
        {
            get => m_contentLayer;
            set
            {
                // Clearing Content that was never set leaves the children untouched.
                if (value == null && m_contentLayer == null)
                    return;
                if (value == null)
                {
                    this.Children.RemoveAt(1);
                    m_contentLayer = null;
                    return;
                }

                // The first assignment inserts at index 1. Later ones replace that child in place,
                // so the background stays below.
                if (m_contentLayer == null)
                    this.Children.Insert(1, value);
                else
                    this.Children[1] = value;

                m_contentLayer = value;
            }
        }

        /// <summary>
        /// Sets the corner radius of the background
        /// </summary>
        public int CornerRadius
        {
            get => (int)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the background.
        /// </summary>
        /// <value>The background color.</value>
        public new Color BackgroundColor
        {
            // Shadows the inherited property, so this color is painted inside the outline by
            // DrawBackground rather than by the Grid.
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the border.
        /// </summary>
        /// <value>The color of the border.</value>
        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the width of the border
        /// </summary>
        /// <value>The width of the border in dp</value>
        public int BorderWidth
        {
            get => (int)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        /// <summary>
        /// Gets or sets the corner to round.
        /// </summary>
        /// <value>The corner to round.</value>
        public Corner CornerToRound
        {
            get => (Corner)GetValue(CornerToRoundProperty);
            set => SetValue(CornerToRoundProperty, value);
        }

        /// <summary>
        /// Gets or sets the width of the view's column.
        /// </summary>
        public new double WidthRequest
        {
            // Shadows the inherited request. A value other than -1 becomes a fixed column width
            // instead of a size request.
            get => (double)GetValue(WidthRequestProperty);
            set => SetValue(WidthRequestProperty, value);
        }

        /// <summary>
        /// Gets or sets the height of the view's row.
        /// </summary>
        public new double HeightRequest
        {
            get => (double)GetValue(HeightRequestProperty);
            set => SetValue(HeightRequestProperty, value);
        }

        protected SKPath BackgroundPath { get; set; }


        /// <summary>
        /// Current Density
        /// </summary>
        public static float Density { get; set; }

        /// <summary>
        /// Draws the background fill and the border of the <see cref="UXView"/> according to its settings.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        protected virtual void DrawBackground(object sender, SKPaintSurfaceEventArgs args)
        {
            // Runs again whenever a decoration property changes, because each property's change
            // callback invalidates this surface.
            var canvas = args.Surface.Canvas;
            // Clearing first keeps an earlier, larger or opaque outline from showing when the
            // shape shrinks or turns transparent.
            canvas.Clear();
            // Widths and radii are in dp and are scaled to pixels by the static Density. Until
            // Density is assigned it is 0, so border and corners draw with zero size.
            var borderWidth = BorderWidth * Density;
            using var paintFill = new SKPaint
            {
                Color = BackgroundColor.ToSKColor(),
                Style = SKPaintStyle.Fill
            };
            using var paintStroke = new SKPaint
            {
                Color = BorderColor.ToSKColor(),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = borderWidth
            };
            var cornerRadius = CornerRadius * UXView.Density;
            var corners = CornerToRound;
            
            // The outline is inset by half the stroke, because the stroke is centered on the path
            // and would otherwise be clipped. For example, BorderWidth 2 at Density 3 gives a 6 px
            // stroke inset 3 px on each side.
            var left = borderWidth / 2f;
            var top = borderWidth / 2f;
            var right = args.Info.Width - borderWidth / 2f;
            var bottom = args.Info.Height - borderWidth / 2f;
            var path = new SKPath();

            // Top side
            path.MoveTo(left + cornerRadius, top);
            // CornerToRound is tested by divisibility: 2 is top-left, 3 top-right, 5 bottom-right
            // and 7 bottom-left. A combination is their product, so 6 rounds both top corners. A
            // value of 0 passes every test and rounds all four.
            if ((int)corners % 3 == 0) // Top Right corner is rounded
            {
                path.LineTo(right - cornerRadius, top);
                // The control points sit on the start point and on the square corner, so the curve
                // bends into the corner and ends cornerRadius below it.
                path.CubicTo(right - cornerRadius, top, right, top, right, top + cornerRadius);
            }
            else
            {
                path.LineTo(right, top);
                // A square corner still ends cornerRadius along the next side, so every side
                // starts where a rounded corner would have ended.
                path.LineTo(right, top + cornerRadius);
            }

            // right side
            if ((int)corners % 5 == 0) // Bottom Right is rounded
            {
                path.LineTo(right, bottom - cornerRadius);
                path.CubicTo(right, bottom - cornerRadius, right, bottom, right - cornerRadius, bottom);
            }
            else
            {
                path.LineTo(right, bottom);
                path.LineTo(right - cornerRadius, bottom);
            }

            // bottom side
            if ((int)corners % 7 == 0) // Bottom Left corner is rounded
            {
                path.LineTo(left + cornerRadius, bottom);
                path.CubicTo(left + cornerRadius, bottom, left, bottom, left, bottom - cornerRadius);
            }
            else
            {
                path.LineTo(left, bottom);
                path.LineTo(left, bottom - cornerRadius);
            }

            // left side
            if ((int)corners % 2 == 0) // Top Left corner is rounded
            {
                path.LineTo(left, top + cornerRadius);
                path.CubicTo(left, top + cornerRadius, left, top, left + cornerRadius, top);
            }
            else
            {
                path.LineTo(left, top);
                path.LineTo(left + cornerRadius, top);
            }

            // Only the latest outline is kept for subclasses. The previous one is disposed before
            // it is replaced.
            BackgroundPath?.Dispose();
            BackgroundPath = path;
            // The fill is drawn before the stroke so the border stays on top.
            canvas.DrawPath(path, paintFill);
            canvas.DrawPath(path, paintStroke);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            var parent = Parent as View;
            // This runs only when the parent changes, not when the parent resizes. A parent that
            // has not been laid out yet reports a negative Width, and then the request is skipped.
            if (parent != null && RelativeSize != -1 && parent.Width >= 0)
            {
                // For example, a parent width of 300 with RelativeSize 0.5 gives a 150 column.
                this.WidthRequest = parent.Width * RelativeSize;
            }
        }

        /// <summary>
        /// Identifies the <see cref="WidthRequest"/> dependency property.
        /// </summary>
        public static BindableProperty WidthRequestProperty = BindableProperty.Create("WidthRequest", typeof(double), typeof(UXView), (double)-1, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
            {
                var newWidth = (double)newValue;
                var view = bindable as UXView;
                // -1 is the default, meaning unset. It leaves the existing column definitions as
                // they are.
                if (newWidth == -1)
                    return;
                // All columns are replaced by one fixed-width column, shared by the background and
                // the content.
                view.ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(newWidth) } };
                view.InvalidateLayout();
            });

        /// <summary>
        /// Identifies the <see cref="HeightRequest"/> dependency property.
        /// </summary>
        public static BindableProperty HeightRequestProperty = BindableProperty.Create("HeightRequest", typeof(double), typeof(UXView), (double)-1, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
            {
                var newHeight = (double)newValue;
                var view = bindable as UXView;
                if (newHeight == -1)
                    return;
                // All rows are replaced by one fixed-height row, shared by the background and the
                // content.
                view.RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = new GridLength(newHeight) } };
                view.InvalidateLayout();
            });

        /// <summary>
        /// Identifies the <see cref="CornerRadius"/> dependency property.
        /// </summary>
        public static BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(int), typeof(UXView), 0, BindingMode.OneWay,
            null, (bindable, oldValue, newValue) => (bindable as UXView).m_bgLayer.InvalidateSurface());

        /// <summary>
        /// Identifies the <see cref="BackgroundColor"/> dependency property.
        /// </summary>
        public static BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(UXView), Color.Transparent, BindingMode.OneWay,
            null, (bindable, oldValue, newValue) => (bindable as UXView).m_bgLayer.InvalidateSurface());

        /// <summary>
        /// Identifies the <see cref="BorderColor"/> dependency property.
        /// </summary>
        public static BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(UXView), Color.Transparent, BindingMode.OneWay,
            null, (bindable, oldValue, newValue) => (bindable as UXView).m_bgLayer.InvalidateSurface());
        
        /// <summary>
        /// Identifies the <see cref="BorderWidth"/> dependency property.
        /// </summary>
        public static BindableProperty BorderWidthProperty = BindableProperty.Create("BorderWidth", typeof(int), typeof(UXView), 0, BindingMode.OneWay,
            null, (bindable, oldValue, newValue) => (bindable as UXView).m_bgLayer.InvalidateSurface());

        /// <summary>
        /// Identifies the <see cref="CornerToRound"/> dependency property.
        /// </summary>
        public static BindableProperty CornerToRoundProperty = BindableProperty.Create("CornerToRound", typeof(Corner), typeof(UXView), Corner.None, BindingMode.OneWay,
            null, (bindable, oldValue, newValue) => (bindable as UXView).m_bgLayer.InvalidateSurface());
    }
}
