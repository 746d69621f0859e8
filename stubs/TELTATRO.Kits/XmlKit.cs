// STAND-IN: this file stands in for the maker's TELTATRO.XmlKit, which can't be had. It holds
// only the members that ActivationCommonKit calls, written from those callers, doing real work.
using System.Globalization;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit
{
    public static class XmlDocumentWrapper
    {
        /// <summary>
        /// Loads the document from the file that the IUrl names.
        /// </summary>
        public static void Load(XmlDocument doc, IUrl url)
        {
            doc.Load(url.LocalPath);
        }
    }

    //Summary:
    //      Attribute helpers on elements. In the string pair, trim trims the value written or read
    //      and namespaceURI is the attribute's namespace (null for none).
    public static class XmlNodeWrapper
    {
        public static void SetAttribute(this XmlElement element, string name, string value)
        {
            element.SetAttribute(name, value);
        }

        public static void SetAttribute(this XmlElement element, string name, long value)
        {
            element.SetAttribute(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void SetAttributeString(this XmlElement element, string name, string value, bool trim, string namespaceURI)
        {
            element.SetAttribute(name, namespaceURI, trim == true ? value.Trim() : value);
        }

        /// <summary>
        /// Gives defaultValue when the element has no such attribute.
        /// </summary>
        public static string GetAttributeString(this XmlElement element, string name, string defaultValue, bool trim, string namespaceURI)
        {
            if (element.HasAttribute(name, namespaceURI ?? string.Empty) == false)
            {
                return defaultValue;
            }
            string value = element.GetAttribute(name, namespaceURI ?? string.Empty);
            return trim == true ? value.Trim() : value;
        }
    }
}
