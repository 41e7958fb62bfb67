using System.IO;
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

        /// <summary>
        /// Loads the file from a stream: Mono's XmlDocument.Load(path) turns a UNC path into a
        /// file URI without the host.
        /// </summary>
        public static XmlDocument Load(string filePath)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            using (Stream stream = File.OpenRead(filePath)) doc.Load(stream);
            return doc;
        }
    }
}
