// Stand-in for Android's layout inflation and resource files (Mono.Android's LayoutInflater and
// Resources, aapt's compiled XML), which can't run here: layout, menu and values files are read as
// plain XML from the app's Resources folder (ResourceIdMap.ResourceDirectory) and each layout
// element is made into the view class its name gives.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Android.Views
{
    /// <summary>Reads attribute values the way the views' constructors need them.</summary>
    internal static class Attr
    {
        public const string AndroidNs = "http://schemas.android.com/apk/res/android";
        public const string AppNs = "http://schemas.android.com/apk/res-auto";

        public static string Android(IAttributeSet attrs, string name) => attrs?.GetAttributeValue(AndroidNs, name);

        public static string App(IAttributeSet attrs, string name) => attrs?.GetAttributeValue(AppNs, name);

        public static bool Bool(string value, bool defaultValue)
        {
            return value == null ? defaultValue : string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public static int Int(string value, int defaultValue)
        {
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }

        /// <summary>match_parent, wrap_content or a size such as 16dp (in pixels of the stand-in screen).</summary>
        public static int Dimension(string value, int defaultValue)
        {
            switch (value)
            {
                case null:
                    return defaultValue;
                case "match_parent":
                case "fill_parent":
                    return -1;
                case "wrap_content":
                    return -2;
            }

            var number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            if (!float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var amount))
            {
                return defaultValue;
            }

            var unit = value.Substring(number.Length);
            var density = AndroidHost.DisplayMetrics.Density;
            // Here sp is scaled by Density just as dp is, with no font scale, and any other unit
            // such as pt, in or mm is taken as plain pixels, whereas Android scales sp by the
            // user's font size and converts pt, in and mm by the screen's dpi.
            return (int)Math.Round(unit == "dp" || unit == "dip" || unit == "sp" ? amount * density : amount);
        }
    }

    internal sealed class XmlAttributeSet : IAttributeSet
    {
        private readonly XAttribute[] attributes;

        public XmlAttributeSet(XElement element)
        {
            attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();
        }

        public int AttributeCount => attributes.Length;

        public string GetAttributeName(int index) => attributes[index].Name.LocalName;

        public string GetAttributeValue(int index) => attributes[index].Value;

        public string GetAttributeValue(string namespaceUri, string name)
        {
            return attributes.FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;
        }

        public bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue)
        {
            return Attr.Bool(GetAttributeValue(namespaceUri, attribute), defaultValue);
        }
    }

    /// <summary>The app's resource files, found by the names its Resource class gives the ids.</summary>
    internal static class ResourceFiles
    {
        private static readonly ConcurrentDictionary<string, XElement> Cache = new ConcurrentDictionary<string, XElement>();

        public static XElement Layout(int id) => Load("layout", id);

        public static XElement Menu(int id) => Load("menu", id);

        public static XElement Xml(int id) => Load("xml", id);

        /// <summary>A string from Resources/values/*.xml, or null.</summary>
        public static string GetString(string name)
        {
            var folder = System.IO.Path.Combine(ResourceIdMap.ResourceDirectory, "values");
            if (!Directory.Exists(folder))
            {
                return null;
            }

            foreach (var file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                var element = Parse(file).Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == name);
                if (element != null)
                {
                    return Unescape(element.Value);
                }
            }

            return null;
        }

        /// <summary>The id that a reference such as @+id/name, @drawable/name or @android:id/text1 names.</summary>
        public static int ResolveReference(string value)
        {
            if (string.IsNullOrEmpty(value) || value[0] != '@')
            {
                return 0;
            }

            var body = value.TrimStart('@', '+');
            var android = body.StartsWith("android:", StringComparison.Ordinal);
            if (android)
            {
                body = body.Substring("android:".Length);
            }

            var slash = body.IndexOf('/');
            if (slash < 0)
            {
                return 0;
            }

            var type = body.Substring(0, slash);
            var name = body.Substring(slash + 1);
            var id = ResourceIdMap.GetId(type, android ? "android:" + name : name);
            if (id == 0 && type == "id" && !android)
            {
                // An id only a layout names (not in Resource.designer.cs) still gets a number, so
                // the host can find the view by its name.
                id = ResourceIdMap.AddId(name);
            }

            if (id == 0 && !android)
            {
                throw new Resources.NotFoundException($"No resource {type}/{name} in the app's Resource class ({value}).");
            }

            return id;
        }

        /// <summary>The text of a text attribute: a literal or an @string/ reference.</summary>
        public static string ResolveText(string value)
        {
            if (value == null)
            {
                return null;
            }

            if (value.StartsWith("@string/", StringComparison.Ordinal))
            {
                return GetString(value.Substring("@string/".Length)) ?? value;
            }

            return Unescape(value);
        }

        private static string Unescape(string text) => text.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");

        private static XElement Load(string type, int id)
        {
            var name = ResourceIdMap.GetName(id);
            if (name == null || ResourceIdMap.GetTypeName(id) != type)
            {
                throw new Resources.NotFoundException($"Resource ID #0x{id:x} is not a {type} of the app's Resource class.");
            }

            // Only the plain folder named by the type is searched, so qualified folders such as
            // layout-land or values-fr are never read, unlike Android, which picks among them by
            // the device's configuration.
            var folder = System.IO.Path.Combine(ResourceIdMap.ResourceDirectory, type);
            var file = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.xml").FirstOrDefault(f => string.Equals(System.IO.Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                : null;
            if (file == null)
            {
                throw new Resources.NotFoundException($"No file for {type}/{name} in {folder}.");
            }

            return Parse(file);
        }

        private static XElement Parse(string file) => Cache.GetOrAdd(file, f => XDocument.Load(f).Root);
    }

    /// <summary>Builds view trees from layout XML.</summary>
    internal static class Inflater
    {
        private static readonly string[] SimpleNamespaces = { "Android.Widget", "Android.Views", "Android.Webkit" };
        private static readonly ConcurrentDictionary<string, Type> Types = new ConcurrentDictionary<string, Type>();

        public static View Inflate(Context context, XElement root, ViewGroup parent, bool attachToRoot)
        {
            if (root.Name.LocalName == "merge")
            {
                if (parent == null || !attachToRoot)
                {
                    throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                }

                InflateChildren(context, root, parent);
                return parent;
            }

            var attrs = new XmlAttributeSet(root);
            var view = CreateView(context, root, attrs);
            if (parent != null)
            {
                var layoutParams = parent.GenerateLayoutParams(attrs);
                // The view is added to its parent before its own children are inflated, whereas
                // Android's LayoutInflater inflates the children first and adds the finished view
                // last. It also calls OnFinishInflate, which this stub never calls.
                if (attachToRoot)
                {
                    parent.AddView(view, layoutParams);
                }
                else
                {
                    view.LayoutParameters = layoutParams;
                }
            }

            if (view is ViewGroup group)
            {
                InflateChildren(context, root, group);
            }

            return attachToRoot && parent != null ? parent : view;
        }

        private static void InflateChildren(Context context, XElement element, ViewGroup parent)
        {
            foreach (var child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    // Both elements are skipped, whereas Android's inflater makes the parent
                    // request focus for requestFocus and sets a keyed tag on the parent for tag.
                    case "requestFocus":
                    case "tag":
                        continue;

                    // Only android:id from the include tag is applied here. Android also takes
                    // layout_* and visibility attributes from the tag over the included root, and
                    // it inflates an included merge root straight into the parent, where this call
                    // throws because attachToRoot is false.
                    case "include":
                        var layout = ResourceFiles.ResolveReference((string)child.Attribute("layout"));
                        var included = Inflate(context, ResourceFiles.Layout(layout), parent, false);
                        var id = new XmlAttributeSet(child).GetAttributeValue(Attr.AndroidNs, "id");
                        if (id != null)
                        {
                            included.Id = ResourceFiles.ResolveReference(id);
                        }

                        parent.AddView(included);
                        continue;
                }

                Inflate(context, child, parent, true);
            }
        }

        private static View CreateView(Context context, XElement element, IAttributeSet attrs)
        {
            var name = element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName;
            var type = ResolveType(name);
            var withAttrs = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(Context), typeof(IAttributeSet) }, null);
            try
            {
                if (withAttrs != null)
                {
                    return (View)withAttrs.Invoke(new object[] { context, attrs });
                }

                // This fallback to a (Context) constructor goes beyond Android. There
                // LayoutInflater looks only for the (Context, AttributeSet) constructor and fails
                // the inflation without it.
                var plain = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                    new[] { typeof(Context) }, null);
                if (plain == null)
                {
                    throw new InvalidOperationException($"{type.FullName} has no (Context, IAttributeSet) or (Context) constructor.");
                }

                return (View)plain.Invoke(new object[] { context });
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// A simple name (TextView) is a framework widget; a dotted Java or .NET name
        /// (androidx.recyclerview.widget.RecyclerView, com.google.android.material.chip.Chip,
        /// AlvoRia.Droid.Helpers.DefaultView) is matched case-insensitively, without a leading
        /// "com.", against the View classes of the loaded assemblies.
        /// </summary>
        public static Type ResolveType(string name)
        {
            if (Types.TryGetValue(name, out var cached))
            {
                return cached;
            }

            var candidates = name.Contains('.')
                ? new[] { name, name.StartsWith("com.", StringComparison.Ordinal) ? name.Substring(4) : name }
                : SimpleNamespaces.Select(ns => ns + "." + name).ToArray();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException exception)
                {
                    types = exception.Types.Where(t => t != null).ToArray();
                }

                var match = types.FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract
                    && candidates.Any(c => string.Equals(t.FullName, c, StringComparison.OrdinalIgnoreCase)));
                if (match != null)
                {
                    Types[name] = match;
                    return match;
                }
            }

            throw new InvalidOperationException($"Binary XML: Error inflating class {name}: no such view class in the stand-in or the app.");
        }
    }
}
