using System.Xml;
using System.Xml.XPath;

namespace TelraLia.Pub.Utils.util
{
    /// <summary>
    /// Xml节点工具类. 节点位置为XPath(如 "/DecMessage/EdocRealation/EdocFomatContent");
    /// 按XPath找不到时再按以"/"分隔的元素本地名逐级查找, 以便带默认命名空间的报文也能用同样的路径.
    /// </summary>
    public static class XmlUtils
    {
        public static bool HasNode(XmlDocument doc, string nodePath)
        {
            return FindNode(doc, nodePath) != null;
        }

        /// <summary>
        /// 取节点的文本, 节点不存在时为null
        /// </summary>
        public static string GetXmlNodeData(XmlDocument doc, string nodePath)
        {
            XmlNode node = FindNode(doc, nodePath);
            return node == null ? null : node.InnerText;
        }

        /// <summary>
        /// 用value替换节点的文本, 节点不存在时返回false
        /// </summary>
        public static bool SetXmlNodeData(XmlDocument doc, string nodePath, string value)
        {
            XmlNode node = FindNode(doc, nodePath);
            if (node == null)
            {
                return false;
            }
            // Setting InnerText replaces all child nodes with one text node.
            node.InnerText = value;
            return true;
        }

        private static XmlNode FindNode(XmlDocument doc, string nodePath)
        {
            // A null document or empty path gives null, so GetXmlNodeData returns null and
            // SetXmlNodeData false.
            if (doc == null || string.IsNullOrEmpty(nodePath))
            {
                return null;
            }
            // An invalid path, or a prefix with no namespace manager, throws XPathException; it is
            // caught so the name walk below still runs.
            try
            {
                XmlNode found = doc.SelectSingleNode(nodePath);
                if (found != null)
                {
                    return found;
                }
            }
            catch (XPathException)
            {
            }
            // Starts at the document node and matches each segment by local name, ignoring
            // namespaces. Predicates, attributes and "//" are not understood here.
            XmlNode node = doc;
            foreach (string name in nodePath.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                XmlNode next = null;
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Element && child.LocalName == name)
                    {
                        next = child;
                        // The first matching child is taken, even if several share the name.
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                node = next;
            }
            return node;
        }
    }
}
