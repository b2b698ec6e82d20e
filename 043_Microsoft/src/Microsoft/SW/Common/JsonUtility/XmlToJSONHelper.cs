using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.SW.Common.JsonUtility
{
    /// <summary>
    /// XML text as the JSON the business server reads: an element with children is an object, a
    /// leaf is its text, same-named siblings are an array. The hints, keyed by element name, set
    /// the shape where the XML cannot tell: "[]" the element is an array of its children (each
    /// {"child":…}, or the child's own value when the child's hint is "-"), "{}" the element is an
    /// object, "[{}]" the element and its same-named siblings are an array of objects even when
    /// there is one.
    /// </summary>
    public static class XmlToJSONHelper
    {
        public static string Xml2SWJson(string xml, bool omitRootObject, Dictionary<string, string> hints)
        {
            XElement root = XElement.Parse(xml);
            JToken value = ToToken(root, hints ?? new Dictionary<string, string>());
            if (omitRootObject)
            {
                return value.ToString(Formatting.None);
            }
            return new JObject(new JProperty(root.Name.LocalName, value)).ToString(Formatting.None);
        }

        /// <summary>
        /// Strips a leading root key such as {"DecMessage": and its closing brace, leaving the inner
        /// object; text without the prefix is returned as it is.
        /// </summary>
        public static string RemoveRoot(this string json, string rootPrefix)
        {
            if (json == null || !json.StartsWith(rootPrefix))
            {
                return json;
            }
            string inner = json.Substring(rootPrefix.Length).TrimEnd();
            return inner.EndsWith("}") ? inner.Substring(0, inner.Length - 1) : inner;
        }

        private static string Hint(Dictionary<string, string> hints, string name)
        {
            string hint;
            return hints.TryGetValue(name, out hint) ? hint : null;
        }

        private static JToken ToToken(XElement ele, Dictionary<string, string> hints)
        {
            string hint = Hint(hints, ele.Name.LocalName);
            if (hint == "[]")
            {
                var array = new JArray();
                foreach (XElement child in ele.Elements())
                {
                    JToken item = ToToken(child, hints);
                    array.Add(Hint(hints, child.Name.LocalName) == "-" ? item : new JObject(new JProperty(child.Name.LocalName, item)));
                }
                return array;
            }
            if (!ele.HasElements && hint != "{}" && hint != "[{}]")
            {
                return ele.Value;
            }
            var obj = new JObject();
            foreach (var group in ele.Elements().GroupBy(e => e.Name.LocalName))
            {
                List<JToken> items = group.Select(e => ToToken(e, hints)).ToList();
                obj.Add(group.Key, Hint(hints, group.Key) == "[{}]" || items.Count > 1 ? new JArray(items) : items[0]);
            }
            return obj;
        }
    }
}
