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

    public class XmlNamespaceResolver : IXmlNamespaceResolver
    {
        readonly Dictionary<string, string> _namespaces = new Dictionary<string, string>();

        public void Add(string prefix, string ns) => _namespaces[prefix] = ns;
        public IDictionary<string, string> GetNamespacesInScope(XmlNamespaceScope scope) => _namespaces;
        public string LookupNamespace(string prefix) => _namespaces.TryGetValue(prefix ?? "", out var ns) ? ns : null;
        public string LookupPrefix(string namespaceName) => _namespaces.FirstOrDefault(p => p.Value == namespaceName).Key;
    }

    // Resolves "prefix:Type" (or "Type" in the default namespace) through the XAML namespaces.
    public class XamlTypeResolver : IXamlTypeResolver
    {
        readonly IXmlNamespaceResolver _namespaceResolver;

        public XamlTypeResolver(IXmlNamespaceResolver namespaceResolver, Assembly currentAssembly) => _namespaceResolver = namespaceResolver;

        public Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null) =>
            TryResolve(qualifiedTypeName, out var type) ? type : throw new XamlParseException($"Type {qualifiedTypeName} not found",
                (serviceProvider?.GetService(typeof(IXmlLineInfoProvider)) as IXmlLineInfoProvider)?.XmlLineInfo);

        public bool TryResolve(string qualifiedTypeName, out Type type)
        {
            var i = qualifiedTypeName.IndexOf(':');
            var ns = _namespaceResolver.LookupNamespace(i < 0 ? "" : qualifiedTypeName.Substring(0, i));
            type = ns == null ? null : XamlLoader.FindType(ns, qualifiedTypeName.Substring(i + 1));
            return type != null;
        }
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
