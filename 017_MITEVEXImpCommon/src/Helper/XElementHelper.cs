/*
 * Extension helpers for LINQ to XML that find child elements in an element's own default namespace
 * and wrap elements in DynamicXElementWrapper objects. Lookups build the name from the given local
 * name plus that default namespace, so callers can pass bare names even in namespaced documents.
 * Factory methods create new wrapped elements.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Schema;

namespace MITEVEX.Imp.Common.Helper
{
    /// <summary>
    /// XLinq扩展类
    /// </summary>
    public static class XElementHelper
    {

        /// <summary>
        /// If ele declares no default namespace, the namespace name is empty and the resulting name
        /// has no namespace.
        /// </summary>
        public static XName GetDefaultName(this XElement ele, string localName)
        {
            return XName.Get(localName, ele.GetDefaultNamespace().NamespaceName);
        }
        /// <summary>
        /// 根据元素名称获取XElement
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="eleName"></param>
        /// <returns></returns>
        public static XElement GetElement(this XElement ele, string eleName)
        {
          
            // A null element yields null here rather than an exception, unlike GetElements.
            if (ele != null)
            {
                // Only the first direct child with that name is returned.
                return ele.Element(XName.Get(eleName, ele.GetDefaultNamespace().NamespaceName));
            }

            return null;
        }

        /// <summary>
        /// 根据列举元素集合
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="eleName"></param>
        /// <returns></returns>
        public static IEnumerable<XElement> GetElements(this XElement ele, string eleName)
        {
            return ele.Elements(XName.Get(eleName, ele.GetDefaultNamespace().NamespaceName));
        }

        /// <summary>
        /// 把XElement转换为动态解析器
        /// </summary>
        /// <param name="ele"></param>
        /// <returns></returns>
        public static DynamicXElementWrapper AsDE(this XElement ele)
        {
            return new DynamicXElementWrapper(ele);
        }

        public static IEnumerable<DynamicXElementWrapper> AsDE(this IEnumerable<XElement> eles)
        {
            // The whole sequence is wrapped in a single DynamicXElementWrapperList.
            return new DynamicXElementWrapperList(eles);
        }


        public static DynamicXElementWrapper NewDEResult()
        {
            // Each call parses a fresh tree, so callers can change one result without touching
            // another; resultFlag starts at 1 and the other children start empty.
            return XElement.Parse
                             (@"<Root>
                                            <resultFlag>1</resultFlag>
                                            <failCode />
                                            <failInfo />
                                            <retData />
                                        </Root>").AsDE();
        }


        public static DynamicXElementWrapper NewDE(string name)
        {
            // The string is converted to an XName with no namespace.
            return new XElement((XName)name).AsDE();
        }

        public static DynamicXElementWrapper NewRoot()
        {
            return NewDE("root");
        }
    }
}
