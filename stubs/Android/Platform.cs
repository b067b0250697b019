// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, the activity that loads the Forms app, renderers found
// through Forms' [assembly: ExportRenderer] (Platform.CreateRendererWithContext), LabelRenderer, the AppCompat
// MasterDetailPageRenderer (a drawer) and ColorExtensions.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms
{
    public static class Forms
    {
        // Registers the renderers exported by the loaded assemblies (the head among them).
        public static void Init(Context activity, Bundle bundle)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                foreach (var export in a.GetCustomAttributes<ExportRendererAttribute>())
                    Platform.Android.Platform.Renderers[export.ElementType] = export.RendererType;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        internal static readonly Dictionary<Type, Type> Renderers = new Dictionary<Type, Type>();

        // The renderer exported for the element's type or its nearest base type, bound to the element; null if none.
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            for (var t = element.GetType(); t != null; t = t.BaseType)
            {
                if (Renderers.TryGetValue(t, out var type))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
                    renderer.SetElement(element);
                    return renderer;
                }
            }
            // Null here when no renderer matches; the real method falls back to a default
            // renderer.
            return null;
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public Application Application { get; private set; }

        protected void LoadApplication(Application application)
        {
            Application = application;
            application.SendStart();
        }

        protected override void OnPause() => Application?.SendSleep();
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement newElement) { NewElement = newElement; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : AViewGroup, IVisualElementRenderer
        where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        public void SetElement(VisualElement element)
        {
            if (Element != null) Element.PropertyChanged -= OnElementPropertyChanged;
            Element = (TView)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(Element));
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            if (Control == null) SetNativeControl(new AppCompatTextView(Context));
            Control.Text = e.NewElement?.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Text is mirrored to the TextView here; the real LabelRenderer also applies
            // font, colours and alignment.
            if (e.PropertyName == "Text") Control.Text = Element.Text;
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) => new global::Android.Graphics.Color(
            (byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class MasterDetailPageRenderer : global::Android.Support.V4.Widget.DrawerLayout, IVisualElementRenderer
    {
        public MasterDetailPageRenderer(Context context) : base(context) { }

        public VisualElement Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(old, element);
        }

        /// <summary>
        /// Empty here; the real renderer builds the drawer from the master and detail pages.
        /// </summary>
        protected virtual void OnElementChanged(VisualElement oldElement, VisualElement newElement) { }
    }
}
