using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.SW.Common.JsonUtility
{
    public static class JsonHelper
    {
        /// <summary>
        /// JSON text as XML text under a root "Root"; a JSON array gives one "Node" element per item.
        /// </summary>
        public static string ConvertToXml(string json)
        {
            if (json.TrimStart().StartsWith("["))
            {
                json = "{\"Node\":" + json + "}";
            }
            return JsonConvert.DeserializeXNode(json, "Root").ToString();
        }

        /// <summary>
        /// A JSON array as XML text: root "Root" with one "Node" element per item; null when the
        /// text is not a JSON array.
        /// </summary>
        public static string ConvertJArrayToXml(string jsonArray)
        {
            try
            {
                JArray.Parse(jsonArray);
            }
            catch (JsonException)
            {
                return null;
            }
            return ConvertToXml(jsonArray);
        }

        public static object ConvertToObj(Type type, string json)
        {
            return JsonConvert.DeserializeObject(json, type);
        }

        public static T ConvertToObj<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string ConverToStr(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
