/*
 * Queries a remote service for receipts and writes each returned receipt to the inbox folder as an
 * XML file. A caller runs PreProcess to build the request, ReceiveMsg to send it, then PostProcess
 * with the reply and the same FormContext. The class keeps no fields between these calls.
 * PostProcess turns a successful reply's retData JSON array into one SWImpRep element per business
 * key through ParsingReceipts and GetReceiptValue. SaveReceipt then names and writes each element,
 * using GetFileNamePart and FreeReceiptPath to build a valid file name that is not already taken.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common.JsonUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MITEVEX.Imp.Common.Helper;
using MITEVEX.Imp.IFormProcessor;
using MITEVEX.Imp.Models;
using MITEVEX.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SW.Common.LoggerUtility;

namespace MITEVEX.Imp.FormProcessorBase
{
    /// <summary>
    /// MEF exports this one class under three receipt contract names, and the Shared policy makes a
    /// container hand out a single instance for all of them, so any state kept in fields would be
    /// shared across the three contracts.
    /// </summary>
    [Export("Receipt.DEC", typeof(ISWRetProcessor))]
    [Export("Receipt.MFT", typeof(ISWRetProcessor))]
    [Export("Receipt.CDS", typeof(ISWRetProcessor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SWRetProcessorBase : ISWRetProcessor
    {
        /// <summary>
        ///  报卡服务接口
        /// </summary>
        public ICardService CardService { get; set; }

        /// <summary>
        /// Not read by the methods shown; ReceiveMsg resolves its communication service from
        /// ServiceLocator on every call instead.
        /// </summary>
        public ICommunicationService CommunicationService { get; set; }

        /// <summary>
        /// 预处理
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public XElement PreProcess(FormContext context)
        {
            // The request starts from the system's header, and its data field carries the
            // lowercased SystemId as a bizType element serialized to JSON, so SystemId "DEC" gives
            // data {"bizType":"dec"}.
            XElement result = Common.HeadHelper.GetHeader(context.SystemId);

            LogHelper.Log<SWRetProcessBase>(context.SystemId + "：回执查询——开始", LogCategory.Trace);

            XElement rule = XElement.Parse("<bizType >" + context.SystemId.ToLower() + "</bizType >");
            dynamic data = result.AsDE();
            data.data = JsonConvert.SerializeObject(rule);

            return data.Element;
        }
        /// <summary>
        /// 提交数据
        /// </summary>
        /// <param name="ele"></param>
        /// <returns></returns>
        public XElement ReceiveMsg(XElement ele)
        {
            // Sends the request to SW.Imp.GetReceipt with an empty first argument; the service is
            // looked up under the name CommunicationService on each call, so a missing
            // registration fails here.
            return ServiceLocator.Current.GetInstance<ICommunicationService>("CommunicationService").Send<XElement>(string.Empty, "SW.Imp.GetReceipt", ele); ;
        }

        /// <summary>
        /// 后处理
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public XElement PostProcess(XElement ret, FormContext context)
        {

            // Stays empty when ret is null, so SaveReceipt writes nothing and a normal result is
            // still returned.
            var receipts = new List<XElement>();

            if (ret != null)
            {
                dynamic dr = ret.AsDE();
                try
                {
                    // Only resultFlag "1" together with a retData value leads to parsing; a flag
                    // of "1" without retData falls through to a success result with nothing saved.
                    if ((string)dr.resultFlag == "1")
                    {
                        if (dr.retData != null)
                        {
                            LogHelper.Log<SWRetProcessBase>(context.SystemId + "：解析回执数据", LogCategory.Trace);
                            receipts = ParsingReceipts(dr, context); ;
                        }
                    }
                    else
                    {
                        // Every failed reply returns null; failCode "05" differs only in that its
                        // failInfo is logged first.
                        if ((string)dr.failCode != "05")
                        {
                            return null;
                        }
                        LogHelper.Log<SWRetProcessBase>(string.Format("{0}", (string)dr.failInfo), LogCategory.Trace);
                        return null;
                    }
                }
                catch (System.Exception ex)
                {
                    // Parsing errors, such as retData that is not a JSON array of objects, are
                    // logged and turned into null, but errors from SaveReceipt are outside this
                    // try and reach the caller.
                    LogHelper.Log<SWRetProcessBase>(string.Format("{0} \n {1}", ex.Message, ex.StackTrace), LogCategory.Error);
                    ////异常，直接返回
                    return null;
                }
            }
            LogHelper.Log<SWRetProcessBase>(context.SystemId + "：回执查询——结束", LogCategory.Trace);

            // The same result element is returned whatever number of receipts is written,
            // including none.
            dynamic result = XElementHelper.NewDEResult();
            //回执处理
            SaveReceipt(receipts, context);

            return result.Element;
        }



        /// <summary>
        /// 提取回执内容
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private List<XElement> ParsingReceipts(dynamic dr, FormContext context)
        {
            var receipts = new List<XElement>();
            string resultFlag = (string)dr.resultFlag;
            // A missing failCode or failInfo becomes an empty string, so each SWImpRep carries
            // both fields.
            string failCode = dr.failCode != null ? (string)dr.failCode : string.Empty;
            string failInfo = dr.failInfo != null ? (string)dr.failInfo : string.Empty;


            string retData = (string)dr.retData;

            // Each item must be a JSON object; an item whose receipt array is absent or empty
            // produces no SWImpRep.
            foreach (JObject item in JArray.Parse(retData))
            {
                if (item["receipt"] != null && ((JArray)item["receipt"]).Count > 0)
                {

                    JObject jsonObj = new JObject();
                    jsonObj.Add("ResultFlag", resultFlag);
                    jsonObj.Add("FailCode", failCode);
                    jsonObj.Add("FailInfo", failInfo);
                    jsonObj.Add("BizSeqNo", item["bizKey"]);
                    jsonObj.Add("BizType", item["bizType"]);
                    // Receipt holds an array, which the XML conversion below renders as one
                    // Receipt element per entry under RetData; SaveReceipt depends on that shape
                    // when it saves entries one by one.
                    jsonObj.Add("RetData", new JObject() { { "Receipt", GetReceiptValue(item["receipt"], context.RetFormat) } });

                    string json = JsonBuilder.ToJson(jsonObj);
                    // The JSON is wrapped under a root named SWImpRep with an XML declaration and
                    // converted by Newtonsoft, giving ResultFlag, FailCode, FailInfo, BizSeqNo,
                    // BizType and RetData as child elements of SWImpRep.
                    XElement receipt = XElement.Parse(JsonConvert.DeserializeXNode("{\"?xml\": {\"@version\": \"1.0\",},\"SWImpRep\":" + json + "}").ToString());
                    receipts.Add(receipt);
                }
            }
            return receipts;
        }

        /// <summary>
        /// Virtual so a derived processor can change how receipt entries are converted. When
        /// retFormat equals Xml, ignoring case, each entry is read as an XML string and converted
        /// to a JSON token; with any other format the entry is kept unchanged.
        /// </summary>
        protected virtual dynamic GetReceiptValue(JToken receipt, string retFormat)
        {
             var receiptValue = new JArray();
            JArray jarray = JArray.Parse(receipt.ToString());
            try
            {
                foreach (var jitem in jarray)
                {
                    JToken jitemNew = jitem;
                    if (EnumFormatType.Xml.ToString().Equals(retFormat, StringComparison.InvariantCultureIgnoreCase))
                    {
                        jitemNew = JToken.Parse(JsonBuilder.ToJson(XElement.Parse(jitem?.ToString())));
                    }
                    if (jitemNew != null)
                    {
                        receiptValue.Add(jitemNew);
                    }
                }
            }
            catch (Exception ex)
            {
                // A conversion error stops the loop, and entries converted before it are still
                // returned, so a receipt can come back with only part of its entries.
                LogHelper.Log<SWRetProcessBase>("获取回执接收值异常：" + ex.Message.ToString(), LogCategory.Trace);
            }
            return receiptValue;
        }

        /// <summary>
        /// 保存回执
        /// </summary>
        /// <param name="receipts"></param>
        /// <param name="context"></param>

        protected static void SaveReceipt(List<XElement> receipts, FormContext context)
        {
            LogHelper.Log<SWRetProcessBase>(context.SystemId + "：回执落地——开始", LogCategory.Trace);

            if (receipts != null && receipts.Count > 0)
            {
                foreach (XElement receipt in receipts)
                {
                    var filePath = @"{0}\Receipt_{1}_{2}.xml";
                    // The name joins the inbox folder, the sanitized BizSeqNo and a 17-digit
                    // millisecond timestamp, so BizSeqNo "A/1" gives
                    // {InBoxPath}\Receipt_A_1_{timestamp}.xml; a receipt without a BizSeqNo
                    // element throws here.
                    var filePathNew = string.Format(filePath, context.InBoxPath, GetFileNamePart(string.Format("{0}", receipt.Element("BizSeqNo").Value)), string.Format("{0}", DateTime.Now.ToString("yyyyMMddHHmmssfff")));
                    if (context.HasSendBeforeJob && context.SendBeforeEnable && receipt != null)
                    {
                        int? rCount = receipt.Element("RetData")?.Elements("Receipt")?.Count();
                        int count = 0;
                        // Each Receipt entry under RetData has its first child element saved as a
                        // separate file, instead of the whole SWImpRep document. The path is
                        // rebuilt for every entry so each file gets its own name, and
                        // `continue` skips the wrapper save below. Entries whose first node is not
                        // an element are not saved.
                        if (rCount > count && rCount != null)
                        {
                            foreach (var item in receipt.Element("RetData").Elements("Receipt"))
                            {
                                filePathNew = string.Format(filePath, context.InBoxPath, GetFileNamePart(string.Format("{0}", receipt.Element("BizSeqNo").Value)), string.Format("{0}", DateTime.Now.ToString("yyyyMMddHHmmssfff")));
                                filePathNew = FreeReceiptPath(filePathNew);

                                XElement recipt = item.FirstNode as XElement;
                                if (recipt != null)
                                {
                                    recipt.Save(filePathNew);
                                    LogHelper.Log<SWRetProcessBase>(context.SystemId + "：保存回执：" + filePathNew, LogCategory.Trace);

                                }
                            }

                            continue;
                        }

                    }

                    // Default path: the whole SWImpRep document is written, under a name first
                    // moved to a free one.
                    filePathNew = FreeReceiptPath(filePathNew);
                    receipt.Save(filePathNew);
                    LogHelper.Log<SWRetProcessBase>(context.SystemId + "：保存回执：" + filePathNew, LogCategory.Trace);
                }

            }
        }

        /// <summary>
        /// A receipt never overwrites another one: when the name is taken (several receipts for
        /// one BizSeqNo within one millisecond), "_1", "_2", … is added before ".xml".
        /// </summary>
        internal static string FreeReceiptPath(string path)
        {
            string freePath = path;
            for (int n = 1; File.Exists(freePath); n++)
            {
                // Each candidate is built from the original path, so suffixes do not pile up: if
                // x.xml and x_1.xml both exist, the result is x_2.xml.
                freePath = Path.ChangeExtension(path, null) + "_" + n + Path.GetExtension(path);
            }
            return freePath;
        }

        private static string GetFileNamePart(string value)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            // Each character that is invalid in a file name becomes an underscore, so the length
            // stays the same, as in "A/1" becoming "A_1".
            return new string(value.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
