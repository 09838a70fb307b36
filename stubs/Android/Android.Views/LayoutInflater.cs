// Stand-in for Android.Views.LayoutInflater (Mono.Android): builds a view tree from a layout file; tags map to framework or project classes through their (Context, IAttributeSet) constructor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using AndroidStandIn;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        static int _assemblies;

        LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = ResourceFiles.Layout(resource).Root;
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                InflateChildren(element, root);
                return root;
            }
            var view = Create(element);
            if (root != null) view.LayoutParameters = root.GenerateLayoutParams(new XmlAttributes(element));
            if (root != null && attachToRoot) { root.AddView(view); return root; }
            return view;
        }

        View Create(XElement element)
        {
            var attrs = new XmlAttributes(element);
            var type = Find(element.Name.LocalName) ?? throw new InflateException($"Binary XML: Error inflating class {element.Name.LocalName}");
            View view;
            try { view = (View)Activator.CreateInstance(type, Context, attrs); }
            catch (System.Reflection.TargetInvocationException e) { throw new InflateException($"Binary XML: Error inflating class {type.FullName}", e.InnerException); }
            if (view is ViewGroup group) InflateChildren(element, group);
            return view;
        }

        void InflateChildren(XElement element, ViewGroup parent)
        {
            foreach (var child in element.Elements())
            {
                var attrs = new XmlAttributes(child);
                // The tag is dropped, so the parent does not take focus as it would on Android.
                if (child.Name.LocalName == "requestFocus") continue;
                if (child.Name.LocalName == "include")
                {
                    var layout = ResourceFiles.Reference((string)child.Attribute("layout"));
                    if (ResourceFiles.Layout(layout).Root.Name.LocalName == "merge") { Inflate(layout, parent, true); continue; }
                    var included = Inflate(layout, parent, false);
                    // Only the id and the layout size and margins of the include tag carry over,
                    // and its android:visibility is ignored, though Android applies it.
                    if (ResourceFiles.Reference(attrs.Android("id")) is var id && id != 0) included.Id = id;
                    if (attrs.Android("layout_width") != null) included.LayoutParameters = parent.GenerateLayoutParams(attrs);
                    parent.AddView(included);
                    continue;
                }
                var view = Create(child);
                parent.AddView(view, parent.GenerateLayoutParams(attrs));
            }
        }

        /// <summary>A framework tag (TextView), a Java class name (androidx.recyclerview.widget.RecyclerView; com.facebook.* and com.google.android.gms.* as Xamarin names them) or a project class, its namespace lower-cased or as written.</summary>
        static Type Find(string tag)
        {
            lock (Types)
            {
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                if (assemblies.Length != _assemblies)
                {
                    _assemblies = assemblies.Length;
                    foreach (var t in assemblies.Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                                 .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.FullName != null))
                        Types[t.FullName] = t;
                }
                var names = tag.Contains('.')
                    ? new[] { tag, tag.StartsWith("com.") ? tag.Substring(4) : tag, tag.Replace("android.view.", "android.views."),
                              tag.Replace("com.facebook.", "Xamarin.Facebook.").Replace("com.google.android.gms.", "Android.Gms.") }
                    : new[] { "Android.Widget." + tag, "Android.Views." + tag, "Android.Webkit." + tag };
                return names.Select(n => Types.TryGetValue(n, out var t) ? t : null).FirstOrDefault(t => t != null);
            }
        }
    }

    public class InflateException : Java.Lang.RuntimeException { public InflateException(string message, System.Exception cause = null) : base(message, cause) { } }
}
