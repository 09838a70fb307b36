// Stand-in machinery behind Android.Util.IAttributeSet: the attributes of one element of a layout file.
using System.Linq;
using System.Xml.Linq;
using Android.Util;

namespace AndroidStandIn
{
    internal sealed class XmlAttributes : Java.Lang.Object, IAttributeSet
    {
        readonly XAttribute[] _attrs;
        public XmlAttributes(XElement element) { _attrs = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray(); }
        public int AttributeCount => _attrs.Length;
        public string GetAttributeName(int index) => _attrs[index].Name.LocalName;
        /// <summary>
        /// Gives the text as written in the file, while Android gives a reference in a compiled
        /// layout as "@" and its numeric id.
        /// </summary>
        public string GetAttributeValue(int index) => _attrs[index].Value;
        public string GetAttributeValue(string namespaceUri, string name) => _attrs.FirstOrDefault(a => a.Name == XName.Get(name, namespaceUri ?? ""))?.Value;
    }

    internal static class AttributeSetExtensions
    {
        public static string Android(this IAttributeSet attrs, string name) => attrs?.GetAttributeValue(ResourceFiles.AndroidNs.NamespaceName, name);
    }
}
