/*
 * Extension methods that turn objects into text. ToJson passes through to JsonHelper,
 * XElementToJson and XElementToTemplateJson convert an XML node with Json.NET, and
 * ToHttpQueryString builds a URL query from public properties by reflection. When conversion
 * throws, the XML methods return a fallback value: an empty string or null. No method keeps state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Xml.Linq;
using Microsoft.SW.Common.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.SW.Common.JsonUtility
{
    public static class JsonBuilder
    {
        /// <summary>
        /// 对象转成json
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ToJson(this object obj)
        {
            return JsonHelper.ConverToStr(obj);
        }

        /// <summary>
        /// 序列化获取Json
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string XElementToJson(this object obj)
        {
            string json = string.Empty;
            try
            {
                // The true argument omits the root element, so <r><a>1</a></r> becomes {"a":"1"}
                // rather than {"r":{"a":"1"}}.
                json = Newtonsoft.Json.JsonConvert.SerializeXNode((XObject)obj, Formatting.Indented, true);
            }
            catch (Exception e)
            {

            }
            return json;
        }
        /// <summary>
        /// XElement to Json,基于模板
        /// </summary>
        /// <param name="objTar"></param>
        /// <param name="templateJson"></param>
        /// <returns></returns>
        public static string XElementToTemplateJson(this object objTar, string templateJson)
        {
            // The template fixes which keys come out. Each template property is overwritten from
            // the converted XML, or emptied when the XML lacks it, and keys found only in the XML
            // are dropped.
            try
            {
                JObject _jobj_T = (JObject)JsonConvert.DeserializeObject(templateJson);
                JObject _jobj_D = (JObject)JsonConvert.DeserializeObject(JsonConvert.SerializeXNode((XObject)objTar, Formatting.Indented, true));

                foreach (JToken item in (IEnumerable<JToken>)_jobj_T)
                {
                    JProperty _jp = (JProperty)item;
                    if (_jobj_D[_jp.Name] == null)
                    {
                        // For a missing key, a template array stays as an empty array, but any
                        // other template value becomes null.
                        if (_jobj_T[_jp.Name].GetType() == typeof(JArray))
                        {
                            ((JArray)_jobj_T[_jp.Name]).RemoveAll();
                        }
                        else
                        {
                            _jobj_T[_jp.Name] = null;
                        }
                    }
                    else if (_jobj_T[_jp.Name].GetType() == typeof(JArray) && _jobj_D[_jp.Name].GetType() != typeof(JArray))
                    {
                        ((JArray)_jobj_T[_jp.Name]).RemoveAll();
                        // A single XML element converts to an object or a string, not an array, so
                        // it is wrapped when the template expects an array: a template {"x":[]}
                        // with XML <x>1</x> gives {"x":["1"]}.
                        if (_jobj_D[_jp.Name] != null)
                        {
                            ((JArray)_jobj_T[_jp.Name]).Add(_jobj_D[_jp.Name]);
                        }
                    }
                    else
                    {
                        // Otherwise the XML value replaces the template value whatever its shape;
                        // for example, an XML array replaces a template scalar.
                        _jobj_T[_jp.Name] = _jobj_D[_jp.Name];
                    }
                }
                // Written without indentation, unlike XElementToJson.
                return JsonConvert.SerializeObject(_jobj_T);
            }
            catch (Exception e)
            {

            }
            return null;
        }

        /// <summary>
        /// 序列化获取查询的字符串
        /// </summary>
        /// <param name="obj">若对象为空，返回空字符串</param>
        /// <returns></returns>
        public static string ToHttpQueryString(this object obj)
        {
            if (obj == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();

            // Only public properties are read; each becomes name=value, with a null value written
            // as empty.
            var props = obj.GetType().GetProperties();

            string value = "";
            // The "?" is added only when the type has properties, so an object with none yields an
            // empty string.
            if (props.Count() > 0)
            {
                sb.Append("?");
            }
            foreach (PropertyInfo prop in props)
            {
                var propValue = prop.GetValue(obj, null);
                value = propValue == null ? "" : propValue.ToString();

                sb.Append(string.Format("{0}={1}&", Uri.EscapeDataString(prop.Name), Uri.EscapeDataString(value)));
            }
            // Drops the trailing "&": properties A=1 and B=null give "?A=1&B=". With no properties
            // the builder is empty and nothing is removed.
            if (sb.Length > 0)
            {
                sb.Remove(sb.ToString().Length - 1, 1);
            }

            return sb.ToString();
        }
    }
}
