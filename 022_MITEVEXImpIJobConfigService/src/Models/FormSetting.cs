/*
 * Describes the job configuration XML read and written by XmlSerializer: a Settings root holds a
 * FormSettings list of FormSetting elements plus UserPin, TimeInterval and RetentionDays elements.
 * Each FormSetting keeps all its values as attributes, so XmlSerializer writes the booleans as
 * true or false and leaves absent attributes at their type defaults when reading.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MITEVEX.Imp.IJobConfigService.Models
{
    /// <summary>
    /// This root name applies only when a FormSetting is serialized on its own; inside SendConfig
    /// the element name comes from XmlArrayItem.
    /// </summary>
    [XmlRoot("FormSetting")]
    public class FormSetting
    {
        [XmlAttribute(AttributeName = "SystemId")]
        public string SystemId { get; set; }
        [XmlAttribute(AttributeName = "FormId")]
        public string FormId { get; set; }
        /// <summary>
        /// The attribute name is spelled exactly as the property, so stored XML must use FlieType
        /// as written.
        /// </summary>
        [XmlAttribute(AttributeName = "FlieType")]
        public string FlieType { get; set; }
        [XmlAttribute(AttributeName = "OutBox")]
        public string OutBox { get; set; }
        [XmlAttribute(AttributeName = "InBox")]
        public string InBox { get; set; }
        [XmlAttribute(AttributeName = "SentBox")]
        public string SentBox { get; set; }
        [XmlAttribute(AttributeName = "FailBox")]
        public string FailBox { get; set; }
        [XmlAttribute(AttributeName = "TempBox")]
        public string TempBox { get; set; }
        /// <summary>
        /// An absent attribute deserializes as 0.
        /// </summary>
        [XmlAttribute(AttributeName = "MaxDegreeOfParallelism")]
        public int MaxDegreeOfParallelism { get; set; }
        [XmlAttribute(AttributeName = "MsgFormat")]
        public string MsgFormat { get; set; }
        [XmlAttribute(AttributeName = "RetFormat")]
        public string RetFormat { get; set; }
        [XmlAttribute(AttributeName = "IsFormatCheck")]
        public Boolean IsFormatCheck { get; set; }
        [XmlAttribute(AttributeName = "IsBizCheck")]
        public Boolean IsBizCheck { get; set; }
        [XmlAttribute(AttributeName = "IsPreProcess")]
        public Boolean IsPreProcess { get; set; }
        [XmlAttribute(AttributeName = "IsBizSignature")]
        public Boolean IsBizSignature { get; set; }
        [XmlAttribute(AttributeName = "IsPostProcess")]
        public Boolean IsPostProcess { get; set; }
        [XmlAttribute(AttributeName = "SendJob")]
        public string SendJob { get; set; }
        [XmlAttribute(AttributeName = "ReceiveJob")]
        public string ReceiveJob { get; set; }
        [XmlAttribute(AttributeName = "SendBeforeJob")]
        public string SendBeforeJob { get; set; }
        [XmlAttribute(AttributeName = "HasSendBeforeJob")]
        public Boolean HasSendBeforeJob { get; set; }
        [XmlAttribute(AttributeName = "SendBeforeEnable")]
        public Boolean SendBeforeEnable { get; set; }
        [XmlAttribute(AttributeName = "IsPdfCheck")]
        public Boolean IsPdfCheck { get; set; }
    }

    [XmlRoot("Settings")]
    public class SendConfig
    {
        /// <summary>
        /// Produces a FormSettings wrapper element with one FormSetting child per list entry, kept
        /// in list order.
        /// </summary>
        [XmlArray("FormSettings")]
        [XmlArrayItem("FormSetting")]
        public List<FormSetting> FormSettings { get; set; }

        [XmlElement("UserPin")]
        public String UserPin { get; set; }

        /// <summary>
        /// Written as a child element rather than an attribute; an absent element deserializes as
        /// 0, here and for RetentionDays.
        /// </summary>
        [XmlElement("TimeInterval")]
        public int TimeInterval { get; set; }

        [XmlElement("RetentionDays")]
        public int RetentionDays { get; set; }
    }
}
