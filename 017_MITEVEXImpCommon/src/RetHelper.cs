/*
 * Writes one result file per retData element of a response. Each file is named from the element's
 * bizKey and holds a fixed success header followed by a copy of that element.
 */
using System.Linq;
using System.Xml.Linq;
using MITEVEX.Imp.Common.Helper;

namespace MITEVEX.Imp.Common
{
    public static class RetHelper
    {
        public static void Save(string savePath, XElement ret, DynamicXElementWrapper result)
        {
            dynamic a = ret.AsDE();
            // This null test works because member reads on the wrapper yield null instead of
            // failing.
            if (a.retData != null)
            {
                foreach (var item in a.retData.All())
                {
                    string fileName = string.Format("{0}.xml", (string)item.bizKey);
                    XElement ele = MakeRetContent(item);
                    FileHelper.SaveFile(savePath, fileName, ele);
                }
            }
        }

        static XElement MakeRetContent(dynamic item)
        {
            XElement retContent = XElement.Parse(@"
<Root>
  <resultFlag>1</resultFlag>
  <failCode></failCode>
  <failInfo></failInfo>
</Root>
            ");
            // The element still has a parent in ret, so Add appends a copy and ret is left
            // unchanged.
            retContent.Add(item.Element);
            return retContent;
        }
    }
}
