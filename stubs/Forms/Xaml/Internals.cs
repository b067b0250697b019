// Stand-in for Xamarin.Forms.Xaml: the service providers handed to markup extensions (Xamarin.Forms.Xaml.Internals)
// and VisualDiagnostics, as the runtime loader and the app's hand-written compiled XAML build them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml.Internals
{
    public class XamlServiceProvider : IServiceProvider
    {
        readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public object GetService(Type serviceType) => _services.TryGetValue(serviceType, out var service) ? service : null;

        public void Add(Type type, object service) => _services[type] = service;
    }

    // objectAndParents: the target, then its parents (innermost first); names are looked up in the given scope,
    // then in the scopes of those parents.
    public class SimpleValueTargetProvider : IProvideParentValues, IReferenceProvider
    {
        readonly object[] _objectAndParents;
        readonly INameScope _scope;

        public SimpleValueTargetProvider(object[] objectAndParents, object targetProperty, INameScope scope)
        {
            _objectAndParents = objectAndParents;
            TargetProperty = targetProperty;
            _scope = scope;
        }

        public object TargetObject => _objectAndParents.FirstOrDefault();
        public object TargetProperty { get; }
        public IEnumerable<object> ParentObjects => _objectAndParents;

        public object FindByName(string name)
        {
            var scopes = new[] { _scope }.Concat(_objectAndParents.OfType<BindableObject>().Select(NameScope.GetNameScope));
            return scopes.Where(s => s != null).Select(s => s.FindByName(name)).FirstOrDefault(o => o != null);
        }
    }

    // The app's compiled XAML registers a type resolver over its namespaces; no markup extension here asks for it.
    public class XmlNamespaceResolver
    {
        public void Add(string prefix, string ns) { }
    }

    public class XamlTypeResolver : IXamlTypeResolver
    {
        public XamlTypeResolver(XmlNamespaceResolver namespaceResolver, Assembly currentAssembly) { }
    }

    public class XmlLineInfoProvider : IXmlLineInfoProvider
    {
        public XmlLineInfoProvider(IXmlLineInfo xmlLineInfo) => XmlLineInfo = xmlLineInfo;
        public IXmlLineInfo XmlLineInfo { get; }
    }
}

namespace Xamarin.Forms.Xaml.Diagnostics
{
    public static class VisualDiagnostics
    {
        // Where a value was written in XAML; kept for nobody but the compiled code's calls (no debugger here).
        public static void RegisterSourceInfo(object target, Uri uri, int lineNumber, int linePosition) { }
    }
}
