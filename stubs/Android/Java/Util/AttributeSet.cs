// Stands in for Android.Util.IAttributeSet (the attributes of a layout XML element) and the stand-in's implementation over parsed XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Runtime;

namespace Android.Util
{
    public partial interface IAttributeSet : IJavaObject
    {
        int AttributeCount { get; }

        string GetAttributeName(int index);

        string GetAttributeValue(int index);

        string GetAttributeValue(string namespaceUri, string name);

        int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue);

        int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue);

        bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue);

        string IdAttribute { get; }
    }
}

namespace AndroidStandIn
{
    /// <summary>The attributes of one element of a layout (or menu, preference) XML file, by local name without prefix.</summary>
    public partial class XmlAttributeSet : Java.Lang.Object, Android.Util.IAttributeSet
    {
        readonly List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();

        public XmlAttributeSet(string elementName)
        {
            ElementName = elementName;
        }

        public XmlAttributeSet(string elementName, IEnumerable<KeyValuePair<string, string>> attributes) : this(elementName)
        {
            if (attributes != null)
            {
                foreach (var a in attributes)
                {
                    Set(a.Key, a.Value);
                }
            }
        }

        public XmlAttributeSet(System.Xml.Linq.XElement element) : this(element.Name.LocalName)
        {
            foreach (var a in element.Attributes())
            {
                if (!a.IsNamespaceDeclaration)
                {
                    Set(a.Name.LocalName, a.Value);
                }
            }
        }

        /// <summary>The element's name as written ("TextView", "android.support.v7.widget.RecyclerView", "fragment" …).</summary>
        public string ElementName { get; set; }

        public IEnumerable<KeyValuePair<string, string>> Attributes
        {
            get { return attributes; }
        }

        /// <summary>Sets (or replaces) an attribute by local name.</summary>
        public void Set(string localName, string value)
        {
            localName = LocalName(localName);
            for (int i = 0; i < attributes.Count; i++)
            {
                if (attributes[i].Key == localName)
                {
                    attributes[i] = new KeyValuePair<string, string>(localName, value);
                    return;
                }
            }
            attributes.Add(new KeyValuePair<string, string>(localName, value));
        }

        /// <summary>The raw value of an attribute by local name ("id", "text", "visibility" …), null if absent.</summary>
        public string Get(string localName)
        {
            localName = LocalName(localName);
            foreach (var a in attributes)
            {
                if (a.Key == localName)
                {
                    return a.Value;
                }
            }
            return null;
        }

        static string LocalName(string name)
        {
            int colon = name.IndexOf(':');
            return colon < 0 ? name : name.Substring(colon + 1);
        }

        public int AttributeCount
        {
            get { return attributes.Count; }
        }

        public string IdAttribute
        {
            get { return Get("id"); }
        }

        public string GetAttributeName(int index)
        {
            return attributes[index].Key;
        }

        public string GetAttributeValue(int index)
        {
            return attributes[index].Value;
        }

        public string GetAttributeValue(string namespaceUri, string name)
        {
            // This getter and the resource, int and boolean getters below ignore namespaceUri and
            // match by local name alone, so an attribute from any namespace answers; Android
            // matches the namespace as well.
            return Get(name);
        }

        public int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue)
        {
            string value = Get(attribute);
            int id = Res.IdOf(value);
            return id == 0 ? defaultValue : id;
        }

        public int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue)
        {
            string value = Res.Resolve(Get(attribute));
            // Only plain decimal integers parse; a hex value such as "0x10" or a "#" colour falls
            // back to defaultValue, where Android converts those forms.
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        }

        public bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue)
        {
            string value = Res.Resolve(Get(attribute));
            return bool.TryParse(value, out bool b) ? b : defaultValue;
        }

        public override string ToString()
        {
            return "<" + ElementName + " " + string.Join(" ", attributes.Select(a => a.Key + "=\"" + a.Value + "\"")) + ">";
        }
    }
}
