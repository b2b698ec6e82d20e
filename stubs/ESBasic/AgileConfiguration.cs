// Stand-in for ESBasic (third-party, not served): maps a configuration object to and from XML.
// Format: <object type="Ns.Type,Assembly"><property name="P" value="v"/>
//   <property name="L"><list element-type="Ns.T,Asm"><object type="...">...</object></list></property></object>
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace ESBasic.Serialization
{
    public abstract class AgileConfiguration
    {
        /// <summary>Reads the object saved at path; null when the file does not exist.</summary>
        public static AgileConfiguration Load(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            var doc = new XmlDocument();
            doc.Load(path);
            return (AgileConfiguration)ReadObject(doc.DocumentElement, null);
        }

        public void Save(string path)
        {
            var doc = new XmlDocument();
            doc.AppendChild(WriteObject(doc, this));
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            doc.Save(path);
        }

        private static string TypeName(Type t)
        {
            return t.FullName + "," + t.Assembly.GetName().Name;
        }

        private static object ReadObject(XmlElement element, Type declared)
        {
            var typeAttr = element.GetAttribute("type");
            var type = string.IsNullOrEmpty(typeAttr) ? declared : Type.GetType(typeAttr, true);
            var obj = Activator.CreateInstance(type, true);
            foreach (XmlNode node in element.ChildNodes)
            {
                var prop = node as XmlElement;
                if (prop == null || prop.Name != "property")
                {
                    continue;
                }
                var pi = type.GetProperty(prop.GetAttribute("name"));
                if (pi == null || !pi.CanWrite)
                {
                    continue;
                }
                pi.SetValue(obj, ReadValue(prop, pi.PropertyType), null);
            }
            return obj;
        }

        private static object ReadValue(XmlElement prop, Type type)
        {
            var child = prop.FirstChild as XmlElement;
            if (child == null)
            {
                if (!prop.HasAttribute("value"))
                {
                    return null;
                }
                var text = prop.GetAttribute("value");
                if (type == typeof(string)) return text;
                if (type.IsEnum) return Enum.Parse(type, text);
                if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture);
                return Convert.ChangeType(text, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
            }
            if (child.Name == "list")
            {
                var elementType = Type.GetType(child.GetAttribute("element-type"), true);
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (XmlNode n in child.ChildNodes)
                {
                    var item = n as XmlElement;
                    if (item != null)
                    {
                        list.Add(ReadObject(item, elementType));
                    }
                }
                return list;
            }
            return ReadObject(child, type);
        }

        private static XmlElement WriteObject(XmlDocument doc, object obj)
        {
            var element = doc.CreateElement("object");
            element.SetAttribute("type", TypeName(obj.GetType()));
            foreach (var pi in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!pi.CanRead || !pi.CanWrite || pi.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                var value = pi.GetValue(obj, null);
                if (value == null)
                {
                    continue;
                }
                var prop = doc.CreateElement("property");
                prop.SetAttribute("name", pi.Name);
                var t = pi.PropertyType;
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    var list = doc.CreateElement("list");
                    list.SetAttribute("element-type", TypeName(t.GetGenericArguments()[0]));
                    foreach (var item in (IEnumerable)value)
                    {
                        list.AppendChild(WriteObject(doc, item));
                    }
                    prop.AppendChild(list);
                }
                else if (value is string || t.IsPrimitive || t.IsEnum || value is decimal || value is DateTime)
                {
                    prop.SetAttribute("value", Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                else
                {
                    prop.AppendChild(WriteObject(doc, value));
                }
                element.AppendChild(prop);
            }
            return element;
        }
    }
}
