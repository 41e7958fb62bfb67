/*
 * Holds a package's name, GUID and integer version, and converts them to and from a PackageInfo
 * XML element. LoadXml and GetXmlElement use the same three child element names, so an element
 * written by one can be read back by the other.
 */
using System;
using System.Xml;
using ElreVan.Policy.Utilities;

namespace ElreVan.Policy
{
    public class PackageInfo
    {
        private string name;
        private Guid packageGuid;
        private int version;

        public string PackageName
        {
            get { return name; }
            set { name = value; }
        }

        public Guid PackageGuid
        {
            get { return packageGuid; }
            set { packageGuid = value; }
        }

        public int PackageVersion
        {
            get { return version; }
            set { version = value; }
        }

        public PackageInfo(string packageName, Guid packageGuid, int version)
        {
            Tracer.LogEntrace(packageName, packageGuid, version);
            this.PackageName = packageName;
            this.PackageGuid = packageGuid;
            this.PackageVersion = version;
            Tracer.LogExit();
        }

        /// <summary>
        /// Reads the first matching descendant for each field. A missing element, a malformed GUID
        /// or a non-integer version throws before any object is built.
        /// </summary>
        public static PackageInfo LoadXml(XmlElement xmlElement)
        {
            Tracer.LogEntrace();
            string packageName = xmlElement.GetElementsByTagName("PackageName").Item(0).InnerText;
            Guid packageGuid = new Guid(xmlElement.GetElementsByTagName("PackageGuid").Item(0).InnerText);
            int version = Int32.Parse(xmlElement.GetElementsByTagName("PackageVersion").Item(0).InnerText);
            PackageInfo packageInfo = new PackageInfo(packageName, packageGuid, version);
            Tracer.LogExit();
            return packageInfo;
        }

        /// <summary>
        /// Returns an element that is not yet attached, so the caller must append it. The GUID is
        /// written in Guid.ToString's default hyphenated form, which the Guid constructor in
        /// LoadXml accepts.
        /// </summary>
        public XmlElement GetXmlElement(XmlDocument xmlDocument)
        {
            Tracer.LogEntrace();
            XmlElement packageInfoElement = xmlDocument.CreateElement("PackageInfo");
            XmlWrapper.AddElement(xmlDocument, packageInfoElement, "PackageName", this.PackageName);
            XmlWrapper.AddElement(xmlDocument, packageInfoElement, "PackageVersion", this.PackageVersion.ToString());
            XmlWrapper.AddElement(xmlDocument, packageInfoElement, "PackageGuid", this.PackageGuid.ToString());
            Tracer.LogExit();
            return packageInfoElement;
        }
    }
}
