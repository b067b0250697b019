// Stand-in for Xamarin.Forms: DataTemplate, ControlTemplate, DataTemplateSelector, and the templated views
// (TemplatedView, ContentView) whose template content knows its TemplatedParent.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public interface IDataTemplate
    {
        Func<object> LoadTemplate { get; set; }
    }

    public class ElementTemplate : IDataTemplate
    {
        protected ElementTemplate() { }

        protected ElementTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }

        public Func<object> LoadTemplate { get; set; }

        public object CreateContent()
        {
            if (this is DataTemplateSelector) throw new InvalidOperationException("Cannot call CreateContent directly on a DataTemplateSelector");
            // When LoadTemplate is null this stub returns null, unlike Xamarin.Forms, which throws
            // InvalidOperationException; TemplateChanged then treats the template as empty.
            return LoadTemplate?.Invoke();
        }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
    }

    public class ControlTemplate : ElementTemplate
    {
        /// <summary>
        /// Xamarin.Forms also has ControlTemplate(Type) and ControlTemplate(Func&lt;object&gt;)
        /// constructors, but this stub has only the parameterless one, so LoadTemplate is set after
        /// construction, as the XAML loader does.
        /// </summary>
        public ControlTemplate() { }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var t = OnSelectTemplate(item, container);
            while (t is DataTemplateSelector s) t = s.OnSelectTemplate(item, container);
            return t;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);

        internal static DataTemplate Select(DataTemplate template, object item, BindableObject container) =>
            template is DataTemplateSelector s ? s.SelectTemplate(item, container) : template;
    }

    public class TemplatedView : Layout
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create(nameof(ControlTemplate), typeof(ControlTemplate),
            typeof(TemplatedView), null, propertyChanged: (b, o, n) => ((TemplatedView)b).TemplateChanged());

        private Element _templateRoot;

        public ControlTemplate ControlTemplate
        {
            get => (ControlTemplate)GetValue(ControlTemplateProperty);
            set => SetValue(ControlTemplateProperty, value);
        }

        internal Element TemplateRoot => _templateRoot;

        private void TemplateChanged()
        {
            if (_templateRoot != null) { RemoveLogicalChild(_templateRoot); _templateRoot.Discard(); }
            _templateRoot = null;
            var content = ControlTemplate?.CreateContent() as Element;
            if (content == null) { ContentChanged(); return; }
            content.TemplatedParent = this;
            _templateRoot = content;
            ContentChanged();
            AddLogicalChild(content);
            ApplyRelative(content);
        }

        private static void ApplyRelative(Element e)
        {
            e.ApplyBindings(true);
            foreach (var c in e.LogicalChildrenAll) ApplyRelative(c);
        }

        internal virtual void ContentChanged() { }
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : TemplatedView
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => ((ContentView)b).SetContent((View)o, (View)n));

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        private void SetContent(View old, View content)
        {
            if (old != null) RemoveLogicalChild(old);
            ContentChanged();
        }

        // Without a template the content is shown directly; with one, only the template's content is.
        internal override void ContentChanged()
        {
            var content = Content;
            if (TemplateRoot == null)
            {
                if (content != null && content.Parent != this) AddLogicalChild(content);
            }
            else if (content != null && content.Parent == this) RemoveLogicalChild(content);
        }

        internal override IEnumerable<Element> LogicalChildrenAll
        {
            get
            {
                foreach (var c in base.LogicalChildrenAll) yield return c;
                if (TemplateRoot != null && Content != null && Content.Parent == null) yield return Content;
            }
        }
    }
}
