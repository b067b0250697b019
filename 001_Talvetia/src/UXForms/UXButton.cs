using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace UXForms
{
    /// <summary>
    /// UXView that fires its <see cref="Command"/> when tapped
    /// </summary>
    public class UXButton : UXView
    {
        #region Payloads
        /// <summary>
        /// Occurs when the UXTappable shall start handling its touch interactions
        /// </summary>
        public event EventHandler<IEnumerable<SKPoint>> OnTouchesBegan;

        /// <summary>
        /// Occurs when the UXTappable's touch interactions has been moved
        /// </summary>
        public event EventHandler<IEnumerable<SKPoint>> OnTouchesMoved;

        /// <summary>
        /// Occurs when the UXTappable's touch interactions has been ended
        /// </summary>
        public event EventHandler<IEnumerable<SKPoint>> OnTouchesEnded;

        /// <summary>
        /// Occurs when the UXTappable's touch interactions was cancelled
        /// </summary>
        public event EventHandler<IEnumerable<SKPoint>> OnTouchesCancelled;
        #endregion

        #region Dependency Properties
        /// <summary>
        /// Identifies the <see cref="Command"/> dependency property.
        /// </summary>
        public static BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand),
            typeof(UXButton), null, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
            {
                // Moves the CanExecuteChanged subscription from the old command to the new one. It
                // then runs the handler once, so IsEnabled matches the new command immediately.
                var tappable = bindable as UXButton;
                var newCommand = newValue as ICommand;
                var oldCommand = oldValue as ICommand;
                EventHandler handler = (sender, args) =>
                 {
                     // CanExecute is re-evaluated only when Command is set or raises
                     // CanExecuteChanged. Changing CommandParameter alone does not trigger it.
                     tappable.IsEnabled = newCommand.CanExecute(tappable.CommandParameter);
                 };
                
                // The stored handler is the one subscribed to the previous command, so it has to
                // be removed before it is replaced.
                if (oldCommand != null)
                    oldCommand.CanExecuteChanged -= tappable.m_canExecuteChangedHandler;
                // With a null command, IsEnabled keeps its last value.
                if (newCommand == null)
                    return;

                tappable.m_canExecuteChangedHandler = handler;
                newCommand.CanExecuteChanged += handler;
                handler(null, null);

            });

        /// <summary>
        /// Identifies the <see cref="CommandParameter"/> dependency property.
        /// </summary>
        public static BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter",
            typeof(object), typeof(UXButton), null);

        /// <summary>
        /// Identifies the <see cref="IsEnabled"/> dependency property.
        /// </summary>
        public static BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool),
            typeof(UXButton), true, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
            {
                var tappable = bindable as UXButton;
                if (tappable == null)
                    return;
                // A disabled button shows at 40% opacity. The cast sets VisualElement.IsEnabled,
                // which this class's own IsEnabled hides.
                tappable.Opacity = (bool)newValue ? 1 : 0.4;
                ((VisualElement)tappable).IsEnabled = (bool)newValue;
            });
        #endregion

        private bool m_isPressed = false;
        private EventHandler m_canExecuteChangedHandler;

        protected SKCanvasView m_animationLayer;
        private float m_circleRadius;
        private byte m_overlayAlpha;

        private Animation m_circleAnimation;
        private Animation m_overlayAnimation;

        /// <summary>
        /// Initializes a new instance of the <see cref="UXButton"/>.
        /// </summary>
		public UXButton()
        {
            m_animationLayer = new SKCanvasView
            {
                BackgroundColor = Color.Transparent
            };
            this.Children.Add(m_animationLayer);

            // The radius runs from 1 to 200 while alpha is 200 minus the radius: 199 at radius 1
            // and 0 at 200, so the ripple fades as it grows.
            m_circleAnimation = new Animation((rad) =>
            {
                CircleRadius = (float)rad;
                CircleAlpha = (byte)(200 - rad);
            }, 1, 200);

            // The overlay alpha climbs from 1 to 120 over 700 ms, once committed in
            // OnTouchesBegan.
            m_overlayAnimation = new Animation((alpha) =>
            {
                OverlayAlpha = (byte)alpha;
            }, 1, 120);

            m_animationLayer.PaintSurface += DrawAnimation;
            // m_isPressed gates the other three handlers, so the completion ripple runs at most
            // once per press.
            this.OnTouchesBegan += (sender, args) =>
            {
                m_isPressed = true;
                m_overlayAnimation.Commit(this, "OverlayAnimation", 30, 700, Easing.Linear);
            };

            this.OnTouchesMoved += (sender, args) =>
             {
                 if (!m_isPressed)
                     return;

                 var lastLocation = args.FirstOrDefault();
                 // Points still inside m_bgLayer keep the press. The first move outside ends it
                 // without executing Command.
                 if (m_bgLayer.Bounds.ToSKRect().Contains(lastLocation))
                     return;

                 m_isPressed = false;
                 TouchCompletationHandler(lastLocation);
             };

            this.OnTouchesCancelled += (sender, args) =>
             {
                 if (!m_isPressed)
                     return;
                 m_isPressed = false;
                 TouchCompletationHandler(args.FirstOrDefault());
             };

            this.OnTouchesEnded += (sender, args) =>
            {
                if (!m_isPressed)
                    return;
                m_isPressed = false;
                TouchCompletationHandler(args.FirstOrDefault());

                // Fire the Command (if set) only if the Touch has being released on the UXTappable boundaries
                this.Command?.Execute(this.CommandParameter);
            };
		}

        #region Virtual Events Methods
        /// <summary>
        /// Begins touch interaction handling on the control
        /// </summary>
        /// <param name="points">the pressed location</param>
        public virtual bool TouchesBegan(IEnumerable<SKPoint> points)
        {
            // Returns false when no handler is attached. The constructor attaches one to each of
            // the four events.
            if (this.OnTouchesBegan == null)
                return false;

            this.OnTouchesBegan(this, points);
            return true;
        }

        /// <summary>
        /// Keeps processing the touch interactions happening on this control
        /// </summary>
        /// <param name="points">the touch moving location</param>
        public virtual bool TouchesMoved(IEnumerable<SKPoint> points)
        {
            if (this.OnTouchesMoved == null)
                return false;
            this.OnTouchesMoved(this, points);
            return true;
        }

        /// <summary>
        /// Cancellation on the interaction handling, because either touch has left the boundaries of the control or some other reason
        /// </summary>
        /// <param name="points">a cancelled touch location.</param>
        public virtual bool TouchesCancelled(IEnumerable<SKPoint> points)
        {
            if (this.OnTouchesCancelled == null)
                return false;
            this.OnTouchesCancelled(this, points);
            return true;
        }

        /// <summary>
        /// End of the touch interaction.
        /// </summary>
        /// <param name="points">a touch location where interaction has been ended</param>
        public virtual bool TouchesEnded(IEnumerable<SKPoint> points)
        {
            if (this.OnTouchesEnded == null)
                return false;
            this.OnTouchesEnded(this, points);
            return true;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// An <see cref="ICommand"/> that's fired when the UXTappable is Tapped and 'released'.
        /// </summary>
        /// <value>The command.</value>
        public ICommand Command 
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the command parameter.
        /// </summary>
        /// <value>The command parameter.</value>
        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Gets or sets if the control is enabled or not
        /// </summary>
        public bool IsEnabled 
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }
        #endregion

        #region Private Properties
        private SKPoint CircleCenter { get; set; }

        private byte CircleAlpha { get; set; }

        private float CircleRadius 
        {
            get => m_circleRadius;
            set
            {
                m_circleRadius = value;
                // Every change redraws the layer, so each animation tick repaints.
                m_animationLayer.InvalidateSurface();
            }
        }

        private byte OverlayAlpha 
        {
            get => m_overlayAlpha;
            set 
            {
                m_overlayAlpha = value;
                m_animationLayer.InvalidateSurface();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The overlay is drawn while OverlayAlpha is above 0. The ripple appears only once
        /// TouchCompletationHandler resets it to 0.
        /// </summary>
        private void DrawAnimation(object sender, SKPaintSurfaceEventArgs args)
        {
            var canvas = args.Surface.Canvas;
            canvas.Clear();

            if (OverlayAlpha > 0) 
            {
                OverlayAnimation(canvas);
            } 
            else
            {
                CircleAnimation(canvas);
            }
        }
            
        private void CircleAnimation(SKCanvas canvas) 
        {
            // SKPoint.Empty is (0, 0), so a touch exactly at the origin also draws no ripple.
            if (CircleCenter.IsEmpty)
                return;
            
            using var paint = new SKPaint
            {
                Color = Color.DarkGray.ToSKColor().WithAlpha(CircleAlpha),
                Style = SKPaintStyle.Fill
            };
            // The center is scaled by Density, but the radius is not.
            canvas.DrawCircle(new SKPoint(CircleCenter.X * Density, CircleCenter.Y * Density), CircleRadius, paint);
        }

        private void OverlayAnimation(SKCanvas canvas)
        {
            using var paint = new SKPaint
            {
                Color = Color.DarkGray.ToSKColor().WithAlpha(OverlayAlpha),
                Style = SKPaintStyle.Fill
            };

            canvas.DrawPath(BackgroundPath, paint);
        }
            
        /// <summary>
        /// Aborts both animations so a new ripple restarts from radius 1 instead of overlapping the
        /// previous one.
        /// </summary>
        private void TouchCompletationHandler(SKPoint touchLocation)
        {
            this.AbortAnimation("OverlayAnimation");
            this.AbortAnimation("CircleFillAnimation");

            CircleCenter = touchLocation;
            // When the ripple finishes, clearing the center makes CircleAnimation draw nothing
            // until the next touch.
            m_circleAnimation.Commit(this, "CircleFillAnimation", 30, 200, Easing.Linear, (d, b) =>
            {
                CircleCenter = SKPoint.Empty;
                CircleRadius = 0;
            });
            // Zeroing the overlay after starting the ripple switches DrawAnimation over to the
            // circle.
            OverlayAlpha = 0;

        }
        #endregion

        #region Destructor
        ~UXButton()
        {
            this.OnTouchesBegan = null;
            this.OnTouchesEnded = null;
            this.OnTouchesMoved = null;
            this.OnTouchesCancelled = null;
            this.AbortAnimation("OverlayAnimation");
            this.AbortAnimation("CircleFillAnimation");
        }
        #endregion
    }
}
