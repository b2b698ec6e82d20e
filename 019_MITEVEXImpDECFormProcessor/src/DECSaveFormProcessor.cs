/*
 * Runs a declaration message (DecMessage) through the base class's numbered processing steps. It
 * checks attached PDF documents, fetches codes for them, signs them, converts the message to the
 * server's XML or JSON form, sends it to the SW.Biz.Dec.Save service and updates the PDF files
 * after a successful save. Step 1 sets context.IsHasPDF, and steps 4 and 7 read it, so the steps
 * must run in their numbered order on the same context. Where a step stops on failure, it returns
 * a result element carrying resultFlag in place of the message.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common.JsonUtility;
using Microsoft.SW.Common.LoggerUtility;
using Microsoft.SW.Common.XmlUtility;
using MITEVEX.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Xml;
using System.Xml.Linq;
using MITEVEX.Imp.Common;
using MITEVEX.Imp.Common.Helper;
using MITEVEX.Imp.FormProcessorBase;
using MITEVEX.Imp.IFormProcessor;
using MITEVEX.Imp.Models;

namespace MITEVEX.Imp.DECFormProcessor
{
    /// <summary>
    /// The part is shared, so one instance serves every message; per-message data lives in the
    /// FormContext, and the class keeps no fields.
    /// </summary>
    [Export("DEC.SWDEC001", typeof(ISWFormProcessor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DECSaveFormProcessor : SWFormProcessorBase
    {
        protected override string ModuleFolderName => "BatchImport";

        public override XElement Step1_MsgFormatVerify(XElement ele, FormContext context)
        {
            ele = base.Step1_MsgFormatVerify(ele, context);
            // A resultFlag element on the base output means the base check already produced a
            // result, so that result is returned as is and the PDF checks are skipped.
            if (ele.Element("resultFlag") != null)
            {
                return ele;
            }

            // The flag is stored on the context because steps 4 and 7 use it to decide whether to
            // sign and update PDF files.
            context.IsHasPDF = EdocRealation.IsHasPdf(ele.AsDE());
            if (context.IsHasPDF)
            {
                var cusMsgId = context.Header?.CopMsgId;
                var checkResultPdf = EdocRealation.PdfFileCheck(context, ele.AsDE(), cusMsgId, 4);
                string pdfFileCheck = checkResultPdf.Element("resultFlag")?.Value;
                // Any value but "1", including a missing resultFlag, counts as a failed check.
                // context.IsPdfCheck decides whether that failure stops the message or is only
                // logged while the message goes on unchanged.
                if (pdfFileCheck != "1")
                {
                    if (context.IsPdfCheck)
                    {
                        return checkResultPdf;
                    }
                    LogHelper.Log<DECSaveFormProcessor>(string.Format("随附单据校验发生错误：{0}", checkResultPdf.ToString()));
                }
            }

            return ele;
        }

        public override XElement Step3_PreProcess_Optional(XElement ele, FormContext context)
        {
            LogHelper.Log<DECSaveFormProcessor>(context.Header.CopMsgId + "：第3步：报文预处理——开始。");
            //生成业务编码函数
            Func<int, object> GetEdocId = num =>
            {
                // Each call asks the GetEdocId service for num codes. For example, num 3 sends the
                // data {'needNumber':3} wrapped in the header built by AddHeader.
                var service = ServiceLocator.Current.GetInstance<ICommunicationService>("CommunicationService");
                var data = "{'needNumber':" + string.Format("{0}", num) + "}";
                var json = this.AddHeader(context, data);
                // The wrapped header goes out through its Element member, the XElement under the
                // dynamic wrapper.
                XElement result = service.Send<XElement>("", "SW.Biz.Dec.GetEdocId", json.Element);
                // A null reply reaches PreProcess as null rather than as an exception.
                if (result == null)
                {
                    return null;
                }

                return result.AsDE();
            };

            var clientID = context.ClientId;
            try
            {
                //执行业务编码
                dynamic resultJson = EdocRealation.PreProcess(ele.AsDE(), context.TempPath, GetEdocId, clientID);
                // Any resultFlag other than "1" ends the step with the result's underlying
                // element. On success the original message goes on, because the PreProcess output
                // is only checked here.
                if ((string)resultJson?.resultFlag != "1")
                {
                    return resultJson.Element;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from preprocessing or from the code requests are logged and turned
                // into a SYSTEM error response instead of propagating.
                LogHelper.Log<DECSaveFormProcessor>(String.Format("{0} \n {1}", ex.Message, ex.StackTrace), LogCategory.Exception);
                return base.ErrRespons("0", FailCodeEnum.SYSTEM.ToString(), String.Format("随附单据预处理发生异常：{0}", ex.Message), string.Empty);
            }

            return ele;
        }

        public override XElement Step4_BizSignature_Optional(XElement ele, FormContext context)
        {
            LogHelper.Log<DECSaveFormProcessor>(context.Header.CopMsgId + "：第4步：业务签名——开始。");

            if (context.IsHasPDF)
            {
                var cusMsgId = context.Header?.CopMsgId;
                // Signs each PDF listed in the message; when signing succeeds, the message itself
                // goes on unchanged.
                var result = EdocRealation.PdfFileAddSign(context, cusMsgId, EdocRealation.GetPdfFileInfoList(ele.AsDE()));
                string addCjsResult = result.Element("resultFlag")?.Value;
                if (addCjsResult != "1")
                {
                    return result;
                }
                else
                {
                    LogHelper.Log<DECSaveFormProcessor>("PDF文件加签成功！");
                }
            }

            return ele;
        }

        public override XElement Step5_MsgConvert_Required(XElement ele, FormContext context)
        {
            LogHelper.Log<DECSaveFormProcessor>(context.Header.CopMsgId + "：第5步：报文拼装——开始。");
            // The format match ignores case, here and in step 7.
            if (context.Format2Server.ToLower() == "xml")
            {
                //报文拼装——Xml标准报文
                string res = ele.ToString().Replace("<DecMessage>", "<DecMessage xmlns=\"http://www.chinaport.gov.cn/dec\">");
                // The replace only matches an exact <DecMessage> start tag with no attributes.
                // Re-parsing puts the root, and by XML default-namespace inheritance its
                // unprefixed children, into that namespace.
                ele = XElement.Parse(res);
            }
            return base.Step5_MsgConvert_Required(ele, context);
        }

        protected override string Step5_MsgConvert_Xml2Json(XElement ele)
        {
            LogHelper.Log<DECSaveFormProcessor>("第5步：开始拼装报文。");
            // These moves, and the numbering calls below, work on the XML element names, so they
            // must stay before ReplaceAllName renames the elements to their JSON names.
            XmlHelper.XmlNodeTransfer(ele, @"DecFreeTxt>*=>DecHead", false);
            XmlHelper.XmlNodeTransfer(ele, @"DecSign>ClientSeqNo=>DecHead", true);

            XmlHelper.XmlListAddNo(ele, @"DecContainers>Container", "contSeqNo", null);
            XmlHelper.XmlListAddNo(ele, @"DecLicenseDocus>LicenseDocu", "formSeqNo", null);
            XmlHelper.XmlListAddNo(ele, @"EcoRelation", "formSeqNo", null);
            XmlHelper.XmlListAddNo(ele, @"EcoRelation", "ecoRelSeqNo", null);
            XmlHelper.XmlListAddNo(ele, @"EdocRealation", "attSeqNo", null);
            XmlHelper.XmlListAddNo(ele, @"EdocRealation", "uploadOpTypeCode", "F");
            XmlHelper.XmlListAddNo(ele, @"EdocRealation", "bizTypeCode", "DECEDOC");

            //处理节点转换，Xml => json 
            ele = XmlHelper.ReplaceAllName(ele, DecXmlToJson.XmlToJsonNameMap);
            // 自定义数组项
            var dicForJson = new Dictionary<string, string>();
            // The dictionary hands Xml2SWJson a shape marker ("[]", "{}", "[{}]" or "-") per
            // element name. Because the helper receives the renamed XML, the keys are compared
            // with names after ReplaceAllName, and renaming a map entry needs the same change
            // here.
            dicForJson.Add("decListVoList", "[]");
            dicForJson.Add("preDecList", "{}");
            dicForJson.Add("preDecContainer", "[]");
            dicForJson.Add("Container", "-");
            dicForJson.Add("preDecDoc", "[{}]");
            dicForJson.Add("preDecCusEcoRels", "[{}]");
            dicForJson.Add("preDecLicense", "[]");
            dicForJson.Add("LicenseDocu", "-");
            dicForJson.Add("preDecTrnContainers", "[]");
            dicForJson.Add("TrnContainer", "-");
            dicForJson.Add("preDecTrnContaGoods", "[]");
            dicForJson.Add("TrnContaGoods", "-");
            dicForJson.Add("DecSupplementLists", "[]");
            dicForJson.Add("DecSupplementList", "-");

            // RemoveRoot strips the outer {"DecMessage": wrapper, so the server gets the inner
            // object.
            return XmlToJSONHelper.Xml2SWJson(ele.ToString(), false, dicForJson).RemoveRoot("{\"DecMessage\":");
        }
        public override XElement Step6_Send_Required(XElement ele, FormContext context, out XElement rawEle)
        {
            // rawEle is the message exactly as sent; it is assigned before any return, so the out
            // parameter is set on every path.
            rawEle = ele;

            LogHelper.Log<DECSaveFormProcessor>(context.Header.CopMsgId + "：第6步：报文发送——开始。");
            var service = ServiceLocator.Current.GetInstance<ICommunicationService>("CommunicationService");
            XElement result = service.Send<XElement>("", "SW.Biz.Dec.Save", ele);
            XElement resultJson;
            if (result != null)
            {
                dynamic resultEle = result.AsDE();
                try
                {
                    // Only resultFlag "1" passes the server reply through unchanged. Any other
                    // value is rebuilt into an error response, with failCode and failInfo as empty
                    // strings when the reply lacks them.
                    if ((string)resultEle.resultFlag == "1")
                    {
                        resultJson = result;
                    }
                    else
                    {
                        string failCode = resultEle.failCode != null ? (string)resultEle.failCode : string.Empty;
                        string failInfo = resultEle.failInfo != null ? (string)resultEle.failInfo : string.Empty;
                        LogHelper.Log<DECSaveFormProcessor>((string)resultEle.failInfo);
                        resultJson = this.ErrRespons("0", failCode, failInfo, string.Empty);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log<DECSaveFormProcessor>(String.Format("{0} \n {1}", ex.Message, ex.StackTrace), LogCategory.Exception);
                    // Reading the dynamic reply can throw; the exception text then becomes the
                    // failure info, and failCode is kept if the reply has one.
                    string failCode = resultEle?.failCode != null ? (string)resultEle?.failCode : string.Empty;
                    resultJson = this.ErrRespons("0", failCode, ex.ToString(), string.Empty);
                }
            }
            else
            {
                // A missing reply gets the enum's default member as its fail code.
                return this.ErrRespons("0", default(FailCodeEnum).ToString(), "Step6_Send_Required 后台返回空", string.Empty);
            }
            return resultJson;
        }

        public override XElement Step7_PostProcess_Optional(XElement ele, XElement resultEle, FormContext context)
        {
            LogHelper.Log<SWFormProcessorBase>(context.Header.CopMsgId + "：第7步：报文发送后处理——开始。");
            // A missing resultFlag or "0" returns the send result untouched; any other value, such
            // as "1", goes on to the PDF update.
            if (resultEle.Element("resultFlag") == null || resultEle.Element("resultFlag").Value == "0")
            {
                return resultEle;
            }
            else
            {
                if (context.IsHasPDF)
                {
                    // With JSON output the PDF update is skipped, because the data element is only
                    // read as XML.
                    if (context.Format2Server.ToLower() == "json")
                    {
                        return resultEle;
                    }
                    var dataValue = ele?.Element("data")?.Value;
                    // Blank data leaves nothing to read file names from, so the save result
                    // stands.
                    if (dataValue == null || string.IsNullOrWhiteSpace(dataValue))
                    {
                        return resultEle;
                    }
                    // ele is the message as it was sent: its data element holds the declaration as
                    // XML text, so it is parsed before the names of the files to update are read from it.
                    XElement resultData = XElement.Parse(dataValue);
                    var cusMsgId = context.Header?.CopMsgId;
                    var result = EdocRealation.PdfFileUpdate(context, cusMsgId, EdocRealation.GetPdfFileNameUpdate(resultData.AsDE()));
                    string addCjsResult = result.Element("resultFlag")?.Value;
                    // A failed update replaces the successful save result as the step's return
                    // value.
                    if (addCjsResult != "1")
                    {
                        return result;
                    }
                }
            }

            return resultEle;
        }

        /// <summary>
        /// Json增加Header
        /// </summary>
        private dynamic AddHeader(FormContext context, Object data)
        {
            // The header starts from a fixed XML template, so each field exists before it is set
            // through the dynamic wrapper; data is set last and holds the request body as text.
            dynamic header = XElement.Parse(@"
               <root>
                <msgType/>
                <userId/>
                <platId/>
                <functionCode/>
                <format/>
                <compress/>
                <signature/>
              </root>
                ").AsDE();
            header.msgType = context.Header.MsgType;
            header.userId = context.UserId;
            header.platId = context.PlatId;
            header.functionCode = context.Header.FunctionCode;
            header.format = context.Format2Server;
            header.compress = context.Header.Compress;
            header.signature = "";
            header.data = data.ToString();
            return header;
        }
    }
}
