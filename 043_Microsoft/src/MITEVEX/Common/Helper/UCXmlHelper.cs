/*
 * Extension helpers for XElement: a deep copy, stripping attributes from child elements, and
 * loading the root of an XML document embedded as a manifest resource in a given assembly.
 */
using System;
using System.Xml.Linq;
using System.IO;
using System.Reflection;

namespace MITEVEX.Common.Helper
{
    public static class UCXmlHelper
    {
        public static XElement Clone(this XElement src)
        {
            return new XElement(src);
        }
        /// <summary>
        /// Only the direct children lose their attributes; src's own attributes and deeper
        /// descendants keep theirs, and src is changed in place and returned.
        /// </summary>
        public static XElement ClearAttirbute(this XElement src)
        {
            foreach (XElement xe in src.Elements())
            {
                xe.RemoveAttributes();
            }
            return src;
        }
        /// <summary>
        /// Builds the embedded resource name, e.g. ns "MITEVEX.Client" and name "Order" give
        /// "MITEVEX.Client.ModelXMLs.Order.xml".
        /// </summary>
        public static XElement getXMLModel(Assembly ass, String ns, String name)
        {
            return getXMLModelEx(ass, ns + ".ModelXMLs." + name + ".xml");
        }
        public static XElement getXMLModelEx(Assembly ass, String fullname)
        {
            Stream stream = ass.GetManifestResourceStream(fullname);
            XDocument doc = XDocument.Load(stream);
            return doc.Root;
        }
    }
}
