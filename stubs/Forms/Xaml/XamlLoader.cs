// Stand-in for Xamarin.Forms.Xaml: the runtime XAML loader behind the generated InitializeComponent
// (Extensions.LoadFromXaml): reads the embedded .xaml named by [assembly: XamlResourceId] and builds its tree onto the view.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml.Internals;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var id = XamlResourceIdAttribute.ForType(callingType) ?? throw new XamlParseException($"No XamlResourceId for type {callingType}");
            using var stream = callingType.Assembly.GetManifestResourceStream(id.ResourceId)
                ?? throw new XamlParseException($"No embedded resource {id.ResourceId} for type {callingType}");
            new XamlLoader(callingType.Assembly, id.Path, view).Load(XDocument.Load(stream, LoadOptions.SetLineInfo).Root);
            return view;
        }

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            new XamlLoader(view.GetType().Assembly, null, view).Load(XDocument.Parse(xaml, LoadOptions.SetLineInfo).Root);
            return view;
        }
    }

    sealed class XamlLoader
    {
        const string X = "http://schemas.microsoft.com/winfx/2009/xaml", Forms = "http://xamarin.com/schemas/2014/forms", Prism = "http://prismlibrary.com";
        const BindingFlags Static = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        static readonly ConcurrentDictionary<string, Type> Types = new ConcurrentDictionary<string, Type>();
        readonly Assembly _assembly;
        readonly string _path;

        public XamlLoader(Assembly assembly, string path, object root) { _assembly = assembly; _path = path; RootObject = root; }

        public object RootObject { get; }

        // One level of the tree being built: its object, the level above, the name scope, and the x:Reference work left for the end.
        sealed class Ctx
        {
            public object Value;
            public Ctx Up;
            public INameScope Scope;
            public List<Action> Pending;
            public IEnumerable<object> Chain() { for (var c = this; c != null; c = c.Up) yield return c.Value; }
        }

        // What an attribute or property element names: a (bindable / attached) property or an event.
        sealed class Member
        {
            public string Name;
            public BindableProperty Bindable;
            public PropertyInfo Property;
            public MethodInfo Getter, Setter;
            public EventInfo Event;
            public Type Type;
            public object Target => (object)Bindable ?? Property;
        }

        public void Load(XElement element)
        {
            var scope = new NameScope();
            if (RootObject is BindableObject bindable) NameScope.SetNameScope(bindable, scope);
            var ctx = new Ctx { Value = RootObject, Scope = scope, Pending = new List<Action>() };
            Fill(element, RootObject, ctx, new HashSet<string>());
            RunPending(ctx);
        }

        static void RunPending(Ctx ctx)
        {
            foreach (var action in ctx.Pending) action();
        }

        /// <summary>
        /// Xamarin.Forms maps XML namespaces through XmlnsDefinition attributes and loads the
        /// assembly named in the assembly= part of clr-namespace. This stub uses fixed namespace
        /// lists, drops everything after the first ';', searches only assemblies already loaded in
        /// the AppDomain, and returns null for any other URI.
        /// </summary>
        internal static Type FindType(string uri, string name)
        {
            var namespaces = uri == Forms ? new[] { "Xamarin.Forms", "Xamarin.Forms.Xaml" }
                : uri == Prism ? new[] { "Prism.Mvvm", "Prism.Navigation.Xaml", "Prism.Behaviors", "Prism.Ioc" }
                : uri == X ? new[] { "System", "Xamarin.Forms.Xaml" }
                : uri.StartsWith("using:") ? new[] { uri.Substring(6) }
                : uri.StartsWith("clr-namespace:") ? new[] { uri.Substring(14).Split(';')[0].Trim() } : null;
            if (namespaces == null) return null;
            return Types.GetOrAdd(uri + "|" + name, _ => namespaces.SelectMany(n => AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(n + "." + name))).FirstOrDefault(t => t != null));
        }

        static bool IsXamlNamespace(string uri) => uri == Forms || uri == Prism || uri == X || uri.StartsWith("using:") || uri.StartsWith("clr-namespace:");

        static XamlParseException Error(string message, IXmlLineInfo info, Exception inner = null) => new XamlParseException(message, info, inner);

        Type ResolveTypeName(string qname, XElement context, IXmlLineInfo info)
        {
            var i = qname.IndexOf(':');
            var ns = i < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qname.Substring(0, i));
            return (ns == null ? null : FindType(ns.NamespaceName, qname.Substring(i + 1))) ?? throw Error($"Type {qname} not found", info);
        }

        object Build(XElement e, Ctx up, INameScope newScope = null)
        {
            var ns = e.Name.NamespaceName;
            var local = e.Name.LocalName;
            if (ns == X)
            {
                // Xamarin.Forms also accepts elements such as x:Null, x:Static and the XAML 2009
                // primitives (x:String, x:Int32 and so on), but this stub builds only x:Array from
                // the x namespace and throws for every other name.
                if (local != "Array") throw Error($"Unknown x:{local}", e);
                var itemType = ValueOf(e.Attribute("Type"), typeof(Type), null, up, e) as Type ?? typeof(object);
                var items = e.Elements().Where(c => IsXamlNamespace(c.Name.NamespaceName)).Select(c => Build(c, up)).ToArray();
                var array = Array.CreateInstance(itemType, items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            var typeArgs = ((string)e.Attribute(XName.Get("TypeArguments", X)))?.Split(',').Select(a => ResolveTypeName(a.Trim(), e, e)).ToArray();
            if (ns == Forms && local == "OnPlatform") return OnPlatform(e, typeArgs?[0] ?? typeof(object), up);
            var type = typeArgs == null ? FindType(ns, local) : FindType(ns, local + "`" + typeArgs.Length)?.MakeGenericType(typeArgs);
            if (type == null) throw Error($"Type {e.Name} not found", e);
            var skip = new HashSet<string>();
            var obj = Create(type, e, up, skip);
            var ctx = new Ctx { Value = obj, Up = up, Scope = newScope ?? up.Scope, Pending = up.Pending };
            if (newScope != null && obj is BindableObject bindable) NameScope.SetNameScope(bindable, newScope);
            Fill(e, obj, ctx, skip);
            return obj is IMarkupExtension extension ? extension.ProvideValue(Services(up.Value, null, up, e)) : obj;
        }

        // A parameterless constructor, or one whose parameters are named by attributes (Style(Type targetType)).
        object Create(Type type, XElement e, Ctx up, HashSet<string> skip)
        {
            // Xamarin.Forms takes constructor arguments from x:Arguments or x:FactoryMethod and
            // from [Parameter]-marked parameters. This stub instead matches unprefixed attributes
            // to parameter names, ignoring case, trying constructors with the most parameters
            // first, and Fill then skips those attributes.
            if (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(type);
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var attrs = ctor.GetParameters().Select(p => e.Attributes().FirstOrDefault(a => a.Name.NamespaceName == ""
                    && string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase))).ToArray();
                if (attrs.Any(a => a == null)) continue;
                foreach (var a in attrs) skip.Add(a.Name.LocalName);
                return ctor.Invoke(ctor.GetParameters().Select((p, i) => ValueOf(attrs[i], p.ParameterType, null, up, e)).ToArray());
            }
            throw Error($"No constructor for {type}", e);
        }

        // The value of an attribute used before its object exists (constructor arguments, x:Array Type, Setter Value).
        object ValueOf(XAttribute a, Type type, object target, Ctx ctx, XElement e)
        {
            if (a == null) return null;
            var value = IsMarkup(a.Value) ? Markup(a.Value, target, null, ctx, a, e) : Unescape(a.Value);
            return value is string s ? Convert(s, type, null, target, a, e) : value;
        }

        static bool IsMarkup(string s) => s.StartsWith("{") && !s.StartsWith("{}");
        static string Unescape(string s) => s.StartsWith("{}") ? s.Substring(2) : s;

        // Applies an element's x:Name, attributes (in document order), property elements and content onto obj.
        void Fill(XElement e, object obj, Ctx ctx, HashSet<string> skip)
        {
            var name = (string)e.Attribute(XName.Get("Name", X));
            if (name != null)
            {
                ctx.Scope.RegisterName(name, obj);
                if (obj is Element element && element.StyleId == null) element.StyleId = name;
            }
            if (obj is Setter setter) FillSetter(e, setter, ctx, skip);
            if (obj is ResourceDictionary rd && e.Attribute("Source") is XAttribute source)
            {
                skip.Add("Source");
                var resourcePath = _path == null ? source.Value : _path.Substring(0, _path.LastIndexOf('/') + 1) + source.Value.Replace('\\', '/');
                rd.SetAndLoadSource(new Uri(source.Value, UriKind.RelativeOrAbsolute), resourcePath, _assembly, source);
            }
            foreach (var a in e.Attributes())
            {
                var ns = a.Name.NamespaceName;
                if (a.IsNamespaceDeclaration || ns == X || (ns != "" && !IsXamlNamespace(ns)) || skip.Contains(a.Name.LocalName)) continue;
                SetMember(obj, FindMember(obj, e, ns == "" ? e.GetDefaultNamespace().NamespaceName : ns, a.Name.LocalName, a), a.Value, ctx, a, e);
            }
            if (obj is IDataTemplate template)
            {
                var content = e.Elements().FirstOrDefault(c => IsXamlNamespace(c.Name.NamespaceName) && !c.Name.LocalName.Contains('.'));
                if (content != null) template.LoadTemplate = () => BuildTemplate(content, ctx);
                return;
            }
            var children = new List<XElement>();
            string text = null;
            foreach (var node in e.Nodes())
            {
                if (node is XText t && !string.IsNullOrWhiteSpace(t.Value)) text = t.Value.Trim();
                if (!(node is XElement c) || !IsXamlNamespace(c.Name.NamespaceName)) continue;
                if (c.Name.LocalName.Contains('.'))
                    SetElements(obj, FindMember(obj, c, c.Name.NamespaceName, c.Name.LocalName, c), ChildElements(c), c.Nodes().OfType<XText>().FirstOrDefault()?.Value.Trim(), ctx, c);
                else children.Add(c);
            }
            if (children.Count == 0 && text == null) return;
            var contentProperty = obj.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
            if (contentProperty != null) SetElements(obj, FindMember(obj, e, "", contentProperty, e), children, text, ctx, e);
            else if (text != null && children.Count == 0) throw Error($"{e.Name} has no content property for its text", e);
            else foreach (var c in children) Add(obj, c, Build(c, ctx), c);
        }

        static List<XElement> ChildElements(XElement e) => e.Elements().Where(c => IsXamlNamespace(c.Name.NamespaceName)).ToList();

        // A template's content is built each time the template is used, with its own name scope.
        object BuildTemplate(XElement content, Ctx template)
        {
            var ctx = new Ctx { Value = template.Value, Up = template.Up, Scope = template.Scope, Pending = new List<Action>() };
            var value = Build(content, ctx, new NameScope());
            RunPending(ctx);
            return value;
        }

        // A Setter's Property is named against its Style's TargetType, and its Value converted to that property's type.
        void FillSetter(XElement e, Setter setter, Ctx ctx, HashSet<string> skip)
        {
            var property = e.Attribute("Property");
            if (property == null) return;
            skip.Add("Property");
            var targetType = ctx.Chain().OfType<Style>().FirstOrDefault()?.TargetType;
            var dot = property.Value.IndexOf('.');
            var owner = dot < 0 ? targetType : ResolveTypeName(property.Value.Substring(0, dot), e, property);
            var name = property.Value.Substring(dot + 1);
            setter.Property = owner?.GetField(name + "Property", Static)?.GetValue(null) as BindableProperty
                ?? throw Error($"No bindable property {property.Value} on {owner}", property);
            var value = e.Attribute("Value");
            if (value == null) return;
            skip.Add("Value");
            var clr = FindProperty(owner, name);
            setter.Value = ValueOf(value, clr?.PropertyType ?? setter.Property.ReturnType, setter, ctx, e);
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null) return p;
            }
            return null;
        }

        // "Prop" on obj, or "Owner.Prop": a property of obj when obj is an Owner, else an attached property.
        Member FindMember(object obj, XElement context, string ns, string localName, IXmlLineInfo info)
        {
            var type = obj.GetType();
            var dot = localName.IndexOf('.');
            var owner = dot < 0 ? type : FindType(ns, localName.Substring(0, dot)) ?? throw Error($"Type {localName.Substring(0, dot)} not found", info);
            var m = new Member { Name = localName.Substring(dot + 1) };
            m.Bindable = owner.GetField(m.Name + "Property", Static)?.GetValue(null) as BindableProperty;
            if (owner.IsAssignableFrom(type))
            {
                m.Property = FindProperty(type, m.Name);
                m.Event = m.Property == null ? type.GetEvent(m.Name) : null;
            }
            m.Getter = owner.GetMethod("Get" + m.Name, Static);
            m.Setter = owner.GetMethod("Set" + m.Name, Static);
            m.Type = m.Property?.PropertyType ?? m.Getter?.ReturnType ?? m.Setter?.GetParameters().ElementAtOrDefault(1)?.ParameterType ?? m.Bindable?.ReturnType;
            if (m.Type == null && m.Event == null) throw Error($"No property, bindable property, or event found for '{localName}' on {type.Name}", info);
            return m;
        }

        void SetMember(object obj, Member m, string raw, Ctx ctx, IXmlLineInfo info, XElement e)
        {
            if (m.Event != null && !IsMarkup(raw))
            {
                var handler = RootObject.GetType().GetMethod(raw, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw Error($"No method {raw} on {RootObject.GetType().Name} for event {m.Name}", info);
                m.Event.AddEventHandler(obj, Delegate.CreateDelegate(m.Event.EventHandlerType, RootObject, handler));
                return;
            }
            object value;
            try
            {
                value = IsMarkup(raw) ? Markup(raw, obj, m.Target, ctx, info, e) : Unescape(raw);
            }
            catch (UnresolvedReferenceException) when (ctx.Pending != null)
            {
                var later = new Ctx { Value = ctx.Value, Up = ctx.Up, Scope = ctx.Scope };
                ctx.Pending.Add(() => SetMember(obj, m, raw, later, info, e));
                return;
            }
            Set(obj, m, value, info, e);
        }

        void Set(object obj, Member m, object value, IXmlLineInfo info, XElement e)
        {
            try
            {
                if (value is BindingBase binding && (m.Bindable != null || !m.Type.IsAssignableFrom(typeof(BindingBase))) && !typeof(BindingBase).IsAssignableFrom(m.Type))
                {
                    if (m.Bindable == null || !(obj is BindableObject bo)) throw Error($"Cannot bind {m.Name}: not a bindable property", info);
                    bo.SetBinding(m.Bindable, binding);
                    return;
                }
                if (value is string s) value = Convert(s, m.Type, (MemberInfo)m.Property ?? m.Getter, obj, info, e);
                if (m.Bindable != null && obj is BindableObject bindable && !m.Bindable.IsReadOnly) bindable.SetValue(m.Bindable, value);
                else if (m.Property?.CanWrite == true) m.Property.SetValue(obj, value);
                else if (m.Setter != null) m.Setter.Invoke(null, new[] { obj, value });
                else throw Error($"Property {m.Name} is read-only", info);
            }
            catch (Exception ex) when (!(ex is XamlParseException))
            {
                throw Error($"Cannot set {m.Name} on {obj.GetType().Name}: {ex.GetBaseException().Message}", info, ex);
            }
        }

        // Property elements and content: one value that fits is set; otherwise each child is added to the property's collection.
        void SetElements(object obj, Member m, List<XElement> children, string text, Ctx ctx, XElement e)
        {
            if (children.Count == 0)
            {
                if (text != null) SetMember(obj, m, text, ctx, e, e);
                return;
            }
            object first = null;
            if (children.Count == 1)
            {
                first = Build(children[0], ctx);
                if (first == null || first is BindingBase || m.Type.IsInstanceOfType(first) || first is string)
                {
                    Set(obj, m, first, children[0], e);
                    return;
                }
            }
            var collection = (m.Property != null ? m.Property.GetValue(obj) : m.Bindable != null && obj is BindableObject b ? b.GetValue(m.Bindable) : null)
                ?? throw Error($"Cannot add to {m.Name}: it is null", e);
            for (var i = 0; i < children.Count; i++)
                Add(collection, children[i], i == 0 && first != null ? first : Build(children[i], ctx), children[i]);
        }

        void Add(object collection, XElement child, object value, IXmlLineInfo info)
        {
            var key = (string)child.Attribute(XName.Get("Key", X));
            if (collection is ResourceDictionary rd)
            {
                if (key != null) rd.Add(key, value);
                else if (value is Style style) rd.Add(style);
                else if (value is ResourceDictionary merged) rd.Add(merged);
                else throw Error($"Resources need an x:Key", info);
            }
            else if (collection is IList list) list.Add(value);
            else
            {
                var add = collection.GetType().GetInterfaces().Append(collection.GetType()).Select(t => t.GetMethod("Add"))
                    .FirstOrDefault(a => a != null && a.GetParameters().Length == 1) ?? throw Error($"{collection.GetType().Name} is not a collection", info);
                add.Invoke(collection, new[] { value });
            }
        }

        // <OnPlatform x:TypeArguments="T"><On Platform="Android" Value="..."/></OnPlatform>: the running platform's value.
        object OnPlatform(XElement e, Type type, Ctx up)
        {
            // Only an On element's Value attribute is read here, and with no matching Platform the
            // result is default(T). Xamarin.Forms builds the On objects, so there Value may also
            // be given as a property element.
            var on = e.Elements().FirstOrDefault(c => c.Name.LocalName == "On"
                && ((string)c.Attribute("Platform") ?? "").Split(',').Select(p => p.Trim()).Contains(Device.RuntimePlatform));
            return on != null ? ValueOf(on.Attribute("Value"), type, null, up, on) : type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        XamlServiceProvider Services(object target, object property, Ctx ctx, IXmlLineInfo info)
        {
            var services = new XamlServiceProvider();
            var valueTarget = new SimpleValueTargetProvider(new[] { target }.Concat(ctx.Chain().Where(v => v != target)).ToArray(), property, ctx.Scope);
            services.Add(typeof(IProvideValueTarget), valueTarget);
            services.Add(typeof(IReferenceProvider), valueTarget);
            services.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(info));
            return services;
        }

        // "{Name positional, Key=value, Key={Nested ...}, Key='quoted, text'}"
        object Markup(string s, object target, object property, Ctx ctx, IXmlLineInfo info, XElement e)
        {
            var i = 0;
            return ParseMarkup(s, ref i, target, property, ctx, info, e);
        }

        object ParseMarkup(string s, ref int i, object target, object property, Ctx ctx, IXmlLineInfo info, XElement e)
        {
            i++;
            var start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != ',' && s[i] != '}') i++;
            var name = s.Substring(start, i - start);
            var args = new List<(string Key, object Value)>();
            while (true)
            {
                while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ',')) i++;
                if (i >= s.Length) throw Error($"Unterminated markup extension {s}", info);
                if (s[i] == '}') { i++; break; }
                var value = ReadValue(s, ref i, target, property, ctx, info, e);
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                if (i < s.Length && s[i] == '=')
                {
                    i++;
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    args.Add((((string)value).Trim(), ReadValue(s, ref i, target, property, ctx, info, e)));
                }
                else args.Add((null, value));
            }
            return ProvideValue(name, args, target, property, ctx, info, e);
        }

        object ReadValue(string s, ref int i, object target, object property, Ctx ctx, IXmlLineInfo info, XElement e)
        {
            if (s[i] == '{' && (i + 1 >= s.Length || s[i + 1] != '}')) return ParseMarkup(s, ref i, target, property, ctx, info, e);
            if (s[i] == '\'' || s[i] == '"')
            {
                var quote = s[i++];
                var sb = new System.Text.StringBuilder();
                for (; i < s.Length && s[i] != quote; i++) sb.Append(s[i] == '\\' && i + 1 < s.Length ? s[++i] : s[i]);
                i++;
                return sb.ToString();
            }
            var start = i;
            for (var depth = 0; i < s.Length && (depth > 0 || (s[i] != ',' && s[i] != '=' && s[i] != '}')); i++)
                depth += s[i] == '{' ? 1 : s[i] == '}' ? -1 : 0;
            return Unescape(s.Substring(start, i - start).Trim());
        }

        object ProvideValue(string name, List<(string Key, object Value)> args, object target, object property, Ctx ctx, IXmlLineInfo info, XElement e)
        {
            var colon = name.IndexOf(':');
            var ns = (colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(name.Substring(0, colon)))?.NamespaceName
                ?? throw Error($"Unknown prefix in {name}", info);
            var local = name.Substring(colon + 1);
            object Arg(string key) => args.FirstOrDefault(a => a.Key == key).Value ?? args.FirstOrDefault(a => a.Key == null).Value;
            if (ns == X && local == "Type") return Arg("TypeName") is string typeName ? ResolveTypeName(typeName, e, info) : Arg("TypeName");
            if (ns == Forms && local == "OnPlatform")
                return args.FirstOrDefault(a => a.Key == Device.RuntimePlatform).Value ?? args.FirstOrDefault(a => a.Key == "Default").Value;
            var extensionType = FindType(ns, local + "Extension") ?? FindType(ns, local) ?? throw Error($"Markup extension {name} not found", info);
            var extension = Activator.CreateInstance(extensionType);
            foreach (var (key, value) in args)
            {
                var propertyName = key ?? extensionType.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name ?? throw Error($"{name} takes no positional argument", info);
                var p = FindProperty(extensionType, propertyName) ?? throw Error($"{name} has no property {propertyName}", info);
                p.SetValue(extension, value is string s ? Convert(s, p.PropertyType, p, extension, info, e) : value);
            }
            if (!(extension is IMarkupExtension markup)) throw Error($"{name} is not a markup extension", info);
            return markup.ProvideValue(Services(target, property, ctx, info));
        }

        // A XAML string as a value of `type`: [TypeConverter]s, enums (and flag lists), named font sizes, primitives,
        // Type, Uri, named static values (Color.White, LayoutOptions.Fill), "*"/"2*" grid lengths, comma-separated numbers
        // (Thickness, Rectangle, Point...), "#hex" colors, and implicit conversions from string (ImageSource).
        object Convert(string s, Type type, MemberInfo member, object target, IXmlLineInfo info, XElement e)
        {
            if (type == typeof(object) || type == typeof(string)) return s;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                var converter = member?.GetCustomAttribute<TypeConverterAttribute>() ?? t.GetCustomAttribute<TypeConverterAttribute>();
                if (converter != null)
                    return ((TypeConverter)Activator.CreateInstance(Type.GetType(converter.ConverterTypeName, true))).ConvertFromInvariantString(s);
                if (t.IsEnum) return Enum.Parse(t, s, true);
                if (t == typeof(double) && !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _) && Enum.TryParse<NamedSize>(s, out var size))
                    return Device.GetNamedSize(size, target?.GetType() ?? typeof(Label));
                if (t == typeof(bool)) return bool.Parse(s);
                if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
                if (t == typeof(Type)) return ResolveTypeName(s, e, info);
                if (t == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
                var named = t.GetField(s, Static)?.GetValue(null) ?? t.GetProperty(s, Static)?.GetValue(null);
                if (named != null && t.IsInstanceOfType(named)) return named;
                if (t == typeof(GridLength) && s.EndsWith("*"))
                    return new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                if (t == typeof(Color) && s.StartsWith("#")) return Color.FromHex(s);
                var parts = s.Split(',');
                if (parts.All(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
                {
                    var ctor = t.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == parts.Length && c.GetParameters().All(p => p.ParameterType == typeof(double)));
                    if (ctor != null) return ctor.Invoke(parts.Select(p => (object)double.Parse(p, CultureInfo.InvariantCulture)).ToArray());
                }
                var implicitOp = t.GetMethods(Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == t && m.GetParameters()[0].ParameterType == typeof(string));
                if (implicitOp != null) return implicitOp.Invoke(null, new object[] { s });
            }
            catch (Exception ex) when (!(ex is XamlParseException))
            {
                throw Error($"Cannot convert \"{s}\" into {type}: {ex.GetBaseException().Message}", info, ex);
            }
            throw Error($"Cannot convert \"{s}\" into {type}", info);
        }
    }
}
