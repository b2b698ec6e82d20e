/*
 * Maps an XML document whose root element is named Root to a single string property holding the
 * ClickOnce install URL.
 */
using System.Xml;
using System.Management;
using System.Net.NetworkInformation;

namespace Microsoft.SW.Common.ClickOnce
{
    [System.Xml.Serialization.XmlRoot(ElementName = "Root")]
    public class ClickOnceInfo
    {
        /// <summary>
        /// XmlSerializer leaves this element out of its output when the value is null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ClickOnceInstallURL")]
        public string ClickOnceInstallURL
        {
            get;
            set;
        }
    }
}
