using System.Collections.Generic;
using System.Xml.Linq;

namespace MITEVEX.Imp.Models
{
    /// <summary>
    /// 动态模型
    /// </summary>
    public class DecSWModel
    {
        /// <summary>
        /// userId 
        /// </summary>
        public string userId { get; set; }

        /// <summary>
        /// 平台信息
        /// </summary>
        public string platId { get; set; }

        /// <summary>
        /// 信息类型
        /// </summary>
        public string msgType { get; set; }

        /// <summary>
        /// 报文格式
        /// </summary>
        public string format { get; set; }
        
        /// <summary>
        /// 压缩方式
        /// </summary>
        public string compress { get; set; }

        /// <summary>
        /// 功能代码
        /// </summary>
        public string functionCode { get; set; }

        /// <summary>
        /// 签名值
        /// </summary>
        public string signature { get; set; }

        /// <summary>
        /// Holds the declaration body: header, goods lines, containers, documents, licences and
        /// signature. It is reached only through this property, so a null value leaves the message
        /// with no body at all.
        /// </summary>
        public Data data { get; set; }
    }


    public partial class Data
    {
        /// <summary>
        /// Created by the constructor, so callers may set header fields on a new Data without a
        /// null check.
        /// </summary>
        public PreDecHead preDecHead { get; set; }

        /// <summary>
        /// Created empty by the constructor. An empty list is still a list, so code reading it sees
        /// zero goods lines rather than null.
        /// </summary>
        public List<DecListVoListItem> decListVoList { get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays null until a caller assigns a list. Check for
        /// null before adding containers.
        /// </summary>
        public List<PreDecContainerItem> preDecContainer { get; set; }

        /// <summary>
        /// Stays null unless assigned, just like preDecContainer. Adding to it on a fresh Data
        /// throws NullReferenceException.
        /// </summary>
        public List<PreDecDocItem> preDecDoc { get; set; }

        /// <summary>
        /// Stays null unless assigned. Licence entries need a list created first.
        /// </summary>
        public List<PreDecLicenseItem> preDecLicense { get; set; }

        /// <summary>
        /// Not created by the constructor. A Data built without assigning it carries no signature
        /// block.
        /// </summary>
        public DecSign decSign { get; set; }

        /// <summary>
        /// Only the header and the goods list are created here. The other collections and decSign
        /// stay null, so serialised output may hold them as null rather than as empty values.
        /// </summary>
        public Data()
        {
            this.preDecHead = new PreDecHead();

            this.decListVoList = new List<DecListVoListItem>();
        }
    }

    /// <summary>
    /// 报关单表头
    /// </summary>
    public partial class PreDecHead
    {

        /// <summary>
        /// 申报地海关编码
        /// </summary>
        public string cusCiqNo { get; set; }

        /// <summary>
        /// 报关单录入单位海关编码
        /// </summary>
        public string rcvgdTradeCode { get; set; }

        /// <summary>
        /// 录入单位代码
        /// </summary>
        public string agentCode { get; set; }

        /// <summary>
        /// 录入单位名称
        /// </summary>
        public string agentName { get; set; }

        /// <summary>
        /// 消费使用单位代码
        /// </summary>
        public string ownerCode { get; set; }

        /// <summary>
        /// 消费使用单位名称
        /// </summary>
        public string ownerName { get; set; }

        /// <summary>
        /// 代理单位代码
        /// </summary>
        public string coOwner { get; set; }

        /// <summary>
        /// 经营单位代码
        /// </summary>
        public string customMaster { get; set; }

        /// <summary>
        /// 报关单类型
        /// </summary>
        public string entryType { get; set; }

        /// <summary>
        /// 提运单号
        /// </summary>
        public string billNo { get; set; }

        /// <summary>
        /// 进口日期
        /// </summary>
        public string iEDate { get; set; }

        /// <summary>
        /// 指运港
        /// </summary>
        public string distinatePort { get; set; }

        /// <summary>
        /// 境内目的地代码
        /// </summary>
        public string districtCode { get; set; }

        /// <summary>
        /// 运输方式
        /// </summary>
        public string cusTrafMode { get; set; }

