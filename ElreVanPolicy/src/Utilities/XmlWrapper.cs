using System.Xml;

namespace ElreVan.Policy.Utilities
{
    public class XmlWrapper
    {
        /// <summary>
        /// Appends a child element named name whose text is value.
        /// </summary>
        public static void AddElement(XmlDocument xmlDocument, XmlElement parent, string name, string value)
        {
            XmlElement element = xmlDocument.CreateElement(name);
            element.InnerText = value;
            parent.AppendChild(element);
        }
    }
}
