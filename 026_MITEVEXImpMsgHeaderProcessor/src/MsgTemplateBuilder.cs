/*
 * Builds the standard message from a template. The static constructor loads the template once from
 * an embedded resource into a cache. Build deep-copies that cache, fills the SWImpHead child
 * elements with the header's property values by reflection, and appends the message body under
 * SWImpData. StandarRootName exposes the template's root name, which the converter uses to spot
 * messages that are already standard.
 */
using System;
using System.Reflection;
using System.Xml.Linq;

namespace MITEVEX.Imp.MsgHeaderProcessor
{
    /// <summary>
    /// 构建标准报文（标准体+核心报文）
    /// </summary>
    internal static class MsgTemplateBuilder
    {
        /// <summary>
        /// This is the manifest resource name of the template and must match the embedded resource
        /// exactly.
        /// </summary>
        private const string TEMPLATE_FILE_NAME = "SW.Imp.MsgHeaderProcessor.MsgTemplate.xml";
        private const string HEAD_ELEMENT = "SWImpHead";
        private const string DATA_ELEMENT = "SWImpData";
        /// <summary>
        /// 消息模板的缓存
        /// </summary>
        private static XElement swTmplCache = null;
        /// <summary>
        /// The runtime runs this before the first use of any member, so StandarRootName and Build
        /// see a loaded cache.
        /// </summary>
        static MsgTemplateBuilder()
        {
            //初始化消息模板到缓存
            LoadTmplToCache();
        }

        /// <summary>
        /// Returns null when no template is cached. Otherwise the XElement copy constructor makes a
        /// deep copy, so filling it never changes the cached template shared by later calls.
        /// </summary>
        public static XElement Build(SWImpHead header, XElement msgData)
        {
            if ( swTmplCache == null)
            {
                return null;
            }
            //拷贝一个新的作为模版
            XElement swDoc = new XElement(swTmplCache);

            //填充头
            FillTemplateHeader(swDoc, header);

            //填充报文数据
            FillTemplateData(swDoc, msgData);

            return swDoc;
        }
        /// <summary>
        /// 获取标准报文的根元素的名称
        /// </summary>
        /// <returns></returns>
        public static XName StandarRootName()
        {
            // The name includes the template root's namespace.
            return swTmplCache.Name;
        }

        private static void LoadTmplToCache()
        {
            //打开流读取文档
            using ( var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(TEMPLATE_FILE_NAME) )
            {
                swTmplCache = XElement.Load(stream);
            }
        }
        /// <summary>
        /// 将头信息填充到标准xml模版中
        /// </summary>
        private static void FillTemplateHeader(XElement tmplDoc, SWImpHead header)
        {
            //1. 利用反射获取header的各个属性，根据属性名找到对应的element
            XElement headElement = tmplDoc.Element(HEAD_ELEMENT);

            // Each public property of SWImpHead needs a child element of the same name under
            // SWImpHead, or Element returns null before Value is set. A property that is null
            // passes null to the Value setter, which does not accept null.
            foreach (var prop in typeof(SWImpHead).GetProperties())
            {                
                //因为各字段的名称和SWImpHead成员的名称是一致的，所以可以直接通过名字来获取对象，并设置其值
                headElement.Element(prop.Name).Value = prop.GetValue(header,null)?.ToString();                
            }
        }
        /// <summary>
        /// 将报文数据填充到标准xml模版中
        /// </summary>
        private static void FillTemplateData(XElement tmplDoc, XElement msgdata)
        {
            // The message body becomes the last child of SWImpData.
            tmplDoc.Element(DATA_ELEMENT).Add(msgdata);
        }
    }

    #region ITEMPLATE

    

    /// <summary>
    /// The property names must match the child element names under the template's SWImpHead,
    /// because FillTemplateHeader looks the elements up by those names.
    /// </summary>
    public class SWImpHead
    {
        public string CopMsgId { get; set; }
        public string MsgType { get; set; }
        public string FunctionCode { get; set; }
        public string Format { get; set; }
        /// <summary>
        /// This is written as its decimal text, so NOT_COMPRESS becomes "0".
        /// </summary>
        public int Compress { get; set; }

        public string Version { get; set; }
    }

    #endregion
}