        /// <summary>
        /// 运输工具名称
        /// </summary>
        public string trafName { get; set; }

        /// <summary>
        /// 航班航次号
        /// </summary>
        public string cusVoyageNo { get; set; }

        /// <summary>
        /// 起运国(地区)
        /// </summary>
        public string cusTradeNationCode { get; set; }

        /// <summary>
        /// 装货港
        /// </summary>
        public string cusTradeCountry { get; set; }

        /// <summary>
        /// 进出境关别
        /// </summary>
        public string iEPort { get; set; }

        /// <summary>
        /// 合同协议号
        /// </summary>
        public string contrNo { get; set; }

        /// <summary>
        /// 进出口标识
        /// </summary>
        public string billType { get; set; }

        /// <summary>
        /// 境外收发货人
        /// </summary>
        public string copNo { get; set; }

        /// <summary>
        /// 监管方式代码
        /// </summary>
        public string supvModeCdde { get; set; }

        /// <summary>
        /// 征免性质编码
        /// </summary>
        public string cutMode { get; set; }

        /// <summary>
        /// 许可证号
        /// </summary>
        public string licenseNo { get; set; }

        /// <summary>
        /// 包装种类
        /// </summary>
        public string wrapType { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int packNo { get; set; }

        /// <summary>
        /// 运费
        /// </summary>
        public string feeRate { get; set; }

        /// <summary>
        /// 运费标志
        /// </summary>
        public string feeMark { get; set; }

        /// <summary>
        /// 毛重
        /// </summary>
        public int grossWt { get; set; }

        /// <summary>
        /// 净重
        /// </summary>
        public int netWt { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string paymentMark { get; set; }

        /// <summary>
        /// 运输方式
        /// </summary>
        public string transMode { get; set; }

        /// <summary>
        /// 运费币制
        /// </summary>
        public string feeCurr { get; set; }

        /// <summary>
        /// 关联号码
        /// </summary>
        public string relativeId { get; set; }

        /// <summary>
        /// 关联报关单
        /// </summary>
        public string relmanNo { get; set; }

        /// <summary>
        /// 保税/监管场所
        /// </summary>
        public string bonNo { get; set; }

        /// <summary>
        /// 货场代码
        /// </summary>
        public string customsField { get; set; }

        /// <summary>
        /// 其他杂费标志
        /// </summary>
        public string otherMark { get; set; }

        /// <summary>
        /// 其他杂费比例
        /// </summary>
        public int otherRate { get; set; }

        /// <summary>
        /// 特殊关系确认标志
        /// </summary>
        public string dclTrnRelFlag { get; set; }

        /// <summary>
        /// 价格影响确认标志
        /// </summary>
        public string promiseItems { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string noteS { get; set; }

        /// <summary>
        /// 消费，生产单位中文名
        /// </summary>
        public string consigneeCname { get; set; }

        /// <summary>
        /// 出入境标志
        /// </summary>
        public string cusIEFlag { get; set; }

        /// <summary>
        /// 备注1(客户代码)
        /// </summary>
        public string cusRemark { get; set; }
    }

    /// <summary>
    /// 报关单表体
    /// </summary>
    public partial class PreDecList
    {

        /// <summary>
        /// HS品目
        /// </summary>
        public string codeTs { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string gName { get; set; }

        /// <summary>
        /// 规格型号
        /// </summary>
        public string gModel { get; set; }

        /// <summary>
        /// 原产国（地）
        /// </summary>
        public string cusOriginCountry { get; set; }

        /// <summary>
        /// 目的地地区
        /// </summary>
        public string destinationCountry { get; set; }

        /// <summary>
        /// 成交币制
        /// </summary>
        public string tradeCurr { get; set; }

        /// <summary>
        /// 申报单价
        /// </summary>
        public double declPrice { get; set; }

        /// <summary>
        /// 申报总价
        /// </summary>
        public double declTotal { get; set; }

        /// <summary>
        /// 法定第一数量
        /// </summary>
        public double gQty { get; set; }

        /// <summary>
        /// 申报计量单位
        /// </summary>
        public string gUnit { get; set; }

        /// <summary>
        /// 申报数量
        /// </summary>
        public int qty1 { get; set; }

        /// <summary>
        /// 法定第一单位
        /// </summary>
        public string unit1 { get; set; }

        /// <summary>
        /// 法定第二数量
        /// </summary>
        public string qty2 { get; set; }

        /// <summary>
        /// 法定第二单位
        /// </summary>
        public string unit2 { get; set; }

        /// <summary>
        /// 征免
        /// </summary>
        public string dutyMode { get; set; }

        /// <summary>
        /// 包装种类
        /// </summary>
        public string wrapType { get; set; }

        /// <summary>
        /// 单证件号
        /// </summary>
        public string cusSupvDmd { get; set; }

        /// <summary>
        /// 柜号
        /// </summary>
        public string cusCiqNo { get; set; }

        /// <summary>
        /// 申报序号
        /// </summary>
        public int gNo { get; set; }
    }

    public partial class DecListVoListItem
    {

        /// <summary>
        /// Each item wraps exactly one goods line. The wrapper may hold a null preDecList, so
        /// readers must check it before use.
        /// </summary>
        public PreDecList preDecList { get; set; }
    }

    public partial class PreDecContainerItem
    {

        /// <summary>
        /// 集装箱编号
        /// </summary>
        public string containerNo { get; set; }

        /// <summary>
        /// 集装箱规格代码
        /// </summary>
        public string containerMdCode { get; set; }

        /// <summary>
        /// 箱重
        /// </summary>
        public double containerWt { get; set; }

        /// <summary>
        /// 报关单集装箱序号
        /// </summary>
        public int contSeqNo { get; set; }

        /// <summary>
        /// 集装箱状态
        /// </summary>
        public string cusCiqNo { get; set; }
    }

    public partial class PreDecDocItem
    {

        /// <summary>
        /// 随附单证类别
        /// </summary>
        public string attTypeCode { get; set; }

        /// <summary>
        /// 随附文件格式类型
        /// </summary>
        public string attFmtTypeCode { get; set; }

        /// <summary>
        /// 随附文件编号
        /// </summary>
        public string attEdocNo { get; set; }

        /// <summary>
        /// 企业上传的文件名
        /// </summary>
        public string entOrigFileName { get; set; }

        /// <summary>
        /// 随附文件签名时间
        /// </summary>
        public string signDate { get; set; }

        /// <summary>
        /// 业务类型
        /// </summary>
        public string bizTypeCode { get; set; }

        /// <summary>
        /// 上传操作类型
        /// </summary>
        public string uploadOpTypeCode { get; set; }

        /// <summary>
        /// 随附单证序号
        /// </summary>
        public int attSeqNo { get; set; }

        /// <summary>
        /// 集装箱状态
        /// </summary>
        public string cusCiqNo { get; set; }
    }

    public partial class PreDecLicenseItem
    {

        /// <summary>
        /// 随附单证代码
        /// </summary>
        public string acmpFormCode { get; set; }

        /// <summary>
        /// 随附证件编号
        /// </summary>
        public string acmpFormNo { get; set; }

        /// <summary>
        /// 集装箱状态
        /// </summary>
        public string cusCiqNo { get; set; }

        /// <summary>
        /// 报关单随附单证表序号
        /// </summary>
        public int formSeqNo { get; set; }
    }

    public partial class DecSign
    {

        /// <summary>
        /// 申报地海关代码
        /// </summary>
        public string cusCiqNo { get; set; }

        /// <summary>
        /// IC卡号
        /// </summary>
        public string iccardId { get; set; }

        /// <summary>
        /// 操作类型: 1-保存 2-录入 3-暂存 5-删除 6-删除并退回重填
        /// </summary>
        public string operType { get; set; }

        /// <summary>
        /// 电子签名信息
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        /// 签名时间
        /// </summary>
        public string signDate { get; set; }

        /// <summary>
        /// 数字证书
        /// </summary>
        public string signCertNo { get; set; }
    }

    /// <summary>
    /// 返回结果模型
    /// </summary>
    public class FailMessageModel
    {
        /// <summary>
        /// 失败报文返回
        /// </summary>
        /// <param name="resultFlag"></param>
        /// <param name="failCode"></param>
        /// <param name="failInfo"></param>
        /// <param name="retData"></param>
        /// <returns></returns>
        public XElement ErrRespons(string resultFlag, string failCode, string failInfo, string retData = "")
        {
            // Builds the failure reply as a flat Root element with four children in a fixed order:
            // resultFlag, failCode, failInfo, retData.
            XElement resultStr = new XElement("Root");

            // Setting XElement.Value to null throws ArgumentNullException. A null resultFlag
            // therefore aborts the reply instead of producing an empty element.
            XElement root1 = new XElement("resultFlag");
            root1.Value = resultFlag;
            resultStr.Add(root1);

            // A null failCode makes the Value setter throw, so callers pass an empty string when
            // there is no code.
            XElement root2 = new XElement("failCode");
            root2.Value = failCode;
            resultStr.Add(root2);

            // A null failInfo makes the Value setter throw. Setting Value stores the text escaped,
            // so markup in the message arrives as literal text.
            XElement root3 = new XElement("failInfo");
            root3.Value = failInfo;
            resultStr.Add(root3);

            // A null retData makes the Value setter throw. XML passed in here is stored as text,
            // not as child elements, so its angle brackets are escaped.
            XElement root4 = new XElement("retData");
            root4.Value = retData;
            resultStr.Add(root4);

            // The element is returned unattached and without a declaration, so the caller decides
            // how to wrap or serialise it.
            return resultStr;
        }
    }

    /// <summary>
    /// 枚举类型
    /// </summary>
    public enum ResultFlagEnum
    {
        /// <summary>
        /// Without explicit values, FAIL_FLAG is 0 and SUCCESS_FLAG is 1. A default ResultFlagEnum
        /// therefore reads as failure, and reordering these names changes any stored numbers.
        /// </summary>
        FAIL_FLAG,
        SUCCESS_FLAG

    };

    /// <summary>
    /// 枚举类型
    /// </summary>
    public enum FailCodeEnum
    {
        /// <summary>
        /// Values are implicit and follow declaration order. C00 is 0, and C131 comes right after
        /// C13 at 14, so inserting a code shifts every later number. ToString gives the name, for
        /// example "C131", which is what fits in a failCode text.
        /// </summary>
        C00,
        C01,
        C02,
        C03,
        C04,
        C05,
        C06,
        C07,
        C08,
        C09,
        C10,
        C11,
        C12,
        C13,
        /// <summary>
        /// Although the names look like sub-codes of C13, C131 to C138 are separate members.
        /// Nothing groups them under C13.
        /// </summary>
        C131,
        C132,
        C133,
        C134,
        C135,
        C136,
        C137,
        C138,
        /// <summary>
        /// C141 to C143 are separate members placed after C14. They are not derived from it.
        /// </summary>
        C14,
        C141,
        C142,
        C143,
        C15,
        C16,
        /// <summary>
        /// Named codes of the batch-import steps, placed after C16 so the numbers above stay as
        /// they are; only their names travel, as failCode text.
        /// </summary>
        _11,
        CheckFormatFail,
        HeadMsgTypeCheckFail,
        XMLConvertError,
        SendFailed,
        SYSTEM,
        ConnectInterfaceTimeOver,
        GetEdocIdsError,
        CardPinError,
        PdfFileNotExist,
        PdfFileSizeOver,
        PdfFileCheck,
        PdfFileBlankOrResolution,
        PdfFileSignEnvError,
        PdfFileSign,
        PdfFileSignError,
        PdfFileSignClearError,
        PdfFileUpdate,
        PdfFileUpdateError
    };

    /// <summary>
    /// 返回消息
    /// </summary>
    public class ErrorMessages
    {
        /// <summary>
        /// A const is copied into calling assemblies when they compile. If this text changes, those
        /// callers must be rebuilt to pick it up.
        /// </summary>
        public const string XSD_CHECK_FAIL = "合法性校验失败";
    }
}
