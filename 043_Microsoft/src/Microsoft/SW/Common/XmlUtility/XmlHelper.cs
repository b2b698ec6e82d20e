/*
 * Converts objects to and from XML with XmlSerializer, in memory or through files, and edits
 * XElement trees addressed by element names joined with '>'. The conversions turn null input or
 * failure into an empty string or default(T); SaveObject2XmlFile instead writes nothing when
 * serialization yields nothing and rethrows write errors. findNodeElement resolves the paths used
 * by XmlNodeTransfer and XmlListAddNo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Linq;

namespace Microsoft.SW.Common.XmlUtility
{
    /// <summary>
    /// xml帮助类
    /// </summary>
    public class XmlHelper
    {
        /// <summary>
        /// 将对象转换为XML字符串
        /// </summary>
        /// <param name="obj">对象</param>
        public static string ConvertObject2Str(object obj)
        {
            string rt = "";
            try
            {
                if (obj != null)
                {
                    // Built from obj.GetType(), so the XML follows the object's runtime type.
                    XmlSerializer xmlFormat = new XmlSerializer(obj.GetType());

                    using (MemoryStream mem = new MemoryStream())
                    {
                        xmlFormat.Serialize(mem, obj);
                        // Rewinds to the start of what Serialize just wrote; without it ReadToEnd
                        // would begin at the end and return an empty string.
                        mem.Position = 0;
                        StreamReader reader = new StreamReader(mem);
                        rt = reader.ReadToEnd();
                        reader.Close();
                        mem.Close();
                    }
                }
            }
            catch (Exception ex)
            {


            }
            return rt;

        }


        /// <summary>
        /// 将XML字符串转换为对象
        /// </summary>
        /// <typeparam name="T">对象</typeparam>
        /// <param name="xml">XML</param>
        /// <returns></returns>
        public static T ConvertStr2Object<T>(string xml)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(xml))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    // Any exception, such as malformed XML or a root element not matching T, falls
                    // through to default(T), so callers cannot tell bad input from blank input.
                    return (T)serializer.Deserialize(new StringReader(xml)); ;
                }
            }
            catch (Exception ex)
            {


            }
            return default(T);
        }



        /// <summary>
        /// 将对象保存到XML文件中
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="xmlFilePath">XML文件路径</param>
        public static void SaveObject2XmlFile(object obj, string xmlFilePath)
        {
            try
            {
                if (obj != null)
                {
                    // Any serialization failure makes rt "". The file is then left untouched,
                    // since StreamWriter replaces any existing content.
                    string rt = ConvertObject2Str(obj);
                    if (string.IsNullOrEmpty(rt))
                    {
                        return;
                    }
                    using (StreamWriter sw = new StreamWriter(xmlFilePath))
                    {
                        sw.Write(rt);
                        sw.Close();
                        sw.Dispose();
                    }

                }
            }
            catch (Exception ex)
            {
                // A failed write reaches the caller, which would otherwise take it as saved.
                throw;
            }
        }


        /// <summary>
        /// 将XML文件读到对象中
        /// </summary>
        /// <typeparam name="T">对象</typeparam>
        /// <param name="xmlFilePath">XML路径</param>
        /// <returns></returns>
        public static T ReadXmlFile2Object<T>(string xmlFilePath)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(xmlFilePath) && File.Exists(xmlFilePath))
                {
                    string xml;
                    T rt;
                    using (StreamReader sr = new StreamReader(xmlFilePath))
                    {
                        xml = sr.ReadToEnd();
                        sr.Close();
                        rt = ConvertStr2Object<T>(xml);
                    }
                    return rt;
                }
            }
            catch (Exception ex)
            {


            }
            return default(T);
        }



        /// <summary>
        /// 按映射替换所有节点名称（保留默认命名空间）
        /// </summary>
        /// <param name="source"></param>
        /// <param name="map"></param>
        /// <returns></returns>
        public static XElement ReplaceAllName(XElement source, Func<string, string> map)
        {

            // DescendantsAndSelf includes source, so the root is renamed too, e.g. s =>
            // s.ToUpper() turns <a><b/></a> into <A><B/></A>. Each name goes into the default
            // namespace GetDefaultNamespace finds for the element, and map must not return null
            // since its result is trimmed.
            foreach (XElement xEle in source.DescendantsAndSelf())
            {
                xEle.Name = XName.Get(map.Invoke(xEle.Name.LocalName).Trim(), xEle.GetDefaultNamespace().NamespaceName);
            }
            return source;
        }

        /// <summary>
        /// xml转移操作(表达式：Target1=>Target=>operan,operan表示操作类型.*表示取子节点)
        /// </summary>
        /// <param name="xml">需要处理的xml根节点</param>
        /// <param name="expression">表达式</param>
        /// <param name="bCopy">false:转移,true:复制。默认false</param>
        /// <returns>成功返回true,失败返回false</returns>
        public static bool XmlNodeTransfer(XElement xele, string expression, bool bCopy = false)
        {
            bool rt = false;
            if (xele == null || string.IsNullOrEmpty(expression))
            {
                return rt;
            }
            // The first '=>' splits the expression into source and target paths; an expression
            // starting with '=>' or lacking it changes nothing and returns false.
            int indexOf = expression.IndexOf("=>");
            if (indexOf == 0)
            {
                return rt;
            }
            if (indexOf > 0)
            {
                string FromPath = expression.Substring(0, indexOf);
                string ToPath = expression.Substring(indexOf + 2);


                //目标
                XElement toEle = findNodeElement(xele, ToPath);
                // Both ends are resolved before anything is removed, so a missing target or source
                // leaves the tree unchanged.
                if (toEle == null)
                {
                    return rt;
                }
                // A source ending in '>*' means that element's children, e.g.
                // 'Order>Items>*=>Archive' puts each child of Order/Items under Archive.
                bool bh = FromPath.EndsWith(">*");
                XElement fromEle = findNodeElement(xele, bh ? FromPath.Substring(0, FromPath.Length - 2) : FromPath);
                if (fromEle == null)
                {
                    return rt;
                }

                if (bh)
                {
                    // In move mode the whole source element is detached; its children still have
                    // it as parent, so Add puts copies under the target. A childless source is
                    // still removed, yet false is returned.
                    if (!bCopy)
                        fromEle.Remove();
                    //取子集
                    IEnumerable<XElement> list = fromEle.Elements();
                    if (list != null && list.Count() > 0)
                    {
                        foreach (XElement xe in list)
                        {
                            toEle.Add(xe);
                            rt = true;
                        }
                    }
                }
                else
                {
                    // Detaching first makes Add move the element; while it still has a parent, as
                    // in copy mode, Add inserts a copy and the original stays.
                    if (!bCopy)
                        fromEle.Remove();
                    toEle.Add(fromEle);
                    rt = true;
                }

            }

            return rt;
        }

        public static XElement findNodeElement(XElement xele, string nodePath)
        {
            if (xele == null || string.IsNullOrEmpty(nodePath))
            {
                return null;
            }
            // Splits at the first '>' and recurses: 'A>B>C' takes child A, then its child B, then
            // C, matching names with no namespace. A missing step passes null down and yields
            // null, as does a leading or trailing '>'.
            int indexOf = nodePath.IndexOf(">");

            if (indexOf < 0)
            {
                return xele.Element(nodePath);
            }
            else if (indexOf > 0)
            {
                string sub = nodePath.Substring(0, indexOf);
                return findNodeElement(xele.Element(sub), nodePath.Substring(indexOf + 1));
            }
            return null;
        }
        public static bool XmlListAddNo(XElement xele, string listNodeName, string newNodeName, string value = null)
        {
            bool rt = false;
            if (xele == null || string.IsNullOrEmpty(listNodeName) || string.IsNullOrEmpty(newNodeName))
            {
                return rt;
            }
            // The part after the last '>' names the list items and the part before it finds their
            // parent; with no '>' the items are direct children of xele.
            int indexOf = listNodeName.LastIndexOf(">");
            XElement temp = indexOf > 0 ? findNodeElement(xele, listNodeName.Substring(0, indexOf)) : xele;
            if (temp == null)
            {
                return rt;
            }
            IEnumerable<XElement> list = temp.Elements(indexOf > 0 ? listNodeName.Substring(indexOf + 1) : listNodeName);

            int index = 0;
            // With value null the items are numbered from 1 in document order, e.g. three Line
            // items under 'Order>Line' get newNodeName children holding 1, 2 and 3; otherwise each
            // gets value. True means at least one item was found.
            foreach (XElement x in list)
            {
                if (value == null)
                {
                    x.Add(new XElement(newNodeName, ++index));
                }
                else
                {
                    x.Add(new XElement(newNodeName, value));
                }
                rt = true;
            }

            return rt;
        }

    }
}
