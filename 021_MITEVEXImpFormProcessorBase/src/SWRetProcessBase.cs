/*
 * Fetches receipts from a front-end service and saves each one as an XML file in the inbox folder.
 * QueryAndSave builds a request from the header and the context's SystemId, sends it through the
 * located CommunicationService, and passes a successful reply to ParsingReceipts. ParsingReceipts
 * turns each business item into one SWImpRep element, using the overridable GetReceiptValue for
 * the receipt payload. SaveReceipt then writes these elements to files under context.InBoxPath,
 * named with the sanitised BizSeqNo and a millisecond timestamp.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common.JsonUtility;
using Microsoft.SW.Common.LoggerUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MITEVEX.Imp.Common.Helper;
using MITEVEX.Imp.IFormProcessor;
using MITEVEX.Imp.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MITEVEX.Imp.FormProcessorBase
{
    /// <summary>
    /// 回执处理基类
    /// </summary>
    public class SWRetProcessBase : ISWRetProcess
    {
        /// <summary>
        /// 查询终审回执接口
        /// </summary>
        /// <param name="header"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public XElement QueryAndSave(XElement header, FormContext context)
        {
            LogHelper.Log<SWRetProcessBase>(string.Format("{0}\uff1a\u56de\u6267\u67e5\u8be2\u2014\u2014\u5f00\u59cb",
                context.SystemId));
            // The request reuses the caller's header, and only its data member is replaced by the
            // query parameters.
            dynamic dynDEInfo = XElementHelper.AsDE(header);
            //组织查询前端参数
            XElement jsonElem = XElement.Parse(string.Format("<bizType >{0}</bizType >", context.SystemId.ToLower()));
            // Newtonsoft serialises the XElement as a JSON object named after the element, so
            // SystemId "ABC" is sent as {"bizType":"abc"}.
            dynDEInfo.data = JsonConvert.SerializeObject(jsonElem);
            var cardService = ServiceLocator.Current.GetInstance<Interface.ICommunicationService>("CommunicationService");
            //调用前端回执查询接口
            XElement reDEInfo = cardService.Send<XElement>("", "SW.Imp.GetReceipt", dynDEInfo.Element);
            List<XElement> receipts = new List<XElement>();
            // A null reply leaves receipts empty, so the method still returns a new result element
            // and SaveReceipt writes nothing.
            if (reDEInfo != null)
            {
                dynamic reDEInfoParsing = XElementHelper.AsDE(reDEInfo);
                try
                {
                    // Only resultFlag "1" counts as success, and a successful reply without
                    // retData also ends with an empty list.
                    if ((string)reDEInfoParsing.resultFlag == "1")
                    {
                        if (reDEInfoParsing.retData != null)
                        {
                            LogHelper.Log<SWRetProcessBase>(string.Format("{0}\uff1a\u89e3\u6790\u56de\u6267\u6570\u636e",
                                context.SystemId));
                            receipts = ParsingReceipts(reDEInfoParsing, context);
                        }
                            
                    }
                    else
                    {
                        // Every failure returns null, but only failCode "05" also logs failInfo.
                        if ((string)reDEInfoParsing.failCode != "05")
                        {
                            return null;
                        }
                        LogHelper.Log<SWRetProcessBase>(string.Format("{0}",
                            (string)reDEInfoParsing.failInfo));
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log<SWRetProcessBase>(string.Format("{0} \n {1}",
                        ex.Message, ex.StackTrace), LogCategory.Exception);
                    return null;
                }
            }
           
            LogHelper.Log<SWRetProcessBase>(string.Format("{0}\uff1a\u56de\u6267\u67e5\u8be2\u2014\u2014\u7ed3\u675f",
                context.SystemId));
            var dynRetDEInfo = XElementHelper.NewDEResult();

            //保存回执
            SaveReceipt(receipts, context);
            return dynRetDEInfo.Element;
        }

        /// <summary>
        /// 解析回执
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private List<XElement> ParsingReceipts(dynamic dr, FormContext context)
        {
            List<XElement> receipts = new List<XElement>();
            string resultFlag = (string)dr.resultFlag;
            // A missing failCode or failInfo becomes an empty string, so every SWImpRep carries
            // all three status fields.
            string failCode = dr.failCode != null ? (string)dr.failCode : string.Empty;
            string failInfo = dr.failInfo != null ? (string)dr.failInfo : string.Empty;
            // retData must be a JSON array string of objects; a non-object item throws, and
            // QueryAndSave catches it.
            foreach (JObject item in JArray.Parse((string)dr.retData))
            {
                // Items without a receipt array, or with an empty one, produce no SWImpRep at all.
                if (item["receipt"] != null && ((JArray)item["receipt"]).Count > 0)
                {
                    JObject receiptObj = new JObject
                    {
                        { "ResultFlag", resultFlag },
                        { "FailCode", failCode },
                        { "FailInfo", failInfo },
                        { "BizSeqNo", item["bizKey"] },
                        { "BizType", item["bizType"] },
                        { "RetData", new JObject
                            {
                                { "Receipt", GetReceiptValue(item["receipt"], context.RetFormat) }
                            }
                        }
                    };
                    // The wrapper adds an XML declaration and the root SWImpRep before
                    // DeserializeXNode runs. Each entry of the Receipt array becomes a repeated
                    // Receipt child under RetData, which SaveReceipt later reads.
                    XElement receipt = XElement.Parse(JsonConvert.DeserializeXNode(
                        "{\"?xml\": {\"@version\": \"1.0\",},\"SWImpRep\":" + JsonBuilder.ToJson(receiptObj) + "}").ToString());
                    receipts.Add(receipt);
                }
            }
            return receipts;
        }

        /// <summary>
        /// 获取回执值
        /// </summary>
        /// <param name="receipt"></param>
        /// <param name="retFormat"></param>
        /// <returns></returns>
        protected virtual dynamic GetReceiptValue(JToken receipt, string retFormat)
        {
            JArray values = new JArray();
            // The token is reparsed from its text, so the caller's token is never changed.
            JArray receiptItems = JArray.Parse(receipt.ToString());
            try
            {
                foreach (JToken item in receiptItems)
                {
                    JToken value = item;
                    // For the XML return format, each item's text is parsed as XML and converted
                    // to JSON. Any other format keeps the items as they are.
                    if (EnumFormatType.XML.ToString().Equals(retFormat, StringComparison.InvariantCultureIgnoreCase))
                    {
                        XElement element = XElement.Parse(item != null ? item.ToString() : null);
                        string json = element == null ? null : JsonBuilder.ToJson(element);
                        value = JToken.Parse(json);
                    }
                    if (value != null)
                    {
                        values.Add(value);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log<SWRetProcessBase>("获取回执接收值异常：" + ex.Message.ToString());
            }
            return values;
        }

        /// <summary>
        /// 保存回执
        /// </summary>
        /// <param name="receipts"></param>
        /// <param name="context"></param>
        private static void SaveReceipt(List<XElement> receipts, FormContext context)
        {
            LogHelper.Log<SWRetProcessBase>(context.SystemId + "：回执落地——开始");
            // A null or empty list only writes the start log entry.
            if (receipts != null && receipts.Count > 0)
            {
                foreach (XElement receipt in receipts)
                {
                    string pathFormat = "{0}\\Receipt_{1}_{2}.xml";
                    // This relies on the BizSeqNo element that ParsingReceipts always adds. For
                    // example, InBoxPath "C:\in" and BizSeqNo "A/1" give
                    // C:\in\Receipt_A_1_20240101120000123.xml.
                    string bizSeqNo = ToFileNamePart(receipt.Element("BizSeqNo").Value);
                    string fileName = string.Format(pathFormat, context.InBoxPath,
                        bizSeqNo, DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                    // When HasSendBeforeJob is set, each Receipt's payload is saved as its own
                    // file instead of the whole SWImpRep.
                    if (context.HasSendBeforeJob && receipt != null)
                    {
                        XElement retData = receipt.Element("RetData");
                        if (retData != null && retData.Elements("Receipt").Count() > 0)
                        {
                            foreach (XElement item in retData.Elements("Receipt"))
                            {
                                // The file name is rebuilt per Receipt so each gets a fresh
                                // timestamp; a name already taken within the same millisecond
                                // gets a "_n" suffix instead of being overwritten.
                                fileName = string.Format(pathFormat, context.InBoxPath,
                                    bizSeqNo, DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                                fileName = SWRetProcessorBase.FreeReceiptPath(fileName);
                                // Only the first child element of a Receipt is written, and a
                                // Receipt without an element child is skipped without a file.
                                XElement content = item.FirstNode as XElement;
                                if (content != null)
                                {
                                    content.Save(fileName);
                                    LogHelper.Log<SWRetProcessBase>(context.SystemId + "：保存回执：" + fileName);
                                }
                            }
                            // Skips the whole-envelope save below, because the payloads have
                            // already been written.
                            continue;
                        }
                    }
                    // This is the path when HasSendBeforeJob is off or RetData holds no Receipt:
                    // the full SWImpRep is saved.
                    fileName = SWRetProcessorBase.FreeReceiptPath(fileName);
                    receipt.Save(fileName);
                    LogHelper.Log<SWRetProcessBase>(context.SystemId + "：保存回执：" + fileName);
                }
            }
        }

        private static string ToFileNamePart(string value)
        {
            // Replaces each character Path.GetInvalidFileNameChars reports with '_', so "A/1:2"
            // becomes "A_1_2" on Windows.
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(value.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
