/*
 * Validates XML against an XSD file found under an XSD folder, from either a file or an in-memory
 * element. The result comes back as <root><code/><msg/></root>: code 0 with an empty msg on
 * success, or code 1 with every collected message. The public static overloads forward to one
 * shared instance. Loaded schema sets are kept in a static cache, so each XSD is read once per
 * key.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace MITEVEX.Imp.Common
{
    public class XSDValidator
    {
        static XSDValidator _XSDValidator = new XSDValidator();
        /// <summary>
        /// Keyed by ns followed by xsdFilename. The module folder is not part of the key, so the
        /// folder passed on first load is the one cached for that pair.
        /// </summary>
        static IDictionary<string, XmlSchemaSet> XmlSchemaSetCache = new ConcurrentDictionary<string, XmlSchemaSet>();

        public static XElement Validate(string xmlFilePath, string xsdFilename, string ns)
        {
            return _XSDValidator.ValidateFile(xmlFilePath, xsdFilename, ns);
        }

        public static XElement Validate(XElement element, string xsdFilename, string ns)
        {
            return Validate(element, xsdFilename, null, ns);
        }

        public static XElement Validate(XElement element, string xsdFilename, string moduleFolderPath, string ns)
        {
            return _XSDValidator.ValidateElement(element, xsdFilename, moduleFolderPath, ns);
        }

        /// <summary>
        /// The element is written to text and read back through a validating reader, because the
        /// schema checks run inside XmlReader.
        /// </summary>
        XElement ValidateElement(XElement element, string xsdFilename, string moduleFolderPath, string ns)
        {
            var ret = XElement.Parse(@"<root>
                    <code>0</code>
                    <msg></msg>
                </root>");

            var schemaSet = GetXmlSchemaSet(xsdFilename, moduleFolderPath, ns);
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.Schemas = schemaSet;
            var sb = new StringBuilder();
            // With a handler attached, schema errors are collected instead of thrown; messages are
            // appended with no separator.
            settings.ValidationEventHandler += new ValidationEventHandler((s, e) => sb.Append(e.Message));

            var stream = new MemoryStream();
            var sw = new StreamWriter(stream);
            sw.Write(element.ToString());
            sw.Flush();
            stream.Seek(0, SeekOrigin.Begin);
            XmlReader reader = XmlReader.Create(stream, settings);
            // Reading to the end drives validation. A parse failure ends the loop, and its message
            // is added to the same buffer.
            try
            {
                while (reader.Read()) ;
            }
            catch (Exception ex)
            {
                sb.Append(ex.Message);
            }
            if (sb.Length > 0)
            {
                ret.Element("code").Value = "1";
                ret.Element("msg").Value = sb.ToString();
            }
            return ret;
        }

        static XmlSchemaSet GetXmlSchemaSet(string xsdFilename, string moduleFolderPath, string ns)
        {
            // ns only forms the cache key. The schema is added with a null target namespace, so
            // the namespace declared in the file is used.
            var xsdKey = ns + xsdFilename;
            if (!XmlSchemaSetCache.ContainsKey(xsdKey))
            {
                var xsdSet = new XmlSchemaSet();
                // Example: moduleFolderPath M and name a.xsd give M\XSD\a.xsd. If that path is
                // already absolute, the later Combine with the current directory leaves it
                // unchanged.
                var xsdFilePath = Path.Combine("XSD", xsdFilename);
                if (!string.IsNullOrEmpty(moduleFolderPath))
                {
                    xsdFilePath = Path.Combine(moduleFolderPath, xsdFilePath);
                }
                // Still relative to the working directory; made absolute because Mono maps the
                // backslashes (MONO_IOMAP) of absolute paths only.
                xsdFilePath = Path.Combine(Environment.CurrentDirectory, xsdFilePath);
                if (File.Exists(xsdFilePath))
                {
                    xsdSet.Add(null, xsdFilePath);
                }
                else
                {
                    // Nothing is cached when the file is missing, so a later call tries the path
                    // again.
                    throw new Exception(string.Format("{0} not found!", xsdFilePath));
                }
                XmlSchemaSetCache[xsdKey] = xsdSet;
            }
            return XmlSchemaSetCache[xsdKey];
        }

        XElement ValidateFile(string xmlFilePath, string xsdFilename, string ns)
        {
            var ret = XElement.Parse(@"<root>
                    <code>0</code>
                    <msg></msg>
                </root>");

            var schemaSet = GetXmlSchemaSet(xsdFilename, null, ns);
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.Schemas = schemaSet;
            var sb = new StringBuilder();
            settings.ValidationEventHandler += new ValidationEventHandler((s, e) => sb.Append(e.Message));


            // Unlike ValidateElement, this looks up the schema set without a module folder, and it
            // closes the reader in finally.
            XmlReader reader = XmlReader.Create(xmlFilePath, settings);
            try
            {
                while (reader.Read()) ;
            }
            catch (Exception ex)
            {
                sb.Append(ex.Message);
            }
            finally
            {
                reader.Close();
            }
            if (sb.Length > 0)
            {
                ret.Element("code").Value = "1";
                ret.Element("msg").Value = sb.ToString();
            }
            return ret;
        }
    }
}
