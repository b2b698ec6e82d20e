/*
 * Holds the message type codes for water-transport declarations, manifests and customs
 * declarations, plus the message format types; each member carries a Chinese Description that
 * reflection can read as display text.
 */
using System.ComponentModel;

namespace MITEVEX.Imp.Models
{
    /// <summary>
    /// Values are ordinals in declaration order, not the digits in the names: CSM201 casts to 8,
    /// while its ToString gives "CSM201".
    /// </summary>
    public enum CDSEnumMsgType
    {
        [Description("水运进境预报申报")]
        CSM002 = 0,
        [Description("水运进境确报申报")]
        CSM003 = 1,
        [Description("水运进境抵港申报")]
        CSM004 = 2,
        [Description("水运在港动态申报")]
        CSM005 = 3,
        [Description("水运出境预报申报")]
        CSM006 = 4,
        [Description("水运出境确报申报")]
        CSM007 = 5,
        [Description("水运进出单据申报")]
        CSM101 = 6,
        [Description("水运供退物料申报")]
        CSM102 = 7,
        [Description("水运删改申请")]
        CSM201 = 8
    }

    public enum MFTEnumMsgType
    {
        [Description("进口水运原始舱单")]
        MT1101 = 0,
        [Description("出口水运预配舱单")]
        MT2101 = 1,
        /// <summary>
        /// MT3101 and MT3102 carry the same Description text, so only the member name tells them
        /// apart.
        /// </summary>
        [Description("水运分流运抵")]
        MT3101 = 2,
        [Description("水运分流运抵")]
        MT3102 = 3,
        [Description("水运装载舱单")]
        MT4101 = 4,
        [Description("水运进口理货")]
        MT5101 = 5,
        [Description("水运出口理货")]
        MT5102 = 6,
        [Description("水运分流")]
        MT6101 = 7,
        [Description("水运分拨")]
        MT6102 = 8,
        [Description("水运装箱清单")]
        MT7101 = 9,
        [Description("水运进口改靠港")]
        MT8101 = 10,
        [Description("水运出口落装")]
        MT8102 = 11,
        [Description("水运出口落装改配")]
        MT8103 = 12,
        [Description("水运出口直接改配")]
        MT8104 = 13,
        [Description("水运国际转运准单")]
        MT8105 = 14
    }

    /// <summary>
    /// SWDEC001 is 0, so a field of this type that is never set holds SWDEC001.
    /// </summary>
    public enum DECEnumMsgType
    {
        [Description("报关单")]
        SWDEC001 = 0,

        [Description("报检")]
        SWDEC002 = 1
    }

    /// <summary>
    /// json is 0, so a field of this type that is never set holds json.
    /// </summary>
    public enum EnumFormatType
    {
        [Description("JSON类型")]
        json = 0,
        [Description("XML类型")]
        xml = 1,
        /// <summary>
        /// The spellings XML and Xml are compared by name, ignoring case, against RetFormat; their
        /// own values keep xml.ToString() giving "xml".
        /// </summary>
        [Description("XML类型")]
        XML = 2,
        [Description("XML类型")]
        Xml = 3
    }
}
