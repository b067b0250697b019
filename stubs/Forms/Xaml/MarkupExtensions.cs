// Stand-in for Xamarin.Forms.Xaml: the markup extension interfaces and the extensions that XAML and the app's
// hand-written compiled XAML use (Binding, StaticResource, RelativeSource, x:Reference), plus the XAML attributes.
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        object TargetProperty { get; }
    }

    // The object being set and its parents, innermost first (what StaticResource searches).
    public interface IProvideParentValues : IProvideValueTarget
    {
        System.Collections.Generic.IEnumerable<object> ParentObjects { get; }
    }

    public interface IReferenceProvider
    {
        object FindByName(string name);
    }

    public interface IXamlTypeResolver { }

    public interface IXmlLineInfoProvider
    {
        IXmlLineInfo XmlLineInfo { get; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, IXmlLineInfo xmlInfo = null, Exception innerException = null)
            : base(xmlInfo != null && xmlInfo.HasLineInfo() ? $"Position {xmlInfo.LineNumber}:{xmlInfo.LinePosition}. {message}" : message, innerException)
            => XmlInfo = xmlInfo;

        public IXmlLineInfo XmlInfo { get; }
    }

    public class XmlLineInfo : IXmlLineInfo
    {
        public XmlLineInfo(int linenumber, int lineposition) { LineNumber = linenumber; LinePosition = lineposition; }
        public bool HasLineInfo() => true;
        public int LineNumber { get; }
        public int LinePosition { get; }
    }

    public enum XamlCompilationOptions { Skip = 1 << 0, Compile = 1 << 1 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) => XamlCompilationOptions = xamlCompilationOptions;
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    // Ties an embedded .xaml (ResourceId) and its path in the project (Path, e.g. "Views/X.xaml") to its class.
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XamlResourceIdAttribute : Attribute
    {
        public XamlResourceIdAttribute(string resourceId, string path, Type type) { ResourceId = resourceId; Path = path; Type = type; }
        public string ResourceId { get; set; }
        public string Path { get; set; }
        public Type Type { get; set; }

        public static XamlResourceIdAttribute ForType(Type type) => type.Assembly.GetCustomAttributes<XamlResourceIdAttribute>().FirstOrDefault(a => a.Type == type);
    }

    [ContentProperty(nameof(Path))]
    public sealed class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = ".";
        public BindingMode Mode { get; set; } = BindingMode.Default;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }

        /// <summary>
        /// Xamarin.Forms' BindingExtension also carries FallbackValue, TargetNullValue and
        /// UpdateSourceEventName, but this stub passes on only the six values above and ignores
        /// serviceProvider.
        /// </summary>
        BindingBase IMarkupExtension<BindingBase>.ProvideValue(IServiceProvider serviceProvider)
            => new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ((IMarkupExtension<BindingBase>)this).ProvideValue(serviceProvider);
    }

    [ContentProperty(nameof(Mode))]
    public sealed class RelativeSourceExtension : IMarkupExtension<RelativeBindingSource>
    {
        public RelativeBindingSourceMode Mode { get; set; }

        /// <summary>
        /// Xamarin.Forms also supports FindAncestor and FindAncestorBindingContext with
        /// AncestorType and AncestorLevel, but here any mode other than TemplatedParent gives Self.
        /// </summary>
        RelativeBindingSource IMarkupExtension<RelativeBindingSource>.ProvideValue(IServiceProvider serviceProvider)
            => Mode == RelativeBindingSourceMode.TemplatedParent ? RelativeBindingSource.TemplatedParent : RelativeBindingSource.Self;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ((IMarkupExtension<RelativeBindingSource>)this).ProvideValue(serviceProvider);
    }

    [ContentProperty(nameof(Key))]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        // The resources of the objects being built (innermost first), then the target's parents, then the Application.
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null serviceProvider is tolerated here and the lookup goes on, whereas
            // Xamarin.Forms throws ArgumentNullException for it.
            var target = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            object value;
            foreach (var parent in (target as IProvideParentValues)?.ParentObjects ?? Enumerable.Empty<object>())
            {
                var resources = parent as ResourceDictionary ?? ((parent as IResourcesProvider)?.IsResourcesCreated == true ? ((IResourcesProvider)parent).Resources : null);
                if (resources != null && resources.TryGetValue(Key, out value))
                    return value;
            }
            if (target?.TargetObject is Element element && ResourcesExtensions.TryGetResource(element, Key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(Key, out value))
                return value;
            var info = (serviceProvider?.GetService(typeof(IXmlLineInfoProvider)) as IXmlLineInfoProvider)?.XmlLineInfo;
            throw new XamlParseException($"StaticResource not found for key {Key}", info);
        }
    }

    [ContentProperty(nameof(Name))]
    public sealed class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var value = (serviceProvider?.GetService(typeof(IReferenceProvider)) as IReferenceProvider)?.FindByName(Name);
            if (value != null)
                return value;
            var info = (serviceProvider?.GetService(typeof(IXmlLineInfoProvider)) as IXmlLineInfoProvider)?.XmlLineInfo;
            // This stub throws UnresolvedReferenceException, a XamlParseException subclass, so the
            // loader can postpone the assignment, whereas Xamarin.Forms throws a plain
            // XamlParseException.
            throw new UnresolvedReferenceException($"Can not find the object referenced by `{Name}`", info);
        }
    }

    // x:Reference to a name that is not (yet) registered: the loader retries it once the tree is built.
    class UnresolvedReferenceException : XamlParseException
    {
        public UnresolvedReferenceException(string message, IXmlLineInfo info) : base(message, info) { }
    }
}
