/*
 * Carries one message's fields as plain strings, each mapped by XmlSerializer to an attribute of
 * the same name on the serialized element.
 */
using MITEVEX.Imp.Models;

namespace MITEVEX.Imp.FormProcessorBase
{
    /// <summary>
    /// No property is an element, so the serialized message has no child content, and a property
    /// left null is not written at all.
    /// </summary>
    public class SendMessageModel
    {
        /// <summary>
        /// 报文主体
        /// userId=用户ID, platId=平台编号, functionCode=请求功能, format=报文格式, compress=压缩标志, signature=签名, data=数据
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "msgType")]
        public string msgType { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "userId")]
        public string userId { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "platId")]
        public string platId { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "functionCode")]
        public string functionCode { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "format")]
        public string format { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "compress")]
        public string compress { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "signature")]
        public string signature { get; set; }

        /// <summary>
        /// Markup characters in data are escaped into the attribute value instead of becoming
        /// nested XML.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "data")]
        public string data { get; set; }
    }
}
