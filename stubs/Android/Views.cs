// Stand-in for Mono.Android's Android.Views and Android.Widget: a tree of views with ids, clicks and touches,
// and the LayoutInflater that builds it from the app's layout XML (embedded as Resources/layout/<name>.xml).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Java.Lang;

namespace Android.Views
{
    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public bool Clickable { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public IViewParent Parent { get; internal set; }

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;

        public bool CallOnClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch == null) return OnTouchEvent(e);
            var args = new TouchEventArgs(true, e);
            Touch(this, args);
            return args.Handled;
        }

        /// <summary>
        /// This gives false even for a clickable view, unlike Android, where a clickable view
        /// consumes the touch and returns true.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        internal virtual View Find(int id) => Id == id ? this : null;

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }
    }

    /// <summary>
    /// DispatchTouchEvent is not overridden, so a touch on a group never reaches its children,
    /// unlike Android, which passes it down to the child under the touch.
    /// </summary>
    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => _children[index];

        public void AddView(View child)
        {
            _children.Add(child);
            child.Parent = this;
        }

        /// <summary>
        /// The request stops here, unlike Android, which also passes it up to the group's own
        /// parent.
        /// </summary>
        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }

        internal override View Find(int id) => base.Find(id) ?? _children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }

    public enum MotionEventActions { Down = 0, Up = 1 }

    public class MotionEvent : Java.Lang.Object
    {
        private float _x, _y;
        public MotionEventActions ActionMasked { get; private set; }
        public float GetX() => _x;
        public float GetY() => _y;
        public void OffsetLocation(float deltaX, float deltaY) { _x += deltaX; _y += deltaY; }
        public static MotionEvent Obtain(MotionEvent other) => (MotionEvent)other.MemberwiseClone();
        public void Recycle() { } // no pool here: a copy is left to the garbage collector
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        private readonly Context _context;

        public LayoutInflater(Context context) { _context = context; }

        public View Inflate(int resource, ViewGroup root)
        {
            var layout = ResourceIdManager.Find("Layout", resource);
            var path = $"Resources/layout/{layout.Name}.xml";
            using var xml = layout.DeclaringType.Assembly.GetManifestResourceStream(path)
                ?? throw new ArgumentException("layout not embedded: " + path);
            var view = Build(XDocument.Load(xml).Root);
            if (root == null) return view;
            root.AddView(view);
            return root;
        }

        private View Build(XElement e)
        {
            var name = e.Name.LocalName.Split('.').Last();
            // Only the element name and android:id are read, so attributes such as
            // android:clickable or android:text are ignored and Clickable stays false, unlike
            // Android. An unknown tag becomes a plain ViewGroup or View depending on whether it
            // has children.
            var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(View).IsAssignableFrom(t))
                ?? (e.HasElements ? typeof(ViewGroup) : typeof(View));
            var view = (View)Activator.CreateInstance(type, _context);
            var id = (string)e.Attribute(A + "id");
            if (id != null) view.Id = ResourceIdManager.Id(id.Substring(id.IndexOf('/') + 1));
            foreach (var child in e.Elements()) ((ViewGroup)view).AddView(Build(child));
            return view;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public enum BufferType { Spannable }

        public ICharSequence TextFormatted { get; private set; } = new SpannableString("");

        public string Text
        {
            get => TextFormatted.ToString();
            set => TextFormatted = new SpannableString(value ?? "");
        }

        public void SetText(ICharSequence text, BufferType type) => TextFormatted = text;

        /// <summary>
        /// The colour is ignored, unlike Android, which applies it to link text.
        /// </summary>
        public void SetLinkTextColor(Color color) { }

        public IMovementMethod MovementMethod { get; set; }
    }
}
